/*
 * Shows the signed-in customer's data for the current supply point. It fills eight text views from
 * the first customer data row, each matched to its key in the fields table.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace RalnoTix.Droid
{
	[Activity(Label = "@string/user_profile", Theme = "@style/MyTheme")]
	public class ActivityUserProfile : ActivityBase
	{
		protected override void OnCreate(Bundle bundle)
		{
			OnCreate(bundle, Resource.Layout.layout_user_profile);
			var loader = FindViewById<ProgressBar>(Resource.Id.loader);

			// View id and the customer data key it shows.
			var fields = new Dictionary<int, string> {
				{ Resource.Id.profile_customer_no, "CustomerNo." },
				{ Resource.Id.profile_name, "Name" },
				{ Resource.Id.profile_address, "Address" },
				{ Resource.Id.profile_city, "City" },
				{ Resource.Id.profile_phone, "PhoneNo" },
				{ Resource.Id.profile_email, "EMail" },
				{ Resource.Id.profile_estimated_consumption, "EstimatedYearConsumption" },
				{ Resource.Id.profile_umc, "UMCAmount" }
			};

			RegisterAsyncTask((sd) => {
				_service_proxy.GetCustomerData(sd, null, null, error_action).ContinueWith((res) => {
					if (sd.CanExecute(res)) {
						RunOnUiThread(() => {
							// Only the first row is shown; an empty list would throw here.
							var data = res.Result.custumerdata[0];
							foreach (var field in fields) {
								object value;
								// A missing key leaves value null, and Convert.ToString turns null
								// into an empty text, so that field shows blank.
								data.TryGetValue(field.Value, out value);
								FindViewById<TextView>(field.Key).Text = Convert.ToString(value);
							}
							loader.Visibility = ViewStates.Gone;
						});
					}
				});
			});
		}
	}
}
