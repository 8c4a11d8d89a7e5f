/*
 * Loads the chart page held in Global.chartHtml into a JavaScript-enabled web view, with the
 * client's loader wired to the top progress bar.
 */
using Android.OS;
using Android.Webkit;
using Android.App;
using RalnoTix.Droid.Adapters;
using Android.Widget;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/consumption_graph", Theme = "@style/MyTheme")]
    public class ActivityConsumptionGraph : ActivityBase
    {
        public object[][] _chartDataSet;
        public object _dataSetColors;

        protected override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.Layout_30_webview_content);

            WebView web_view = this.FindViewById<WebView>(Resource.Id.web_view);
            CustomWebViewClient web_client = new CustomWebViewClient(this);
            web_client.loader = this.FindViewById<ProgressBar>(Resource.Id.topLoader);
            web_view.SetWebViewClient(web_client);
            web_view.Settings.JavaScriptEnabled = true;

            // The page is loaded twice; the second call, with a null base URL, is the content the
            // view ends up showing.
            web_view.LoadData(Global.chartHtml, "text/html", "UTF-8");
            web_view.LoadDataWithBaseURL(null, Global.chartHtml, "text/html", "utf-8", null);
        }
    }
}
