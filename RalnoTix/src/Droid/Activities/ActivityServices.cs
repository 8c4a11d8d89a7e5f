/*
 * Shows the list of services with their enabled states under a cached HTML intro. The intro block
 * is fetched under one registered task and loaded into the WebView after links are stripped.
 * retrieveData builds a DataAdapterServices over the servicesCnt container and renders it from the
 * adapter's own data. It then fetches customer data and patches the adapter's images with the
 * first customer record and the enabled-service list. OnCreate and OnResume both clear
 * Global.serviceItemProcessing and call retrieveData, so on first start, when both run, the list
 * is built twice.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using RalnoTix.Droid.Adapters;
using Android.Webkit;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/storitve", Theme = "@style/MyTheme")]
    public class ActivityServices : ActivityBase
    {
        /// <summary>
        /// loader is handed to the web client before the intro HTML is requested.
        /// </summary>
        protected ProgressBar loader;
        protected LinearLayout servicesCnt;
        protected override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.services);
            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            servicesCnt = FindViewById<LinearLayout>(Resource.Id.servicesCnt);

            var web_view = FindViewById<WebView>(Resource.Id.webview_text);
            CustomWebViewClient webClient = new CustomWebViewClient(this);
            webClient.loader = loader;
            web_view.SetWebViewClient(webClient);

            web_view.SetBackgroundColor(Color.Transparent);
            web_view.SetBackgroundDrawable(null);
            web_view.SetBackgroundResource(0);
            web_view.Settings.JavaScriptEnabled = true;

            RegisterAsyncTask((sd) =>
            {
                 // When the token refuses the result, the WebView stays empty.
                 CachableHtmlBlocks.GetValue(
                            "storitve_top_text",
                            Global.scaleDimension(32, this),
                            false
                            )
                            .ContinueWith((res) =>
                            {
                                if ((sd.CanExecute(res)))
                                {
                                    RunOnUiThread(() => web_view.LoadDataWithBaseURL(null, Global.clearLinks(res.Result), "text/html", "utf-8", null));
                                }
                            });
            });


            // Clears the success-screen flag so the next opened service shows its details rather
            // than the done screen.
            Global.serviceItemProcessing = false;
            retrieveData();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Runs on every return from a service item so enabled states reflect changes made
            // there.
            Global.serviceItemProcessing = false;
            retrieveData();
        }

        /// <summary>
        /// Each call creates a new adapter over the same container, and the customer-data fetch
        /// runs under its own registered task.
        /// </summary>
        public void retrieveData()
        {
            // Renders the list from the adapter's own data first, then patches images once
            // customer data arrives.
            var adapt = new DataAdapterServices(servicesCnt, this);
            adapt.retrieveData();
            adapt.render();

            // updateImages runs only after render, since the fetch completes later and the token
            // check decides whether it is applied at all.
            RegisterAsyncTask(async(token) =>
            {
                await _service_proxy.GetCustomerData(token, null, null, error_action)
                .ContinueWith((res) =>
                {
                    if (token.CanExecute(res))
                    {
                        RunOnUiThread(() =>
                        {
                            // Uses only the first customer record; an empty custumerdata array
                            // throws here.
                            adapt.updateImages(res.Result.custumerdata[0],res.Result.enabledServices);
                        });
                    }
                });
            });
        }

    }
}
