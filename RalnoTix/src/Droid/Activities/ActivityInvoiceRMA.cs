/*
 * Lets the customer file a complaint against one invoice, whose number comes in the DocumentNo
 * extra and is shown in the title. Submit checks the three fields, swaps the button for a progress
 * bar and sends the complaint through the service proxy on a background task. The answer is shown
 * as an alert on the UI thread, and then the button comes back.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/complaint", Theme = "@style/MyTheme")]
    public class ActivityInvoiceRMA : ActivityBase
    {
        protected override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.layout_invoice_rma);
            // A missing extra gives null, which shows as an empty suffix in the title and reaches
            // SubmitRma as null.
            string documentNo = Intent.GetStringExtra("DocumentNo");
            Title = Resources.GetString(Resource.String.complaint) + ": " + documentNo;

            var email = FindViewById<EditText>(Resource.Id.tf_email);
            var cause = FindViewById<EditText>(Resource.Id.tf_cause);
            var message = FindViewById<EditText>(Resource.Id.tf_message);
            var submit_button = FindViewById<Button>(Resource.Id.btn_submit);
            var loader = FindViewById<ProgressBar>(Resource.Id.loader);

            submit_button.Click += (sen, obj) =>
            {
                // The e-mail only has to contain an @ somewhere, so "a@" passes; cause and message
                // must be non-empty, though text made only of spaces counts as filled.
                if (!email.Text.Contains("@") || string.IsNullOrEmpty(cause.Text) || string.IsNullOrEmpty(message.Text))
                {
                    Global.Alert(this, Resources.GetString(Resource.String.error_title), Resources.GetString(Resource.String.please_enter_required_fields));
                    return;
                }
                // The field texts are copied here on the UI thread, so the background action works
                // on plain strings taken at click time and never touches the views.
                string email_text = email.Text, cause_text = cause.Text, message_text = message.Text;
                submit_button.Visibility = ViewStates.Gone;
                loader.Visibility = ViewStates.Visible;

                RegisterAsyncTask((sd) =>
                {
                    _service_proxy.SubmitRma(documentNo, email_text, cause_text, message_text, sd, null, null, error_action).ContinueWith((res) =>
                    {
                        if (sd.CanExecute(res))
                        {
                            RunOnUiThread(() =>
                            {
                                // Success comes from the service's answer. A false answer shows
                                // the failure alert but still restores the button, so the user can
                                // try again.
                                if (res.Result.Success)
                                    Global.Alert(this, Resources.GetString(Resource.String.success_save_title), Resources.GetString(Resource.String.rma_sent));
                                else
                                    Global.Alert(this, Resources.GetString(Resource.String.error_title), Resources.GetString(Resource.String.rma_failed));
                                loader.Visibility = ViewStates.Gone;
                                submit_button.Visibility = ViewStates.Visible;
                            });
                        }
                    });
                });
            };
        }
    }
}
