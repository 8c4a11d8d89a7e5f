/*
 * Signs the user in, then moves on to the home screen or, when no supply point is chosen yet, to
 * the supply point list. Both fields must be filled when the button is clicked. The button is then
 * hidden behind a progress bar while AuthentificateUser runs on a background task. On success the
 * user name is stored, and the password only if remember me is checked, before navigating; on
 * failure an alert is shown and the button returns.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/login", Theme = "@style/MyTheme")]
    public class ActivityLogin : ActivityBase
    {
        protected override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.layout_login);

            var username = FindViewById<EditText>(Resource.Id.tf_username);
            var password = FindViewById<EditText>(Resource.Id.tf_password);
            var remember_me = FindViewById<CheckBox>(Resource.Id.cb_remember_me);
            var login_button = FindViewById<Button>(Resource.Id.btn_login);
            var loader = FindViewById<ProgressBar>(Resource.Id.loader);

            login_button.Click += (sen, obj) =>
            {
                if (string.IsNullOrEmpty(username.Text) || string.IsNullOrEmpty(password.Text))
                {
                    Global.Alert(this, Resources.GetString(Resource.String.error_title), Resources.GetString(Resource.String.please_enter_required_fields));
                    return;
                }
                // Read on the UI thread at click time, so the background call does not touch the
                // views.
                string user = username.Text, pass = password.Text;
                bool rememberMe = remember_me.Checked;
                login_button.Visibility = ViewStates.Gone;
                loader.Visibility = ViewStates.Visible;

                RegisterAsyncTask((sd) =>
                {
                    _service_proxy.AuthentificateUser(user, pass, rememberMe, sd, null, null, error_action).ContinueWith((res) =>
                    {
                        if (sd.CanExecute(res))
                        {
                            RunOnUiThread(() =>
                            {
                                if (res.Result)
                                {
                                    // The splash signs in again only when a password is stored.
                                    ConfigurationManager.Config.UserName = user;
                                    // An empty string rather than null also replaces a password
                                    // stored by an earlier remembered sign-in.
                                    ConfigurationManager.Config.Password = rememberMe ? pass : "";
                                    if (ConfigurationManager.Config.IsSetSuplayPoint)
                                    {
                                        var intent = new Intent(this, typeof(ActivityHome));
                                        // ClearTop removes the activities stacked above an
                                        // existing ActivityHome in the back stack.
                                        intent.SetFlags(ActivityFlags.ClearTop);
                                        StartActivity(intent);
                                    }
                                    else
                                    {
                                        StartActivity(typeof(ActivitySuplayPoints));
                                    }
                                    // The progress bar stays up on success because this screen is
                                    // being left.
                                    return;
                                }
                                Global.Alert(this, Resources.GetString(Resource.String.error_title), Resources.GetString(Resource.String.authentification_failed));
                                loader.Visibility = ViewStates.Gone;
                                login_button.Visibility = ViewStates.Visible;
                            });
                        }
                    });
                });
            };
        }
    }
}
