/*
 * Lets the user enter meter readings for the configured supply point and submit them. OnCreate
 * awaits GetReadingLineInfo, then builds one or two DataAdapterSendStateGeneric input rows
 * depending on whether the line is two-tariff, single-tariff electricity or otherwise gas. Those
 * rows push entered values into the consumption fields through StateChanged. OnCreate then looks
 * up the customer's posting group to choose the HTML key for the explanatory web view.
 * SendStateUserAction reads the fields, builds a ReadLineSend.Request that matches the line type,
 * sends it, and shows an optional invoice preview in tableLayout plus a result alert.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using RalnoTix.Droid.Adapters;
using static RalnoTix.DataModel;
using Android.Webkit;
using Android.Views;
using System;
using Android.Content;
using System.Collections.Generic;
using System.Threading;

namespace RalnoTix.Droid.Activities
{
    [Activity(Label = "@string/send_read_state", Theme = "@style/MyTheme")]
    public class ActivitySendReadState : ActivityBase
    {
        const string Tag = "ActivitySendReadState";

        protected bool CanSubmitState;
        protected EditText last_entered_state;
        protected EditText new_state;

        protected EditText last_entered_state02;
        protected EditText new_state02;

        protected TextView difference_label;
        protected TextView difference_label02;
        protected TextView difference_value;
        protected TextView difference_value02;

        protected Button submitButton_top;
        protected Button submitButton_bottom;

        protected ProgressBar submit_loader_top;
        protected ProgressBar submit_loader_bottom;

        /// <summary>
        /// Written only by the adapters' StateChanged handlers; 0 means nothing was entered, and
        /// SendStateUserAction sums all three fields to detect an empty submission.
        /// </summary>
        int ConsumptionVT = 0;
        int ConsumptionMT = 0;
        int Consumption = 0;

        /// <summary>
        /// Assigned in OnCreate before the Click handlers are attached, and read again by
        /// SendStateUserAction to shape the request.
        /// </summary>
        ReadingLineInfo.Response readingLineInfo;
        LinearLayout tableLayout;

        /// <summary>
        /// Because this is async void, the layout and view setup run synchronously, and the rest
        /// resumes after each await.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            OnCreate(bundle, Resource.Layout.SendStateLayout);

            this.FindViewById<TextView>(Resource.Id.supply_point_StateRead).Text = Resources.GetString(Resource.String.supply_point) + " " + ConfigurationManager.Config.SuplayPoint;

            submitButton_top = this.FindViewById<Button>(Resource.Id.submitButton_top);
            submitButton_bottom = this.FindViewById<Button>(Resource.Id.submitButton_bottom);
            submit_loader_top = this.FindViewById<ProgressBar>(Resource.Id.submit_loader_top);
            submit_loader_bottom = this.FindViewById<ProgressBar>(Resource.Id.submit_loader_bottom);


            ProgressBar topLoader = this.FindViewById<ProgressBar>(Resource.Id.topLoader);

            WebView web_view = this.FindViewById<WebView>(Resource.Id.web_view);

            var web_client = new CustomWebViewClient(this);
            web_client.loader = topLoader;

            web_view.SetWebViewClient(web_client);
            web_view.SetBackgroundColor(Color.Transparent);
            web_view.SetBackgroundDrawable(null);
            web_view.SetBackgroundResource(0);
            web_view.Settings.JavaScriptEnabled = true;

            LinearLayout readStateListView = this.FindViewById<LinearLayout>(Resource.Id.readStateListView);
            // Cleared first so that only the rows built below for this line are shown.
            readStateListView.RemoveAllViews();
            
            // This one token is shared by the reading-line call and the customer-list call.
            CancellationTokenSource tk = ProvideToken();
            try
            {
                readingLineInfo = await (_service_proxy.GetReadingLineInfo(ConfigurationManager.Config.SuplayPoint, tk, null, null, error_action));
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error(Tag, string.Format("GetReadingLineInfo OM: {0}, Error: {1}", ConfigurationManager.Config.SuplayPoint, ex));
                // Returning here skips attaching the Click handlers and the HTML load, so the
                // screen stays without inputs or active buttons.
                return;
            }

            if (readingLineInfo.CanReadState)
            {
                DataAdapterSendStateGeneric adapter = null;

                // Two-tariff is tested before IsElectricity, so a line with both flags gets the
                // VT/MT pair of rows.
                if (readingLineInfo.IsTwoTarifGroup)
                {
                    DataAdapterSendStateGeneric mtadapter = null;

                    adapter = new DataAdapterSendStateGeneric(BaseContext, "Poraba VT", "send_state_VT_Message", (int)readingLineInfo.CurrentStateVt);
                    mtadapter = new DataAdapterSendStateGeneric(BaseContext, "Poraba Mt", "send_state_MT_Message", (int)readingLineInfo.CurrentStateMt);

                    // Each handler keeps only the latest value from its row; for example, typing
                    // 1200 in the VT row sets ConsumptionVT to 1200.
                    adapter.StateChanged += (object s, int e) => { ConsumptionVT = e; };
                    mtadapter.StateChanged += (object s, int e) => { ConsumptionMT = e; };

                    adapter.DisplayInfoMessge += (object s, EventArgs e) => { DisplayMessage("electricity_VT"); };
                    mtadapter.DisplayInfoMessge += (object s, EventArgs e) => { DisplayMessage("electricity_MT"); };

                    readStateListView.AddView(adapter.View);
                    readStateListView.AddView(mtadapter.View);
                }
                else if (readingLineInfo.IsElectricity)
                {
                    adapter = new DataAdapterSendStateGeneric(BaseContext, "Poraba ET", "send_state_ET_Message", (int)readingLineInfo.CurrentStateEt);
                    adapter.StateChanged += (object s, int e) => { Consumption = e; };

                    adapter.DisplayInfoMessge += (object s, EventArgs e) => { DisplayMessage("electricity_ET"); };

                    readStateListView.AddView(adapter.View);
                }
                else
                {
                    adapter = new DataAdapterSendStateGeneric(BaseContext, "Plin", "send_state_GAS_Message", (int)readingLineInfo.CurrentStateGas);
                    adapter.StateChanged += (object s, int e) => { Consumption = e; };
                    adapter.DisplayInfoMessge += (object s, EventArgs e) => { DisplayMessage("gas_info"); };
                    readStateListView.AddView(adapter.View);
                }
            }

            // Both buttons share the same handler, so either one submits the same request.
            submitButton_top.Click += SendStateUserAction;
            submitButton_bottom.Click += SendStateUserAction;

            // When the line cannot be read, no rows were added above and both submit buttons are
            // hidden.
            if (readingLineInfo.CanReadState)
            {
                submitButton_top.Visibility = ViewStates.Visible;
                submitButton_bottom.Visibility = ViewStates.Visible;
            }
            else
            {
                submitButton_top.Visibility = ViewStates.Gone;
                submitButton_bottom.Visibility = ViewStates.Gone;
            }

            #region HTML CALLING

            // Stays "" when no customer matches, which leaves the base key
            // "text_oddajanje_stanja".
            string SupplayPointType = "";
            // Any exception in the lookup or the HTML load is swallowed, and the web view is
            // simply left unloaded.
            try
            {
                TaskResponse<List<Dictionary<string, object>>> result = await _service_proxy.GetCustomersList(tk, null, null, error_action);
                foreach (Dictionary<string, object> data in (List<Dictionary<string, object>>)result.DataCollection)
                {

                    // The supply point is matched against the "CustomerNo." entry; a null entry
                    // becomes "" and cannot match a set supply point.
                    string SP_ = data["CustomerNo."] != null ? (string)data["CustomerNo."] : "";
                    if (SP_ == ConfigurationManager.Config.SuplayPoint)
                    {
                        string SP_Group_ = data != null && data["CustomerPostingGroup"] != null ? (string)data["CustomerPostingGroup"] : "";
                        // A null posting group still gives the suffix "_".
                        SupplayPointType = "_" + SP_Group_;
                        break;
                    }
                }
                // The whole suffix is lower-cased; for example, a posting group "GAS" produces the
                // key "text_oddajanje_stanja_gas".
                string htmlKey_ = "text_oddajanje_stanja" + SupplayPointType.ToLower();
                string content = await CachableHtmlBlocks.GetValue(htmlKey_, Global.scaleDimension(32, this));
                web_view.LoadDataWithBaseURL(null, Global.clearLinks(content), "text/html", "utf-8", null);

            }
            catch { }

            #endregion

            // This is the container that DisplayInvoicePreview renders into.
            tableLayout = this.FindViewById<LinearLayout>(Resource.Id.tableLayout);
        }

        /// <summary>
        /// Shows the failure or thank-you alert, then returns both buttons to visible and hides
        /// both submit loaders.
        /// </summary>
        void DisplaySubmitResult(bool result)
        {
            if(!result)
            {
                Global.Alert(this, Resources.GetString(Resource.String.submit_state_error), Resources.GetString(Resource.String.submit_state_error_message));
            }
            else
            {
                Global.Alert(this, Resources.GetString(Resource.String.thank_you_review), Resources.GetString(Resource.String.submit_state_message));
            }

            submitButton_top.Visibility = ViewStates.Visible;
            submitButton_bottom.Visibility = ViewStates.Visible;

            submit_loader_top.Visibility = ViewStates.Gone;
            submit_loader_bottom.Visibility = ViewStates.Gone;
        }

        void DisplayInvoicePreview(ReadLineSend.Response previewData)
        {
            // The adapter receives the response, the container and this activity, and draws into
            // tableLayout when render() is called.
            DataAdapterSendReadStatePreview data = new DataAdapterSendReadStatePreview(previewData, tableLayout, this);
            data.render();
        }

        async void DisplayMessage(string messageKey)
        {
            // The raw cached value for the key is shown as is, under a fixed alert title.
            string value = await CachableHtmlBlocks.GetRawValue(messageKey);

            Global.Alert(this, "Informacija", value);
        }

        async void SendStateUserAction(object sender, EventArgs e)
        {
            // A single nonzero field is enough to pass; for example, VT 1200 with MT 0 sums to
            // 1200 and is sent.
            if (ConsumptionMT + ConsumptionVT + Consumption == 0)
            {
                Global.Alert(this, "Stanje!", "Prosimo vnesite stanje!");
                return;
            }

            // A two-tariff line is sent as Electricity even when IsElectricity is false.
            ReadLineSend.Request request = new ReadLineSend.Request()
            {
                ConsumptionType = readingLineInfo.IsElectricity || readingLineInfo.IsTwoTarifGroup ? ReadLineSend.ConsumptionType.Electricity : ReadLineSend.ConsumptionType.Gas,
                Username = ConfigurationManager.Config.UserName,
                IsTwoTariff = readingLineInfo.IsTwoTarifGroup,
                MetterCode = readingLineInfo.MeterCode,
                SupplayPoint = ConfigurationManager.Config.SuplayPoint
            };

            // The branch order here matches the row building in OnCreate, so each value goes into
            // the request field its row fed.
            if (!readingLineInfo.IsElectricity && !readingLineInfo.IsTwoTarifGroup)
            {
                request.GasConsumption = Consumption;
            }
            else if (readingLineInfo.IsTwoTarifGroup)
            {
                request.MT = ConsumptionMT;
                request.VT = ConsumptionVT;
            }
            else
            {
                request.ET = Consumption;
            }

            ReadLineSend.Response result;
            try
            {
                // A thrown exception is the only path that reaches DisplaySubmitResult(false).
                result = await _service_proxy.SendReadingLine(request);
            }
            catch (Exception)
            {
                // No answer: the failure alert is shown and the buttons are restored.
                DisplaySubmitResult(false);
                return;
            }

            // On a reported failure, only the service's own description is shown, and the buttons
            // and loaders are not reset.
            if (!result.SendStateSuccess)
            {
                Global.Alert(this, "Napaka", result.SendStatusDescription);
                return;
            }

            // The preview is drawn before the success alert.
            if (result.Preview != null)
            {
                DisplayInvoicePreview(result);
            }

            // SendStateSuccess is always true at this point, so the thank-you alert is shown.
            DisplaySubmitResult(result.SendStateSuccess);
        }
    }
}
