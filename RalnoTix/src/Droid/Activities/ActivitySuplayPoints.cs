/*
 * Builds a screen that lists supply points and shows an HTML block. One registered async task
 * fetches the customer list and renders it through an adapter into the data holder layout. A
 * second task loads a cached HTML block into a transparent, JavaScript-enabled web view whose
 * client is given the progress bar. Both tasks check the task descriptor's CanExecute before
 * touching the UI, then move rendering onto the UI thread.
 */
using System;
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using static RalnoTix.DataModel;
using RalnoTix.Droid.Adapters;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/suply_point_selection",Theme = "@style/MyTheme")]
    public class ActivitySuplayPoints : ActivityBase
    {
        protected ProgressBar loader;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle, Resource.Layout.SuplayPoints);


            // A new adapter is created on each call, so every render starts from the given
            // collection.
            Action<DataCollection> display_suplay_points = delegate (DataCollection data)
            {
                new DataAdapterSuplayPoints(this, FindViewById<LinearLayout>(Resource.Id.data_holder)) { data = data }.render();
            };


            RegisterAsyncTask((sd) =>
            {
                _service_proxy.GetCustomersList(sd, null, null, error_action).
                ContinueWith((res) =>
                {
                    // Results are dropped here when the descriptor reports they should no longer
                    // be applied.
                    if (sd.CanExecute(res))
                    {
                        RunOnUiThread(() =>
                        {
                            if (display_suplay_points != null) display_suplay_points(res.Result.DataCollection);
                        });
                    }
                });

            });


            // The client initializer copies loader's current value, so loader must be assigned
            // before the client is built.
            loader = FindViewById<ProgressBar>(Resource.Id.progress_bar);
            var web_view = FindViewById<WebView>(Resource.Id.web_view);
            var web_view_client = new CustomWebViewClient(this) { loader = loader };
            web_view.SetWebViewClient(web_view_client);
            web_view.SetBackgroundColor(Android.Graphics.Color.Transparent);
            web_view.SetBackgroundDrawable(null);
            web_view.SetBackgroundResource(0);
            web_view.Settings.JavaScriptEnabled = true;



            RegisterAsyncTask((sd) =>
            {
                // The requested size is 32 scaled for this context, and the returned HTML goes
                // through Global.clearLinks before loading.
                CachableHtmlBlocks.GetValue("izbira_odjemnega_mesta", Global.scaleDimension(32, this)).ContinueWith((res) =>
                {
                    if (sd.CanExecute(res))
                    {
                        RunOnUiThread(() =>
                        {
                            web_view.LoadDataWithBaseURL(null, Global.clearLinks(res.Result), "text/html", "utf-8", null);
                        });
                    }
                });

            });


        }

    }
}
