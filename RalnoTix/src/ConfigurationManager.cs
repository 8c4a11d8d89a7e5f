using System;
using System.Globalization;
using RalnoTix.Models;

namespace RalnoTix
{
    public  static class ConfigurationManager
    {
        public static class Config
        {
            /// <summary>
            /// Username
            /// </summary>
            public static string UserName
            {
                get
                {
                    return StorageManager.Get<string>("a1") ?? String.Empty;
                }
                set
                {
                    StorageManager.Put("a1", value);
                }
            }

            /// <summary>
            /// Password
            /// </summary>
            public static string Password
            {
                get
                {

                    try
                    {
                        // A missing value is decrypted as an empty string; any decryption failure
                        // falls through to an empty password instead of throwing.
                        return Encryption.Decrypt(StorageManager.Get<string>("a2") ?? String.Empty);
                    }
                    catch
                    {

                    }
                    return "";
                }
                set
                {
                    // Only the encrypted form is written to storage; the getter reverses it.
                    StorageManager.Put("a2", Encryption.Encrypt(value));
                }
            }

            /// <summary>
            /// Odjemno mesto
            /// </summary>
            public static string SuplayPoint
            {
                get
                {
                    return StorageManager.Get<string>("a3") ?? String.Empty;
                }
                set
                {
                    StorageManager.Put("a3", value);
                }
            }


            /// <summary>
            /// Odjemno mesto
            /// </summary>
            public static  SupplayPointInfo SuplayPointInfo
            {
                get
                {
                    var c = StorageManager.Get<SupplayPointInfo>("a4");
                    // With nothing stored, a non-gas info object is built from the plain supply
                    // point number, so callers never get null.
                    if (c == null)
                    {
                        c = new SupplayPointInfo();
                        c.IsGasSupplayPoint = false;
                        c.SupplayPointNo = SuplayPoint;
                    }
                    return c;

                }
                set
                {
                    StorageManager.Put("a4", value);
                }
            }



            /// <summary>
            /// FedAuth and isAuthentificated are plain static fields, kept in memory only and not
            /// written to storage.
            /// </summary>
            public static string FedAuth;
        

            public static bool isAuthentificated = false;



            /// <summary>
            /// True for any non-empty stored supply point, including one set without a matching
            /// SuplayPointInfo.
            /// </summary>
            public static bool IsSetSuplayPoint { get { return !String.IsNullOrEmpty(SuplayPoint); } }


            public static DateTime CacheUpdated
            {
                get
                {
                    // An unset value comes back as default(DateTime), which callers would see as
                    // never updated.
                    return StorageManager.Get<DateTime>("a5");
                }
                set
                {
                    StorageManager.Put("a5", value);
                }

            }

            /// <summary>
            /// CustomerPostingGroup od izranega kupca
            /// </summary>
            public static string CustomerPostingGroup
            {
                get
                {
                    return StorageManager.Get<string>("a6") ?? String.Empty;
                }
                set
                {
                    StorageManager.Put("a6", value);
                }
            }

            /// <summary>
            /// CurrentLCID 
            /// </summary>
            public static double CurrentLCID
            {
                get
                {
                    var c = StorageManager.Get<double>("a7");
                    // Zero or negative falls back to 1060, so a fresh install still gets a valid
                    // culture.
                    return c>0?c:1060;
                }
                set
                {
                    StorageManager.Put("a7", value);
                }
            }



            /// <summary>
            /// DeviceToken
            /// </summary>
            public static string DeviceToken
            {
                get
                {
                    return StorageManager.Get<string>("d1") ?? String.Empty;
                }
                set
                {
                    StorageManager.Put("d1", value);
                }
            }


            public static System.Globalization.CultureInfo Culture
            {
                get
                {
    
                    // The stored double is truncated to an int LCID; an LCID the platform does not
                    // recognise makes the CultureInfo constructor throw.
                    return new CultureInfo((int)CurrentLCID);
                }
            }


        }
    }


    public enum NetworkStatus
    {
        /// <summary>
        /// The Internet is not reachable given the current configured network settings.
        /// </summary>
        NotReachable,

        /// <summary>
        /// The Internet is reachable through the carrier’s wide access network (Edge, 3G, and so on).
        /// </summary>
        ReachableViaCarrierDataNetwork,

        /// <summary>
        /// The Internet is reachable through a Wi-Fi network.
        /// </summary>
        ReachableViaWiFiNetwork,
    }




    public enum NetworkStatusEnum
    {
        /// <summary>
        /// Network is down
        /// </summary>
        NetworkDown,
        /// <summary>
        /// Network server had a problem(sent some bad data or something went badly wrong, either way is the same outcome boi)!.
        /// </summary>
        ServerError,
    }
}
