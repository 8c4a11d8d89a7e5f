/*
 * Lists the customer's supply points as rows in a LinearLayout. A tap stores that point and its
 * posting group in the configuration and returns to ActivityHome, clearing the activities above
 * it.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using static RalnoTix.DataModel;

namespace RalnoTix.Droid.Adapters
{
	/// <summary>
	/// One row per customer of the list; a tap makes it the current supply point and goes home.
	/// </summary>
	public class DataAdapterSuplayPoints
	{
		/// <summary>
		/// Must be set before render is called.
		/// </summary>
		public DataCollection data;
		Activity activity;
		LinearLayout cnt;

		public DataAdapterSuplayPoints(Activity activity, LinearLayout cnt)
		{
			this.activity = activity;
			this.cnt = cnt;
		}

		public void render()
		{
			cnt.RemoveAllViews();
			foreach (var row in data) {
				// Each row needs CustomerNo. and CustomerPostingGroup holding strings or null; any
				// other type makes the cast throw.
				string suplayPoint = (string)row["CustomerNo."];
				string postingGroup = (string)row["CustomerPostingGroup"];
				View view = LayoutInflater.From(activity).Inflate(Resource.Layout.suplay_point_item, null);
				view.FindViewById<TextView>(Resource.Id.suplay_point_no).Text = suplayPoint;
				view.FindViewById<TextView>(Resource.Id.suplay_point_group).Text = postingGroup;
				// An Address of "A" and a City of "B" show as "A, B".
				view.FindViewById<TextView>(Resource.Id.suplay_point_address).Text = row["Address"] + ", " + row["City"];
				view.Click += (sender, e) => {
					ConfigurationManager.Config.SuplayPoint = suplayPoint;
					ConfigurationManager.Config.CustomerPostingGroup = postingGroup;
					var intent = new Intent(activity, typeof(ActivityHome));
					intent.SetFlags(ActivityFlags.ClearTop);
					activity.StartActivity(intent);
				};
				cnt.AddView(view);
			}
		}
	}
}
