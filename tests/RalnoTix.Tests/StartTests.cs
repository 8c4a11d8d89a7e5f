/*
 * Boots signed out and checks the home title, the nine tiles and the six lock icons. It then
 * checks that a locked tile opens login, and that the drawer opens and closes over it.
 */
using RalnoTix.Server;
using Xunit;

namespace RalnoTix.Tests
{
	public class StartTests
	{
		[Fact]
		public void SplashLeadsHomeWithNineTilesAndTheAccountTilesLocked()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			var screen = d.Screen();
			Assert.Equal("Moj Gartaro", d.Title);
			foreach (var tile in new[] { "E-novice", "Kontakt", "O nas", "Sporočanje stanja", "Računi", "Poraba", "Obvestila", "Profil", "Nastavitve" })
				Assert.Contains("\"" + tile + "\"", screen);
			Assert.Equal(6, SignInTests.Locks(d));

			d.Tap("Računi");
			Assert.Equal("ActivityLogin", d.TopActivity);
			d.Menu();
			Assert.Contains("drawer:", d.Screen());
			Assert.Contains("\"Prijava\"", d.Screen());
			d.Back();
			Assert.DoesNotContain("drawer:", d.Screen());
			Assert.Equal("ActivityLogin", d.TopActivity);
		}
	}
}
