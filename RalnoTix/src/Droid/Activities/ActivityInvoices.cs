/*
 * Lists the customer's invoices and opens one in ActivityInvoiceDetails on tap. The list is
 * fetched on a background task. On the UI thread the raw rows are kept in invoices and turned into
 * label/value rows for DataAdapterInvoiceDetails. A tap looks up the raw row by position and
 * passes its fields to the details screen as string extras, with dates shortened by ToText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalnoTix.Droid.Adapters;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/bills", Theme = "@style/MyTheme")]
    public class ActivityInvoices : ActivityBase
    {
        /// <summary>
        /// Raw rows from the service, indexed by list position. It is set on the UI thread just
        /// before the adapter, and the list has no rows before that, so no tap can find it still
        /// null.
        /// </summary>
        DataModel.DataCollection invoices;

        protected override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.invoices);
            var loader = FindViewById<ProgressBar>(Resource.Id.loader);
            var listView = FindViewById<ListView>(Resource.Id.invoicesList);

            // Every field of the row goes along as a string extra; listOfData names them for the
            // details screen.
            listView.ItemClick += (sender, args) =>
            {
                var row = invoices[args.Position];
                var intent = new Intent(this, typeof(ActivityInvoiceDetails));
                foreach (var field in row)
                    intent.PutExtra(field.Key, ToText(field.Value));
                // Example: a row with the keys DocumentNo, DueDate and Amount gives
                // "DocumentNo;DueDate;Amount".
                intent.PutExtra("listOfData", string.Join(";", row.Keys));
                StartActivity(intent);
            };

            RegisterAsyncTask((sd) =>
            {
                _service_proxy.GetCustomerInvoices(sd, null, null, error_action).ContinueWith((res) =>
                {
                    if (sd.CanExecute(res))
                    {
                        RunOnUiThread(() =>
                        {
                            invoices = res.Result.invoices;
                            var data = new DataModel.DataCollection();
                            // Each list row's value is the shortened due date, three spaces, the
                            // Amount as it came and a euro sign; the label is the DocumentNo.
                            foreach (var row in invoices)
                                data.Add(new Dictionary<string, object> { { "label", row["DocumentNo"] }, { "value", ToText(row["DueDate"]) + "   " + row["Amount"] + " €" } });
                            listView.Adapter = new DataAdapterInvoiceDetails(this) { data = data };
                            loader.Visibility = ViewStates.Gone;
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Dates ("dd.MM.yyyy" strings, or DateTime once Json.NET has read them) become "dd.MM.yy",
        /// which ActivityInvoiceDetails parses; other values stay as they are.
        /// </summary>
        static string ToText(object value)
        {
            // A null or non-string value fails TryParseExact and comes back through
            // Convert.ToString, which turns null into an empty string.
            DateTime date;
            if (value is DateTime)
                date = (DateTime)value;
            else if (!DateTime.TryParseExact(value as string, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return Convert.ToString(value);
            // Only the last two digits of the four-digit year are kept; day and month stay as they
            // were.
            return date.ToString("dd.MM.yy", CultureInfo.InvariantCulture);
        }
    }
}
