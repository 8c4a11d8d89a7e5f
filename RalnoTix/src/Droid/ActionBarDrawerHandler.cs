/*
 * Defines the handler signature for action bar drawer change events.
 */
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Support.V7.App;

namespace RalnoTix.Droid
{
    public delegate void ActionBarDrawerChangedEventHandler(object s,ActionBarDrawerEventArgs e);
}
