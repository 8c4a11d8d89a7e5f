/*
 * ListView adapter over an array of news lines. Each row shows the title, date and headline, and a
 * tap copies the item into Global.NewsItem before opening ActivityNewsItem.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using RalnoTix.Droid.Activities;
using static RalnoTix.DataModel;

namespace RalnoTix.Droid.Adapters
{
	/// <summary>
	/// News list rows: title, date and headline; a tap opens the item.
	/// </summary>
	public class DataAdapterNews : BaseAdapter
	{
		/// <summary>
		/// Must be set before the adapter is used, because Count reads its length.
		/// </summary>
		public GetNews.NewsLine[] data;
		Activity activity;

		public DataAdapterNews(Activity activity)
		{
			this.activity = activity;
		}

		public override int Count
		{
			get { return data.Length; }
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			GetNews.NewsLine item = data[position];
			// Formatted once, so the row and the opened item show the same text. Dots are literal
			// in a custom format, so every culture gives day.month.year.
			string date = item.Created.ToString("dd.MM.yyyy");
			View view = LayoutInflater.From(activity).Inflate(Resource.Layout.news_list_item, null);
			view.FindViewById<TextView>(Resource.Id.news_item_title).Text = item.Title;
			view.FindViewById<TextView>(Resource.Id.news_item_date).Text = date;
			view.FindViewById<TextView>(Resource.Id.news_item_headline).Text = item.Headline;
			view.Click += (sender, e) => {
				Global.NewsItem.Title = item.Title;
				Global.NewsItem.Date = date;
				Global.NewsItem.Body = item.Body;
				activity.StartActivity(typeof(ActivityNewsItem));
			};
			return view;
		}
	}
}
