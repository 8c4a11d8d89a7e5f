// Stands in for Mono.Android's Android.App: application, activities, services, dialogs and notifications.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	public class Application : ContextWrapper
	{
		public Application(IntPtr javaReference, JniHandleOwnership transfer) { Host.App = this; }
		/// <summary>
		/// Empty and not virtual, unlike Android, where Application.OnCreate can be overridden and
		/// the system calls it when the app starts.
		/// </summary>
		public void OnCreate() { }
	}

	public abstract class Service : ContextWrapper { }

	public class Activity : ContextWrapper
	{
		internal bool resumed;
		readonly ViewGroup content;

		public Activity()
		{
			content = new ViewGroup(this);
			Window = new Window(content);
		}

		public Intent Intent { get; set; }
		public string Title { get; set; }
		public Window Window { get; }
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnDestroy() { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public void SetContentView(int layoutResID)
		{
			content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, content);
		}

		public View FindViewById(int id) => content.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => content.FindViewById<T>(id);
		public void Finish() => Host.Finish(this);

		public void RunOnUiThread(Action action)
		{
			// An activity from an earlier boot drops the action here, while Android runs it at
			// once on the UI thread or posts it there.
			if (gen == Host.Gen)
				Host.Run(action);
		}
	}

	// Shown dialogs are the device's list until dismissed; they go with their activity.
	public class Dialog : Java.Lang.Object
	{
		internal readonly Activity owner;
		internal string title, message;
		internal bool cancelable = true, outside;
		public Dialog(Context context) { owner = (Activity)context; }
		public void SetTitle(string title) { this.title = title; }
		public void SetCancelable(bool flag) { cancelable = flag; }
		public void SetCanceledOnTouchOutside(bool cancel) { outside = cancel; }
		public void Show() => Host.Show(this, true);
		public void Dismiss() => Host.Show(this, false);
	}

	public class AlertDialog : Dialog
	{
		protected AlertDialog(Context context) : base(context) { }
		public void SetMessage(string message) { this.message = message; }
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }

		/// <summary>
		/// The indeterminate argument is ignored; the dialog only records its title and message.
		/// </summary>
		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
		{
			var d = new ProgressDialog(context);
			d.SetTitle(title);
			d.SetMessage(message);
			d.Show();
			return d;
		}
	}

	public class Notification : Java.Lang.Object
	{
		internal string title, text;
		internal Intent intent;
		internal int id;
	}

	public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

	public class PendingIntent : Java.Lang.Object
	{
		internal Intent intent;
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { intent = intent };
	}

	// Posted notifications stay with the device until opened.
	public class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification)
		{
			notification.id = id;
			lock (Host.gate) {
				Host.Notifications.RemoveAll(n => n.id == id);
				Host.Notifications.Add(notification);
			}
			Host.Touch();
		}
	}
}
