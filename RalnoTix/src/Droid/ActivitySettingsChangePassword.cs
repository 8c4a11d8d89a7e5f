/*
 * Collects the old, new and confirmed passwords, checks them locally, then calls
 * _service_proxy.ChangePassword and reports the server's answer in an alert. Header text from
 * CachableHtmlBlocks is shown in a WebView whose client receives the same loader progress bar.
 * While a request is pending, the submit button is hidden and the loader is shown. The response
 * handler and the overridden error handler both restore them, and the error handler skips errors
 * whose token was cancelled.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Webkit;
using Android.Widget;

using RalnoTix.Droid.Adapters;
using Newtonsoft.Json;
using Android.Views;
namespace RalnoTix.Droid
{
	[Activity(Label = "@string/change_password", Theme = "@style/MyTheme",  LaunchMode=LaunchMode.SingleTop)]

	public class ActivitySettingsChangePassword : ActivityBase
	{
		protected EditText old_password;
		protected EditText new_password;
		protected EditText confirm_new_password;

		protected Button submit_button;

		protected ProgressBar loader; 
		protected override void OnCreate(Bundle bundle)
		{

			OnCreate (bundle, Resource.Layout.layout_change_password);

			old_password = this.FindViewById<EditText>(Resource.Id.tf_old_password);
			new_password = this.FindViewById<EditText>(Resource.Id.tf_new_password);
			confirm_new_password = this.FindViewById<EditText>(Resource.Id.tf_confirm_new_password);
			submit_button = FindViewById<Button>(Resource.Id.btn_submit);
			loader = this.FindViewById<ProgressBar>(Resource.Id.loader);
			submit_button.Click += (sen, obj) =>
			{
				// The empty checks run before the button is hidden, so this early return needs no
				// UI restore. The mismatch check below runs after hiding, so it must restore the
				// button itself.
				if((new_password.Text == "") || (confirm_new_password.Text == "")|| (old_password.Text == "" ))
				{
					Activities.Global.Alert(this, this.Resources.GetString(Resource.String.error_title), this.Resources.GetString(Resource.String.you_need_to_enter_old_and_new));
					return;
				}

				submit_button.Visibility = ViewStates.Gone;
				loader.Visibility = ViewStates.Visible;
				if(new_password.Text != confirm_new_password.Text)
				{
					Activities.Global.Alert(this, this.Resources.GetString(Resource.String.error_title), this.Resources.GetString(Resource.String.passwords_are_not_the_same));
					loader.Visibility = ViewStates.Gone;
					submit_button.Visibility = ViewStates.Visible;
					return;
				}

				RegisterAsyncTask((sd)=> {

					// ChangePassword receives the new password before the old one.
					_service_proxy.ChangePassword(new_password.Text, old_password.Text, sd , error_action :error_action ).ContinueWith((r) => {
						if( sd.CanExecute(r))
						{
							DataModel.ChangePassword.Response resultData = r.Result;
							RunOnUiThread(() => {
								// ErrorMesage, spelled as on the response type, carries the
								// server's reason.
								if(resultData.Success == false)
								{
									Activities.Global.Alert(this, Resources.GetString(Resource.String.error_title), resultData.ErrorMesage);
								}
								else
								{
									Activities.Global.Alert(this, Resources.GetString(Resource.String.success_save_title), this.Resources.GetString(Resource.String.successfully_changed_pass));
								}

								loader.Visibility = ViewStates.Gone;
								submit_button.Visibility = ViewStates.Visible;
							});

						}
					});
				});
			};




			var web_view = this.FindViewById<WebView>(Resource.Id.web_view);    
			var webViewClient = new CustomWebViewClient(this);
			web_view.SetWebViewClient(webViewClient);
			// The client receives the same loader that the submit flow shows and hides.
			webViewClient.loader = loader;

			web_view.SetBackgroundColor(Android.Graphics.Color.Transparent);
			web_view.SetBackgroundDrawable(null);
			web_view.SetBackgroundResource(0);
			web_view.Settings.JavaScriptEnabled = true;


			 RegisterAsyncTask  ((sd) => {
				CachableHtmlBlocks.GetValue("text_change_password_top", Activities.Global.scaleDimension(32 ,this) , false).ContinueWith(res => {
					if( sd.CanExecute(res))
					{
						this.RunOnUiThread( ()  => {
							string html = res.Result;
							web_view.LoadDataWithBaseURL (null, Activities.Global.clearLinks (html) 	, "text/html", "utf-8", null);
						});
					}
				});
			});



		}


		/// <summary>
		/// Assigns the error_action passed to the service calls above. A failed request therefore
		/// also hides the loader and brings back the submit button.
		/// </summary>
		protected override void DefineActionErrorHandler()
		{
			error_action = (error_type, cancelation_token) =>
			{
				// Errors from cancelled sources are dropped without an alert. A null source counts
				// as not cancelled, so it still alerts.
				if((cancelation_token != null) && cancelation_token.IsCancellationRequested)
				{
					return;
				}

				this.RunOnUiThread(() => {
					Activities.Global.Alert(this, this.Resources.GetString(Resource.String.error_title),
						                               this.GetString(Resource.String.alert_connection_problem_text));


					loader.Visibility = ViewStates.Gone;
					submit_button.Visibility = ViewStates.Visible;
				});
			};
		}
	}
}
