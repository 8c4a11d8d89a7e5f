/*
 * Covers the sign-in paths. The drawer login refuses a wrong password and does not keep the right
 * one. Remember me keeps the password out of config.json in plain text and lets later boots sign
 * in until logout. An expired session alerts and leads back through login to home. Locks counts
 * the lock icons in the screen dump, and Login fills and submits the form; both, with Config and
 * Refused, are used by other test classes.
 */
using RalnoTix.Device;
using RalnoTix.Server;
using Xunit;

namespace RalnoTix.Tests
{
	public class SignInTests
	{
		internal const string Config = "RalnoTix.ConfigurationManager+Config", Refused = "Prijava ni uspela. Preverite uporabniško ime in geslo.";

		internal static int Locks(DeviceHost d) => d.Screen().Split("#image_lock").Length - 1;

		internal static void Login(DeviceHost d, string password, string screen)
		{
			d.Type("#tf_username", "ana");
			d.Type("#tf_password", password);
			d.Tap("#btn_login");
			// A null screen means the caller expects an alert rather than a new activity.
			Assert.True(d.WaitFor(() => screen == null ? d.Dialogs.Count > 0 : d.TopActivity == screen), d.Screen());
		}

		[Fact]
		public void DrawerLoginRefusesAWrongPasswordAndAcceptsTheRightOneWithoutKeepingIt()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.Menu();
			d.Tap("Prijava");
			Assert.True(d.WaitFor(() => d.TopActivity == "ActivityLogin"), d.Screen());
			Login(d, "Geslo", null);
			Assert.Equal(("Napaka", Refused), d.Dialogs.Single());
			d.Back();
			Login(d, "Geslo.123", "ActivitySuplayPoints");
			Assert.True(d.WaitFor(() => d.ScreenHas("\"1000123\"")), d.Screen());
			d.Tap("1000123");
			Assert.True(d.WaitFor(() => d.TopActivity == "ActivityHome"), d.Screen());
			Assert.Equal(0, Locks(d));
			// Without remember me the password static is empty after sign-in.
			Assert.Equal("", d.Static(Config, "Password"));
		}

		[Fact]
		public void RememberMeKeepsThePasswordEncryptedAndTheSplashSignsInUntilLogout()
		{
			using var server = ServiceServer.Start();
			var data = Phone.Temp();
			using (var d = Phone.Boot(server, data)) {
				d.SignIn("2000456", remember: true);
				// The stored config must not hold the plain password, while the in-memory static
				// still does.
				Assert.DoesNotContain("Geslo.123", File.ReadAllText(Path.Combine(data, "config.json")));
				Assert.Equal("Geslo.123", d.Static(Config, "Password"));
				// A gas supply-point info is set through reflection before the device closes, so
				// the next boot shows whether it was persisted.
				var info = Activator.CreateInstance(d.App.GetType("RalnoTix.Models.SupplayPointInfo"));
				info.GetType().GetProperty("IsGasSupplayPoint").SetValue(info, true);
				d.App.GetType(Config).GetProperty("SuplayPointInfo").SetValue(null, info);
			}
			using (var d = Phone.Boot(server, data)) {
				var kept = d.Static(Config, "SuplayPointInfo");
				Assert.True((bool)kept.GetType().GetProperty("IsGasSupplayPoint").GetValue(kept));
				// The splash signs in on its own, so the title carries the supply point and no
				// tile is locked.
				Assert.Equal("Moj Gartaro - 2000456", d.Title);
				Assert.Equal(0, Locks(d));
				d.Menu();
				d.Tap("Odjava");
				// Logout locks the six account tiles again, and the third boot stays signed out.
				Assert.True(d.WaitFor(() => Locks(d) == 6), d.Screen());
				Assert.Equal(false, d.Static(Config, "isAuthentificated"));
			}
			using (var d = Phone.Boot(server, data))
				Assert.Equal(6, Locks(d));
		}

		[Fact]
		public void ExpiredSessionAlertsAndLeadsToLoginWhichReturnsHome()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.SignIn("1000123");
			// Dropping the server's sessions makes the next authenticated request fail as expired.
			server.ForgetSessions();
			d.Tap("Profil");
			Assert.True(d.WaitFor(() => d.TopActivity == "ActivityLogin" && d.Dialogs.Count > 0), d.Screen());
			Assert.Equal(("Napaka povezave", Refused), d.Dialogs.Single());
			d.Back();
			Login(d, "Geslo.123", "ActivityHome");
			Assert.Equal("Moj Gartaro - 1000123", d.Title);
		}
	}
}
