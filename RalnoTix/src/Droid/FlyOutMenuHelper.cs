/*
 * Holds the navigation drawer's views and toggle in static fields shared by every ActivityBase.
 * drawerIni looks these views up in the given activity and attaches the fly-out list adapter, a
 * click handler, the shadow and the toggle; callers then call SyncState on m_DrawerToggle. Because
 * the fields are static, they refer to whichever activity called drawerIni last, so ActivityBase
 * calls it again on resume.
 */
using System;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Widget;

namespace RalnoTix.Droid
{
    class FlyOutMenuHelper
    {
        public static DrawerLayout m_Drawer;
        public static LinearLayout m_DrawerListCnt;
        public static ListView m_DrawerList;
        public static MyActionBarDrawerToggle m_DrawerToggle;
        public static string m_DrawerTitle;
        public static string m_Title;

        /// <summary>
        /// The activity's layout must already be set and contain the Drawer, drawer_list_cnt and
        /// menuListView ids, or these lookups return null and the calls below fail.
        /// </summary>
        public static void drawerIni(ActivityBase context)
        {
            //Chooses menu list for fly-out menu
            m_Drawer = context.FindViewById<DrawerLayout>(Resource.Id.Drawer);
            m_DrawerListCnt = context.FindViewById<LinearLayout>(Resource.Id.drawer_list_cnt);
            m_DrawerList = context.FindViewById<ListView>(Resource.Id.menuListView);
            DataAdapterFlyOutMenu menuDataAdapter = new DataAdapterFlyOutMenu(context);
            m_DrawerList.Adapter = menuDataAdapter;

            m_DrawerList.ItemClick += (sender, args) => ListItemClicked (args.Position, context);

            m_Drawer.SetDrawerShadow (Resource.Drawable.leftDrawerShadow, (int) Android.Views.GravityFlags.Start);

            /* get drawer toggle object, making sure to pass in the appropriate resources */
            m_DrawerToggle = new MyActionBarDrawerToggle (context, m_Drawer,
                Resource.Drawable.ic_drawer_light, //nav menu toggle icon
                Resource.String.open_drawer, /* "open drawer" description */
                Resource.String.close_drawer /* "close drawer" description */);

            m_DrawerToggle.DrawerClosed += (o, args) => {
            };

            m_DrawerToggle.DrawerOpened += (o, args) => {
            };

            // Routes the drawer's open, close and slide events to the toggle, so the action-bar
            // icon follows the drawer.
            m_Drawer.SetDrawerListener (m_DrawerToggle);
        }

        /// <summary>
        /// Rows 0 and 1 both open the home screen and row 2 opens login; any other row does nothing
        /// and leaves the drawer open.
        /// </summary>
        private static void ListItemClicked (int position, AppCompatActivity context)
        {
            switch (position)
            {
                case 0:
                    context.StartActivity (typeof(ActivityHome));
                    m_Drawer.CloseDrawer (m_DrawerListCnt);
                    break;
                case 1:
                    context.StartActivity (typeof(ActivityHome));
                    m_Drawer.CloseDrawer (m_DrawerListCnt);
                    break;
                case 2:
                    context.StartActivity (typeof(Activities.ActivityLogin));
                    m_Drawer.CloseDrawer (m_DrawerListCnt);
                    break;
            }
        }
    }
}
