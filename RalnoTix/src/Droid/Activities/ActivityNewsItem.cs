/*
 * Shows the news item held in Global.NewsItem inside a transparent WebView. The body goes through
 * Global.clearLinks and Global.formatHtml with a scaled dimension before loading. A nested
 * WebViewClient hides the progress spinner and fills in the title and date once the page finishes.
 * It also hands every link tap to the system as a view intent instead of navigating inside the
 * WebView.
 */
using System;
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Content;


namespace RalnoTix.Droid.Activities
{
    [Activity(Theme = "@style/MyTheme")]
    public class ActivityNewsItem : ActivityBase
    {
        private ProgressBar loader;

        protected override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.news_body);
            loader = FindViewById<ProgressBar>(Resource.Id.loader);

            var web_view = FindViewById<WebView>(Resource.Id.webview_text);
            // The client gets the loader before loading starts, because OnPageFinished uses it
            // without a null check.
            MyWebViewClient webClient = new MyWebViewClient(this);
            webClient.loader = loader;
            web_view.SetWebViewClient(webClient);

            // All three calls together clear the background colour, drawable and resource so the
            // layout behind the WebView shows through.
            web_view.SetBackgroundColor(Color.Transparent);
            web_view.SetBackgroundDrawable(null);
            web_view.SetBackgroundResource(0);
            web_view.Settings.JavaScriptEnabled = true;
            // The base URL is null and the body is read from the shared Global.NewsItem at
            // creation time.
            web_view.LoadDataWithBaseURL(null, Global.formatHtml(Global.clearLinks(Global.NewsItem.Body), Global.scaleDimension(32, this)), "text/html", "utf-8", null);
        }

        public class MyWebViewClient : WebViewClient
        {
            public ProgressBar loader;
            public Activity activity;

            public MyWebViewClient(Activity activity)
            {
                this.activity = activity;
            }

            /// <summary>
            /// Title and date are filled in only after the page has loaded, reading Global.NewsItem
            /// again at that moment.
            /// </summary>
            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                loader.Visibility = ViewStates.Gone;
                activity.FindViewById<TextView>(Resource.Id.news_body_title).Text = Global.NewsItem.Title;
                activity.FindViewById<TextView>(Resource.Id.news_body_date).Text = Global.NewsItem.Date;
            }

            /// <summary>
            /// Returning true stops the WebView from loading the URL itself. Each navigation is
            /// instead passed to whichever app handles ACTION_VIEW for that URI.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                Intent intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(url));
                activity.StartActivity(intent);
                return true;
            }
        }
    }
}
