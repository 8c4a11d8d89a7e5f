/*
 * Handles push callbacks. An incoming message becomes a notification that reopens the app at
 * ActivitySplash; registration changes and errors are only logged.
 */
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Util;

namespace RalnoTix.Droid.Helpers
{
	[Service]
	public class PushHandlerService : PushSharp.Client.PushHandlerServiceBase
	{
		const string Tag = "PushHandlerService";

		public PushHandlerService() : base(PushHandlerBroadcastReceiver.SENDER_IDS) { }

		/// <summary>
		/// Stores the message's notification_type for ActivitySplash and posts a notification that
		/// opens the splash with the same type.
		/// </summary>
		protected override void OnMessage(Context context, Intent intent)
		{
			// Missing extras fall back to an empty type and a fixed default message text.
			string notification_type = intent.GetStringExtra("notification_type") ?? "";
			string message = intent.GetStringExtra("message") ?? "Prejeli ste novo obvestilo.";

			// Commit writes synchronously, so the type is stored before the notification can be
			// tapped.
			context.GetSharedPreferences(context.PackageName, FileCreationMode.Private).Edit().PutString("notification_type", notification_type).Commit();

			var open = new Intent(context, typeof(Activities.ActivitySplash));
			open.PutExtra("notification_type", notification_type);

			// UpdateCurrent with request code 0 lets a newer message replace the extras of the
			// pending intent left by an older one. Notification id 0 makes each message replace
			// the notification shown before it.
			var notification = new NotificationCompat.Builder(context)
				.SetContentTitle(context.Resources.GetString(Resource.String.app_name))
				.SetContentText(message)
				.SetSmallIcon(Resource.Drawable.ic_opozorila)
				.SetAutoCancel(true)
				.SetContentIntent(PendingIntent.GetActivity(context, 0, open, PendingIntentFlags.UpdateCurrent))
				.Build();
			((NotificationManager)context.GetSystemService(Context.NotificationService)).Notify(0, notification);
		}

		protected override void OnRegistered(Context context, string registrationId)
		{
			Log.Info(Tag, "Registered: " + registrationId);
		}

		protected override void OnUnRegistered(Context context, string registrationId)
		{
			Log.Info(Tag, "Unregistered: " + registrationId);
		}

		protected override void OnError(Context context, string errorId)
		{
			Log.Error(Tag, "Error: " + errorId);
		}

		protected override bool OnRecoverableError(Context context, string errorId)
		{
			Log.Info(Tag, "Recoverable error: " + errorId);
			// Logs the error, then leaves the retry decision to the base class.
			return base.OnRecoverableError(context, errorId);
		}
	}
}
