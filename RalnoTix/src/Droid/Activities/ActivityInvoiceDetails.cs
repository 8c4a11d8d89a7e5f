/*
 * Displays one invoice as a list of label/value rows built from intent extras. The "listOfData"
 * extra names which extras to show, and each row's label comes from a string resource or falls
 * back to the raw key. A footer button under the list opens ActivityInvoiceRMA for the same
 * DocumentNo. That button stays visible only while the current time lies between the parsed
 * DocumentDate and DueDate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using static RalnoTix.DataModel;
using RalnoTix.Droid.Adapters;
using Newtonsoft.Json;
using PerpetualEngine.Storage;

namespace RalnoTix.Droid.Activities
{
	[Activity (Label="@string/Invoice",Theme="@style/MyTheme")]
	public class ActivityInvoiceDetails:ActivityBase
	{
        protected string DocumentNo;
		protected override void OnCreate (Bundle bundle)
		{
            OnCreate(bundle,Resource.Layout.details_invoice);
		    Title = Resources.GetString(Resource.String.title_invoiceDetails) + ": " + Intent.GetStringExtra("DocumentNo");
            // The extra is a semicolon-separated list of extra keys. The ?? keeps Split from
            // running on null, so an absent extra gives one empty key.
            var listOfData = (Intent.GetStringExtra("listOfData") ?? "").Split(';');
			DataModel.DataCollection data=new DataModel.DataCollection();
   		    foreach(var di in listOfData)
            {
                var dataItem = new Dictionary<string, object>();
                // GetIdentifier returns 0 when no such resource exists, hence the > 0 check. For
                // example, key "Amount" looks up string "invoiceDetails_Amount" and otherwise
                // shows "Amount" as the label.
                var resId = Resources.GetIdentifier("invoiceDetails_" + di, "string", PackageName);
                dataItem.Add("label", resId > 0 ? Resources.GetString(resId) : di);
                dataItem.Add("value",Intent.GetStringExtra(di));
                data.Add(dataItem);
            }
							
			DocumentNo = Intent.GetStringExtra ("DocumentNo");   
			var listView=FindViewById<ListView>(Resource.Id.details_invoice_list);
			
			// The footer is inflated without a parent and then attached to the list below the data
			// rows.
			var list_footer_view = LayoutInflater.From (this).Inflate (Resource.Layout.details_invoice_footerbuttons, null);
			var buttonRMA= list_footer_view.FindViewById<Button>(Resource.Id.details_invoice_complaint_button);
			buttonRMA.Click+= buttonRMA_Click;

            //check if complaint can be submited
		    var _startDate = TryParseDateTine(Intent.GetStringExtra("DocumentDate"));
		    var _limitDate = TryParseDateTine(Intent.GetStringExtra("DueDate"));
		    var _now = DateTime.Now;
            // Both bounds are inclusive. An unparsable date becomes DateTime.MinValue, so a bad
            // DueDate always hides the button, while a bad DocumentDate leaves only the due date
            // as the limit.
            if (!(_now >= _startDate && _now <= _limitDate))
                buttonRMA.Visibility = ViewStates.Gone;


            // The footer is added before the adapter is assigned, which older Android ListView
            // versions require for footers to appear.
            listView.AddFooterView(list_footer_view);
            var adapa=new DataAdapterInvoiceDetails (this);
			adapa.data=data;
			listView.Adapter = adapa;
		}


        /// <summary>
        /// Tries three exact formats in order and returns the first match. "24/31/12" fails
        /// "dd/MM/yy" (month 31) but matches "yy/dd/MM" as 31 Dec 2024. Null or non-matching input
        /// returns DateTime.MinValue.
        /// </summary>
        DateTime TryParseDateTine(string dateTime)
        {
            var result = DateTime.MinValue;
            if (DateTime.TryParseExact(dateTime, "dd/MM/yy",new CultureInfo("sl-SI"), DateTimeStyles.None, out result)) return result;
            if (DateTime.TryParseExact(dateTime, "yy/dd/MM", new CultureInfo("en-US"), DateTimeStyles.None, out result)) return result;
            if (DateTime.TryParseExact(dateTime, "dd.MM.yy", new CultureInfo("sl-SI"), DateTimeStyles.None, out result)) return result;
            return result;
        }


	    void buttonRMA_Click (object sender, EventArgs e)
		{
            var intent = new Intent(this,typeof(ActivityInvoiceRMA));
            intent.PutExtra("DocumentNo", DocumentNo);
            // ClearTop closes any activities above an existing ActivityInvoiceRMA in the task
            // instead of stacking another copy.
            intent.SetFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
		}

	    void buttonPDF_Click(object sender, EventArgs e)
		{
		}


	}
}
