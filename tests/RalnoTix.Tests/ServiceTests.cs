/*
 * Signs in, opens the services list and switches the e-invoice service off and back on from its
 * detail screen, checking the server flag and the list's status column after each change. States
 * collects every row's status text from the screen dump in order.
 */
using System.Text.RegularExpressions;
using RalnoTix.Device;
using RalnoTix.Server;
using Xunit;

namespace RalnoTix.Tests
{
	public class ServiceTests
	{
		static string States(DeviceHost d) => string.Join(" ", Regex.Matches(d.Screen(), "#service_item_status \"(\\w+)\"").Select(m => m.Groups[1].Value));

		[Fact]
		public void EInvoiceIsSwitchedOffAndOnAndTheListShowsTheKeptState()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.SignIn("1000123");
			d.Menu();
			d.Tap("Storitve");
			Assert.Equal("ActivityServices", d.TopActivity);
			Assert.Contains("#webview_text: Vklopite ali izklopite storitve", d.Screen());
			Assert.Equal("Vključeno Vključeno Izključeno", States(d));
			// While the service is on, the top button offers switching it off; once it is off, the
			// bottom button offers switching it on, and the list moves the second status
			// accordingly.
			foreach (var (button, offer, on, states) in new[] { ("top", "Izklopi storitev", false, "Vključeno Izključeno Izključeno"), ("bottom", "Vklopi storitev", true, "Vključeno Vključeno Izključeno") })
			{
				d.Tap("E-račun");
				Assert.Equal("ActivityServicesItem", d.TopActivity);
				Assert.Equal("E-račun", d.Title);
				var screen = d.Screen();
				Assert.Contains("#service_details_webview_top: E-račun Račun prejmete v spletno banko", screen);
				Assert.Contains("#service_details_webview_bottom: Storitev je brezplačna.", screen);
				Assert.Contains("#service_details_" + button + "_button_disable \"" + offer + "\"", screen);
				d.Tap("#service_details_" + button + "_button_disable");
				// The seed user's first supply point holds the EINVOICE flag, which has already
				// changed by the time the tap returns.
				lock (server.Data) Assert.Equal(on, server.Data.Users[0].SupplyPoints[0].Services["EINVOICE"]);
				Assert.Contains("Hvala, vaša zahteva je bila sprejeta.", d.Screen());
				// Closing the confirmation returns to the list, which must show the kept state.
				d.Tap("Zapri");
				Assert.Equal("ActivityServices", d.TopActivity);
				Assert.Equal(states, States(d));
			}
		}
	}
}
