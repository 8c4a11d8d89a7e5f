/*
 * Shows one cached HTML block chosen by the intent. The "key" extra selects the block, "name" sets
 * the title, and "fontSize" (default 30) is passed unscaled to CachableHtmlBlocks.GetValue. The
 * result goes through Global.clearLinks and is loaded on the UI thread only when the task guard
 * allows it.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using RalnoTix.Droid.Adapters;
using Android.Webkit;
using Android.Graphics;

namespace RalnoTix.Droid.Activities
{
    [Activity(Theme = "@style/MyTheme")]
    public class ActivityWebViewContent : ActivityBase
    {
        protected override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.Layout_30_webview_content);

            // A missing extra gives "" for the key and the title, so the lookup is still made with
            // an empty key.
            string passedKey = this.Intent.GetStringExtra("key") ?? "";
            string passedTitle = this.Intent.GetStringExtra("name") ?? "";
            // Unlike the other screens, which pass Global.scaleDimension(32, this), this value
            // goes to GetValue without scaling.
            int passedFontSize = this.Intent.GetIntExtra("fontSize", 30);
            
            this.Title = passedTitle;

            WebView web_view = this.FindViewById<WebView>(Resource.Id.web_view);
           
            var web_client = new CustomWebViewClient(this);
            web_client.loader = this.FindViewById<ProgressBar>(Resource.Id.topLoader);

            web_view.SetWebViewClient(web_client);
            web_view.SetBackgroundColor(Color.Transparent);
            web_view.SetBackgroundDrawable(null);
            web_view.SetBackgroundResource(0);
            web_view.Settings.JavaScriptEnabled = true;
            // If the guard rejects the result, for example after the task is cancelled, the page
            // stays blank and only the loader reflects activity.
            RegisterAsyncTask((sd) =>
            {
                CachableHtmlBlocks.GetValue(passedKey, passedFontSize).ContinueWith((System.Threading.Tasks.Task<string> res) =>
                {
                    if (sd.CanExecute(res))
                    {
                        this.RunOnUiThread(() =>
                        {
                            web_view.LoadDataWithBaseURL(null, Global.clearLinks(res.Result), "text/html", "utf-8", null);
                        });
                    }
                });
            });

           
        }
    }
}
