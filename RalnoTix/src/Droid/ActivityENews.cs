/*
 * Shows a newsletter sign-up screen. An HTML text block from CachableHtmlBlocks is loaded into a
 * transparent WebView, and a form with name, surname and email fields sends its values to
 * _service_proxy.RegisterNewsLetter. Both requests run inside RegisterAsyncTask lambdas. Their
 * results reach the views through RunOnUiThread, and only after TaskExtensions.CanExecute confirms
 * that the token is not cancelled and that the task completed without fault or cancellation. While
 * a submission is pending, the button is hidden and a progress bar is shown in its place.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using RalnoTix.Droid.Adapters;
using Android.Views;
namespace RalnoTix.Droid
{
	[Activity(Label = "@string/e_news", Theme = "@style/MyTheme")]
	public class ActivityENews : ActivityBase
	{

		protected Button submitButton;
		protected EditText name;
		protected EditText surname;
		protected EditText email;

		protected ProgressBar submitloader;

		protected override void OnCreate(Bundle savedInstanceState){

			OnCreate (savedInstanceState, Resource.Layout.layout_e_news);

			var web_view = this.FindViewById<WebView>(Resource.Id.web_view);    
			var webViewClient = new CustomWebViewClient(this);
			webViewClient.loader = this.FindViewById<ProgressBar> (Resource.Id.loader);
			web_view.SetWebViewClient(webViewClient);           
			web_view.SetWebViewClient( webViewClient);

			// Clearing the color, the drawable and the resource lets the layout background show
			// through the loaded HTML.
			web_view.SetBackgroundColor(Android.Graphics.Color.Transparent);
			web_view.SetBackgroundDrawable(null);
			web_view.SetBackgroundResource(0);
			web_view.Settings.JavaScriptEnabled = true;


			 RegisterAsyncTask  ((sd) => {

				CachableHtmlBlocks.GetValue("text_e_news", Activities.Global.scaleDimension(32 ,this) , false).ContinueWith(res => {
					// CanExecute is false if the token was cancelled or the fetch faulted, so in
					// that case the WebView is left untouched.
					if( sd.CanExecute(res))
					{
						this.RunOnUiThread( ()  => {
							string html = res.Result;
							web_view.LoadDataWithBaseURL (null, Activities.Global.clearLinks (html) 	, "text/html", "utf-8", null);
						});
					}
				});
			});


			submitButton = this.FindViewById<Button>(Resource.Id.btn_submit);
			name = this.FindViewById<EditText>(Resource.Id.tf_ime);
			surname = this.FindViewById<EditText>(Resource.Id.tf_priimek);
			email = this.FindViewById<EditText>(Resource.Id.tf_email);

			submitloader = this.FindViewById<ProgressBar>(Resource.Id.submit_loader);


			submitButton.Click += (object sen, EventArgs obj) =>
			{
				// The button is hidden before validation so a second tap cannot start another
				// request. The invalid branch and the response handler below swap it back.
				submitButton.Visibility = ViewStates.Gone;
				submitloader.Visibility = ViewStates.Visible;


				if (!ValidateData())
				{
					Activities.Global.Alert(this, this.Resources.GetString(Resource.String.error_title),
					                        this.Resources.GetString(Resource.String.please_enter_required_fields));
					submitButton.Visibility = ViewStates.Visible;
					submitloader.Visibility = ViewStates.Gone;
				}
				else
				{

					RegisterAsyncTask((sd) =>
					{
						// The same token source goes to the service call and to the CanExecute
						// check below.
						_service_proxy.RegisterNewsLetter(name.Text, surname.Text, email.Text, sd, error_action: error_action).ContinueWith((r) =>
						{
							if (sd.CanExecute(r))
							{
								this.RunOnUiThread(() =>
								{
									if (r.Result.success)
									{
										Activities.Global.Alert(this, this.Resources.GetString(Resource.String.success_save_title), Resources.GetString(Resource.String.newsletter_success));
									}
									else
									{
										// On failure, the server-supplied ErrorMessage is shown as
										// it is.
										Activities.Global.Alert(this, this.Resources.GetString(Resource.String.error_title), r.Result.ErrorMessage);
									}
									submitButton.Visibility = ViewStates.Visible;
									submitloader.Visibility = ViewStates.Gone;

								});
							}
						});                       
					});
				}

			};

		}

		/// <summary>
		/// Requires a non-empty name and surname and an email containing "@". For example, "a", "b"
		/// and "ab.com" pass the first two checks and fail on the last.
		/// </summary>
		public bool ValidateData()
		{

			if (string.IsNullOrEmpty(name.Text))
				return false;

			if (string.IsNullOrEmpty(surname.Text))
				return false;

			if (!email.Text.Contains("@"))
				return false;

			return true;

		}
	}
}
