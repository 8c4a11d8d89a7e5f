/*
 * Exercises the meter reading screen on three seeded supply points: a VT/MT two-tariff one, a gas
 * one and a single-tariff ET one. It checks their row layouts, info alerts, empty and too-low
 * input, server refusals, the offline failure and the priced preview shown after an accepted
 * reading. It also checks preview parsing of comma-decimal numbers, and that IsSuccess holds only
 * for a completed task. Open switches supply point through the drawer and returns to the reading
 * screen.
 */
using RalnoTix.Device;
using RalnoTix.Server;
using Xunit;
using static RalnoTix.DataModel;

namespace RalnoTix.Tests
{
	public class ReadingTests
	{
		/// <summary>
		/// Splitting yields one more piece than there are markers, e.g. "a#xb#x" split on "#x"
		/// gives 3 pieces, so the count is 2.
		/// </summary>
		static int Count(string s, string part) => s.Split(part).Length - 1;

		/// <summary>
		/// Picking a supply point lands on home first, so this waits for ActivityHome before
		/// tapping the reading tile.
		/// </summary>
		static void Open(DeviceHost d, string supplyPoint)
		{
			d.Menu();
			d.Tap("Odjemno mesto");
			d.Tap(supplyPoint);
			Assert.True(d.WaitFor(() => d.TopActivity == "ActivityHome"), d.Screen());
			d.Tap("Sporočanje stanja");
			Assert.Equal("ActivitySendReadState", d.TopActivity);
		}

		[Fact]
		public void RowsFollowTheMeterAndAnAcceptedReadingShowsItsPricedPreview()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, "2000456", taps: "Sporočanje stanja");
			var s = d.Screen();
			Assert.Contains("za višjo (VT) in nižjo (MT) tarifo", s);
			Assert.Equal(2, Count(s, "#send_state_label"));
			Assert.Contains("#send_state_label \"Poraba VT\"\n    TextView #send_state_current \"45210\"\n    EditText #send_state_new \"\" (Vpišite stanje VT)", s);
			Assert.Contains("#send_state_label \"Poraba Mt\"\n    TextView #send_state_current \"23870\"\n    EditText #send_state_new \"\" (Vpišite stanje MT)", s);
			// The ":2" suffix picks the second element with a repeated id, here the MT row's info
			// button.
			d.Tap("#send_state_info:2");
			d.Shows("Informacija", "Nižja tarifa (MT) velja ponoči med 22. in 6. uro ter ob vikendih in praznikih.");
			// Submitting with no values entered only shows a prompt.
			d.Tap("#submitButton_top");
			d.Shows("Stanje!", "Prosimo vnesite stanje!");

			d.Type("#send_state_new:1", "45000");
			d.Type("#send_state_new:2", "23920");
			d.Tap("#submitButton_bottom");
			// A VT value below the current 45210 is rejected, and no preview appears.
			d.Shows("Napaka", "Novo stanje VT (45000) ne sme biti nižje od trenutnega stanja (45210).");
			Assert.DoesNotContain("#preview_amount", d.Screen());
			d.Type("#send_state_new:1", "45310");
			d.Tap("#submitButton_top");
			d.Shows("Hvala", "Stanje je poslano.");
			s = d.Screen();
			// VT 45310−45210 = 100 kWh × 0,1390 = 13,90 and MT 23920−23870 = 50 × 0,0990 = 4,95.
			// The net total is 18,85, and with 22 % VAT that is 22,997, shown as 23,00.
			Assert.Contains("\"Električna energija VT\"\n    TextView #preview_quantity \"100,00 kWh\"\n    TextView #preview_price \"0,1390\"\n    TextView #preview_vat \"22,00 %\"\n    TextView #preview_amount \"13,90\"", s);
			Assert.Contains("\"Električna energija MT\"\n    TextView #preview_quantity \"50,00 kWh\"\n    TextView #preview_price \"0,0990\"\n    TextView #preview_vat \"22,00 %\"\n    TextView #preview_amount \"4,95\"", s);
			Assert.Contains("\"Skupaj brez DDV\"\n    TextView #preview_quantity\n    TextView #preview_price\n    TextView #preview_vat\n    TextView #preview_amount \"18,85\"", s);
			Assert.Contains("\"Skupaj z DDV\"\n    TextView #preview_quantity\n    TextView #preview_price\n    TextView #preview_vat\n    TextView #preview_amount \"23,00\"", s);
			lock (server.Data) {
				var sp = server.Point("2000456");
				// The server stores both values and marks the reading as sent.
				Assert.Equal((45310m, 23920m, true), (sp.State["VT"], sp.State["MT"], sp.StateSent));
			}

			Open(d, "1000123");
			s = d.Screen();
			Assert.Contains("plinomera v celih kubičnih metrih", s);
			Assert.Equal(1, Count(s, "#send_state_label"));
			Assert.Contains("#send_state_label \"Plin\"\n    TextView #send_state_current \"12345\"\n    EditText #send_state_new \"\" (Vpišite stanje plinomera)", s);
			d.Tap("#send_state_info");
			d.Shows("Informacija", "Stanje plinomera odčitajte na črnih številkah pred decimalno vejico.");

