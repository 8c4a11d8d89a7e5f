/*
 * Drives the app on a simulated phone against a local service server to check the home tiles, both
 * menus, the supply point switch, the profile and settings screens, and the change-data and
 * change-password forms. Open and Submit are the shared steps, and what the server stored is read
 * while holding a lock on server.Data.
 */
using System.Text.RegularExpressions;
using Android.Views;
using Android.Widget;
using RalnoTix.Device;
using RalnoTix.Server;
using Xunit;
using static RalnoTix.Tests.SignInTests;

namespace RalnoTix.Tests
{
	public class AccountTests
	{
		const string Required = "Prosimo, izpolnite zahtevana polja.", Saved = "Podatki so shranjeni.";

		/// <summary>
		/// Taps the label and waits for the named activity to be on top. By default it then presses
		/// Back until home shows, at most four times, so a screen that never returns home cannot
		/// loop forever. With back false the test stays on the opened screen so it can tap inside
		/// it.
		/// </summary>
		static void Open(DeviceHost d, string tap, string screen, bool back = true)
		{
			d.Tap(tap);
			Assert.True(d.WaitFor(() => d.TopActivity == screen), tap + ": " + d.Screen());
			for (int i = 0; back && i < 4 && d.TopActivity != "ActivityHome"; i++)
				d.Back();
		}

		/// <summary>
		/// typed holds selector and text pairs, so an odd count runs past the array. Single throws
		/// unless exactly one dialog is shown. The last Back closes only the dialog, so the typed
		/// values stay in the fields for the next call.
		/// </summary>
		static void Submit(DeviceHost d, string message, params string[] typed)
		{
			for (int i = 0; i < typed.Length; i += 2)
				d.Type(typed[i], typed[i + 1]);
			d.Tap("#btn_submit");
			Assert.True(d.WaitFor(() => d.Dialogs.Count > 0), d.Screen());
			Assert.Equal(message, d.Dialogs.Single().Message);
			d.Back();
		}

