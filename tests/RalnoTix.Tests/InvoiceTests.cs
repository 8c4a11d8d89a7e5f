/*
 * Checks the invoice list, the details screen and the complaint form against the local server.
 * Also checks for which document and due dates the complaint button appears. Day renders dates the
 * way the screens show them, relative to today.
 */
using System.Globalization;
using Android.Content;
using RalnoTix.Server;
using Xunit;

namespace RalnoTix.Tests
{
	public class InvoiceTests
	{
		static string Day(int days) => DateTime.Today.AddDays(days).ToString("dd.MM.yy", CultureInfo.InvariantCulture);

		[Fact]
		public void InvoicesOpenDetailsAndAnOpenOneTakesAComplaint()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.SignIn("1000123");
			d.Tap("Računi");
			Assert.True(d.WaitFor(() => d.ScreenHas("RA-10003")), d.Screen());
			var s = d.Screen();
			// Each row pairs the invoice number with the due date and the amount, separated by
			// three spaces.
			Assert.Contains("\"RA-10001\"\n      TextView #details_invoice_value \"" + Day(-60) + "   142,30 €\"", s);
			Assert.Contains("\"RA-10002\"\n      TextView #details_invoice_value \"" + Day(-30) + "   118,75 €\"", s);
			Assert.Contains("\"RA-10003\"\n      TextView #details_invoice_value \"" + Day(8) + "   96,40 €\"", s);

			d.Tap("RA-10003");
			Assert.Equal(("ActivityInvoiceDetails", "Račun: RA-10003"), (d.TopActivity, d.Title));
			s = d.Screen();
			foreach (var (label, value) in new[] { ("Številka računa", "RA-10003"), ("Datum računa", Day(-10)), ("Rok plačila", Day(8)), ("Znesek", "96,40"), ("Odprti znesek", "96,40"), ("Opis", "Zemeljski plin") })
				Assert.Contains("#details_invoice_label \"" + label + "\"\n      TextView #details_invoice_value \"" + value + "\"", s);
			d.Tap("#details_invoice_complaint_button");
			Assert.Equal(("ActivityInvoiceRMA", "Reklamacija: RA-10003"), (d.TopActivity, d.Title));
			d.Type("#tf_email", "ana.novak@example.si");
			d.Type("#tf_message", "Prosim za preverbo.");
			d.Tap("#btn_submit");
			// E-mail and message alone fail; the cause is also required.
			Assert.Equal(("Napaka", "Prosimo, izpolnite zahtevana polja."), d.Dialogs.Single());
			d.Back();
			d.Type("#tf_cause", "Napačen znesek");
			d.Tap("#btn_submit");
			d.Shows("Uspešno", "Reklamacija je poslana.");
			lock (server.Data) {
				var c = server.Data.Complaints.Single();
				// The stored complaint holds the user, supply point and document number along with
				// the typed fields.
				Assert.Equal("ana 1000123 RA-10003 ana.novak@example.si Napačen znesek Prosim za preverbo.", string.Join(" ", c["UserName"], c["SuplayPoint"], c["DocumentNo"], c["EmailAddress"], c["Cause"], c["Message"]));
			}
			d.Back();
			d.Back();
			Assert.Equal("ActivityInvoices", d.TopActivity);
			d.Tap("RA-10002");
			Assert.Equal("Račun: RA-10002", d.Title);
			Assert.Contains("\"Rok plačila\"", d.Screen());
			// RA-10002 fell due thirty days ago, so its details have no complaint button.
			Assert.DoesNotContain("#details_invoice_complaint_button", d.Screen());

			d.Menu();
			d.Tap("Odjemno mesto");
			d.Tap("4000789");
			Assert.True(d.WaitFor(() => d.TopActivity == "ActivityHome"), d.Screen());
			// On the four-group point the invoices tile shows the off icon and a lock, and tapping
			// it stays on home.
			Assert.Contains("@ic_racuni_off\n      ImageView #image_lock\n      TextView #text_menu_item \"Računi\"", d.Screen());
			d.Tap("Računi");
			Assert.Equal("ActivityHome", d.TopActivity);
		}

		[Fact]
		public void ComplaintButtonShowsOnlyFromDocumentDateToDueDateInEachDateFormat()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			var details = d.App.GetType("RalnoTix.Droid.Activities.ActivityInvoiceDetails", true);
			// Days above 12 keep "yy/dd/MM" from reading as "dd/MM/yy".
			DateTime past = new(DateTime.Today.Year - 1, 1, 20), future = past.AddYears(2);
			// Each case is a document date, a due date and whether the button shows. Past to
			// future shows it, and so does a missing document date with a future due date. A
			// document date after today or a due date before today hides it.
			var cases = new (DateTime? from, DateTime to, bool shown)[] { (past, future, true), (future, future.AddDays(5), false), (past, past.AddDays(5), false), (null, future, true) };
			foreach (var format in new[] { "dd/MM/yy", "yy/dd/MM", "dd.MM.yy" })
				foreach (var (from, to, shown) in cases) {
					var c = new ContextWrapper();
					// listOfData names the fields the details screen lists, so the due date label
					// must appear in every case.
					var i = new Intent(c, details).PutExtra("DocumentNo", "RA-1").PutExtra("DueDate", to.ToString(format, CultureInfo.InvariantCulture)).PutExtra("listOfData", "DocumentNo;DocumentDate;DueDate");
					if (from != null)
						i.PutExtra("DocumentDate", from.Value.ToString(format, CultureInfo.InvariantCulture));
					c.StartActivity(i);
					// Lets the started activity come up before the screen is read.
					d.Settle();
					var s = d.Screen();
					Assert.True(s.Contains("#details_invoice_complaint_button") == shown && s.Contains("\"Rok plačila\""), format + " " + from + " " + to + "\n" + s);
				}
		}
	}
}
