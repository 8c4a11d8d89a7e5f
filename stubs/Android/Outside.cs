// Stands in for the outside libraries PerpetualEngine.Storage, ModernHttpClient and PushSharp.Client (GCM on the device).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace PerpetualEngine.Storage
{
	public static class SimpleStorage
	{
		public static void SetContext(Context context) { }
	}
}

namespace ModernHttpClient
{
	// Counts the requests in flight, so the device can tell when the app has settled.
	public class NativeMessageHandler : HttpClientHandler
	{
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var gen = Host.Gen;
			Host.Http(gen, 1);
			try {
				return await base.SendAsync(request, cancellationToken);
			} finally {
				Host.Http(gen, -1);
			}
		}
	}
}

namespace PushSharp.Client
{
	// The registration id lives in the device's data folder, so a later run with the same folder keeps it.
	public static class PushClient
	{
		static string File => Path.Combine(Host.DataDir, "gcm_registration_id");
		public static void CheckDevice(Context context) { }
		public static void CheckManifest(Context context) { }

		public static void Register(Context context, params string[] senderIds)
		{
			if (GetRegistrationId(context) == "")
				System.IO.File.WriteAllText(File, "APA91b" + Guid.NewGuid().ToString("N"));
			PushHandlerServiceBase.Registered(GetRegistrationId(context), true);
		}

		public static string GetRegistrationId(Context context) => System.IO.File.Exists(File) ? System.IO.File.ReadAllText(File) : "";

		public static void UnRegister(Context context)
		{
			var id = GetRegistrationId(context);
			if (id == "")
				return;
			System.IO.File.Delete(File);
			PushHandlerServiceBase.Registered(id, false);
		}
	}

	public class PushHandlerBroadcastReceiverBase<TIntentService> : BroadcastReceiver where TIntentService : PushHandlerServiceBase { }

	public abstract class PushHandlerServiceBase : Service
	{
		public PushHandlerServiceBase(params string[] senderIds) { }
		protected abstract void OnMessage(Context context, Intent intent);
		protected abstract void OnRegistered(Context context, string registrationId);
		protected abstract void OnUnRegistered(Context context, string registrationId);
		protected abstract void OnError(Context context, string errorId);
		protected virtual bool OnRecoverableError(Context context, string errorId) => true;

		// GCM's side: hands the call to a new instance of the app's service, on the looper.
		static void Deliver(Action<PushHandlerServiceBase> call)
		{
			var receiver = Host.AppAssembly.GetTypes().First(t => t.BaseType?.IsGenericType == true && t.BaseType.GetGenericTypeDefinition() == typeof(PushHandlerBroadcastReceiverBase<>));
			Host.Post(() => call((PushHandlerServiceBase)Activator.CreateInstance(receiver.BaseType.GetGenericArguments()[0])));
		}

		internal static void Registered(string id, bool on) => Deliver(s => { if (on) s.OnRegistered(Host.App, id); else s.OnUnRegistered(Host.App, id); });

		internal static void Message(string type) =>
			Deliver(s => s.OnMessage(Host.App, new Intent("com.google.android.c2dm.intent.RECEIVE").PutExtra("notification_type", type)));
	}
}
