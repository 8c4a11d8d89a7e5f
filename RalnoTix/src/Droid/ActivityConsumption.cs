/*
 * Asks for a consumption year and an optional second year, then fetches consumption data on a
 * background task. The result is turned into a chart page and handed to ActivityConsumptionGraph
 * through Activities.Global.chartHtml.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace RalnoTix.Droid
{
	[Activity(Label = "@string/consumption", Theme = "@style/MyTheme")]
	public class ActivityConsumption : ActivityBase
	{
		protected override void OnCreate(Bundle bundle)
		{
			OnCreate(bundle, Resource.Layout.layout_consumption);

			var year = FindViewById<EditText>(Resource.Id.tf_year);
			var second_year = FindViewById<EditText>(Resource.Id.tf_second_year);
			var show_button = FindViewById<Button>(Resource.Id.btn_show);
			var loader = FindViewById<ProgressBar>(Resource.Id.loader);

			show_button.Click += (sen, obj) => {
				// Only the first year is required; an empty second year goes to the service as an
				// empty string.
				if (string.IsNullOrEmpty(year.Text)) {
					Activities.Global.Alert(this, Resources.GetString(Resource.String.error_title), Resources.GetString(Resource.String.please_enter_required_fields));
					return;
				}
				string year_text = year.Text, second_year_text = second_year.Text;
				show_button.Visibility = ViewStates.Gone;
				loader.Visibility = ViewStates.Visible;

				RegisterAsyncTask((sd) => {
					_service_proxy.GetConsumption(year_text, second_year_text, sd, null, null, error_action).ContinueWith((res) => {
						if (sd.CanExecute(res)) {
							RunOnUiThread(() => {
								// ActivityConsumptionGraph shows the page it finds here.
								Activities.Global.chartHtml = DataModel.ConsumptionPreview.GetChartData(res.Result);
								// The button is restored before the graph opens, so coming back
								// shows the form ready for another query.
								loader.Visibility = ViewStates.Gone;
								show_button.Visibility = ViewStates.Visible;
								StartActivity(typeof(Activities.ActivityConsumptionGraph));
							});
						}
					});
				});
			};
		}
	}
}
