/*
 * Static helpers shared by the activities: screen-size scaling of font sizes and asset names, HTML
 * page wrapping and link rewriting, buttonless alerts, Android version reading and push
 * notification registration. The static fields and nested static classes hold values for the whole
 * process, so every activity sees the same copy. Push setup runs as a chain:
 * notificationResitration checks the sign-in state and the registration id, then either subscribes
 * the token with the server, registers the device, or unregisters it.
 */
using Android.Views;
using static RalnoTix.DataModel;
using Android.Support.V7.App;
using Android.Content;
using RalnoTix.Droid.Helpers;
using Android.Util;
using Android.App;
using Newtonsoft.Json.Linq;
using Android.Widget;
using System;

namespace RalnoTix.Droid.Activities
{
    public static class Global
    {
        const string Tag = "Global";
        public static string chartHtml = "";
        public static Activity currentActivity;

        public static class NewsItem
        {
            public static string Title;
            public static string Date;
            public static string Body;
        }

        public static bool serviceItemProcessing = false;

        public static View GetActionBarView(Activity activity)
        {
            var window = activity.Window;
            var decorView = window.DecorView;
            // The platform action bar container is not part of the app's Resource class, so its id
            // is looked up by name in the "android" package at run time.
            var resId = activity.Resources.GetIdentifier("action_bar_container", "id", "android");
            return activity.FindViewById(resId);
        }

        public static void iniActionBar(ActivityBase activity)
        {
            // SupportActionBar must already exist, or this call throws a NullReferenceException.
            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetHomeButtonEnabled(true);
        }

        public static class ServiceItem
        {
            public static string title;
            public static string webview_top_key;
            public static string webview_bottom_key;
            public static bool enabled;
            public static ServiceType service_type;
            

        }

        public static int left_menu_scrollview_progress = 0;

        /// <summary>
        /// Maps a design size to the screen size class: small 0.4, normal 0.5, large and above
        /// 0.68; e.g. 32 gives 13, 16 or 22.
        /// </summary>
        public static int scaleDimension(int number, Activity activity)
        {
            // Masking with SizeMask keeps only the size-class bits, so other layout flags in
            // ScreenLayout do not stop a case from matching.
            switch (activity.Resources.Configuration.ScreenLayout & Android.Content.Res.ScreenLayout.SizeMask)
            {
                case Android.Content.Res.ScreenLayout.SizeSmall:
                    return (int)Math.Round(number * 0.4);
                case Android.Content.Res.ScreenLayout.SizeNormal:
                    // Math.Round rounds halves to even, so an odd design size on a normal screen
                    // rounds down, e.g. 25 * 0.5 = 12.5 gives 12.
                    return (int)Math.Round(number * 0.5);
                case Android.Content.Res.ScreenLayout.SizeLarge:
                    return (int)Math.Round(number * 0.68);
                case Android.Content.Res.ScreenLayout.SizeXlarge:
                    return (int)Math.Round(number * 0.68);
                default:
                    return (int)Math.Round(number * 0.68);
            }
        }

        /// <summary>
        /// Points the two bullet images at size-specific asset files, e.g.
        /// "services_webview_dot.png" becomes "services_webview_dot_normal.png"; unknown sizes use
        /// the xlarge files.
        /// </summary>
        public static string scaleAssetImage(string text, Activity activity)
        {
            string _dir_string = "";
            switch (activity.Resources.Configuration.ScreenLayout & Android.Content.Res.ScreenLayout.SizeMask)
            {
                case Android.Content.Res.ScreenLayout.SizeSmall:
                    _dir_string = "_small";
                    break;
                case Android.Content.Res.ScreenLayout.SizeNormal:
                    _dir_string = "_normal";
                    break;
                case Android.Content.Res.ScreenLayout.SizeLarge:
                    _dir_string = "_large";
                    break;
                case Android.Content.Res.ScreenLayout.SizeXlarge:
                    _dir_string = "_xlarge";
                    break;
                default:
                    _dir_string = "_xlarge";
                    break;
            }
            // Replace changes every occurrence, but only these two exact file names; any other
            // image name passes through unchanged.
            text = text.Replace("services_webview_arrow.png", "services_webview_arrow" + _dir_string + ".png");
            text = text.Replace("services_webview_dot.png", "services_webview_dot" + _dir_string + ".png");
            return text;
        }

        public class AndroidVersion
        {
            public string codeName;
            public string sdkName;
            public string sdkNum;
        }

        /// <summary>
        /// Each field is read separately, so a failure on one leaves only that field empty.
        /// </summary>
        public static AndroidVersion GetAndroidVersionNumber()
        {
            AndroidVersion version = new AndroidVersion();
            version.codeName = string.Empty;
            version.sdkName = string.Empty;
            version.sdkNum = string.Empty;
            try
            {
                version.codeName = Android.OS.Build.VERSION.Codename;
            }
            catch { }
            try
            {
                // sdkNum is the numeric API level, e.g. "21".
                version.sdkNum = ((int)Android.OS.Build.VERSION.SdkInt).ToString();
            }
            catch { }
            try
            {
                // sdkName is the enum member's name for the same level, or the plain number when
                // the enum has no name for it.
                version.sdkName = Android.OS.Build.VERSION.SdkInt.ToString();
            }
            catch { }

            return version;
        }

