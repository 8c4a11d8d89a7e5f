// Stands in for the Android support libraries (Xamarin.Android.Support.v4, v7.AppCompat) the app uses.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Views;

namespace Android.Support.V4.Widget
{
	// The first child is the content; the others are drawers, shown only while open.
	public class DrawerLayout : ViewGroup
	{
		readonly HashSet<View> open = new HashSet<View>();
		App.ActionBarDrawerToggle listener;
		public DrawerLayout(Context context) : base(context) { }
		/// <summary>
		/// Does nothing here, unlike the support library, which sets the shadow drawn beside an
		/// open drawer.
		/// </summary>
		public void SetDrawerShadow(int shadowDrawable, int gravity) { }
		public void SetDrawerListener(App.ActionBarDrawerToggle listener) { this.listener = listener; }
		public bool IsDrawerOpen(View drawer) { lock (open) return open.Contains(drawer); }

		/// <summary>
		/// Calls the listener at once and accepts any view. The support library animates the
		/// drawer, calls the listener once it settles, and throws for a view that is not a drawer.
		/// </summary>
		public void OpenDrawer(View drawer)
		{
			bool changed;
			lock (open) changed = open.Add(drawer);
			if (changed)
				listener?.OnDrawerOpened(drawer);
		}

		public void CloseDrawer(View drawer)
		{
			bool changed;
			lock (open) changed = open.Remove(drawer);
			if (changed)
				listener?.OnDrawerClosed(drawer);
		}

		internal void CloseAll()
		{
			View[] all;
			lock (open) all = open.ToArray();
			foreach (var d in all)
				CloseDrawer(d);
		}
	}
}

namespace Android.Support.V4.App
{
	public class ActionBarDrawerToggle : Java.Lang.Object
	{
		public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }
		public virtual void OnDrawerClosed(View drawerView) { }
		public virtual void OnDrawerOpened(View drawerView) { }
		public void SyncState() { }
	}

	public class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder SetContentTitle(string title) { n.title = title; return this; }
			public Builder SetContentText(string text) { n.text = text; return this; }
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetContentIntent(PendingIntent intent) { n.intent = intent.intent; return this; }
			public Notification Build() => n;
		}
	}
}

namespace Android.Support.V7.App
{
	public class ActionBar : Java.Lang.Object
	{
		internal bool up, home;
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { up = showHomeAsUp; }
		public void SetHomeButtonEnabled(bool enabled) { home = enabled; }
	}

	public class AppCompatActivity : Activity
	{
		/// <summary>
		/// This is never null here, while AppCompat gives null when the theme has no action bar.
		/// </summary>
		public ActionBar SupportActionBar { get; } = new ActionBar();
	}

	public class AlertDialog : Android.App.AlertDialog
	{
		AlertDialog(Context context) : base(context) { }

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			public Builder(Context context) { this.context = context; }
			public AlertDialog Create() => new AlertDialog(context);
		}
	}
}
