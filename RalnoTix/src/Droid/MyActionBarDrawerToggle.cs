/*
 * Keeps the base toggle's own open and close handling, then raises the matching event with the
 * drawer view, so a screen can react without subclassing.
 */
using Android.App;
using Android.Support.V4.Widget;
using Android.Views;

namespace RalnoTix.Droid
{
    /// <summary>
    /// Drawer toggle that also raises DrawerOpened and DrawerClosed.
    /// </summary>
    public class MyActionBarDrawerToggle : Android.Support.V4.App.ActionBarDrawerToggle
    {
        public event ActionBarDrawerChangedEventHandler DrawerOpened;
        public event ActionBarDrawerChangedEventHandler DrawerClosed;

        public MyActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, drawerImageRes, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public override void OnDrawerOpened(View drawerView)
        {
            // The base runs first, so the toggle's own handling is done before any handler runs.
            // With no subscriber, nothing is raised.
            base.OnDrawerOpened(drawerView);
            DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }
    }
}
