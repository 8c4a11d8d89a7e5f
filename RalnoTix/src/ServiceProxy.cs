/*
 * Client for the backend's JSON-over-POST API. Each public method builds a request object and
 * passes it to Post, which fills in the user name and language, adds the FedAuth cookie, sends the
 * request and deserialises the answer. Shared state lives in ConfigurationManager.Config:
 * AuthentificateUser writes the sign-in result and cookie there, and later calls read the cookie,
 * the user name and the current supply point from it. Every method but GetHtmlBlocks takes
 * optional cancellation, sent, done and error callbacks and passes them through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;
using static RalnoTix.DataModel;
using ErrorAction = System.Action<RalnoTix.NetworkStatusResponse, System.Threading.CancellationTokenSource>;

namespace RalnoTix
{
    public class ServiceProxy
    {
        /// <summary>
        /// Read on each call, so the environment variable can redirect requests. TrimEnd drops
        /// trailing slashes, so the join in Post gives one slash: a base ending in "/api/" plus
        /// endpoint X becomes ".../api/X".
        /// </summary>
        static string ServiceUrl
        {
            get { return (Environment.GetEnvironmentVariable("RALNOTIX_SERVICE_URL") ?? "https://moj.gartaro.example/api").TrimEnd('/'); }
        }

        /// <summary>
        /// Read at call time, so each request carries the supply point chosen when it was built.
        /// </summary>
        static string SuplayPoint { get { return ConfigurationManager.Config.SuplayPoint; } }

        /// <summary>
        /// Posts the request as JSON to the service url plus its Endpoint and reads T from the
        /// answer. A request without a Username gets the signed-in one. Any failure calls
        /// error_action and faults the task.
        /// </summary>
        async Task<T> Post<T>(DataModel.Request request, CancellationTokenSource cancellation, Action sent, Action done, ErrorAction error_action)
        {
            // An explicit Username, as AuthentificateUser gives, is kept.
            request.Username = request.Username ?? ConfigurationManager.Config.UserName;
            request.lcid = (int)ConfigurationManager.Config.CurrentLCID;
            try
            {
                // A new HttpClient on the native handler is made and disposed for each request.
                using (var client = new HttpClient(new NativeMessageHandler()))
                using (var message = new HttpRequestMessage(HttpMethod.Post, ServiceUrl + "/" + request.Endpoint))
                {
                    message.Content = new StringContent(request.ToJson(), Encoding.UTF8, "application/json");
                    // Without a stored FedAuth, the request goes without a cookie.
                    if (!String.IsNullOrEmpty(ConfigurationManager.Config.FedAuth))
                        message.Headers.Add("Cookie", "FedAuth=" + ConfigurationManager.Config.FedAuth);
                    // sent fires just before sending and done once the response has arrived. done
                    // runs even for an error status, but not when SendAsync itself throws.
                    sent?.Invoke();
                    // With a null cancellation source the request cannot be cancelled. A cancelled
                    // token makes SendAsync throw, and that goes through the catch like any other
                    // failure.
                    var response = await client.SendAsync(message, cancellation?.Token ?? CancellationToken.None);
                    done?.Invoke();
                    // A status outside 2xx throws here and so also ends in the catch.
                    response.EnsureSuccessStatusCode();
                    // The body is parsed as T only after a success status; invalid JSON throws and
                    // also lands in the catch.
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
                var status = new NetworkStatusResponse();
                // NetworkDown is set only when the device has no connection; otherwise the status
                // keeps its default, so the error callback can tell being offline from other
                // failures.
                if (Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
                    status.networkStatus = NetworkStatusEnum.NetworkDown;
                error_action?.Invoke(status, cancellation);
                // Rethrowing after the callback keeps the task faulted, so ContinueWith handlers
                // still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Passes no callbacks, so a failure only faults the returned task.
        /// </summary>
        public async Task<Dictionary<string, HtmlBlocks.block>> GetHtmlBlocks()
        {
            // HtmlBlocks.Request hides lcid with its own field, which is the one serialized.
            return (await Post<HtmlBlocks.Response>(new HtmlBlocks.Request { lcid = (int)ConfigurationManager.Config.CurrentLCID }, null, null, null, null)).HtmlBlocks;
        }

        public async Task<bool> AuthentificateUser(string user, string password, bool rememberMe, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            var response = await Post<UserAuthentification.Response>(new UserAuthentification.Request { Username = user, Password = password, RemeberMe = rememberMe }, cancellation, sent, done, error_action);
            // The flag is written on each answer received, so a failed sign-in clears it. FedAuth
            // and UserName are replaced only on success and keep their earlier values otherwise.
            ConfigurationManager.Config.isAuthentificated = response.isAuthentificated;
            if (response.isAuthentificated)
            {
                ConfigurationManager.Config.FedAuth = response.FedAuth;
                ConfigurationManager.Config.UserName = user;
            }
            return response.isAuthentificated;
        }

        /// <summary>
        /// No supply point is sent, unlike the customer-specific calls below.
        /// </summary>
        public Task<TaskResponse<List<Dictionary<string, object>>>> GetCustomersList(CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<TaskResponse<List<Dictionary<string, object>>>>(new CustomersList.Request(), cancellation, sent, done, error_action);
        }

        public Task<CustomerData.Response> GetCustomerData(CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<CustomerData.Response>(new CustomerData.Request { SuplayPoint = SuplayPoint }, cancellation, sent, done, error_action);
        }

        public Task<UpdateCustomerData.Response> UpdateUserData(string email, string estConsumption, string umc, string phone, string comment, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            // The consumption and UMC values go as strings, just as they were entered.
            var request = new UpdateCustomerData.Request { SuplayPoint = SuplayPoint, Email = email, strEstConsumption = estConsumption, strUMC = umc, Telephone = phone, userComment = comment };
            return Post<UpdateCustomerData.Response>(request, cancellation, sent, done, error_action);
        }

        /// <summary>
        /// No supply point is sent, and both passwords go in the request body as given.
        /// </summary>
        public Task<ChangePassword.Response> ChangePassword(string newPassword, string oldPassword, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<ChangePassword.Response>(new ChangePassword.Request { newPassword = newPassword, oldPassword = oldPassword }, cancellation, sent, done, error_action);
        }

        public Task<RegisterNewsLetter.Response> RegisterNewsLetter(string name, string surname, string email, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            var request = new RegisterNewsLetter.Request { SuplayPoint = SuplayPoint, name = name, surname = surname, emailAddress = email };
            return Post<RegisterNewsLetter.Response>(request, cancellation, sent, done, error_action);
        }

        public Task<GetNews.Response> GetNews(CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<GetNews.Response>(new GetNews.Request(), cancellation, sent, done, error_action);
        }

        public Task<GetTermsAndConditionsUrl.Response> GetTermsAndConditionsUrl(CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<GetTermsAndConditionsUrl.Response>(new GetTermsAndConditionsUrl.Request(), cancellation, sent, done, error_action);
        }

        /// <summary>
        /// Takes the supply point as an argument instead of reading the configured one.
        /// </summary>
        public Task<ReadingLineInfo.Response> GetReadingLineInfo(string suplayPoint, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<ReadingLineInfo.Response>(new ReadingLineInfo.Request { SuplayPoint = suplayPoint }, cancellation, sent, done, error_action);
        }

        /// <summary>
        /// The caller's request is sent as built; Post still fills in its Username if it is null
        /// and sets lcid.
        /// </summary>
        public Task<ReadLineSend.Response> SendReadingLine(ReadLineSend.Request request, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<ReadLineSend.Response>(request, cancellation, sent, done, error_action);
        }

        public Task<ChangeServiceStatus.Response> ChangeServiceStatus(ServiceType serviceType, bool enable, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            // The service type goes as its integer enum value.
            var request = new ChangeServiceStatus.Request { SuplayPoint = SuplayPoint, serviceType = (int)serviceType, enableService = enable };
            return Post<ChangeServiceStatus.Response>(request, cancellation, sent, done, error_action);
        }

        public Task<PushSubscriptions.Response> GetPushSubscriptions(string deviceToken, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<PushSubscriptions.Response>(new PushSubscriptions.Request { SuplayPoint = SuplayPoint, deviceToken = deviceToken }, cancellation, sent, done, error_action);
        }

        public Task<PushNotifications.Response> SubscribePushNotification(string deviceToken, int type, bool enabled, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            var request = new PushNotifications.Request { SuplayPoint = SuplayPoint, deviceToken = deviceToken, subscriptionType = type, enabled = enabled };
            return Post<PushNotifications.Response>(request, cancellation, sent, done, error_action);
        }

        public Task<CustomerInvoices.Response> GetCustomerInvoices(CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            return Post<CustomerInvoices.Response>(new CustomerInvoices.Request { SuplayPoint = SuplayPoint }, cancellation, sent, done, error_action);
        }

        public Task<Rma.Response> SubmitRma(string documentNo, string email, string cause, string message, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            var request = new Rma.Request { SuplayPoint = SuplayPoint, DocumentNo = documentNo, EmailAddress = email, Cause = cause, Message = message };
            return Post<Rma.Response>(request, cancellation, sent, done, error_action);
        }

        public Task<ConsumptionPreview.Response> GetConsumption(string year, string secondYear, CancellationTokenSource cancellation = null, Action sent = null, Action done = null, ErrorAction error_action = null)
        {
            // SecondYear may be an empty string when the user gave only one year.
            var request = new ConsumptionPreview.Request { SuplayPoint = SuplayPoint, Year = year, SecondYear = secondYear };
            return Post<ConsumptionPreview.Response>(request, cancellation, sent, done, error_action);
        }
    }
}
