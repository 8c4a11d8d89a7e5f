/*
 * Shows a contact screen with two tappable rows, one opening the phone dialer and one opening an
 * email composer, above an HTML text block shown in a WebView. The phone number and email address
 * start with built-in defaults and are replaced once CachableHtmlBlocks returns values for their
 * keys. The HTML body comes from the same source. Each fetch continues as a task, is checked with
 * the token that RegisterAsyncTask passes in, and applies its result on the UI thread. A shared
 * touch handler dims a row's arrow while it is pressed and fires the row's click when the finger
 * lifts.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using RalnoTix.Droid.Adapters;
using RalnoTix.Droid.Activities;
using Uri = Android.Net.Uri;

namespace RalnoTix.Droid
{
	[Activity(Label = "@string/contact", Theme="@style/MyTheme", LaunchMode = LaunchMode.SingleTop)]
	public class ActivityContact : ActivityBase
	{
		protected ProgressBar loader;
		protected LinearLayout loaderCnt;
		/// <summary>
		/// Default number until the "number_poklici_nas" lookup completes; the click handler reads
		/// the field at tap time, so an update affects later taps.
		/// </summary>
		protected string telephone_number = "0800000";
		protected string email_address = "info@utility.example";
		Action<string> update_phone_number = (string data) =>
		{

		};
		Action<string> update_email = (string data) =>
		{

		};

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle, Resource.Layout.ActivityContact);
			Title = Resources.GetString(Resource.String.contact);

			LinearLayout callUs_cnt = FindViewById<LinearLayout>(Resource.Id.Contact_CallUs);
			LinearLayout writeUs_cnt = FindViewById<LinearLayout>(Resource.Id.Contact_WriteUs);
			// Removing before adding leaves at most one subscription of each handler on the view,
			// even if this code runs again for it.
			callUs_cnt.Touch -= ActivityContact_Touch;
			callUs_cnt.Touch += ActivityContact_Touch;
			callUs_cnt.Click -= callUs_cnt_Click;
			callUs_cnt.Click += callUs_cnt_Click;
			writeUs_cnt.Touch -= ActivityContact_Touch;
			writeUs_cnt.Touch += ActivityContact_Touch;
			writeUs_cnt.Click -= writeUs_cnt_Click;
			writeUs_cnt.Click += writeUs_cnt_Click;



			loader = FindViewById<ProgressBar>(Resource.Id.Loader);
			loaderCnt = FindViewById<LinearLayout>(Resource.Id.LoaderCnt);
			// The Multiply filter tints the spinner's indeterminate drawable with the parsed
			// colour.
			loader.IndeterminateDrawable.SetColorFilter(Color.ParseColor("#FFa6a6a6"), PorterDuff.Mode.Multiply);
			loader.Visibility = ViewStates.Visible;
			WebView web_view = FindViewById<WebView>(Resource.Id.TextWebView);

			// The loader container is handed to the web view client along with the activity.
			web_view.SetWebViewClient(new CustomWebViewClient(this) { loaderCnt = this.loaderCnt });
			web_view.SetBackgroundColor(Color.Transparent);
			web_view.SetBackgroundDrawable(null);
			web_view.SetBackgroundResource(0);

			web_view.Settings.JavaScriptEnabled = true;


			RegisterAsyncTask((sd) =>
			{
				CachableHtmlBlocks.GetRawValue("number_poklici_nas")
					.ContinueWith(res =>
					{
						// A result is applied only when the token accepts this task. View changes
						// go through RunOnUiThread because the continuation may run off the UI
						// thread.
						if (sd.CanExecute(res))
							RunOnUiThread(() =>
							{
								telephone_number = res.Result;
								callUs_cnt.Click -= callUs_cnt_Click;
								callUs_cnt.Click += callUs_cnt_Click;
							});

					});

				CachableHtmlBlocks.GetRawValue("email_pisi_nam")
					.ContinueWith(res =>
					{
						if (sd.CanExecute(res))
							RunOnUiThread(() =>
							{
								email_address = res.Result;
								writeUs_cnt.Click -= writeUs_cnt_Click;
								writeUs_cnt.Click += writeUs_cnt_Click;
							});
					});

				CachableHtmlBlocks.GetValue("contact_info", RalnoTix.Droid.Activities.Global.scaleDimension(40, this)).ContinueWith(res =>
				{
					if (sd.CanExecute(res))
						RunOnUiThread(() =>
						{
							// The HTML passes through Global.clearLinks first. A null base URL
							// gives relative references no origin.
							web_view.LoadDataWithBaseURL(null, RalnoTix.Droid.Activities.Global.clearLinks(res.Result), "text/html", "utf-8", null);
						});

				});
			});

		}

		void ActivityContact_Touch(object sender, View.TouchEventArgs e)
		{
			ImageView arrow = ((View)sender).FindViewById<ImageView>(Resource.Id.arrow);
			switch (e.Event.Action)
			{
				case MotionEventActions.Down:
					arrow.SetAlpha(150);
					break;
				case MotionEventActions.Move:
					break;
				case MotionEventActions.Up:
					// Subscribing to Touch in Xamarin.Android marks the event handled by default,
					// so the view's own click detection does not run. This PerformClick is what
					// raises Click.
					arrow.SetAlpha(255);
					((View)sender).PerformClick();
					break;
				case MotionEventActions.Cancel:
				case MotionEventActions.Outside:
					arrow.SetAlpha(255);
					break;

			}
		}

		void writeUs_cnt_Click(object sender, EventArgs e)
		{
			var email = new Intent(Intent.ActionSend);
			email.PutExtra(Intent.ExtraEmail, new string[] { email_address });
			// The message/rfc822 type limits the chooser to apps that handle email.
			email.SetType("message/rfc822");
			StartActivity(email);
		}

		void callUs_cnt_Click(object sender, EventArgs e)
		{
			// ActionView with a tel: URI opens the dialer with the number filled in; it does not
			// place the call.
			var uri = Uri.Parse("tel:" + telephone_number);
			var intent = new Intent(Intent.ActionView, uri);
			StartActivity(intent);
		}
	}
}
