/*
 * Builds the drawer's item list from ConfigurationManager.Config, draws each row from a layout,
 * and on a tap maps the row's stored index back to an item key to choose the next screen. fillData
 * runs in the constructor, so Count and GetView always have a list. A tap closes the drawer
 * through FlyOutMenuHelper's static fields, then starts the chosen activity after a short delay,
 * using the activity's RegisterAsyncTask and RunOnUiThread. Logout also changes the shared
 * configuration in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using RalnoTix.Droid.Activities;
namespace RalnoTix.Droid
{
    /// <summary>
    /// Drawer list adapter. Its items reflect login state only at the time fillData runs.
    /// </summary>
    class DataAdapterFlyOutMenu : BaseAdapter
    {
        /// <summary>
        /// Replaced on each fillData call. Each entry's id equals its index here, which GetItemId
        /// and itemClickEvent rely on.
        /// </summary>
        private List<CustomData> customDataList;
        private ActivityBase activity;
        /// <summary>
        /// Set on every click. The deferred start reads a local copy, so a second click that
        /// reassigns this field does not change the screen already chosen.
        /// </summary>
        private Intent intent;

        public DataAdapterFlyOutMenu(ActivityBase activity)
        {
            this.activity = activity;
            // Filled here so the list is ready before the adapter is handed to a view.
            fillData();
        }

        /// <summary>
        /// Prijava is the only key used while logged out. OdjemnoMesto marks the grey header, which
        /// has no navigation.
        /// </summary>
        public enum FlyOutMenuItems
        {
            OdjemnoMesto,
            SpremembaOdjemnegaMesta,
            Storitve,
            Opozorila,
            Odjava,

            Prijava
        }

        private class CustomData
        {
            public long id { get; set; }

            public FlyOutMenuItems key { get; set; }
            

            public string name { get; set; }

           public int icon { get; set; }

            public bool grayStyle { get; set; }
        }

        /// <summary>
        /// Logged out, the list holds only login. Logged in, it holds an optional grey supply-point
        /// header, then change point, services, notifications and logout. ids equal list indexes,
        /// so logout is 4 with a supply point and 3 without.
        /// </summary>
        public void fillData()
        {
            customDataList = new List<CustomData>();

            // Incremented once per added item, so ids run 0, 1, 2 and so on with no gaps.
            int id = 0;

            if (!ConfigurationManager.Config.isAuthentificated)
            {
                customDataList.Add(new CustomData() { id = id++, key = FlyOutMenuItems.Prijava, name = activity.Resources.GetString(Resource.String.login), icon = Resource.Drawable.ic_prijava});
            }
            else
            {
                // The header is added only when a supply point is set. With one set, the logged-in
                // ids run 0 to 4; without, 0 to 3.
                if (ConfigurationManager.Config.SuplayPoint != null)
                    customDataList.Add(new CustomData() { id = id++, key = FlyOutMenuItems.OdjemnoMesto, name = activity.Resources.GetString(Resource.String.suplayPoint) + ": "+ConfigurationManager.Config.SuplayPoint, icon = Resource.Drawable.ic_prijava, grayStyle = true});
                
                customDataList.Add(new CustomData() { id = id++, key = FlyOutMenuItems.SpremembaOdjemnegaMesta, name = activity.Resources.GetString(Resource.String.suplayPoint), icon = Resource.Drawable.ic_odjemno_mesto});  

                customDataList.Add(new CustomData () { id = id++, key = FlyOutMenuItems.Storitve, name = activity.Resources.GetString (Resource.String.servicesList), icon = Resource.Drawable.ic_storitve });
                customDataList.Add(new CustomData() { id = id++, key = FlyOutMenuItems.Opozorila, name = activity.Resources.GetString(Resource.String.notifications), icon = Resource.Drawable.ic_opozorila});
                customDataList.Add(new CustomData() { id = id++, key = FlyOutMenuItems.Odjava, name = activity.Resources.GetString(Resource.String.logOff), icon = Resource.Drawable.ic_odjava});  
            }
        }

        /// <summary>
        /// 1 when logged out, 4 or 5 when logged in.
        /// </summary>
        public override int Count
        {
            get
            {
                return this.customDataList.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            // Returns the stored id, which equals the position.
            return this.customDataList[position].id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {            
            // A recycled row is reused as is, and only the fields set below are overwritten.
            View view = convertView ?? activity.LayoutInflater.Inflate(Resource.Layout.fly_out_menu_list_item, parent, false);

            TextView nameText = view.FindViewById<TextView>(Resource.Id.fly_out_menu_list_item_textView_name);
            nameText.Text = customDataList[position].name;

            // The hidden id text holds the list index, which itemClickEvent parses back.
            view.FindViewById<TextView>(Resource.Id.fly_out_menu_list_item_textView_id).Text = position.ToString();
            view.FindViewById<ImageView>(Resource.Id.fly_out_menu_list_item_imageView_icon).SetImageDrawable(activity.Resources.GetDrawable(customDataList[position].icon));


            // Only the supply-point header has grayStyle set, giving it smaller text and a light
            // grey background.
            if(customDataList[position].grayStyle){
				
                nameText.TextSize = 14;
                view.FindViewById<LinearLayout>(Resource.Id.fly_out_menu_list_item_linearLayout_main).SetBackgroundColor(activity.Resources.GetColor(Resource.Color.ultra_ultra_light_gray));
            }

            // convertView may be recycled, so the handler is removed before adding to keep exactly
            // one.
            view.Click -= itemClickEvent;
            view.Click += itemClickEvent;

            return view;
        }

        public void itemClickEvent(object sender, EventArgs e){

            View view = (View)sender;
            // Reads back the list index written in GetView and uses it as the index into
            // customDataList.
            int selectedItemId = Convert.ToInt32(view.FindViewById<TextView>(Resource.Id.fly_out_menu_list_item_textView_id).Text);

            LinearLayout linlay = view.FindViewById<LinearLayout>(Resource.Id.fly_out_menu_list_item_linearLayout_main);
            // Tints the tapped row light grey as feedback before the drawer closes.
            view.SetBackgroundColor(activity.Resources.GetColor(Resource.Color.ultra_ultra_light_gray));

            // Cleared first, so a tap with no matching case starts nothing instead of reusing the
            // last screen.
            intent = null;

            // The grey supply-point header has no case, so the intent stays null and the tap only
            // closes the drawer.
            switch (customDataList[selectedItemId].key)
            {
                case FlyOutMenuItems.Prijava:
                    this.intent = new Intent(activity, typeof(Activities.ActivityLogin));
                    // ClearTop closes the activities above an existing instance of the target
                    // instead of stacking another copy.
                    intent.SetFlags(ActivityFlags.ClearTop);
                    break;

                case FlyOutMenuItems.Odjava:
                    // Logout clears the auth flag, FedAuth and stored credentials, and unregisters
                    // notifications before returning home.
                    ProgressDialog progress = ProgressDialog.Show(activity, activity.Resources.GetString(Resource.String.logingOutMessageTitle), activity.Resources.GetString(Resource.String.logingOutMessageDescription), true);
                    // The dialog is dismissed at the end of this case, after unregistration, so it
                    // only covers those steps.
                    progress.SetCancelable(true);

                    // set configuration of account to logout state
                    ConfigurationManager.Config.isAuthentificated = false;
                    ConfigurationManager.Config.FedAuth = "";
                    ConfigurationManager.Config.Password = "";
                    ConfigurationManager.Config.UserName = "";

                    // Runs after the credentials are cleared, so notification unregistration
                    // happens in the logged-out state.
                    Global.NotificationUnresitration (activity);
                    progress.Dismiss();

                    this.intent = new Intent(activity, typeof(ActivityHome));
                    intent.SetFlags(ActivityFlags.ClearTop);
                    break;

                case FlyOutMenuItems.SpremembaOdjemnegaMesta:
                    this.intent = new Intent(activity, typeof(Activities.ActivitySuplayPoints));
                    intent.SetFlags(ActivityFlags.ClearTop);
                    break;

                case FlyOutMenuItems.Opozorila:
                    this.intent = new Intent(activity, typeof(Activities.ActivityNotifications));
                    intent.SetFlags(ActivityFlags.ClearTop);
                    break;

                case FlyOutMenuItems.Storitve:
                    this.intent = new Intent(activity, typeof(Activities.ActivityServices));
                    intent.SetFlags(ActivityFlags.ClearTop);
                    break;
            }

            // The drawer closes first, and the new screen starts after a 250 ms pause on a
            // background task, posted back to the UI thread.
            FlyOutMenuHelper.m_Drawer.CloseDrawer(FlyOutMenuHelper.m_DrawerListCnt);
            
            if(intent != null)
            {
                Intent next = intent;
                // The 250 ms sleep runs on the background task, so the UI thread stays free while
                // the drawer closes.
                this.activity.RegisterAsyncTask(delegate(System.Threading.CancellationTokenSource sd) {
                    System.Threading.Thread.Sleep(250);

                    // StartActivity is sent back to the UI thread, because this delegate runs on
                    // the background task.
                    this.activity.RunOnUiThread(delegate {
						this.activity.StartActivity(next);
                    });
                });
            }
        }
    }
}
