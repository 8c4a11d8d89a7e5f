/*
 * Builds the settings screen: an HTML text block in a WebView and menu rows that open the
 * personal-data or password screens. Each option has two row ids, a plain one and an _RU one,
 * wired to the same handlers. The HTML is fetched through CachableHtmlBlocks inside
 * RegisterAsyncTask and checked against the task token. It is then loaded on the UI thread. Touch
 * handling dims a row's arrow while it is pressed and raises the row's click when the finger
 * lifts.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using RalnoTix.Droid.Adapters;
using RalnoTix.Droid.Activities;

namespace RalnoTix.Droid
{
	[Activity(Label = "@string/settings", Theme = "@style/MyTheme")]
	public class ActivitySettings : ActivityBase
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState, Resource.Layout.ActivitySettings);
			WebView web_view = FindViewById<WebView>(Resource.Id.SettingsWebView);


			// Here the ProgressBar itself is given to the client as its loader, not a container as
			// on the contact screen.
			web_view.SetWebViewClient(new CustomWebViewClient(this) { loader = this.FindViewById<ProgressBar>(Resource.Id.Loader) });
			web_view.SetBackgroundColor(Color.Transparent);
			web_view.SetBackgroundDrawable(null);
			web_view.SetBackgroundResource(0);

			web_view.Settings.JavaScriptEnabled = true;

			RegisterAsyncTask((s) =>
			{
				// Only when the token accepts the task does the cleaned HTML get loaded, and that
				// happens on the UI thread.
				CachableHtmlBlocks.GetValue("text_settings", Global.scaleDimension(32, this)).ContinueWith(res =>
				{
					if (s.CanExecute(res))
						RunOnUiThread(() =>
						{
							web_view.LoadDataWithBaseURL(null, RalnoTix.Droid.Activities.Global.clearLinks(res.Result), "text/html", "utf-8", null);

						});
				});
			});

			// Both ids of each option get the same Touch and Click handlers, so either row behaves
			// the same.
			FindViewById<LinearLayout>(Resource.Id.OptionsMenu_ChangePersonalInformation).Touch += ActivitySettings_Touch;
			FindViewById<LinearLayout>(Resource.Id.OptionsMenu_ChangePersonalInformation_RU).Touch += ActivitySettings_Touch;
			FindViewById<LinearLayout>(Resource.Id.OptionsMenu_ChangePersonalInformation).Click += ActivitySettings_Data_Click;
			FindViewById<LinearLayout>(Resource.Id.OptionsMenu_ChangePersonalInformation_RU).Click += ActivitySettings_Data_Click;
			FindViewById<LinearLayout>(Resource.Id.OptionsMenu_ChangePassword).Touch += ActivitySettings_Touch;
			FindViewById<LinearLayout>(Resource.Id.OptionsMenu_ChangePassword_RU).Touch += ActivitySettings_Touch;
			FindViewById<LinearLayout>(Resource.Id.OptionsMenu_ChangePassword).Click += ActivitySettings_Password_Click;
			FindViewById<LinearLayout>(Resource.Id.OptionsMenu_ChangePassword_RU).Click += ActivitySettings_Password_Click;
		}

		void ActivitySettings_Touch(object sender, View.TouchEventArgs e)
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
					// Touch subscription consumes the event, so this PerformClick is what triggers
					// the Data or Password click handler.
					arrow.SetAlpha(255);
					((View)sender).PerformClick();
					break;
				case MotionEventActions.Cancel:
				case MotionEventActions.Outside:
					arrow.SetAlpha(255);
					break;

			}
		}

		void ActivitySettings_Data_Click(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(ActivitySettingsChangeData));
			// With ClearTop, if the target activity is already in the task, the activities above
			// it are finished and that instance is reused instead of stacking another.
			intent.SetFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}

		void ActivitySettings_Password_Click(object sender, EventArgs e)
		{
			var intent = new Intent(this, typeof(ActivitySettingsChangePassword));
			intent.SetFlags(ActivityFlags.ClearTop);
			StartActivity(intent);
		}
	}
}
