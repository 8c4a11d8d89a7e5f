/*
 * Builds the home menu grid, one cell for each of nine fixed entries, and opens the matching
 * screen when a cell is tapped. Each entry has two slot numbers, one for a logged-out user and one
 * for a logged-in user, so the grid order changes with
 * ConfigurationManager.Config.isAuthentificated. GetView finds the entry for a slot, inflates a
 * cell, and writes the slot number into a hidden text field. The touch handler dims the icon while
 * it is pressed and on release calls the click logic. That logic reads the slot back from the cell
 * and either opens login, does nothing for a locked entry, or starts that entry's activity.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Linq;
using System;
using Newtonsoft.Json;
using ModernHttpClient;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using RalnoTix.Droid.Activities;

namespace RalnoTix.Droid
{
	public class DataAdapterIntroMenu : BaseAdapter
	{
		/// <summary>
		/// The constructor uses every one of these nine values, so the itemLocked dictionary passed
		/// to it needs a key for each one.
		/// </summary>
		public enum MenuItemType { E_novice, Kontakt, O_nas, Sporocanje, Racuni, Poraba, Obvestila, Profil, Nastavitve };

		private Activity activity;
		/// <summary>
		/// Its list index always equals position_notloggedin, because the constructor adds entries
		/// in logged-out order 0 to 8.
		/// </summary>
		private List<MenuItem> menuItems;

		public class MenuItem
		{
			public int position_notloggedin;
			public int position_loggedin;
			public int drawableId;
			/// <summary>
			/// Shown in place of drawableId when the cell is drawn as unavailable. The first three
			/// entries use the same image for both.
			/// </summary>
			public int drawableId_off;
			public MenuItemType type;
			public string label;
			public bool loggedOutVisibility;
			public bool locked;

			public MenuItem(MenuItemType type, int position_notloggedin, int position_loggedin, int drawableId, int drawableId_off, string label, bool loggedOutVisibility, bool locked = false)
			{
				this.drawableId = drawableId;
				this.drawableId_off = drawableId_off;
				this.label = label;
				this.loggedOutVisibility = loggedOutVisibility;
				this.locked = locked;
				this.position_notloggedin = position_notloggedin;
				this.position_loggedin = position_loggedin;
				this.type = type;
			}
		}


		/// <summary>
		/// When logged out, the three public entries take slots 0-2 and the account entries take
		/// 3-8. When logged in, the account entries move to 0-5 and the public ones to 6-8. For
		/// example, slot 0 is E_novice when logged out and Sporocanje when logged in. Looking up a
		/// type missing from itemLocked throws KeyNotFoundException.
		/// </summary>
		public DataAdapterIntroMenu(Activity c, Dictionary<MenuItemType, bool> itemLocked)
		{
			this.activity = c;

			menuItems = new List<MenuItem>();
			menuItems.Add(new MenuItem(MenuItemType.E_novice, 0, 6, Resource.Drawable.ic_eraky, Resource.Drawable.ic_eraky, this.activity.Resources.GetString(Resource.String.home_menu_item_enews), true, itemLocked[MenuItemType.E_novice]));
			menuItems.Add(new MenuItem(MenuItemType.Kontakt, 1, 7, Resource.Drawable.ic_kontakt, Resource.Drawable.ic_kontakt, this.activity.Resources.GetString(Resource.String.home_menu_item_contact), true, itemLocked[MenuItemType.Kontakt]));
			menuItems.Add(new MenuItem(MenuItemType.O_nas, 2, 8, Resource.Drawable.ic_oNas, Resource.Drawable.ic_oNas, this.activity.Resources.GetString(Resource.String.home_menu_item_about), true, itemLocked[MenuItemType.O_nas]));

			menuItems.Add(new MenuItem(MenuItemType.Sporocanje, 3, 0, Resource.Drawable.ic_sporocilow, Resource.Drawable.ic_sporocilow_off, this.activity.Resources.GetString(Resource.String.home_menu_item_readstate), false, itemLocked[MenuItemType.Sporocanje]));
			menuItems.Add(new MenuItem(MenuItemType.Racuni, 4, 1, Resource.Drawable.ic_racuni, Resource.Drawable.ic_racuni_off, this.activity.Resources.GetString(Resource.String.home_menu_item_invoices), false,itemLocked[MenuItemType.Racuni]));
			menuItems.Add(new MenuItem(MenuItemType.Poraba, 5, 2, Resource.Drawable.ic_poraba, Resource.Drawable.ic_poraba_off, this.activity.Resources.GetString(Resource.String.home_menu_item_consumption), false,itemLocked[MenuItemType.Poraba]));
			menuItems.Add(new MenuItem(MenuItemType.Obvestila, 6, 3, Resource.Drawable.ic_alarm, Resource.Drawable.ic_alarm_off, this.activity.Resources.GetString(Resource.String.home_menu_item_notices), false,itemLocked[MenuItemType.Obvestila]));
			menuItems.Add(new MenuItem(MenuItemType.Profil, 7, 4, Resource.Drawable.ic_profil, Resource.Drawable.ic_profil_off, this.activity.Resources.GetString(Resource.String.home_menu_item_profile), false,itemLocked[MenuItemType.Profil]));
			menuItems.Add(new MenuItem(MenuItemType.Nastavitve, 8, 5, Resource.Drawable.ic_nastavitve, Resource.Drawable.ic_nastavitve_off, this.activity.Resources.GetString(Resource.String.home_menu_item_settings), false,itemLocked[MenuItemType.Nastavitve]));
		}



		public override int Count
		{
			get { return menuItems.Count; }
		}

		/// <summary>
		/// Items are not exposed through GetItem or GetItemId. GetView and the click logic look up
		/// entries by slot themselves.
		/// </summary>
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return 0;
		}

		/// <summary>
		/// The entry is chosen by the slot number for the current login state, not by list index.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			MenuItem menuItem = null;
			if (ConfigurationManager.Config.isAuthentificated)
			{
				menuItem = menuItems.Where(item => item.position_loggedin == position).FirstOrDefault();
			}
			else
			{
				menuItem = menuItems.Where(item => item.position_notloggedin == position).FirstOrDefault();
			}


			View gridView = LayoutInflater.From(activity).Inflate(Resource.Layout.template_menu_item, null);
			gridView.FindViewById<ImageView>(Resource.Id.image_menu_item).SetImageDrawable(activity.Resources.GetDrawable(menuItem.drawableId));
			// The slot is kept as text in the cell so that gridItemClickEvent can find the entry
			// again from the tapped view alone.
			gridView.FindViewById<TextView>(Resource.Id.menu_item_position).Text = position.ToString();

			if (menuItem != null)
			{
				// An entry is greyed out with a lock icon and its off image when it is locked, or
				// when the user is logged out and the entry is account-only.
				if ((!ConfigurationManager.Config.isAuthentificated && !menuItem.loggedOutVisibility) || menuItem.locked)
				{
					gridView.FindViewById<ImageView>(Resource.Id.image_lock).Visibility = ViewStates.Visible;
					gridView.FindViewById<ImageView>(Resource.Id.image_menu_item).Visibility = ViewStates.Visible;
					gridView.FindViewById<ImageView>(Resource.Id.image_menu_item).SetImageDrawable(activity.Resources.GetDrawable(menuItem.drawableId_off));
				}
				gridView.FindViewById<TextView>(Resource.Id.text_menu_item).Text = menuItem.label;
			}
			// Removing the handler before adding it means this view holds at most one subscription
			// to gridItemTouchEvent.
			gridView.Touch -= gridItemTouchEvent;
			gridView.Touch += gridItemTouchEvent;
			return gridView;
		}


		private void gridItemTouchEvent(object sender, View.TouchEventArgs e)
		{
			ImageView image = ((View)sender).FindViewById<ImageView>(Resource.Id.image_menu_item);

			// An alpha of 150 dims the icon while the finger is down. Up, Cancel and Outside all
			// restore full opacity, but only Up counts as a tap.
			switch (e.Event.Action)
			{
				case MotionEventActions.Down:
					image.SetAlpha(150);
					break;
				case MotionEventActions.Cancel:
					image.SetAlpha(255);
					break;

				case MotionEventActions.Up:
					image.SetAlpha(255);
					gridItemClickEvent(sender);
					break;
				case MotionEventActions.Outside:
					image.SetAlpha(255);
					break;
			}
		}

		private void gridItemClickEvent(object sender)
		{
			// The cast requires the root of template_menu_item to be a RelativeLayout.
			RelativeLayout view = (RelativeLayout)sender;
			TextView itemPosition = view.FindViewById<TextView>(Resource.Id.menu_item_position);
			int position = int.Parse(itemPosition.Text);

			// Indexing menuItems by slot is correct here because the user is logged out, and list
			// index equals position_notloggedin. A logged-out tap on an account-only entry goes to
			// the login screen instead.
			if ((!ConfigurationManager.Config.isAuthentificated && !menuItems[position].loggedOutVisibility))
			{
				activity.StartActivity(typeof(ActivityLogin));
				return;
			}

			// Lock and type use the same slot lookup as GetView, so a tap acts on the entry that
			// was drawn in that cell.
			bool locked = menuItems.Where(item => ConfigurationManager.Config.isAuthentificated ? item.position_loggedin == position : item.position_notloggedin == position).FirstOrDefault().locked;											

			if (locked)
			{
				return;
			}

			MenuItemType type = menuItems.Where(item => ConfigurationManager.Config.isAuthentificated ? item.position_loggedin == position : item.position_notloggedin == position).FirstOrDefault().type;

			// This ActivityHome intent is replaced in the switch below for each of the nine types.
			Intent nextActivity = new Intent(activity, typeof(ActivityHome));

			switch (type)
			{
				case MenuItemType.Kontakt:
					nextActivity = new Intent(activity, typeof(ActivityContact));
					break;
				case MenuItemType.Racuni:
					nextActivity = new Intent(activity, typeof(ActivityInvoices));
					break;
				case MenuItemType.Sporocanje:
					nextActivity = new Intent(activity, typeof(ActivitySendReadState));
					break;
				case MenuItemType.E_novice:
					nextActivity = new Intent(activity, typeof(ActivityENews));
					break;
				case MenuItemType.Profil:
					nextActivity = new Intent(activity, typeof(ActivityUserProfile));
					break;
				case MenuItemType.Nastavitve:
					nextActivity = new Intent(activity, typeof(ActivitySettings));
					break;
				case MenuItemType.Poraba:
					nextActivity = new Intent(activity, typeof(ActivityConsumption));
					break;
				case MenuItemType.Obvestila:
					nextActivity = new Intent(activity, typeof(ActivityNews));
					break;
				case MenuItemType.O_nas:
					nextActivity = new Intent(activity, typeof(ActivityAboutUs));
					break;
			}
			// ClearTop finishes any activities above the target if it is already in the task, so
			// repeated menu taps do not stack copies of a screen.
			nextActivity.SetFlags(ActivityFlags.ClearTop);
			activity.StartActivity(nextActivity);
		}
	}
}
