/*
 * Builds the left-side menu as a two-column grid of tappable tiles and turns a tap into navigation
 * to the matching activity. The constructor fills a fixed list of nine items, each with one slot
 * for signed-out users and another for signed-in users. render lays the tiles out in slot order
 * for the current sign-in state and writes each slot number into its tile, so itemClickEvent can
 * read it back. Touch handling dims the icon while pressed and fires the click on release. Items
 * not available while signed out show a lock and send the user to the login screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.App;
using RalnoTix.Droid;


namespace RalnoTix.Droid
{
	/// <summary>
	/// Needs the owning activity, to inflate views and start activities, and the container that
	/// render clears and refills.
	/// </summary>
	public class DataAdapterLeftMenu
	{
		private Activity activity = null;
		private LinearLayout cnt = null;
		private List<MenuItem> menuItems = null;

		public DataAdapterLeftMenu (Activity c, LinearLayout cnt)
		{
			this.activity = c;
			this.cnt = cnt;
			
			menuItems = new List<MenuItem> ();

			// Arguments are type, signed-out slot, signed-in slot, icon, locked icon, label, and
			// whether the item is usable while signed out. Signed out, the three public items take
			// slots 0-2; signed in, the six account items come first in slots 0-5 and the public
			// ones move to 6-8.
			menuItems.Add (new MenuItem(MenuItemType.E_novice, 0, 6, Resource.Drawable.ic_enews_drawer_off, Resource.Drawable.ic_enews_drawer_off, activity.Resources.GetString (Resource.String.e_news), true));
			menuItems.Add (new MenuItem(MenuItemType.Kontakt, 1, 7, Resource.Drawable.ic_kontakt_drawer_off, Resource.Drawable.ic_kontakt_drawer_off, activity.Resources.GetString (Resource.String.contact), true));
			menuItems.Add (new MenuItem(MenuItemType.O_nas, 2, 8, Resource.Drawable.ic_o_nas_drawer_off, Resource.Drawable.ic_o_nas_drawer_off, activity.Resources.GetString (Resource.String.about_us),	 true));
			menuItems.Add (new MenuItem(MenuItemType.Sporocanje, 		  3, 0, Resource.Drawable.ic_sporocjane_drawer, Resource.Drawable.ic_sporocjane_drawer_off, 	activity.Resources.GetString (Resource.String.submit_status), false));
			menuItems.Add (new MenuItem(MenuItemType.Racuni, 4, 1, Resource.Drawable.ic_racuni_drawer, Resource.Drawable.ic_racuni_drawer_off, activity.Resources.GetString (Resource.String.bills), false));
			menuItems.Add (new MenuItem(MenuItemType.Poraba, 5, 2, Resource.Drawable.ic_poraba_drawer, Resource.Drawable.ic_poraba_drawer_off, activity.Resources.GetString (Resource.String.consumption), false));
			menuItems.Add (new MenuItem(MenuItemType.Obvestila, 6, 3, Resource.Drawable.ic_obvestila_drawer, Resource.Drawable.ic_obvestila_drawer_off, activity.Resources.GetString (Resource.String.notifications), false));
			menuItems.Add (new MenuItem(MenuItemType.Profil, 7, 4, Resource.Drawable.ic_profil_drawer, Resource.Drawable.ic_profil_drawer_off, activity.Resources.GetString (Resource.String.user_profile), false));
			menuItems.Add (new MenuItem(MenuItemType.Nastavitve, 8, 5, Resource.Drawable.ic_nastavitve_drawer, Resource.Drawable.ic_nastavitve_drawer_off, activity.Resources.GetString (Resource.String.settings), false));
		}

		public void render(){
			cnt.RemoveAllViews ();
			List<View> viewList = new List<View> ();
			
			// position is the slot being filled; the loop only counts slots and looks up whichever
			// item owns that slot, not the item it is iterating.
			int position = 0;
			foreach (MenuItem item in menuItems) {

				MenuItem menuItem = null;
				
				if (!ConfigurationManager.Config.isAuthentificated) {
					menuItem = menuItems.Where (x => x.position_notloggedin == position).FirstOrDefault();
				} else {
					menuItem = menuItems.Where (x => x.position_loggedin == position).FirstOrDefault();
				}

				View view = LayoutInflater.From (activity).Inflate (Resource.Layout.drawer_list_item_new, null);
				view.FindViewById<ImageView> (Resource.Id.imageView_icon).SetImageDrawable (activity.Resources.GetDrawable (menuItem.drawableId));
				// This hidden text carries the slot number to itemClickEvent, which parses it back
				// with int.Parse.
				view.FindViewById<TextView> (Resource.Id.textView_id).Text = position.ToString ();

				if (menuItem != null) {
					if (!ConfigurationManager.Config.isAuthentificated) {
						// Signed-out users see account items with a lock badge and the grey icon;
						// a tap still reaches itemClickEvent, which sends them to login.
						if (!menuItem.loggedOutVisibility) {
							view.FindViewById<ImageView> (Resource.Id.imageView_lock).Visibility = ViewStates.Visible;
							view.FindViewById<ImageView> (Resource.Id.imageView_icon).Visibility = ViewStates.Visible;
							view.FindViewById<ImageView> (Resource.Id.imageView_icon).SetImageDrawable (activity.Resources.GetDrawable (menuItem.drawableId_off));
						}
					}

					view.FindViewById<TextView> (Resource.Id.textView_label).Text = menuItem.label;
				}
					
				// Removing before adding keeps a single subscription per view even if the handler
				// were attached again.
				view.Touch -= itemTouchEvent;
				view.Touch += itemTouchEvent;
					
				viewList.Add (view);

				position++;
			}

			int viewNum = 0;

			// Pre-inflated row; if there were no views at all, it would be added below as a row
			// holding only a blank column.
			View helper_cnt = LayoutInflater.From (activity).Inflate (Resource.Layout.left_menu_helper_ll, null);
			
			foreach (View view in viewList) {
				
				// Even indexes start a new row in the left column, and odd ones fill the right
				// column and commit the row; nine views give rows (0,1), (2,3), (4,5), (6,7) and a
				// half row holding 8.
				if(viewNum % 2 == 0){
					
					helper_cnt = LayoutInflater.From (activity).Inflate (Resource.Layout.left_menu_helper_ll, null);
					
					LinearLayout lay1 = helper_cnt.FindViewById<LinearLayout>(Resource.Id.left_menu_ll_1);
					lay1.AddView(view);
					
				}else{
					
					LinearLayout lay2 = helper_cnt.FindViewById<LinearLayout>(Resource.Id.left_menu_ll_2);
					lay2.AddView(view);
					
					cnt.AddView (helper_cnt);
					// Null marks that no row is pending, so the check below fires only for an odd
					// count.
					helper_cnt = null;
				}
				
				viewNum++;
			}
			
			// With an odd count the last row's right column is hidden, and a blank column plus
			// separator take its place so the tile keeps half width.
			if(helper_cnt != null){
				
				LinearLayout lay2 = helper_cnt.FindViewById<LinearLayout>(Resource.Id.left_menu_ll_2);
				lay2.Visibility = ViewStates.Gone;
				LinearLayout blankCol = helper_cnt.FindViewById<LinearLayout>(Resource.Id.blank_column);
				blankCol.Visibility = ViewStates.Visible;
				LinearLayout blankColSeparator = helper_cnt.FindViewById<LinearLayout>(Resource.Id.blank_column_separator);
				blankColSeparator.Visibility = ViewStates.Visible;
				
				cnt.AddView (helper_cnt);
			}
		}

		/// <summary>
		/// Down dims the icon to alpha 150; Cancel or Outside restores it without navigating; Up
		/// restores it and fires the click. Other actions, such as Move, change nothing.
		/// </summary>
		private void itemTouchEvent(object sender, View.TouchEventArgs e){
			var imageViewIcon = ((View)sender).FindViewById<ImageView>(Resource.Id.imageView_icon);
			
			switch (e.Event.Action){
				
				case MotionEventActions.Down:{
					imageViewIcon.SetAlpha(150);
				}
				break;
				
				case MotionEventActions.Cancel:
				case MotionEventActions.Outside:
				{
					imageViewIcon.SetAlpha(255);
				}
				break;
				
				case MotionEventActions.Up:{
					imageViewIcon.SetAlpha(255);
					
					itemClickEvent(sender);
				}
				break;
			}
		}

		private void itemClickEvent(object sender){
			
			// Identify clicked item 
			TextView txtViewId = ((RelativeLayout)sender).FindViewById<TextView> (Resource.Id.textView_id);
			// The cast requires the tile layout's root to be a RelativeLayout.
			int clickedPosition = int.Parse(txtViewId.Text);

			// Signed-out taps on account-only items open login instead of the target screen.
			if (!ConfigurationManager.Config.isAuthentificated && !menuItems [clickedPosition].loggedOutVisibility) {
				this.activity.StartActivity(typeof(Activities.ActivityLogin));
				return;
			}
			
			// Maps the slot back to an item type through the same slot field that render used for
			// the current sign-in state.
			MenuItemType itemType = menuItems.Where (item => ((ConfigurationManager.Config.isAuthentificated) ? (item.position_loggedin == clickedPosition) : (item.position_notloggedin == clickedPosition))).FirstOrDefault().type;

			// Saves the scroll offset so the next activity's left_menu_ini scrolls to the same
			// place.
			ScrollView sView = activity.FindViewById<ScrollView>(Resource.Id.left_menu_scrollview);
			if (sView != null && sView.Visibility == ViewStates.Visible)
				RalnoTix.Droid.Activities.Global.left_menu_scrollview_progress = sView.ScrollY;

			// Fallback target; every enum value handled below replaces it.
			var intent = new Intent(activity, typeof(ActivityHome));
			
			switch (itemType) {
				
				case MenuItemType.Kontakt:
					intent = new Intent(this.activity, typeof(ActivityContact));
				break;

				case MenuItemType.Racuni:
					intent = new Intent(this.activity, typeof(Activities.ActivityInvoices));
					break;

				case MenuItemType.Sporocanje:
					intent = new Intent(this.activity, typeof(Activities.ActivitySendReadState));
					break;
				case MenuItemType.E_novice:
					intent = new Intent(this.activity, typeof(ActivityENews));
					break;
				case MenuItemType.Profil:
					intent = new Intent(this.activity, typeof(ActivityUserProfile));
					break;

				case MenuItemType.Nastavitve:
					intent = new Intent(this.activity, typeof(ActivitySettings));
					break;
					
				case MenuItemType.Poraba:
					intent = new Intent(this.activity, typeof(ActivityConsumption));
				break;
					
				case MenuItemType.Obvestila:
					intent = new Intent(this.activity, typeof(Activities.ActivityNews));
					break;

				case MenuItemType.O_nas:
					intent = new Intent(this.activity, typeof(Activities.ActivityAboutUs));
					break;
			}
			
			// ClearTop closes the activities above an existing instance of the target in the task
			// instead of stacking a duplicate.
			intent.SetFlags (ActivityFlags.ClearTop);
			this.activity.StartActivity (intent);
		}

		public enum MenuItemType{
			E_novice,
			Kontakt,
			O_nas,
			Sporocanje,
			Racuni,
			Poraba,
			Obvestila,
			Profil,
			Nastavitve
		}

		/// <summary>
		/// Plain data record; within each sign-in state the slots run 0-8 and must stay unique,
		/// since lookups take the first match.
		/// </summary>
		public class MenuItem{
			public int position_notloggedin;
			public int position_loggedin;
			public int drawableId;
			public int drawableId_off;
			public MenuItemType type;
			public string label;
			public bool loggedOutVisibility;

			public MenuItem(MenuItemType type, int position_notloggedin, int position_loggedin, int drawableId, int drawableId_off, string label, bool loggedOutVisibility){
				this.drawableId = drawableId;
				this.drawableId_off = drawableId_off;
				this.label = label;
				this.loggedOutVisibility = loggedOutVisibility;
				this.position_notloggedin = position_notloggedin;
				this.position_loggedin = position_loggedin;
				this.type = type;
			}
		}
    }
}
