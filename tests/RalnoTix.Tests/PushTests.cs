/*
 * Drives a booted device against a test server to check push support. Signing in stores a device
 * token, which the server subscribes with the list {0}, and sign-out clears the client's
 * registration id. The three notification switches mirror and update the server's subscription
 * list, and a change that is refused or fails offline flips the switch back. A device booted with
 * a push type shows the notification and, once it is opened, lands signed in on the matching
 * screen. Token waits for the app's token, Switches reads the toggles from the screen dump, and
 * OpenSettings reaches the settings through the drawer.
 */
using System.Text.RegularExpressions;
using PushSharp.Client;
using RalnoTix.Device;
using RalnoTix.Server;
using Xunit;

namespace RalnoTix.Tests
{
	public class PushTests
	{
		/// <summary>
		/// The token is only set some time after sign-in, so this polls until the static is
		/// non-empty (failing with the screen dump) and then reads it.
		/// </summary>
		static string Token(DeviceHost d)
		{
			Assert.True(d.WaitFor(() => (string)d.Static("RalnoTix.ConfigurationManager+Config", "DeviceToken") != ""), d.Screen());
			return (string)d.Static("RalnoTix.ConfigurationManager+Config", "DeviceToken");
		}

		// News, readings, invoices: "x" on, "-" off.
		static string Switches(DeviceHost d) => string.Concat(Regex.Matches(d.Screen(), "_ToggleButton \"[^\"]*\" \\[(.)\\]").Select(m => m.Groups[1].Value == "x" ? "x" : "-"));

		/// <summary>
		/// It also asserts that no alert is showing, so a leftover error dialog fails the test
		/// here.
		/// </summary>
		static void OpenSettings(DeviceHost d)
		{
			d.Menu();
			d.Tap("Opozorila");
			Assert.Equal("ActivityNotifications", d.TopActivity);
			Assert.Empty(d.Dialogs);
		}

		[Fact]
		public void SignedInHomeRegistersTheDeviceWithTheServerAndSignOutUnregistersIt()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			// Before sign-in the push client reports an empty registration id.
			Assert.Equal("", PushClient.GetRegistrationId(null));
			d.SignIn("1000123");
			var token = Token(d);
			Assert.Equal(PushClient.GetRegistrationId(null), token);
			// Server data is read under its lock, as elsewhere; a fresh subscription holds only 0.
			lock (server.Data) Assert.Equal(new[] { 0 }, server.Data.PushSubscriptions[token]);
			d.Menu();
			d.Tap("Odjava");
			Assert.Equal("", PushClient.GetRegistrationId(null));
		}

		[Fact]
		public void SwitchesStartFromTheServerAndEachChangeIsKeptAcrossAReopen()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.SignIn("1000123");
			var token = Token(d);
			// Adding 2 on the server makes the middle switch start on ("-x-"). Turning news on
			// then appends 1 ("0 2 1"), and turning it off removes it again ("0 2").
			lock (server.Data) server.Data.PushSubscriptions[token].Add(2);
			OpenSettings(d);
			Assert.Equal("-x-", Switches(d));
			foreach (var (news, kept) in new[] { ("x", "0 2 1"), ("-", "0 2") })
			{
				d.Tap("#notification_news_ToggleButton");
				Assert.Empty(d.Dialogs);
				lock (server.Data) Assert.Equal(kept, string.Join(" ", server.Data.PushSubscriptions[token]));
				OpenSettings(d);
				Assert.Equal(news + "x-", Switches(d));
			}
		}

		[Fact]
		public void ASwitchChangeTheServerRefusesFlipsBack()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.SignIn("1000123");
			Token(d);
			OpenSettings(d);
			lock (server.Data) server.Data.PushSubscriptions.Clear(); // the server has lost the device: it refuses to subscribe it
			d.Tap("#notification_news_ToggleButton");
			// The refused subscribe leaves the news switch off and shows no alert.
			Assert.Equal("---", Switches(d));
			Assert.Empty(d.Dialogs);
			lock (server.Data) Assert.Empty(server.Data.PushSubscriptions);
			server.Dispose(); // offline: the change fails and flips back once
			// With the server gone, the invoice switch change fails and is expected to end off,
			// still without an alert.
			d.Tap("#notification_Invoce_ToggleButton");
			Assert.Equal("---", Switches(d));
			Assert.Empty(d.Dialogs);
		}

		[Fact]
		public void APushMessageIsShownAndItsNotificationSignsInAndOpensItsScreen()
		{
			using var server = ServiceServer.Start();
			var data = Phone.Temp();
			// Remember me keeps the credentials in the shared data directory, so later boots can
			// sign in from a notification.
			using (var first = Phone.Boot(server, data))
				first.SignIn("1000123", remember: true);
			// Each push type is paired with the screen its notification should open.
			foreach (var (type, screen) in new[] { ("3", "ActivityNews"), ("1", "ActivityInvoices"), ("2", "ActivitySendReadState") })
			{
				using var d = Phone.Boot(server, data, push: type);
				Assert.True(d.WaitFor(() => d.ScreenHas("notification: Moj Gartaro: Prejeli ste novo obvestilo.")), d.Screen());
				// Phone.Boot skips the home wait for push boots, and no activity is on top until
				// the notification is opened.
				Assert.Null(d.TopActivity);
				d.OpenNotification();
				Assert.True(d.WaitFor(() => d.TopActivity == screen), d.Screen());
				Assert.True((bool)d.Static("RalnoTix.ConfigurationManager+Config", "isAuthentificated"));
			}
		}
	}
}
