/*
 * Shows two HTML blocks, one above the other, in two web views with transparent backgrounds. Each
 * block is fetched by key from CachableHtmlBlocks at a font size scaled from 32, passed through
 * Global.clearLinks, and loaded on the UI thread only when the task guard from RegisterAsyncTask
 * lets the continuation run.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using RalnoTix.Droid.Adapters;
using Android.Webkit;
using Android.Graphics;
using static RalnoTix.DataModel;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/about_us", Theme = "@style/MyTheme")]
    public class ActivityAboutUs: ActivityBase
    {
        /// <summary>
        /// Given to the top view's client as its loader, so the top block's page load drives this
        /// progress bar.
        /// </summary>
        protected ProgressBar topLoader;

        protected override void OnCreate(Bundle bundle)
        {
            // The base overload inflates the given layout, so it must run before any FindViewById
            // call below.
            OnCreate(bundle, Resource.Layout.Layout_20_about_us);

            topLoader = this.FindViewById<ProgressBar>(Resource.Id.topLoader);
            
            WebView web_view = this.FindViewById<WebView>(Resource.Id.web_view);

            var web_client = new CustomWebViewClient(this);
            // Only the top client gets a loader; the bottom client at web_client_b is left without
            // one.
            web_client.loader = topLoader;

            web_view.SetWebViewClient(web_client);
            // The color, drawable and resource calls together clear every background source, so
            // the activity theme shows through the HTML.
            web_view.SetBackgroundColor(Color.Transparent);
            web_view.SetBackgroundDrawable(null);
            web_view.SetBackgroundResource(0);
            web_view.Settings.JavaScriptEnabled = true;
            // The fetch runs as a registered task, and the guard sd it receives is what the
            // continuation checks before touching the view.
            RegisterAsyncTask((sd) =>
            {
                CachableHtmlBlocks.GetValue("about_us", Global.scaleDimension(32, this)).ContinueWith((System.Threading.Tasks.Task<string> res) =>
                {
                    // If sd.CanExecute(res) is false, the fetched HTML is dropped and the view
                    // stays empty.
                    if (sd.CanExecute(res))
                    {
                        // ContinueWith may run off the UI thread, so the WebView call is posted
                        // back to it.
                        this.RunOnUiThread(() =>
                        {
                            web_view.LoadDataWithBaseURL(null, Global.clearLinks(res.Result), "text/html", "utf-8", null); 
                        });
                    }
                });
            });

            WebView web_view_b = this.FindViewById<WebView>(Resource.Id.web_view_bottom);

            var web_client_b = new CustomWebViewClient(this);
            web_view_b.SetWebViewClient(web_client_b);
            web_view_b.SetBackgroundColor(Color.Transparent);
            web_view_b.SetBackgroundDrawable(null);
            web_view_b.SetBackgroundResource(0);
            web_view_b.Settings.JavaScriptEnabled = true;
            RegisterAsyncTask((sd) =>
            {
                // "about_use_bottom" is the cache key as written here; the lookup depends on that
                // exact key.
                CachableHtmlBlocks.GetValue("about_use_bottom", Global.scaleDimension(32, this)).ContinueWith((System.Threading.Tasks.Task<string> res) =>
                {
                    if (sd.CanExecute(res))
                    {
                        this.RunOnUiThread(() =>
                        {
                            web_view_b.LoadDataWithBaseURL(null, Global.clearLinks(res.Result), "text/html", "utf-8", null);
                        });
                    }
                });
            });
           
        }
    }
}