        public static bool IsTablet(Context context)
        {
            // Counts large and extra-large screen size classes as tablets.
            return (context.Resources.Configuration.ScreenLayout 
            & Android.Content.Res.ScreenLayout.SizeMask) >= Android.Content.Res.ScreenLayout.SizeLarge;
        }

        static int PixelsToDp(Activity activity, int pixels)
        {
            // ApplyDimension with Dip multiplies the value by the display density, e.g. 10 at
            // density 2.0 gives 20; the int cast drops any fraction.
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, pixels, activity.Resources.DisplayMetrics);
        }

        public static void Alert(Activity activity, string title, string message)
        {
            // The dialog has no buttons; it is closed by back or by touching outside.
            Android.Support.V7.App.AlertDialog dialog = new Android.Support.V7.App.AlertDialog.Builder(activity).Create();
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetCanceledOnTouchOutside(true);
            dialog.Show();
        }

        /// <summary>
        /// A font size of 0 leaves out the font-size rule, so the page default applies.
        /// </summary>
        public static string formatHtml(string inneHtml, int fontsize)
        {
			string font_briem_eni_exp_pro_bold = @"@font-face {
                                font-family: 'EniExpReg';
                                src: url('file:///android_asset/Fonts/EniExpReg.ttf'); 
                              }";

			// The inner HTML is inserted as given, without escaping. With a font size of 16 the
			// body rule gains "font-size:16px;", and the transparent background lets the view
			// behind the page show through.
			string final_html = @"<!DOCTYPE html>
                            <html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml"">
                            <head>
                                <meta charset=""utf-8"" />
                                <title></title>
                                <style>
                                    " + font_briem_eni_exp_pro_bold + @" 

                                    body, html {
                                        padding:0;
                                        margin:0;
                                        font-family:'EniExpReg', 'Times New Roman';" +
                                        (fontsize != 0 ? string.Format("font-size:{0}px;", fontsize) : "") +
                                           @"          background-color:transparent;
                                    }
                                    p 
                                    {
                                        padding:0;
                                        margin:0;
                                        text-indent:0;
                                    }" +
                                @"
                                </style>
                            </head>
                            <body>
                            " + inneHtml + @"
                            </body>
                            </html>";
            return final_html;
        }

        /// <summary>
        /// Only double-quoted root-relative hrefs are rewritten to absolute site links;
        /// single-quoted or relative links stay as they are.
        /// </summary>
        public static string clearLinks(string html)
        {
            // A null html throws a NullReferenceException, since Replace is called on the string
            // itself.
            return html.Replace("href=\"/", "href=\"http://www.gas-supplier.example/");
        }

        public static void notificationRegisterDevice(Context context)
        {
            PushSharp.Client.PushClient.CheckDevice(context);
            PushSharp.Client.PushClient.CheckManifest(context);
            // Register is given the sender ids declared on PushHandlerBroadcastReceiver, after the
            // device and manifest checks.
            PushSharp.Client.PushClient.Register(context, PushHandlerBroadcastReceiver.SENDER_IDS);
        }

        /// <summary>
        /// Signed in: the token is resent only when it differs from the stored one, and stored only
        /// after the subscription task completes without fault or cancel. With no registration id
        /// yet, the device registers first. Signed out: the device unregisters.
        /// </summary>
        public static void notificationResitration(Context context)
        {
            if (ConfigurationManager.Config.isAuthentificated)
            {
                String deviceToken = ConfigurationManager.Config.DeviceToken;
                String newDeviceToken = PushSharp.Client.PushClient.GetRegistrationId(context);
                if (!String.IsNullOrEmpty(newDeviceToken))
                {
                    // An empty stored token counts as changed, so the first signed-in run after
                    // registration always subscribes.
                    if (String.IsNullOrEmpty(deviceToken) || !deviceToken.Equals(newDeviceToken))
                    {
                        ServiceProxy serv = new ServiceProxy();
                        // The subscription call gets a zero argument, true and nulls for
                        // everything else, and is not awaited, so this method returns before the
                        // server answers.
                        serv.SubscribePushNotification(newDeviceToken, 0, true, null, null, null, null).ContinueWith((res2) =>
                        {
                            // Only the task's status is checked, not its result value. After a
                            // fault or cancel the stored token stays old, so the next call sees a
                            // difference again and retries.
                            if (res2.IsCompleted && !res2.IsCanceled && !res2.IsFaulted)
                            {
                                ConfigurationManager.Config.DeviceToken = newDeviceToken;
                            }
                        });
                    }
                }
                else
                {
                    // Registration needs a later call to this method before the token is sent,
                    // because this branch does not subscribe.
                    notificationRegisterDevice(context);
                }
            }
            else
            {
                NotificationUnresitration(context);
            }
        }

        public static void NotificationUnresitration(Context context)
        {
            // The device and manifest checks sit outside the try, so errors from them still reach
            // the caller.
            PushSharp.Client.PushClient.CheckDevice(context);
            PushSharp.Client.PushClient.CheckManifest(context);
            try
            {
                // Unregister errors are logged and swallowed so sign-out can go on.
                PushSharp.Client.PushClient.UnRegister(context);
            }
            catch (Exception e)
            {
                Log.Error(Tag, string.Format("NotificationUnresitration Error: {0}", e));
            }
        }
    }
}
