/*
 * ListView adapter that shows each DataCollection row as a label text and a value text, both
 * converted with Convert.ToString.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using static RalnoTix.DataModel;

namespace RalnoTix.Droid.Adapters
{
	/// <summary>
	/// List rows of any DataCollection whose rows hold "label" and "value".
	/// </summary>
	public class DataAdapterInvoiceDetails : BaseAdapter
	{
		/// <summary>
		/// Must be set before the adapter is attached, because Count reads it directly.
		/// </summary>
		public DataCollection data;
		Activity activity;

		public DataAdapterInvoiceDetails(Activity activity)
		{
			this.activity = activity;
		}

		public override int Count
		{
			get { return data.Count; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			// Items are identified by their position only, and GetItem offers no object.
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A new row view is inflated on every call.
			View view = LayoutInflater.From(activity).Inflate(Resource.Layout.details_invoice_item, null);
			view.FindViewById<TextView>(Resource.Id.details_invoice_label).Text = Convert.ToString(data[position]["label"]);
			view.FindViewById<TextView>(Resource.Id.details_invoice_value).Text = Convert.ToString(data[position]["value"]);
			return view;
		}
	}
}