		[Fact]
		public void ChosenSupplyPointNamesHomeAndAFourGroupLocksTheInvoicesTile()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, "4000789");
			Assert.Equal("Moj Gartaro - 4000789", d.Title);
			Assert.Equal("4POS", d.Static(Config, "CustomerPostingGroup"));
			// A point in the four-group locks only the invoices tile; the regex pins the lock
			// image right before that tile's label.
			Assert.Equal(1, Locks(d));
			Assert.Matches("#image_lock\\s+TextView #text_menu_item \"Računi\"", d.Screen());
			d.Tap("Računi");
			Assert.Equal("ActivityHome", d.TopActivity);
			d.Menu();
			Assert.True(d.ScreenHas("\"Odjemno mesto: 4000789\""));
			// Back stays off because the picker list is tapped next; picking a point returns to
			// home by itself, which the next Open waits for.
			Open(d, "Odjemno mesto", "ActivitySuplayPoints", false);
			Assert.True(d.WaitFor(() => d.ScreenHas("\"2000456\"")), d.Screen());
			Open(d, "2000456", "ActivityHome");
			Assert.Equal(("Moj Gartaro - 2000456", "ELE"), (d.Title, d.Static(Config, "CustomerPostingGroup")));
			Assert.Equal(0, Locks(d));
			Open(d, "Računi", "ActivityInvoices");
		}

		/// <summary>
		/// The first six tiles need a signed-in user, which the signed-out loop below relies on by
		/// index.
		/// </summary>
		static readonly (string Tile, string Screen)[] Tiles = {
			("Sporočanje stanja", "ActivitySendReadState"), ("Računi", "ActivityInvoices"), ("Poraba", "ActivityConsumption"),
			("Obvestila", "ActivityNews"), ("Profil", "ActivityUserProfile"), ("Nastavitve", "ActivitySettings"),
			("E-novice", "ActivityENews"), ("Kontakt", "ActivityContact"), ("O nas", "ActivityAboutUs") };

		[Fact]
		public void HomeTilesOpenTheirScreensAndSignedOutTheAccountTilesOpenLogin()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			Assert.DoesNotContain("#left_menu", d.Screen());
			// Signed out, the six account tiles land on login and the last three open directly.
			for (int i = 0; i < 9; i++)
				Open(d, Tiles[i].Tile, i < 6 ? "ActivityLogin" : Tiles[i].Screen);
			d.SignIn("1000123");
			foreach (var (tile, screen) in Tiles)
				Open(d, tile, screen);
		}

		[Fact]
		public void DrawerAndLargeLeftMenuOpenTheirScreensAndTheMenuKeepsItsScroll()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, large: true);
			var s = d.Screen();
			// The large layout shows five and four left-menu items plus one blank column; the
			// trailing newline stops ids that merely start with blank_column from counting.
			Assert.Equal((5, 4, 1), (Regex.Count(s, "#left_menu_ll_1"), Regex.Count(s, "#left_menu_ll_2"), Regex.Count(s, "#blank_column\n")));
			d.Menu();
			Assert.True(d.ScreenHas("\"Odjemno mesto: 1000123\""));
			Open(d, "Storitve", "ActivityServices", false);
			d.Menu();
			Open(d, "Opozorila", "ActivityNotifications", false);
			// Looks up the drawer's scroll view through reflection on app statics, afresh on each
			// call.
			ScrollView Menu() => ((View)d.Static("RalnoTix.Droid.FlyOutMenuHelper", "m_Drawer")).FindViewById<ScrollView>((int)d.Static("RalnoTix.Droid.Resource+Id", "left_menu_scrollview"));
			Menu().ScrollTo(0, 120);
			// Each item opens from the previous screen without going home, and the news tile is
			// tapped by its menu label; the final check shows the offset of 120 survived all nine
			// screens.
			foreach (var (item, screen) in Tiles)
				Open(d, item == "Obvestila" ? "Opozorila" : item, screen, false);
			Assert.Equal(120, Menu().ScrollY);
		}

		[Fact]
		public void UserProfileShowsTheCustomersData()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, "2000456", taps: "Profil");
			Assert.True(d.WaitFor(() => d.ScreenHas("\"Ana Novak\"")), d.Screen());
			// The quotes make each value match a whole text in the dump, not part of a longer one.
			foreach (var v in new[] { "2000456", "Trubarjeva cesta 5", "2000 Maribor", "041 123 456", "ana.novak@example.si", "3500", "62,00" })
				Assert.Contains("\"" + v + "\"", d.Screen());
		}

		[Fact]
		public void SettingsShowTheirTextAndOpenBothChangeScreens()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, taps: "Nastavitve");
			Assert.True(d.WaitFor(() => d.ScreenHas("#SettingsWebView: Uredite svoje podatke, geslo in obvestila.")), d.Screen());
			Open(d, "Sprememba podatkov", "ActivitySettingsChangeData", false);
			d.Back();
			Open(d, "Sprememba gesla", "ActivitySettingsChangePassword", false);
		}

		[Fact]
		public void ChangeDataIsFilledFromTheServerAndAnAgreedChangeIsKept()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, taps: new[] { "Nastavitve", "Sprememba podatkov" });
			Assert.True(d.WaitFor(() => d.ScreenHas("\"ana.novak@example.si\"")), d.Screen());
			foreach (var v in new[] { "#tf_telephone \"041 123 456\"", "#tf_energyestimatedper \"1800\"", "#tf_estimatedamount \"95,00\"", "\"Pošlji spremembe\" (disabled)" })
				Assert.Contains(v, d.Screen());
			d.Tap("splošnimi pogoji");
			// The terms link leaves the app as one VIEW intent to the server's link.
			Assert.Equal("android.intent.action.VIEW " + server.Data.TermsAndConditionsLink, d.Outside.Single());
			d.Tap("#GDPR_checkBox");
			Assert.DoesNotContain("(disabled)", d.Screen());
			Submit(d, Saved, "#tf_email", "ana@novi.si", "#tf_energyestimatedper", "2000", "#tf_additionalchange", "Nova peč");
			lock (server.Data) {
				var p = server.Point("1000123");
				// The default point 1000123 keeps the new e-mail, estimate and comment, while the
				// amount stays as loaded.
				Assert.Equal(("ana@novi.si", "2000", "95,00", "Nova peč"), (p.EMail, p.EstimatedYearConsumption, p.UMCAmount, p.Comment));
			}
		}

		[Fact]
		public void ChangeDataNeedsAnAtInTheEmailAndACommentForChangedAmounts()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, taps: new[] { "Nastavitve", "Sprememba podatkov" });
			Assert.True(d.WaitFor(() => d.ScreenHas("\"ana.novak@example.si\"")), d.Screen());
			d.Tap("#GDPR_checkBox");
			// Values carry over between calls: an e-mail without an at sign fails; estimate 2000
			// without a comment fails; estimate back at 1800 but amount 80,00 fails; amount back
			// at 95,00 saves.
			Submit(d, Required, "#tf_email", "ana.novi.si");
			Submit(d, Required, "#tf_email", "ana@novi.si", "#tf_energyestimatedper", "2000");
			Submit(d, Required, "#tf_energyestimatedper", "1800", "#tf_estimatedamount", "80,00");
			Submit(d, Saved, "#tf_estimatedamount", "95,00");
			lock (server.Data) {
				var p = server.Point("1000123");
				Assert.Equal(("ana@novi.si", "1800", "95,00"), (p.EMail, p.EstimatedYearConsumption, p.UMCAmount));
			}
		}

		[Fact]
		public void ChangePasswordChecksItsFieldsAndTheNextSignInNeedsTheNewOne()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, taps: new[] { "Nastavitve", "Sprememba gesla" });
			// Fields persist between calls: first only the old password is given, then new and
			// confirm differ, then the old one is wrong, and finally the right old one changes it
			// to Novo.456.
			Submit(d, "Vnesite staro in novo geslo.", "#tf_old_password", "Geslo.123");
			Submit(d, "Gesli se ne ujemata.", "#tf_new_password", "Novo.456", "#tf_confirm_new_password", "Novo.457");
			Submit(d, "Trenutno geslo ni pravilno.", "#tf_old_password", "Geslo", "#tf_confirm_new_password", "Novo.456");
			Submit(d, "Geslo je spremenjeno.", "#tf_old_password", "Geslo.123");
			d.Menu();
			d.Tap("Odjava");
			// Signed out, each of the six account tiles shows a lock.
			Assert.True(d.WaitFor(() => Locks(d) == 6), d.Screen());
			Open(d, "Profil", "ActivityLogin", false);
			Login(d, "Geslo.123", null);
			Assert.Equal(Refused, d.Dialogs.Single().Message);
			d.Back();
			Login(d, "Novo.456", "ActivityHome");
			d.Tap("Nastavitve");
			d.Tap("Sprememba gesla");
			// Dropping the server sessions makes the next request fail, so the form must show the
			// connection error and stay open with its submit button.
			server.ForgetSessions();
			Submit(d, "Povezava s strežnikom ni uspela. Poskusite znova.", "#tf_old_password", "Novo.456", "#tf_new_password", "Tretje.789", "#tf_confirm_new_password", "Tretje.789");
			Assert.Equal("ActivitySettingsChangePassword", d.TopActivity);
			Assert.Contains("Button #btn_submit", d.Screen());
		}
	}
}
