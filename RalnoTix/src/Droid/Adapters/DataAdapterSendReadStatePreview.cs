/*
 * Renders the invoice preview that comes back after a reading is sent, into a LinearLayout. It
 * adds one inflated row for each non-header line, then a total row and a VAT total row.
 */
using System.Globalization;
using Android.App;
using Android.Views;
using Android.Widget;
using static RalnoTix.DataModel;

namespace RalnoTix.Droid.Adapters
{
	/// <summary>
	/// Draws the invoice preview of a sent reading: one row per line, then the totals.
	/// </summary>
	public class DataAdapterSendReadStatePreview
	{
		ReadLineSend.Response data;
		LinearLayout cnt;
		Activity activity;
		/// <summary>
		/// Slovenian number format: N2 turns 1234.5 into "1.234,50".
		/// </summary>
		CultureInfo culture = new CultureInfo("sl-SI");

		public DataAdapterSendReadStatePreview(ReadLineSend.Response data, LinearLayout cnt, Activity activity)
		{
			this.data = data;
			this.cnt = cnt;
			this.activity = activity;
		}

		public void render()
		{
			// Rendering again replaces the previous rows instead of adding to them.
			cnt.RemoveAllViews();
			var rows = new DataCollection();
			rows.AddRange(data.Preview);
			// The preview rows are wrapped in an InvoicePreview.Response so that its line
			// conversion and its totals can be reused.
			var preview = new InvoicePreview.Response { preview = rows };

			foreach (var line in preview.ToInvoicePreviewLine()) {
				// Header lines are skipped. Price gets four decimals, so 0.1 shows as "0,1000";
				// the other numbers get two.
				if (!line.isHeader)
					addRow(line.Item, line.Quantity.ToString("N2", culture) + " " + line.UnitOfMeasure, line.Price.ToString("N4", culture),
						line.VAT.ToString("N2", culture) + " %", line.Amount.ToString("N2", culture));
			}

			var summ = preview.preview_ammount;
			// The totals follow the lines, with the quantity, price and VAT columns left empty.
			addRow(activity.Resources.GetString(Resource.String.preview_total), "", "", "", summ.Ammount.ToString("N2", culture));
			addRow(activity.Resources.GetString(Resource.String.preview_total_vat), "", "", "", summ.Ammount_VAT.ToString("N2", culture));
		}

		void addRow(string item, string quantity, string price, string vat, string amount)
		{
			View view = LayoutInflater.From(activity).Inflate(Resource.Layout.send_state_preview_item, null);
			view.FindViewById<TextView>(Resource.Id.preview_item).Text = item;
			view.FindViewById<TextView>(Resource.Id.preview_quantity).Text = quantity;
			view.FindViewById<TextView>(Resource.Id.preview_price).Text = price;
			view.FindViewById<TextView>(Resource.Id.preview_vat).Text = vat;
			view.FindViewById<TextView>(Resource.Id.preview_amount).Text = amount;
			cnt.AddView(view);
		}
	}
}
