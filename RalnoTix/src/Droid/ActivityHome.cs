/*
 * Home screen showing a grid menu that DataAdapterIntroMenu builds from a map of item types to
 * locked flags. Only the bills entry can be locked, when the customer posting group starts with
 * '4'. OnResume rebuilds the grid, puts the supply point in the title and registers for
 * notifications again.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Views;
using RalnoTix.Droid.Activities;

namespace RalnoTix.Droid
{
    [Activity (Label = "@string/homeTitle", Theme = "@style/MyTheme")]	
    public class ActivityHome : ActivityBase
    {
        protected override void OnCreate (Bundle savedInstanceState)
        {
            this.OnCreate(savedInstanceState, Resource.Layout.main_menu_layout);

			// A null or empty posting group leaves locked false; "4..." locks Racuni, while "3..."
			// does not.
			bool locked = false;
			if(!string.IsNullOrEmpty(ConfigurationManager.Config.CustomerPostingGroup)){
				locked = ConfigurationManager.Config.CustomerPostingGroup[0] == '4';
			}
			
			// Dictionary.Add throws on a repeated key, so the entries are added once per instance
			// here and never in OnResume.
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.E_novice, false);
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.Kontakt, false);
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.O_nas, false);
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.Sporocanje, false);
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.Racuni, locked);
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.Poraba, false);
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.Obvestila, false);
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.Profil, false);
			itemLocked.Add (DataAdapterIntroMenu.MenuItemType.Nastavitve, false);
			
			
			GridView gv = this.FindViewById<GridView>(Resource.Id.gv);
			gv.Adapter = new DataAdapterIntroMenu (this, itemLocked);

			Global.notificationResitration (this);
        }

		protected override void OnResume ()
		{
			base.OnResume ();

			string suplayPoint = ConfigurationManager.Config.SuplayPoint;
			if (!string.IsNullOrEmpty (suplayPoint)) {
				Title = "Moj Gartaro - " + suplayPoint;
			}
			GridView gv = this.FindViewById<GridView>(Resource.Id.gv);
			// Reuses the same itemLocked map; OnResume also runs right after OnCreate, so on first
			// start the adapter is built twice.
			gv.Adapter = new DataAdapterIntroMenu (this, itemLocked);

			Global.notificationResitration (this);
		}
        
        Dictionary<DataAdapterIntroMenu.MenuItemType, bool> itemLocked = new Dictionary<DataAdapterIntroMenu.MenuItemType, bool>();
    }
}
