// Replaces the supplier's web service: answers the app's JSON posts on loopback from ServiceData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalnoTix.Server
{
    public sealed class ServiceServer : IDisposable
    {
        static readonly string[] Months = { "Jan", "Feb", "Mar", "Apr", "Maj", "Jun", "Jul", "Avg", "Sep", "Okt", "Nov", "Dec" };
        static readonly string[] ServiceKeys = { "LOP", "EINVOICE", "SEPA" };
        static readonly CultureInfo Sl = new CultureInfo("sl-SI");

        readonly HttpListener listener;
        readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
        readonly string dataFile;
        string saved;

        public string Url { get; }
        /// <summary>The kept state; lock it while reading from another thread.</summary>
        public ServiceData Data { get; }

        ServiceServer(HttpListener listener, ServiceData data, string url, string dataFile)
        {
            this.listener = listener;
            Data = data;
            Url = url;
            this.dataFile = dataFile;
            saved = JsonConvert.SerializeObject(data);
            listener.BeginGetContext(OnContext, null);
        }

        /// <summary>With dataFile, starts from that file where it exists and writes it after each change.</summary>
        public static ServiceServer Start(string dataFile = null)
        {
            var from = dataFile != null && File.Exists(dataFile) ? dataFile : Path.Combine(Path.GetDirectoryName(typeof(ServiceServer).Assembly.Location), "seed.json");
            var data = JsonConvert.DeserializeObject<ServiceData>(File.ReadAllText(from));
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var listener = new HttpListener();
                listener.Prefixes.Add(url + "/");
                try
                {
                    listener.Start();
                    return new ServiceServer(listener, data, url, dataFile);
                }
                catch (HttpListenerException) when (attempt < 5) { }
            }
        }

        public void ForgetSessions()
        {
            lock (Data) sessions.Clear();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception) { return; }
            int status = 200;
            string body = "";
            try
            {
                var request = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                var fedAuth = context.Request.Cookies["FedAuth"]?.Value ?? "";
                lock (Data)
                {
                    body = JsonConvert.SerializeObject(Answer(context.Request.Url.Segments.Last(), request, sessions.GetValueOrDefault(fedAuth)));
                    Save();
                }
            }
            catch (Refusal e) { status = e.Code; }
            catch (Exception) { status = 400; }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        void Save()
        {
            if (dataFile == null)
                return;
            var now = JsonConvert.SerializeObject(Data);
            if (now != saved)
                File.WriteAllText(dataFile, saved = now);
        }

        sealed class Refusal : Exception
        {
            public readonly int Code;
            public Refusal(int code) { Code = code; }
        }

        object Answer(string endpoint, JObject q, User user)
        {
            switch (endpoint)
            {
                case "AuthentificateUser": return Authentificate(q);
                case "GetHtmlBlocks": return new { HtmlBlocks = Data.HtmlBlocks };
                case "GetTermsAndConditionsLink": return new { GetTermsAndConditionsUrl = Data.TermsAndConditionsLink };
                case "RegisterNewsLetter": return NewsLetter(q);
            }
            if (user == null)
                throw new Refusal(401);
            SupplyPoint Sp() => user.SupplyPoints.FirstOrDefault(s => s.CustomerNo == (string)(q["SuplayPoint"] ?? q["SupplayPoint"])) ?? throw new Refusal(403);
            switch (endpoint)
            {
                case "GetCustomersList": return new { DataCollection = CustomersList(user) };
                case "GetNews": return new { news = Data.News };
                case "ChangePassword": return ChangePassword(user, q);
                case "getPushSubscriptions": return new { enabledSubscriptions = Data.PushSubscriptions.GetValueOrDefault((string)q["deviceToken"] ?? "", new List<int>()).Where(t => t != 0) };
                case "SubscribeToPushNotifications": return Subscribe(q);
                case "getCustomerData": return CustomerData(Sp());
                case "UpdateCustomerData": return UpdateCustomerData(Sp(), q);
                case "GetReadingLineInfo": return ReadingLineInfo(Sp());
                case "SendReadingLine": return SendReadingLine(Sp(), q);
                case "ChangeServiceStatus": return ChangeServiceStatus(Sp(), q);
                case "getCustomerInvoices": return new { invoices = Sp().Invoices.Select(InvoiceRow) };
                case "SubmitRma": return SubmitRma(user, Sp(), q);
                case "GetConsumption": return Consumption(Sp(), q);
            }
            throw new Refusal(404);
        }

        object Authentificate(JObject q)
        {
            var user = Data.Users.FirstOrDefault(u => u.UserName == (string)q["Username"] && u.Password == (string)q["Password"]);
            if (user == null)
                return new { isAuthentificated = false };
            var fedAuth = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            sessions[fedAuth] = user;
            return new { isAuthentificated = true, FedAuth = fedAuth, CustomersList = CustomersList(user) };
        }

        static IEnumerable<Dictionary<string, string>> CustomersList(User user)
        {
            return user.SupplyPoints.Select(s => new Dictionary<string, string> { ["CustomerNo."] = s.CustomerNo, ["CustomerPostingGroup"] = s.PostingGroup, ["Name"] = s.Name, ["Address"] = s.Address, ["City"] = s.City });
        }

        static object ChangePassword(User user, JObject q)
        {
            if (user.Password != (string)q["oldPassword"])
                return new { Success = false, ErrorMesage = "Trenutno geslo ni pravilno." };
            user.Password = (string)q["newPassword"];
            return new { Success = true };
        }

        object NewsLetter(JObject q)
        {
            var email = ((string)q["emailAddress"] ?? "").Trim();
            if (Data.NewsLetter.Any(n => string.Equals(n["email"], email, StringComparison.OrdinalIgnoreCase)))
                return new { success = false, ErrorMessage = "E-poštni naslov " + email + " je že prijavljen na e-novice." };
            Data.NewsLetter.Add(new Dictionary<string, string> { ["name"] = (string)q["name"], ["surname"] = (string)q["surname"], ["email"] = email });
            return new { success = true };
        }

        object Subscribe(JObject q)
        {
            var token = (string)q["deviceToken"] ?? "";
            var type = (int)q["subscriptionType"];
            // A device that never registered (type 0) cannot subscribe; unsubscribing it has nothing to do.
            if (type != 0 && !Data.PushSubscriptions.ContainsKey(token))
                return new { Success = !(bool)q["enabled"] };
            if (!Data.PushSubscriptions.TryGetValue(token, out var types))
                Data.PushSubscriptions[token] = types = new List<int>();
            types.Remove(type);
            if ((bool)q["enabled"])
                types.Add(type);
            return new { Success = true };
        }

        static object CustomerData(SupplyPoint s)
        {
            var row = new Dictionary<string, string> { ["CustomerNo."] = s.CustomerNo, ["Name"] = s.Name, ["Address"] = s.Address, ["City"] = s.City, ["PhoneNo"] = s.PhoneNo, ["EMail"] = s.EMail, ["EstimatedYearConsumption"] = s.EstimatedYearConsumption, ["UMCAmount"] = s.UMCAmount };
            return new { custumerdata = new[] { row }, enabledServices = s.Services };
        }

        static object UpdateCustomerData(SupplyPoint s, JObject q)
        {
            s.EMail = (string)q["Email"] ?? s.EMail;
            s.PhoneNo = (string)q["Telephone"] ?? s.PhoneNo;
            s.EstimatedYearConsumption = (string)q["strEstConsumption"] ?? s.EstimatedYearConsumption;
            s.UMCAmount = (string)q["strUMC"] ?? s.UMCAmount;
            s.Comment = (string)q["userComment"] ?? s.Comment;
            return new { Success = true };
        }

        static bool CanRead(SupplyPoint s)
        {
            return s.ReadFromDays <= 0 && s.ReadToDays >= 0;
        }

        static object ReadingLineInfo(SupplyPoint s)
        {
            decimal State(string tariff) => s.State.GetValueOrDefault(tariff);
            return new
            {
                CanReadState = CanRead(s), StateSent = s.StateSent, IsElectricity = !s.State.ContainsKey("PLIN"), IsTwoTarifGroup = s.State.ContainsKey("VT"), MeterCode = s.MeterCode,
                CurrentStateGas = State("PLIN"), CurrentStateEt = State("ET"), CurrentStateMt = State("MT"), CurrentStateVt = State("VT"),
                FromData = DateTime.Today.AddDays(s.ReadFromDays), ToDate = DateTime.Today.AddDays(s.ReadToDays), ServerDate = DateTime.Now
            };
        }

        object SendReadingLine(SupplyPoint s, JObject q)
        {
            var reading = s.State.Keys.ToDictionary(t => t, t => (decimal)q[t == "PLIN" ? "GasConsumption" : t]);
            var error = !CanRead(s) ? "Oddaja stanja za to odjemno mesto trenutno ni mogoča."
                : reading.Where(r => r.Value < s.State[r.Key]).Select(r => $"Novo stanje {r.Key} ({r.Value:0}) ne sme biti nižje od trenutnega stanja ({s.State[r.Key]:0}).").FirstOrDefault();
            if (error != null)
                return new { SendStateSuccess = false, SendStatusDescription = error };
            var preview = reading.Select(r =>
            {
                var tariff = Data.Prices[r.Key];
                var quantity = r.Value - s.State[r.Key];
                return new Dictionary<string, string>
                {
                    ["Item"] = tariff.Item, ["VAT"] = tariff.VAT.ToString("N2", Sl), ["Quantity"] = quantity.ToString("N0", Sl), ["Price"] = tariff.Price.ToString("N4", Sl),
                    ["UnitOfMeasure"] = tariff.UnitOfMeasure, ["Access"] = "da", ["Amount"] = (quantity * tariff.Price).ToString("N2", Sl)
                };
            }).ToList();
            foreach (var r in reading)
                s.State[r.Key] = r.Value;
            s.StateSent = true;
            return new { SendStateSuccess = true, SendStatusDescription = "Stanje je bilo uspešno oddano.", Preview = preview };
        }

        static object ChangeServiceStatus(SupplyPoint s, JObject q)
        {
            var type = (int)q["serviceType"];
            if (type < 0 || type >= ServiceKeys.Length)
                return new { Success = false };
            s.Services[ServiceKeys[type]] = (bool)q["enableService"];
            return new { Success = true };
        }

        static Dictionary<string, string> InvoiceRow(Invoice i)
        {
            return new Dictionary<string, string>
            {
                ["DocumentNo"] = i.DocumentNo, ["DocumentDate"] = DateTime.Today.AddDays(i.DocumentDays).ToString("dd.MM.yyyy", Sl), ["DueDate"] = DateTime.Today.AddDays(i.DueDays).ToString("dd.MM.yyyy", Sl),
                ["Amount"] = i.Amount.ToString("N2", Sl), ["RemainingAmount"] = i.RemainingAmount.ToString("N2", Sl), ["Description"] = i.Description
            };
        }

        object SubmitRma(User user, SupplyPoint s, JObject q)
        {
            var documentNo = (string)q["DocumentNo"];
            if (!s.Invoices.Any(i => i.DocumentNo == documentNo))
                return new { Success = false };
            Data.Complaints.Add(new Dictionary<string, string> { ["UserName"] = user.UserName, ["SuplayPoint"] = s.CustomerNo, ["DocumentNo"] = documentNo, ["EmailAddress"] = (string)q["EmailAddress"], ["Cause"] = (string)q["Cause"], ["Message"] = (string)q["Message"] });
            return new { Success = true };
        }

        static object Consumption(SupplyPoint s, JObject q)
        {
            var years = new[] { (string)q["Year"], (string)q["SecondYear"] }.Where(y => !string.IsNullOrEmpty(y)).Select(y => int.Parse(y).ToString());
            return new
            {
                Consumption = years.Select(y =>
                {
                    var months = s.Consumption.GetValueOrDefault(y);
                    var row = new JObject { ["Leto"] = y };
                    for (int m = 0; m < 12; m++)
                        row[Months[m]] = (months?.Values.Sum(v => v[m]) ?? 0).ToString();
                    return row;
                }).ToList()
            };
        }
    }
}
