using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace RalnoTix.Droid.Adapters
{
	/// <summary>
	/// Hides whichever loader it was given once the page has finished; links open in an outside app.
	/// </summary>
	public class CustomWebViewClient : WebViewClient
	{
		public ProgressBar loader;
		public LinearLayout loaderCnt;
		Activity activity;

		public CustomWebViewClient(Activity activity)
		{
			this.activity = activity;
		}

		public override void OnPageFinished(WebView view, string url)
		{
			base.OnPageFinished(view, url);
			if (loader != null)
				loader.Visibility = ViewStates.Gone;
			if (loaderCnt != null)
				loaderCnt.Visibility = ViewStates.Gone;
		}

		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			Intent intent = new Intent(Intent.ActionView);
			intent.SetData(Android.Net.Uri.Parse(url));
			activity.StartActivity(intent);
			return true;
		}
	}
}
