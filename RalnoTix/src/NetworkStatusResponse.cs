/*
 * Reports whether the Android device has an active connection and whether Wi-Fi is available, via
 * the system ConnectivityManager. NetworkStatusResponse starts as ServerError.
 */
using System;
using System.Linq;

namespace RalnoTix
{
    public class NetworkStatusResponse
    {
        public NetworkStatusEnum networkStatus;

        public NetworkStatusResponse()
        {
            networkStatus = NetworkStatusEnum.ServerError;
        }
    }
	public static class Reachability
	{
		/// <summary>
		/// No remote host is contacted by either method.
		/// </summary>
		public static NetworkStatus InternetConnectionStatus()
		{
			return Reachability.RemoteHostStatus();
		}

		public static NetworkStatus RemoteHostStatus()
		{
			// These calls run outside the try, so their exceptions reach the caller.
			var connectivityManager = (Android.Net.ConnectivityManager)RalnoTix.Droid.MyApplication.getAppContext().GetSystemService(Android.Content.Context.ConnectivityService);
			var activeConnection = connectivityManager.ActiveNetworkInfo;

			try
			{
				if (activeConnection != null && activeConnection.IsConnected)
				{
					// Reports Wi-Fi whenever any Wi-Fi entry is available, even if the active
					// connection is of another type.
					var info = connectivityManager.GetAllNetworkInfo()
						.Where(item => item.Type == Android.Net.ConnectivityType.Wifi)
						.FirstOrDefault();

					if (info != null && info.IsAvailable)
					{
						return NetworkStatus.ReachableViaWiFiNetwork;
					}
					else
					{
						return NetworkStatus.ReachableViaCarrierDataNetwork;
					}

				}
				else
				{
					return NetworkStatus.NotReachable;
				}
			}
			catch (Exception)
			{
				return NetworkStatus.NotReachable;
			}
		}
	}
}
