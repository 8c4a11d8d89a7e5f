/*
 * Base activity that wires every screen to shared storage, a remote-error handler, the fly-out
 * drawer, the action bar and an optional left menu. Subclasses call OnCreate(bundle, layout) so
 * the content view exists before FlyOutMenuHelper and left_menu_ini look up views in it.
 * FlyOutMenuHelper keeps drawer references in static fields, so OnResume rebinds them to this
 * activity each time it comes back to the front. The left menu's scroll offset is kept in Global,
 * so a newly opened activity scrolls its menu to where the previous one was.
 */
using Android.App;
using Android.OS;
using System;
using RalnoTix.Models;
using Android.Content;
using Android.Widget;
using Android.Content.PM;
using Android.Views;
using PerpetualEngine.Storage;
using RalnoTix.Droid.Activities;

namespace RalnoTix.Droid
{
	[Activity (Label = "ActivityBase")]
	public class ActivityBase : ActivityBaseActionBarThreadSafe
	{
		public int layout = 0;
		protected DataAdapterLeftMenu dataAdapterLeftMenu;
		public ScrollView left_menu_scrollview;
 
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SimpleStorage.SetContext (ApplicationContext);

			DefineActionErrorHandler ();
		}

		public ServiceProxy _service_proxy = new ServiceProxy();

		/// <summary>
		/// Calls the base class OnCreate directly, not the parameterless override above, so the
		/// storage context and error handler are set again here.
		/// </summary>
		protected void OnCreate(Bundle bundle, int layout){
			base.OnCreate (bundle);
			
			SimpleStorage.SetContext(ApplicationContext);
			this.layout = layout;

			DefineActionErrorHandler ();

			// Must come before drawerIni and left_menu_ini, whose FindViewById calls return null
			// until the layout is set.
			SetContentView(layout);

			//Default configuration for fly out menu
			FlyOutMenuHelper.drawerIni (this);
			FlyOutMenuHelper.m_DrawerToggle.SyncState();

			Global.iniActionBar (this);

			left_menu_ini ();
		}

		public void left_menu_ini(){
			LinearLayout left_menu = FindViewById<LinearLayout> (Resource.Id.left_menu);

			// Layouts without a visible left_menu skip all of this, leaving dataAdapterLeftMenu
			// and left_menu_scrollview null.
			if (left_menu != null && left_menu.Visibility == ViewStates.Visible) {
				LinearLayout left_menu_items_container = FindViewById<LinearLayout> (Resource.Id.left_menu_items_container);
				if (left_menu_items_container != null) {

					dataAdapterLeftMenu = new DataAdapterLeftMenu (this, left_menu_items_container);

					dataAdapterLeftMenu.render ();

					left_menu_scrollview = FindViewById<ScrollView> (Resource.Id.left_menu_scrollview);

					// Posting defers the scroll until after layout; an immediate ScrollTo would
					// run before the content has any height.
					left_menu_scrollview.Post (delegate {
						left_menu_scrollview.ScrollTo (0, Global.left_menu_scrollview_progress);
					});
				}
			}
		}

		/// <summary>
		/// Defines action for errors that could happen during remote execution. 
		/// Shows an alert and routes user to log in screen.
		/// </summary>
		protected virtual void DefineActionErrorHandler (){
			// Assigns the inherited error_action. A cancelled request returns silently; otherwise
			// the alert and the jump to login run on the UI thread, because the callback may
			// arrive from a background thread.
			error_action = (error_type, cancelation_token) => {
				
				if(cancelation_token != null && cancelation_token.IsCancellationRequested){
					return;
				}
				
				RunOnUiThread(() =>{				
					Global.Alert(this, Resources.GetString(Resource.String.network_error_title), Resources.GetString(Resource.String.authentification_failed));
					this.StartActivity (typeof(Activities.ActivityLogin));
				});
			};
		}
			
		protected override void OnResume ()
		{
			base.OnResume ();

			// The static drawer fields may still point at another activity's views, so
			// initialising again here makes them refer to this one.
			FlyOutMenuHelper.drawerIni (this);
			FlyOutMenuHelper.m_DrawerToggle.SyncState();

			Global.iniActionBar (this);

			if (FlyOutMenuHelper.m_Drawer.IsDrawerOpen(FlyOutMenuHelper.m_DrawerListCnt)){
				FlyOutMenuHelper.m_Drawer.CloseDrawer(FlyOutMenuHelper.m_DrawerListCnt);
			}
		}

		/// <summary>
		/// Any option item toggles the drawer, and the item is still passed on to the base handler.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if(FlyOutMenuHelper.m_Drawer.IsDrawerOpen(FlyOutMenuHelper.m_DrawerListCnt)){
				FlyOutMenuHelper.m_Drawer.CloseDrawer(FlyOutMenuHelper.m_DrawerListCnt);
			}
			else {
				FlyOutMenuHelper.m_Drawer.OpenDrawer(FlyOutMenuHelper.m_DrawerListCnt);
			}
			
			return base.OnOptionsItemSelected(item);
		}
	}
}
