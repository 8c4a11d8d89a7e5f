/*
 * The launcher screen signs in with stored credentials when the user is not yet authenticated,
 * then moves on. While the sign-in runs, a callback can reveal a skip button that jumps to home
 * and cancels the sign-in token. After sign-in, a non-empty "notification_type" extra routes
 * through goToActivity; every other outcome goes to goToHomeScreen. Both navigation methods hide
 * the loader and skip button, show the splash image, wait 500 ms in StartHomeActivity, then start
 * the target activity. The error handler also sends the user home unless the token was cancelled.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;
using static RalnoTix.DataModel;
using Android.Content;
using PerpetualEngine.Storage;
using RalnoTix.Droid.Helpers;
using System.Threading.Tasks;
using System.Threading;
using ModernHttpClient;
using System;

namespace RalnoTix.Droid.Activities
{
    /// <summary>
    /// NoHistory removes the splash from the back stack once another activity starts, so Back does
    /// not return to it.
    /// </summary>
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, Exported = true, NoHistory = true)]
    public class ActivitySplash : ActivityBaseThreadSafe
    {
        public ServiceProxy _service_proxy = new ServiceProxy();
        public System.Action skip_action;
        /// <summary>
        /// Stays false until the sign-in callback shows the skip button, so a click before then
        /// does nothing.
        /// </summary>
        protected bool CancelationRequested = false;
        /// <summary>
        /// Assigned from RegisterAsyncTask and read by the sign-in callbacks and by the skip click.
        /// </summary>
        CancellationTokenSource token;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Defaults to "" so that the later comparison with "" decides whether goToActivity is
            // used.
            string notification_type = this.Intent.GetStringExtra("notification_type") ?? "";

            SimpleStorage.SetContext(this.ApplicationContext);


            // Must run before the sign-in call, which receives error_action.
            DefineActionErrorHandler();

            SetContentView(Resource.Layout.SplashScreen);
            ProgressBar loader_bottom = this.FindViewById<ProgressBar>(Resource.Id.bottomLoader);
            loader_bottom.Visibility = ViewStates.Visible;

            LinearLayout login_button = this.FindViewById<LinearLayout>(Resource.Id.SkipAppButton);
            login_button.Click += (object sen, EventArgs obj) =>
            {
                if (CancelationRequested)
                {
                    goToHomeScreen();
                    // The token is cancelled after navigation starts, so later sign-in
                    // continuations and the error handler stop instead of navigating a second
                    // time.
                    token.Cancel();
                }
           };
            /// Loading local storage value if app was logged 
            SimpleStorage.SetContext(this.ApplicationContext);

            // An already authenticated session, or a missing user name or password, goes straight
            // to goToHomeScreen without a sign-in.
            if (!ConfigurationManager.Config.isAuthentificated)
            {
               
                if (!(String.IsNullOrEmpty(ConfigurationManager.Config.UserName) || String.IsNullOrEmpty(ConfigurationManager.Config.Password)))
                {
                    token = RegisterAsyncTask((t1) =>
                    {
                        _service_proxy.AuthentificateUser(ConfigurationManager.Config.UserName, ConfigurationManager.Config.Password, false, t1, () =>
                        {
                            // The callback touches the UI only while the token still allows it,
                            // and posts to the UI thread to do so.
                            if (token.CanExecute())
                            {
                                this.RunOnUiThread(() =>
                                {
                                    login_button.Visibility = ViewStates.Visible;
                                    CancelationRequested = true;
                                });
                            }
                        }, null, error_action).ContinueWith((res) =>
                        {
                            if (token.CanExecute(res))
                            {
                                this.RunOnUiThread(() =>
                                {

                                    // A failed sign-in also goes home; only a successful one with
                                    // a notification extra goes to goToActivity.
                                    if (res.Result == true)
                                    {
                                        ConfigurationManager.Config.SuplayPoint = ConfigurationManager.Config.SuplayPoint;
                                        if (notification_type != "")
                                        {
                                            goToActivity();
                                        }
                                        else
                                        {
                                            goToHomeScreen();
                                        }
                                    }
                                    else
                                    {
                                        goToHomeScreen();
                                    }
                                });
                            }
                        });
                    });
                }
                else
                {
                    goToHomeScreen();
                }
            }
            else
            {
                goToHomeScreen();
            }
        }

     

        /// <summary>
        /// Hides the loader and skip button, shows the splash image, then opens ActivityHome after
        /// the 500 ms delay if the task guard still allows it.
        /// </summary>
        public void goToHomeScreen()
        {
            ProgressBar loader_bottom = this.FindViewById<ProgressBar>(Resource.Id.bottomLoader);
            LinearLayout login_button = this.FindViewById<LinearLayout>(Resource.Id.SkipAppButton);

            loader_bottom.Visibility = ViewStates.Gone;
            login_button.Visibility = ViewStates.Gone;

            ImageView splash_image = this.FindViewById<ImageView>(Resource.Id.splasScreen);
            splash_image.Visibility = ViewStates.Visible;

            this.RegisterAsyncTask((sd2) =>
            {
                this.StartHomeActivity().ContinueWith((res2) =>
                {
                    if (sd2.CanExecute(res2) )
                    {
                        this.StartActivity(typeof(ActivityHome));
                    }
                });
            });
        }

        /// <summary>
        /// The extra in the intent only decides whether this method is called; the target itself is
        /// read from the shared preferences value "notification_type".
        /// </summary>
        public void goToActivity()
        {
            ProgressBar loader_bottom = this.FindViewById<ProgressBar>(Resource.Id.bottomLoader);
            LinearLayout login_button = this.FindViewById<LinearLayout>(Resource.Id.SkipAppButton);

            loader_bottom.Visibility = ViewStates.Gone;
            login_button.Visibility = ViewStates.Gone;

            ImageView splash_image = this.FindViewById<ImageView>(Resource.Id.splasScreen);
            splash_image.Visibility = ViewStates.Visible;

            this.RegisterAsyncTask((sd2) =>
            {
                this.StartHomeActivity().ContinueWith((res2) =>
                {
                    if (sd2.CanExecute(res2) )
                    {
                        this.RunOnUiThread(()=>{
                            ISharedPreferences prefs = this.GetSharedPreferences(this.PackageName, FileCreationMode.Private);
                            string notification_type=  prefs.GetString("notification_type", "") ;
                            // "1" opens invoices, "2" opens reading submission, "3" opens news,
                            // and any other value, including "", opens home.
                            switch (notification_type)
                            {
                                case "1":
                                    this.StartActivity(typeof(ActivityInvoices));
                                    break;
                                case "2":
                                    this.StartActivity(typeof(ActivitySendReadState));
                                    break;
                                case "3":
                                    this.StartActivity(typeof(ActivityNews));
                                    break;
                                default:
                                    this.StartActivity(typeof(ActivityHome));
                                    break;
                            }
                        });
                        
                    }
                });
            });
        }
        /// <summary>
        /// The handler ignores the error type: it returns quietly when its token was cancelled, and
        /// otherwise sends the user home on the UI thread.
        /// </summary>
        protected void DefineActionErrorHandler()
        {
            error_action = (error_type,sd) =>
            {
                if(sd != null && sd.IsCancellationRequested)
                {
                    return;
                }
                this.RunOnUiThread(()=>{
                    this.goToHomeScreen();
                });

            };
        }

        /// <summary>
        /// A fixed 500 ms pause that always yields true, so the splash image is shown briefly
        /// before the next activity starts.
        /// </summary>
        async Task<bool> StartHomeActivity()
        {
            await Task.Delay(500);
            return (true);
        }
    }
}
