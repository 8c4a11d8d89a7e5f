// Helpers shared by the tests: a device against a server of the test's own, driven as a user would.
using System.Reflection;
using RalnoTix.Device;
using RalnoTix.Server;
using Xunit;
using static RalnoTix.DataModel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalnoTix.Tests
{
	public static class Phone
	{
		public static DeviceHost Boot(ServiceServer server, string data = null, bool large = false, string push = null)
		{
			var d = DeviceHost.Boot(new DeviceOptions { ServiceUrl = server.Url, DataDir = data, Large = large, PushType = push });
			if (push == null)
				Assert.True(d.WaitFor(() => d.TopActivity == "ActivityHome"), d.Screen());
			return d;
		}

		/// <summary>Boots, signs in with the supply point and taps through to a screen.</summary>
		public static DeviceHost SignedIn(ServiceServer server, string supplyPoint = "1000123", bool large = false, params string[] taps)
		{
			var d = Boot(server, large: large);
			d.SignIn(supplyPoint);
			foreach (var t in taps)
				d.Tap(t);
			return d;
		}

		/// <summary>The seed user's supply point on the server.</summary>
		public static SupplyPoint Point(this ServiceServer server, string no) => server.Data.Users.Single(u => u.UserName == "ana").SupplyPoints.Single(s => s.CustomerNo == no);

		/// <summary>Signs in from the login screen (opened by a locked tile) and picks the supply point.</summary>
		public static void SignIn(this DeviceHost d, string supplyPoint, bool remember = false, string password = "Geslo.123")
		{
			d.Tap("Profil");
			Assert.Equal("ActivityLogin", d.TopActivity);
			d.Type("#tf_username", "ana");
			d.Type("#tf_password", password);
			if (remember)
				d.Tap("#cb_remember_me");
			d.Tap("#btn_login");
			Assert.True(d.WaitFor(() => d.TopActivity == "ActivitySuplayPoints" && d.ScreenHas(supplyPoint)), d.Screen());
			d.Tap(supplyPoint);
			Assert.True(d.WaitFor(() => d.TopActivity == "ActivityHome"), d.Screen());
		}

		/// <summary>Waits for the alert, checks it and closes it.</summary>
		public static void Shows(this DeviceHost d, string title, string message)
		{
			Assert.True(d.WaitFor(() => d.Dialogs.Count > 0), d.Screen());
			Assert.Equal((title, message), d.Dialogs.Single());
			d.Back();
		}

		/// <summary>A static of the app as the device loaded it, e.g. ("RalnoTix.Droid.Activities.Global", "chartHtml").</summary>
		public static object Static(this DeviceHost d, string type, string member)
		{
			var t = d.App.GetType(type, true);
			return t.GetField(member)?.GetValue(null) ?? t.GetProperty(member).GetValue(null);
		}

		public static string Temp() => Directory.CreateTempSubdirectory("ralnotix-test-").FullName;
	}
}
