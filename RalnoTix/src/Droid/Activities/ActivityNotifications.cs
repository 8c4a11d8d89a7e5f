/*
 * Lets the user turn three push-notification topics on or off for this device. It picks a Switch
 * or CheckBox layout by SDK level, loads a cached HTML intro block into a WebView, then shows a
 * loading dialog while it fetches the device's current subscriptions. Once that answer arrives on
 * the UI thread, UpdateSwitchs sets every toggle and only then attaches the handlers. Each handler
 * sends one topic's new state and reverts the toggle if the server does not confirm it. All three
 * handlers share the reverting field, so a programmatic revert does not trigger a request.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using System.Threading.Tasks;
using System.Text;
using System.Net.Http;
using RalnoTix.Droid.Adapters;

namespace RalnoTix.Droid.Activities
{
	[Activity (Label="@string/opozorila",Theme="@style/MyTheme")]
	public class ActivityNotifications:ActivityBase
	{
		TextView textRegistrationStatus,textRegistrationId,textLastMsg;
		Button buttonRegister;
		/// <summary>
		/// reverting is true only while a handler flips its own toggle back, and every handler
		/// checks it first, so the flip does not start a request for any topic.
		/// </summary>
		bool registered, reverting;
		/// <summary>
		/// Holds the dialog shown during the subscription fetch; the toggle handlers declare a
		/// local progressDialog of their own, so they never dismiss this one.
		/// </summary>
		ProgressDialog progressDialog;
		/// <summary>
		/// Typed as CompoundButton so the same fields and handlers work with either the Switch or
		/// the CheckBox layout.
		/// </summary>
		CompoundButton notification_news_ToggleButton,notification_SendReadState_ToggleButton,notification_Invoice_ToggleButton;
        protected ProgressBar loader;
        protected LinearLayout servicesCnt;
		protected override void OnCreate (Bundle bundle)
		{
            bool use_switches=false;
            try
            {
                // Switch widgets need SDK 14 or later; an unreadable version number falls back to
                // the CheckBox layout.
                if (int.Parse(Global.GetAndroidVersionNumber().sdkNum) >= (int)BuildVersionCodes.IceCreamSandwich) use_switches = true;
            }
            catch { }
		    if (use_switches)
		    {
                OnCreate(bundle, Resource.Layout.notifications_switches);
		        notification_news_ToggleButton = FindViewById<Switch>(Resource.Id.notification_news_ToggleButton);
		        notification_SendReadState_ToggleButton = FindViewById<Switch>(Resource.Id.notification_SendReadState_ToggleButton);
		        notification_Invoice_ToggleButton = FindViewById<Switch>(Resource.Id.notification_Invoce_ToggleButton);
		    }
		    else
		    {
                OnCreate(bundle, Resource.Layout.notifications_switches_compat);
		        notification_news_ToggleButton = FindViewById<CheckBox>(Resource.Id.notification_news_ToggleButton);
		        notification_SendReadState_ToggleButton = FindViewById<CheckBox>(Resource.Id.notification_SendReadState_ToggleButton);
                notification_Invoice_ToggleButton = FindViewById<CheckBox>(Resource.Id.notification_Invoce_ToggleButton);
		    }

            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            servicesCnt = FindViewById<LinearLayout>(Resource.Id.servicesCnt);

            var web_view = FindViewById<WebView>(Resource.Id.webview_text);
            // The client is handed the loader ProgressBar before any HTML is requested.
            CustomWebViewClient webClient = new CustomWebViewClient(this);
            webClient.loader = loader;
            web_view.SetWebViewClient(webClient);

            web_view.SetBackgroundColor(Color.Transparent);
            web_view.SetBackgroundDrawable(null);
            web_view.SetBackgroundResource(0);
            web_view.Settings.JavaScriptEnabled = true;

            // Fetches the HTML block stored under opozorila_top_text at the scaled 32 dimension;
            // links are stripped before the result is loaded on the UI thread, and a refused token
            // leaves the WebView empty.
            RegisterAsyncTask((sd) =>
            {
                CachableHtmlBlocks.GetValue(
                        "opozorila_top_text", 
                        Global.scaleDimension(32, this),
                        false
                        )
                        .ContinueWith((Task<string> res) =>
                        {
                            if ((sd.CanExecute(res)))
                            {
                                RunOnUiThread(() => web_view.LoadDataWithBaseURL(null, Global.clearLinks(res.Result), "text/html", "utf-8", null));
                            }
                        });
            });
		    

            // Sets the initial states from the server first and only then attaches the handlers,
            // so setting Checked here does not send subscribe requests back to the server.
            Action<int[]> UpdateSwitchs = (opt) => 
            {
                // Topic ids are 1 for news, 2 for read state and 3 for invoices; for example opt =
                // {1, 3} turns news and invoices on and read state off, and an empty array turns
                // all three off.
                notification_news_ToggleButton.Checked = opt.Contains(1);
                notification_SendReadState_ToggleButton.Checked = opt.Contains(2);
                notification_Invoice_ToggleButton.Checked = opt.Contains(3);
                
                // Each toggle sends its new state at once. On failure, a refusal or no answer, the
                // state is flipped back without sending a request for the reverted state.
                notification_news_ToggleButton.CheckedChange += async(c,d)=>
                {
                    if (reverting) return;
                    // The dialog is cancelable, so the user may close it while the request is
                    // still awaited.
                    var progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.wait), Resources.GetString(Resource.String.please_wait_a_moment), true);
                    progressDialog.SetCancelable(true);
                    var token = ProvideToken();
                    // Topic 1 is sent with the toggle's already-changed Checked value. The
                    // continuation turns the call into one bool: a task that is not IsSuccess, or
                    // a response whose Success is false, gives false.
                    var result = await _service_proxy.SubscribePushNotification(ConfigurationManager.Config.DeviceToken,1,notification_news_ToggleButton.Checked,token)
                        .ContinueWith(t => t.IsSuccess() && t.Result.Success);
                    // If the activity's task token is no longer valid, the handler stops before
                    // touching views or the dialog.
                    if (!token.CanExecute())return;
                    // Reached only when the token still allows it; the dialog is closed whether
                    // the change succeeded or not.
                    progressDialog.Dismiss();
                    if(!result)
                    {
                        reverting = true;
                        notification_news_ToggleButton.Checked = !notification_news_ToggleButton.Checked;
                        reverting = false;
                    }

                };
                // Same flow as the news handler, for topic 2 and the read-state toggle.
                notification_SendReadState_ToggleButton.CheckedChange += async(c,d)=>
                {
                    if (reverting) return;
                    var progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.wait), Resources.GetString(Resource.String.please_wait_a_moment), true);
                    progressDialog.SetCancelable(true);
                    var token = ProvideToken();
                    var result = await _service_proxy.SubscribePushNotification(ConfigurationManager.Config.DeviceToken,2,notification_SendReadState_ToggleButton.Checked,token)
                        .ContinueWith(t => t.IsSuccess() && t.Result.Success);
                    if (!token.CanExecute())return;
                    progressDialog.Dismiss();
                    if(!result)
                    {
                        reverting = true;
                        notification_SendReadState_ToggleButton.Checked = !notification_SendReadState_ToggleButton.Checked;
                        reverting = false;
                    }

                };
                // Same flow for topic 3 and the invoice toggle.
                notification_Invoice_ToggleButton.CheckedChange += async(c,d)=>
                {
                    if (reverting) return;
                    var progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.wait), Resources.GetString(Resource.String.please_wait_a_moment), true);
                    progressDialog.SetCancelable(true);
                    var token = ProvideToken();
                    var result = await _service_proxy.SubscribePushNotification(ConfigurationManager.Config.DeviceToken,3,notification_Invoice_ToggleButton.Checked,token)
                        .ContinueWith(t => t.IsSuccess() && t.Result.Success);
                    if (!token.CanExecute())return;
                    progressDialog.Dismiss();
                    if(!result)
                    {
                        reverting = true;
                        notification_Invoice_ToggleButton.Checked = !notification_Invoice_ToggleButton.Checked;
                        reverting = false;
                    }

                };
                // Closes the loading dialog opened before GetPushSubscriptions.
                if(progressDialog!=null)
                    progressDialog.Dismiss();
            };


            // Shown before the fetch is registered, and UpdateSwitchs closes it. The dialog is
            // cancelable, and if the token refuses the result, UpdateSwitchs never runs, so no
            // handlers are attached and toggling sends nothing.
            progressDialog = ProgressDialog.Show(this, Resources.GetString(Resource.String.wait), Resources.GetString(Resource.String.loading_data), true);
            progressDialog.SetCancelable(true);
            RegisterAsyncTask((token) =>
            {
                // Subscriptions are looked up by the device token from the configuration, the same
                // value each toggle sends.
                _service_proxy.
                    GetPushSubscriptions(ConfigurationManager.Config.DeviceToken, token, null, null, error_action)
                    .ContinueWith((res) =>
                    {
                        if (token.CanExecute(res))
                        {
                            RunOnUiThread(() =>
                            {
                                // A null response or a null list is treated as no subscriptions,
                                // so every toggle starts off.
                                if (res.Result != null && res.Result.enabledSubscriptions != null)
                                    UpdateSwitchs(res.Result.enabledSubscriptions);
                                else UpdateSwitchs(new int[0]);
                            });
                        }
                    });
            });

		}

	}
}