			Open(d, "4000789");
			s = d.Screen();
			Assert.Contains("enotarifnega števca električne energije (ET)", s);
			Assert.Equal(1, Count(s, "#send_state_label"));
			Assert.Contains("#send_state_label \"Poraba ET\"\n    TextView #send_state_current \"31560\"\n    EditText #send_state_new \"\" (Vpišite stanje ET)", s);
			d.Tap("#send_state_info");
			d.Shows("Informacija", "Enotna tarifa (ET) velja ves dan.");
			// Once the server is gone, sending fails with a retry alert.
			server.Dispose(); // offline
			d.Type("#send_state_new", "31600");
			d.Tap("#submitButton_top");
			d.Shows("Napaka pri pošiljanju", "Stanja ni bilo mogoče poslati. Poskusite znova.");
		}

		[Fact]
		public void ATwoTariffPointWithoutTheElectricityFlagSendsItsVtAndMt()
		{
			using var server = ServiceServer.Start();
			SupplyPoint sp;
			lock (server.Data) {
				sp = server.Point("2000456");
				sp.State["PLIN"] = 0; // the service then answers two-tariff, not electricity
			}
			using var d = Phone.SignedIn(server, "2000456", taps: "Sporočanje stanja");
			d.Type("#send_state_new:1", "45310");
			d.Type("#send_state_new:2", "23920");
			d.Tap("#submitButton_top");
			d.Shows("Hvala", "Stanje je poslano.");
			// Both values reaching the server shows that VT and MT were sent even though the point
			// was answered as two-tariff.
			lock (server.Data)
				Assert.Equal((45310m, 23920m), (sp.State["VT"], sp.State["MT"]));
		}

		[Fact]
		public void OnlyATaskThatRanToCompletionIsASuccess()
		{
			// Only a task that ran to completion counts; canceled and faulted tasks both give
			// false.
			Assert.True(Task.CompletedTask.IsSuccess());
			Assert.False(Task.FromCanceled(new CancellationToken(true)).IsSuccess());
			Assert.False(Task.FromException(new Exception()).IsSuccess());
		}

		[Fact]
		public void RefusedReadingsShowTheServersTextAndChangeNothing()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.SignedIn(server, "2000456", taps: "Sporočanje stanja");
			d.Type("#send_state_new:1", "45310");
			d.Tap("#submitButton_top");
			// The empty MT field is sent as 0, which is refused against the current 23870.
			d.Shows("Napaka", "Novo stanje MT (0) ne sme biti nižje od trenutnega stanja (23870).");
			SupplyPoint sp;
			lock (server.Data) {
				sp = server.Point("2000456");
				// With ReadFromDays set to 1 the server refuses the reading outright; the stored
				// state stays unchanged and StateSent stays false.
				sp.ReadFromDays = 1;
			}
			d.Type("#send_state_new:2", "23920");
			d.Tap("#submitButton_top");
			d.Shows("Napaka", "Oddaja stanja za to odjemno mesto trenutno ni mogoča.");
			Assert.DoesNotContain("#preview_amount", d.Screen());
			lock (server.Data)
				Assert.Equal((45210m, 23870m, false), (sp.State["VT"], sp.State["MT"], sp.StateSent));

			// Reopening the screen then shows only the description, with no rows or submit
			// buttons.
			d.Back();
			d.Tap("Sporočanje stanja");
			var s = d.Screen();
			Assert.Contains("za višjo (VT) in nižjo (MT) tarifo", s);
			Assert.DoesNotContain("#send_state_label", s);
			Assert.DoesNotContain("#submitButton", s);
		}

		[Fact]
		public void InvoicePreviewReadsSlovenianNumbersAndAddsVatPerLine()
		{
			Dictionary<string, object> Row(string vat, string quantity, string price, string amount, string access) =>
				new() { ["Item"] = "x", ["VAT"] = vat, ["Quantity"] = quantity, ["Price"] = price, ["UnitOfMeasure"] = "m3", ["Access"] = access, ["Amount"] = amount };
			// "1.155" reads as 1155 and "1.000,50" as 1000.50, because the dot groups thousands
			// and the comma is the decimal mark. VAT_p is 1 + VAT/100 (22 gives 1.22), "DA" maps
			// to true and "ne" to false, and a header line is prepended, so two rows give three
			// lines.
			var r = new InvoicePreview.Response { preview = new DataCollection { Row("22,00", "1.155", "0,6850", "791,18", "DA"), Row("9,50", "50", "1,0000", "1.000,50", "ne") } };
			var l = r.ToInvoicePreviewLine();
			Assert.Equal(3, l.Count);
			Assert.True(l[0].isHeader);
			Assert.Equal((22m, 1.22m, 1155m, 0.685m, 791.18m, true, false), (l[1].VAT, l[1].VAT_p, l[1].Quantity, l[1].Price, l[1].Amount, l[1].Access, l[1].isHeader));
			Assert.Equal((9.5m, 1.095m, 50m, 1000.50m, false), (l[2].VAT, l[2].VAT_p, l[2].Quantity, l[2].Amount, l[2].Access));
			var sum = r.preview_ammount;
			// The net total is 791.18 + 1000.50 = 1791.68. With VAT applied per line, 791.18 ×
			// 1.22 = 965.2396 and 1000.50 × 1.095 = 1095.5475, which sum to 2060.7871.
			Assert.Equal((1791.68m, 2060.7871m), (sum.Ammount, sum.Ammount_VAT));
		}
	}
}
