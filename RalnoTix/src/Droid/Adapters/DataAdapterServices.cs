/*
 * Builds rows for three services in a LinearLayout and shows whether each one is enabled. Calls
 * must come in this order: retrieveData creates the rows, render inflates them and keeps each
 * status view, and updateImages then sets the enabled flags and the status texts. A tap copies its
 * row into Global.ServiceItem and opens ActivityServicesItem.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using RalnoTix.Droid.Activities;
using static RalnoTix.DataModel;

namespace RalnoTix.Droid.Adapters
{
	/// <summary>
	/// Rows of the three services with their state; a tap opens the service's details.
	/// </summary>
	public class DataAdapterServices
	{
		LinearLayout cnt;
		Activity activity;
		/// <summary>
		/// The order of this list matters: updateImages maps index 0, 1 and 2 to LOP, EINVOICE and
		/// SEPA.
		/// </summary>
		List<ServiceRow> services;

		class ServiceRow
		{
			public string title, top_key, bottom_key;
			public ServiceType type;
			public bool enabled;
			/// <summary>
			/// Set by render and written by updateImages.
			/// </summary>
			public TextView status;
		}

		public DataAdapterServices(LinearLayout cnt, Activity activity)
		{
			this.cnt = cnt;
			this.activity = activity;
		}

		public void retrieveData()
		{
			services = new List<ServiceRow> {
				new ServiceRow { title = activity.Resources.GetString(Resource.String.service_lop), top_key = "storitev_lop_top", bottom_key = "storitev_lop_bottom", type = ServiceType.UseSelfReading },
				new ServiceRow { title = activity.Resources.GetString(Resource.String.service_einvoice), top_key = "storitev_einvoice_top", bottom_key = "storitev_einvoice_bottom", type = ServiceType.UserEInvoice },
				new ServiceRow { title = activity.Resources.GetString(Resource.String.service_sepa), top_key = "storitev_sepa_top", bottom_key = "storitev_sepa_bottom", type = ServiceType.UseStandingOrder }
			};
		}

		public void render()
		{
			cnt.RemoveAllViews();
			foreach (var service in services) {
				View view = LayoutInflater.From(activity).Inflate(Resource.Layout.service_item, null);
				view.FindViewById<TextView>(Resource.Id.service_item_title).Text = service.title;
				service.status = view.FindViewById<TextView>(Resource.Id.service_item_status);
				view.Click += (sender, e) => {
					// Read at tap time, so enabled reflects the latest updateImages call.
					Global.ServiceItem.title = service.title;
					Global.ServiceItem.webview_top_key = service.top_key;
					Global.ServiceItem.webview_bottom_key = service.bottom_key;
					Global.ServiceItem.enabled = service.enabled;
					Global.ServiceItem.service_type = service.type;
					activity.StartActivity(typeof(ActivityServicesItem));
				};
				cnt.AddView(view);
			}
		}

		/// <summary>
		/// Marks each service enabled or not from the customer's enabled services.
		/// </summary>
		public void updateImages(Dictionary<string, object> customerRow, CustomerData.EnabledServices enabledServices)
		{
			// Only a value equal to true enables a service; anything else leaves it disabled.
			services[0].enabled = enabledServices.LOP == true;
			services[1].enabled = enabledServices.EINVOICE == true;
			services[2].enabled = enabledServices.SEPA == true;
			// Needs render to have run first, because otherwise status is still null.
			foreach (var service in services)
				service.status.Text = activity.Resources.GetString(service.enabled ? Resource.String.service_enabled : Resource.String.service_disabled);
		}
	}
}
