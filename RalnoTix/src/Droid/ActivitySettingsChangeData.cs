/*
 * Lets a customer review and change contact and consumption data. On create it locks the inputs,
 * loads an HTML header into a WebView and fetches customer data. The first record fills the fields
 * and stores the original yearly estimate and UMC amount in letniodjem and umc_temp. Submitting is
 * gated by the GDPR check box, which toggles the button, and by ValidateData, which compares the
 * current field text with those stored originals. Accepted input goes to
 * _service_proxy.UpdateUserData. The terms URL for the GDPR text is fetched separately and
 * rendered as an HTML anchor.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text.Method;
using Android.Webkit;
using Android.Widget;


using RalnoTix.Droid.Adapters;
using System.Collections.Generic;
using System.Threading;
using Android.Views;
namespace RalnoTix.Droid
{
	[Activity(Label = "@string/change_data", Theme = "@style/MyTheme",  LaunchMode=LaunchMode.SingleTop)]
	public class ActivitySettingsChangeData : ActivityBase
	{
		protected ProgressBar loader;
		protected EditText tf_enaslov; 
		protected EditText tf_telefon;
		protected EditText tf_dodatnespremembe; 
		protected EditText tf_predvidenletniodjem;
		protected EditText tf_visinamesecnegapavsala;

		protected Button btn_oddajspremembe;

		protected CheckBox GDPR_checkBox;
		protected TextView GDPR_textView;

		/// <summary>
		/// These hold the values as loaded from the server and stay empty until the data arrives.
		/// ValidateData compares against them to detect edits.
		/// </summary>
		protected string umc_temp;
		protected string letniodjem;


		protected override void OnCreate(Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.layout_change_data);

			loader = this.FindViewById<ProgressBar>(Resource.Id.loader);
			tf_enaslov = this.FindViewById<EditText>(Resource.Id.tf_email);
			tf_telefon = this.FindViewById<EditText>(Resource.Id.tf_telephone);
			tf_predvidenletniodjem = this.FindViewById<EditText>(Resource.Id.tf_energyestimatedper);
			tf_visinamesecnegapavsala = this.FindViewById<EditText>(Resource.Id.tf_estimatedamount);
			tf_dodatnespremembe = this.FindViewById<EditText>(Resource.Id.tf_additionalchange);

			btn_oddajspremembe = this.FindViewById<Button>(Resource.Id.btn_submit);

			GDPR_checkBox = FindViewById<CheckBox>(Resource.Id.GDPR_checkBox);
			GDPR_textView = FindViewById<TextView>(Resource.Id.GDPR_textView);

			var web_view = this.FindViewById<WebView>(Resource.Id.web_view);    
			var webViewClient = new CustomWebViewClient(this);
			webViewClient.loader= loader;
			web_view.SetWebViewClient(webViewClient);           



			web_view.SetBackgroundColor(Android.Graphics.Color.Transparent);
			web_view.SetBackgroundDrawable(null);
			web_view.SetBackgroundResource(0);
			web_view.Settings.JavaScriptEnabled = true;

			 RegisterAsyncTask  ((sd) => {
				CachableHtmlBlocks.GetValue("sprememba_podatkov_top_text", Activities.Global.scaleDimension(32 ,this) , false).ContinueWith(res => {
					if( sd.CanExecute(res))
					{
						this.RunOnUiThread( ()  => {
							string html = res.Result;
							web_view.LoadDataWithBaseURL (null, Activities.Global.clearLinks (html) 	, "text/html", "utf-8", null);
						});
					}
				});
			});


			// The parameter is assigned straight to Enabled, so true enables and false disables
			// every listed control.
			Action<bool> DisableEnableUserInput = (Disable) => {
				tf_enaslov.Enabled = tf_telefon.Enabled = tf_dodatnespremembe.Enabled = tf_predvidenletniodjem.Enabled =  
					tf_visinamesecnegapavsala.Enabled  = btn_oddajspremembe.Enabled = Disable;
			};

			// Inputs stay locked until the customer data arrives, so nothing can be typed before
			// the fields are filled.
			DisableEnableUserInput(false);

			umc_temp = string.Empty;
			letniodjem = string.Empty;

			// PhoneNo, EstimatedYearConsumption and EMail must be present, because the dictionary
			// indexer throws otherwise, and each value is cast to string. UMCAmount is optional;
			// when it is absent, umc_temp stays empty.
			Action<Dictionary<string, Object>> PopulateData = (data) => {

				tf_telefon.Text = (string) data["PhoneNo"];
				tf_predvidenletniodjem.Text = (string) data["EstimatedYearConsumption"];
				tf_enaslov.Text = (string) data["EMail"];
				if (data.ContainsKey("UMCAmount")) {
					tf_visinamesecnegapavsala.Text = (string)data["UMCAmount"];
				}
				if (data.ContainsKey("UMCAmount")) {
					umc_temp = (string)data["UMCAmount"]; 
				}
				letniodjem = (string)data["EstimatedYearConsumption"]; 
				DisableEnableUserInput(true);
				// The submit button is turned off again after the inputs are re-enabled, so the
				// GDPR check box must be clicked before anything can be sent.
				btn_oddajspremembe.Enabled = false;
			};




			this.RegisterAsyncTask((CancellationTokenSource token) => {

				_service_proxy.GetCustomerData(token, error_action:error_action).ContinueWith((res) => {
					if(token.CanExecute(res)) {
						this.RunOnUiThread(() => {
							// Only the first customer record is used.
							PopulateData(res.Result.custumerdata[0]);
						});
					} 
					else if(token.CanExecute())   
					{
						// This branch is reached when the load task faulted or was cancelled while
						// the activity's token was not. A failed load therefore alerts, while a
						// cancelled token stays silent.
						this.RunOnUiThread(() => {
							Activities.Global.Alert(this, this.Resources.GetString(Resource.String.error_title), Resources.GetString(Resource.String.could_not_load_data));
						});
					}         
				});
			});


			btn_oddajspremembe.Click += (sen, obj) =>{
				if (!ValidateData())
				{
					Activities.Global.Alert(this, Resources.GetString(Resource.String.error_title),
											Resources.GetString(Resource.String.please_enter_required_fields));
					return;
				}



				RegisterAsyncTask((sd) => {
					// The arguments are passed in this order: email, yearly estimate, UMC amount,
					// phone, additional changes.
					_service_proxy.UpdateUserData(tf_enaslov.Text, tf_predvidenletniodjem.Text, tf_visinamesecnegapavsala.Text,tf_telefon.Text, tf_dodatnespremembe.Text,
					error_action : error_action).ContinueWith((res) =>
					{
						if(sd.CanExecute(res)) {
							this.RunOnUiThread(() => {
								Activities.Global.Alert(this, Resources.GetString(Resource.String.success_save_title), Resources.GetString(Resource.String.successfully_saved_info));
							});
						} 
						else if(sd.CanExecute()) 
						{
							this.RunOnUiThread(() => {
								Activities.Global.Alert(this, Resources.GetString(Resource.String.error_title), Resources.GetString(Resource.String.unable_to_save_info));
							});
						}         
					});
				});
			};


			// This call runs outside RegisterAsyncTask and receives no cancellation source.
			GetUrlValue().ContinueWith(res => this.RunOnUiThread(() => {
				string url = res.Result;
				GDPR_textView.Clickable = true;
				GDPR_textView.TextFormatted = Android.Text.Html.FromHtml(this.Resources.GetString(Resource.String.Terms_And_Conditions_login_page) + ("<a href=" + url + ">") + this.Resources.GetString(Resource.String.Terms_And_Conditions_hyperlink_text) + "</a>");
				GDPR_textView.MovementMethod = new LinkMovementMethod();
			}));


			GDPR_checkBox.Click += (sen, obj) => {
				// Copies the check box state to the button on each click, so unchecking the box
				// disables submitting again.
				btn_oddajspremembe.Enabled = GDPR_checkBox.Checked;
			};
		}

		public async System.Threading.Tasks.Task<string> GetUrlValue()
		{
			var response = await _service_proxy.GetTermsAndConditionsUrl();

			return response.GetTermsAndConditionsUrl;
		}

		/// <summary>
		/// A changed estimate or a changed tf_visinamesecnegapavsala value requires text in
		/// tf_dodatnespremembe. For example, an original estimate of 3000 changed to 3500 with that
		/// field empty returns false. The email must also contain "@".
		/// </summary>
		public bool ValidateData()
		{

			if(tf_predvidenletniodjem.Text != letniodjem)
				if(string.IsNullOrEmpty(tf_dodatnespremembe.Text))
				return false;

			if(tf_visinamesecnegapavsala.Text != umc_temp)
				if(string.IsNullOrEmpty(tf_dodatnespremembe.Text))
				return false;

			if(!tf_enaslov.Text.Contains("@"))
				return false;
			
			return true;

		}

	}
}
