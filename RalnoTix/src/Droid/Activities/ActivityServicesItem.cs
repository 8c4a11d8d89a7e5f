/*
 * Shows the service held in Global.ServiceItem: two WebViews filled with cached HTML blocks and
 * two buttons that toggle the service's enabled state through _service_proxy. Both fetches and the
 * toggle run inside RegisterAsyncTask. Their continuations check sd.CanExecute before touching
 * views and marshal onto the UI thread. A successful toggle sets Global.serviceItemProcessing and
 * swaps to a success layout. OnCreate checks that flag first, so a recreated activity opens
 * straight onto the success screen.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using RalnoTix.Droid.Adapters;
using ModernHttpClient;
using static RalnoTix.DataModel;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/storitve", Theme = "@style/MyTheme")]
    public class ActivityServicesItem : ActivityBase
    {
        protected ProgressBar loader_top, loader_bottom, submitloader_port, submitloader_land;
        protected Button enable_disable_button_top, enable_disable_button_bottom;

        protected override void OnCreate(Bundle bundle)
        {
            // Set only after a successful status change. While true, the details layout and its
            // loaders, WebViews and buttons are never set up.
            if (Global.serviceItemProcessing)
            {
                OnCreate(bundle, Resource.Layout.service_submit_success);
                doneScreenIni();
                return;
            }

            OnCreate(bundle, Resource.Layout.service_details);

            loader_top = FindViewById<ProgressBar>(Resource.Id.loader);

            string webview_top_key;
            string webview_bottom_key;
            bool is_service_enabled;

            // Key, state and title are copied from Global.ServiceItem once, at creation.
            webview_top_key = Global.ServiceItem.webview_top_key;
            webview_bottom_key = Global.ServiceItem.webview_bottom_key;
            is_service_enabled = Global.ServiceItem.enabled;

            Title = Global.ServiceItem.title;

            // Both submit loaders are always shown and hidden together, and so are both toggle
            // buttons.
            loader_top = FindViewById<ProgressBar>(Resource.Id.service_details_top_loader);
            loader_bottom = FindViewById<ProgressBar>(Resource.Id.service_details_bottom_loader);
            submitloader_port = FindViewById<ProgressBar>(Resource.Id.service_details_bottom_submitloader_port);
            submitloader_land = FindViewById<ProgressBar>(Resource.Id.service_details_bottom_submitloader_land);

            var webview_top = FindViewById<WebView>(Resource.Id.service_details_webview_top);
            // Each WebView gets its own client instance bound to its own loader.
            CustomWebViewClient webClient_top = new CustomWebViewClient(this);
            webClient_top.loader = loader_top;
            webview_top.SetWebViewClient(webClient_top);
            webview_top.SetBackgroundColor(Color.Transparent);
            webview_top.SetBackgroundDrawable(null);
            webview_top.SetBackgroundResource(0);
            webview_top.Settings.JavaScriptEnabled = true;


            var webview_bottom = FindViewById<WebView>(Resource.Id.service_details_webview_bottom);
            CustomWebViewClient webClient_bottom = new CustomWebViewClient(this);
            webClient_bottom.loader = loader_bottom;
            webview_bottom.SetWebViewClient(webClient_bottom);
            webview_bottom.SetBackgroundColor(Color.Transparent);
            webview_bottom.SetBackgroundDrawable(null);
            webview_bottom.SetBackgroundResource(0);
            webview_bottom.Settings.JavaScriptEnabled = true; 

            // Both block fetches start inside one registered task and finish independently, in
            // either order. Each continuation may run off the UI thread, so it checks
            // sd.CanExecute and then loads its HTML via RunOnUiThread.
            RegisterAsyncTask((sd) =>
            {
            CachableHtmlBlocks.GetValue(
                        webview_top_key, 
                        Global.scaleDimension(32, this),
                        false
                        )
                        .ContinueWith((Task<string> res) =>
                        {
                            if ((sd.CanExecute(res)))
                            {
                                // The fetched HTML passes through clearLinks and then
                                // scaleAssetImage before loading, with a null base URL.
                                RunOnUiThread(() => webview_top.LoadDataWithBaseURL(null, Global.scaleAssetImage(Global.clearLinks(res.Result), this), "text/html", "utf-8", null));
                            }
                        });
            CachableHtmlBlocks.GetValue(
                        webview_bottom_key, 
                        Global.scaleDimension(32, this),
                        false
                        )
                        .ContinueWith((Task<string> res) =>
                        {
                            if ((sd.CanExecute(res)))
                            {
                                RunOnUiThread(() => webview_bottom.LoadDataWithBaseURL(null, Global.scaleAssetImage(Global.clearLinks(res.Result), this), "text/html", "utf-8", null));
                            }
                        });
           });
 
            enable_disable_button_top = FindViewById<Button>(Resource.Id.service_details_top_button_disable);
            enable_disable_button_bottom = FindViewById<Button>(Resource.Id.service_details_bottom_button_disable);
            // The label names the action a tap will perform: "disable" when the service is
            // currently enabled, "enable" otherwise.
            if (is_service_enabled)
            {
                enable_disable_button_top.Text = this.Resources.GetString(Resource.String.service_disable);
                enable_disable_button_bottom.Text = this.Resources.GetString(Resource.String.service_disable);
            }
            else
            {
                enable_disable_button_top.Text = this.Resources.GetString(Resource.String.service_enable);
                enable_disable_button_bottom.Text = this.Resources.GetString(Resource.String.service_enable);
            }

            // Removing the handler before adding it keeps it from being attached twice to the same
            // button.
            enable_disable_button_top.Click -= enable_disable_button_Click;
            enable_disable_button_top.Click += enable_disable_button_Click;
            enable_disable_button_bottom.Click -= enable_disable_button_Click;
            enable_disable_button_bottom.Click += enable_disable_button_Click;
        }

        /// <summary>
        /// Hides both buttons and shows both loaders for the duration of one request. It asks for
        /// the opposite of the current Global.ServiceItem.enabled value.
        /// </summary>
        void enable_disable_button_Click(object sender, EventArgs e)
        {
            submitloader_port.Visibility = ViewStates.Visible;
            submitloader_land.Visibility = ViewStates.Visible;
            enable_disable_button_bottom.Visibility = ViewStates.Gone;
            enable_disable_button_top.Visibility = ViewStates.Gone;

            RegisterAsyncTask((sd) =>
            {
                _service_proxy
                .ChangeServiceStatus(Global.ServiceItem.service_type, !Global.ServiceItem.enabled, sd, null, null, error_action)
                .ContinueWith((res) =>
                {
                    if (sd.CanExecute(res))
                    {
                        RunOnUiThread(() =>
                        {
                            // On success the flag is set before the layout swap so later
                            // recreation also shows the success screen. left_menu_ini is called
                            // again for the new layout, and the old loader and button fields now
                            // refer to views no longer shown.
                            if (res.Result.Success)
                            {
                                Global.serviceItemProcessing = true;
                                SetContentView(Resource.Layout.service_submit_success);
                                left_menu_ini();
                                doneScreenIni();
                            }
                            else
                            {
                                // On failure the user is alerted, and the buttons and loaders are
                                // restored so the toggle can be retried.
                                Global.Alert(this, Resources.GetString(Resource.String.error), Resources.GetString(Resource.String.checkInternetConnection));
                                submitloader_port.Visibility = ViewStates.Gone;
                                submitloader_land.Visibility = ViewStates.Gone;
                                enable_disable_button_bottom.Visibility = ViewStates.Visible;
                                enable_disable_button_top.Visibility = ViewStates.Visible;
                            }
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Wires the success layout's button to close the activity. It runs both when OnCreate
        /// finds the flag set and right after a successful toggle.
        /// </summary>
        protected void doneScreenIni()
        {
            FindViewById<Button>(Resource.Id.service_submit_success_button).Click += delegate(object sen, EventArgs obj)
            {
                Finish();
            };
        }

    }
}
