/*
 * Broadcast receiver for the c2dm receive and registration intents, typed on PushHandlerService,
 * whose constructor takes SENDER_IDS.
 */
using Android.Content;

namespace RalnoTix.Droid.Helpers
{
	/// <summary>
	/// Only senders that hold this permission can deliver to the receiver.
	/// </summary>
	[BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
	[IntentFilter(new string[] { "com.google.android.c2dm.intent.RECEIVE", "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new string[] { "@PACKAGE_NAME@" })]
	public class PushHandlerBroadcastReceiver : PushSharp.Client.PushHandlerBroadcastReceiverBase<PushHandlerService>
	{
		public static string[] SENDER_IDS = new string[] { "GCM_SENDER_ID_PLACEHOLDER" };
	}
}
