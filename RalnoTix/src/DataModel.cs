/*
 * Defines the request and response shapes for a JSON web service. Each nested operation class
 * pairs a Request subclass, which fixes its endpoint name through the base constructor, with a
 * Response shaped like the service reply. The base Request contributes Username and lcid to every
 * payload. Many responses carry DataCollection rows of loosely typed dictionaries. Two types also
 * work on the data they receive: ConsumptionPreview turns consumption rows into a self-contained
 * HTML page that draws a Google chart, and InvoicePreview converts its preview rows into typed
 * lines and totals them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace RalnoTix
{
	public static class DataModel
    {
        /// <summary>
        /// Values are set explicitly to 0, 1 and 2, so any code that stores or sends them as
        /// integers depends on these numbers staying as they are.
        /// </summary>
        public enum ServiceType
        {
            UseSelfReading = 0,
            UserEInvoice=1,
            UseStandingOrder=2
        }
        /// <summary>
        /// Base for every request payload. Derived classes pass their endpoint name to this
        /// constructor, so each type has one fixed name that cannot be changed after construction.
        /// </summary>
        public class Request
        {
            /// <summary>
            /// Kept out of the JSON body, so only Username, lcid and the derived class's public
            /// members are serialized.
            /// </summary>
            [JsonIgnore]
            public string Endpoint { get; }
            public string Username { get; set; }
            public int lcid { get; set; }
            public Request(string endpoint) { Endpoint = endpoint; }
        }
        public class ChangePassword
        {
            public class Request : DataModel.Request
            {
                public string oldPassword;
                public string newPassword;
                public Request() : base("ChangePassword") { }
            }
            public class Response
            {
                public string ErrorMesage;
                public bool Success;
            }
        }
        public class ChangeServiceStatus
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public int serviceType;
                public bool enableService;
                public Request() : base("ChangeServiceStatus") { }
            }
            public class Response
            {
                public bool Success;
            }
        }
        public class ConsumptionPreview
        {
            /// <summary>
            /// Page template with two placeholders, {{Consumption}} and {{series}}, which
            /// GetChartData fills by plain string replacement. The page loads the Google chart
            /// loader and draws a ComboChart into chart_div when the library is ready, then draws
            /// again after a 100 ms timeout. Lines are the default series type, so any series not
            /// named in {{series}} is drawn as a line.
            /// </summary>
            static string _chartDataConstruct="<!DOCTYPE html>\r\n"+
"    <html>\r\n"+
"    <head>\r\n"+
"        <script type=\"text/javascript\" src=\"https://www.google.com/jsapi\"></script>\r\n"+
"        <script type=\"text/javascript\">\r\n"+
"        google.load(\"visualization\", \"1\", {packages:[\"corechart\"]});\r\n"+
"        google.setOnLoadCallback(drawVisualization);\r\n"+
"\t\t\t\t\r\n"+
"        function drawVisualization() {\r\n"+
"            var data = google.visualization.arrayToDataTable({{Consumption}});\r\n"+
"            var options = \r\n"+
"            {\r\n"+
"            vAxis: {title: \"Poraba v m3\"},\r\n"+
"            hAxis: {title: \"Mesec\"},\r\n"+
"            seriesType: \"lines\",\r\n"+
"\t\t\tcolors:['red'],\r\n"+
"            series: {{series}},\r\n"+
"\t\t\tlegend: { position: 'bottom', alignment:\"end\" }\r\n"+
"            };\r\n"+
"            var chart = new google.visualization.ComboChart(document.getElementById('chart_div'));\r\n"+
" \r\n"+
"           chart.draw(data, options);\r\n"+
"        }\r\n"+
" \r\n"+
"       setTimeout(function(){\r\n"+
"            drawVisualization();\r\n"+
"        }, 100);\r\n"+
"   </script>\r\n" +
"    <style>\r\n" +
"\thtml, body {\r\n" +
"\t\tpadding:0;\r\n" +
"\t\tmargin:0;\r\n" +
"\t\twidth:100%;\r\n" +
"\t\theight:100%;\r\n" +
"\t}\r\n" +
"    </style>\r\n" +
"</head>\r\n" +
"    <body>\r\n"+
"        <div id=\"chart_div\" style=\"width: 100%; height: 80%;\"></div>\r\n"+
"    </body>\r\n"+
"</html>";
            /// <summary>
            /// Builds a Google DataTable array and returns the whole HTML page with that array
            /// inlined. Each dictionary in Consumption becomes one column, and the key at position
            /// x of each dictionary becomes row x. Row 0 is the header row that arrayToDataTable
            /// reads for series labels. Column 0 holds the key names of the first dictionary. A
            /// dictionary whose first value contains "emp" is spread over several columns instead
            /// of one, with one column per run of equal values.
            /// </summary>
            public static string GetChartData(ConsumptionPreview.Response consumption)
            {
                //check if we have empty rows in consumption
                bool hasemptyrows = false;
                // Counts the runs of consecutive equal values that follow the marker in the marked
                // dictionary, ignoring the key "all". This count decides how many extra columns
                // the table needs.
                int emptyrowscounter = 0;
                foreach (var c in consumption.Consumption)
                {
                    // Overwritten on every pass. The break below keeps it true once a dictionary
                    // whose first value contains "emp" in any letter case is found; otherwise it
                    // ends false.
                    hasemptyrows = c.First().Value.ToString().ToLower().Contains("emp");
                    if (hasemptyrows)
                    {
                        var emptyflystarted = true; string lastyear = "";
                        foreach (var c_items in c)
                        {
                            // Skips the first entry, which is the marker that was just checked.
                            if (emptyflystarted) { emptyflystarted = false; continue; }
                            // Example: if the values after the marker are 2020, 2020, 2021, the
                            // count is 2, because only a change of value starts a new run.
                            if (lastyear!= c_items.Value.ToString()) {
                                if (c_items.Key.ToLower() != "all"){
                                    emptyrowscounter++;lastyear= c_items.Value.ToString();
                                }
                            }
                        }
                        break;
                    }
                }

                // Thirteen rows: the header row plus twelve data rows. Because x runs over all 13
                // rows and indexes keyarray[x], every dictionary needs at least 13 keys or the
                // loop throws. Keys line up by position, not by name.
                object[] table = new object[13];
                // Highest column index. Normally there is one column per dictionary plus the label
                // column. With a marked dictionary, its single column is replaced by one column
                // per run. Example: 2 dictionaries and 2 runs give 2 + 2 - 1 = 3, so each row has
                // columns 0 to 3.
                int lastelementno = consumption.Consumption.Length; if (hasemptyrows) { lastelementno = lastelementno + emptyrowscounter - 1; }
                int lastconsumption = consumption.Consumption.Length - 1;
                // Turns a cell into a chart number. Null becomes 0; anything else must be a string
                // holding an integer, otherwise the cast or int.Parse throws.
                Func<object, int> stringtoint=(stringified)=>{return stringified!=null? int.Parse((string)stringified):0;};
                for (int i = 0; i <= lastconsumption; i++)
                {
                    Dictionary<string, object> item = consumption.Consumption[i];
                    string[] keyarray = item.Keys.ToArray();
                    string lastyr = null;int yrcounter=0;
                    for (int x = 0; x < table.Length; x++)
                    {
                        object[] tableRow;
                        //assign objectdata if null
                        if (table[x] == null) {
                            tableRow = new object[lastelementno + 1];
                            for (int y = 0; y < tableRow.Length; y++) { tableRow[y] = null; }
                            table[x] = tableRow;
                        }
                        else { tableRow = (object[])table[x]; }
                        //assign row values
                        if (i == 0)
                        {
                            // The first dictionary fills column 1 and also writes its key names
                            // into column 0 of every row. Its header label gets a trailing space.
                            if (x == 0) { tableRow[1] = item[keyarray[x]]?.ToString() + " "; }else { tableRow[1] = stringtoint(item[keyarray[x]]); } tableRow[0] = keyarray[x]; }
                        else {
                            // Only the last dictionary is spread into run columns, but the run
                            // count came from the first marked dictionary, so the two must be the
                            // same dictionary for the column count to fit.
                            if (i == lastconsumption & hasemptyrows)
                            {
                                //preform this checks only if this is last element and if it has statisttic emty columns
                                if (x == 0)
                                {
                                    // Repeats the header label in every run column, from i + 1 to
                                    // lastelementno, so each run becomes its own series with the
                                    // same name.
                                    for (int z = i+1; z <= lastelementno; z++) { tableRow[z] = item[keyarray[x]]?.ToString() + " "; }
                                }
                                else
                                {
                                    //check if this is first line
                                    var val=item[keyarray[x]];
                                    // yrcounter numbers the runs from 1, and each value goes to
                                    // column i + yrcounter. The same value both decides the run
                                    // and is stored as the number. Other cells in that row stay
                                    // null and appear as gaps. Continuing the example with i = 1:
                                    // a value of 2020 lands in column 2 and a later 2021 in column
                                    // 3.
                                    if (lastyr == null) { lastyr = val.ToString();yrcounter = 1; }
                                    else if (lastyr != val.ToString()){ yrcounter++; lastyr = val.ToString(); }
                                    if (x == 0) {tableRow[i + yrcounter] = val.ToString();}else {tableRow[i + yrcounter] = stringtoint(val);}
                                }
                            }
                            else {
                                // Ordinary columns: dictionary i goes to column i + 1. Its header
                                // label is stored without the trailing space added for the first
                                // dictionary.
                                if (x == 0) { tableRow[i + 1] = item[keyarray[x]].ToString(); } else { tableRow[i + 1] = stringtoint(item[keyarray[x]]); } }
                     }
                    }
                }
                //construct series

                string seriesOptions = "{0: {type: \"bars\", color:\"#ffd300\"},1: {type: \"bars\", color:\"#afafaf\"}}";
                // By default, series 0 and 1 are bars with fixed colours. With a marked dictionary
                // and only two dictionaries, only series 0 is a bar, and the run columns fall back
                // to the template's line type.
                if (hasemptyrows && consumption.Consumption.Length == 2) { seriesOptions = "{0: {type: \"bars\", color:\"#ffd300\"}}"; }
                
                // Json.NET writes the jagged array with empty cells as JSON null. It and the
                // series options are then substituted into the template, so the result is a full
                // HTML page, not JSON.
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(table);
                json = _chartDataConstruct.Replace("{{series}}", seriesOptions).Replace("{{Consumption}}", json);
                return json;
            }
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public string Year;
                public string SecondYear;
                public Request() : base("GetConsumption") { }
            }
            public class Response
            {
                /// <summary>
                /// Each dictionary becomes one chart column. GetChartData reads the values by
                /// position and expects integer strings or null, except for a possible "emp" marker
                /// in the first value.
                /// </summary>
                public Dictionary<string, object>[] Consumption;
                public Dictionary<string, object>[] PayBackYears { get; set; }
            }
        }
        public class CustomerData
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public Request() : base("getCustomerData") { }
            }
            public class Response
            {
                public DataCollection custumerdata;
                public EnabledServices enabledServices;
            }
            /// <summary>
            /// Nullable flags, so a service that the reply leaves out stays null rather than false.
            /// </summary>
            public class EnabledServices{
                public bool? SEPA;
                public bool? LOP;
                public bool? EINVOICE;
            }
        }
        public class CustomerInvoices
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public Request() : base("getCustomerInvoices") { }
            }
            public class Response
            {
                public DataCollection invoices;
            }
        }
        public class CustomerSendState
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public decimal NewState;
                public Request() : base("CustomerSendState") { }
            }
            public class Response
            {
                public bool SendStateSuccess;
            }
        }
        public class CustomerSendStateElectricity
        {
            public class Request : DataModel.Request
            {
                /// <summary>
                /// Uses the same endpoint name as CustomerSendState. Only the payload differs: it
                /// carries separate ET, VT and MT values and a two-tariff flag.
                /// </summary>
                public Request() : base("CustomerSendState") { }
                public string SuplayPoint{get;set;}
                public decimal ET{get;set;}
                public decimal VT{get;set;}
                public decimal MT{get;set;}
                public bool IsTwoTarifSupplayPoint{get;set;}
            }
            public class Response
            {
                public bool SendStateSuccess;
            }
        }
        public class CustomerSendStateReceived
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public Request() : base("CustomerSendStateReceived") { }
            }
            public class Response
            {
                public bool Received;
            }
        }
        public class CustomersList
        {
            [System.Serializable]
            public class Request : DataModel.Request
            {
                public Request() : base("GetCustomersList") { }
            }
            public class Response
            {
                public DataCollection DataCollection;
            }
        }
        public class CustomerStartYear
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public Request() : base("getCustomerStartYear") { }
            }
            public class Response
            {
                /// <summary>
                /// Keeps 1700 when the reply omits the field, because deserialization only
                /// overwrites members that appear in the JSON.
                /// </summary>
                public int CustomerStartYear = 1700;
            }
        }
        /// <summary>
        /// Loosely typed result table. Each dictionary is one row keyed by the JSON property names
        /// of the reply.
        /// </summary>
        public class DataCollection : List<Dictionary<string, object>>
        {
        }
        public class GetNews
        {
            public class Request : DataModel.Request
            {
                public Request() : base("GetNews") { }
            }
            public class Response
            {
                public NewsLine[] news;
            }
            public class NewsLine
            {
                public string Title;
                public string Headline;
                public string Body;
                public DateTime Created;
            }
        }
        public class GetPdfInvoice
        {
            public class Request : DataModel.Request
            {
                /// <summary>
                /// A field that hides the inherited Username property. A value set through a
                /// DataModel.Request reference goes to the base property, not to this field.
                /// </summary>
                public string Username;
                public string DocumentNo;
                public Request() : base("getPdfInvoice") { }
            }
            public class Response
            {
                public string InvoicePdf;
                public string DocumentName;
                public string MimeType;
            }
        }
        public class GetTermsAndConditionsUrl
        {
            public class Request : DataModel.Request
            {
                public Request() : base("GetTermsAndConditionsLink") { }
            }
            public class Response
            {
                public string GetTermsAndConditionsUrl;
            }
        }
        public class HtmlBlocks
        {
            public class Request : DataModel.Request
            {
                /// <summary>
                /// A field that hides the inherited lcid property and starts at 1060. Code that
                /// sets lcid through a DataModel.Request reference changes the base property, not
                /// this field.
                /// </summary>
                public new int lcid = 1060;
                public Request() : base("GetHtmlBlocks") { }
            }
            public class Response
            {
                public Dictionary<string, block> HtmlBlocks;
            }
            public class block
            {
                public string body;
                public string style;
            }
        }
        public class InvoicePreview
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public decimal newState;
                public Request() : base("GetInvoicePreview") { }
            }
            public class Response
            {
                public DataCollection preview;
                /// <summary>
                /// Lazily built cache of typed lines. It is private, so Json.NET does not treat it
                /// as part of the reply.
                /// </summary>
                List<InvoicePreviewLine> datal;
                /// <summary>
                /// Converts the preview rows on the first call and returns the same list on later
                /// calls, so rows added to preview afterwards are not seen. A header line is
                /// inserted at index 0; all its amounts are zero. A null preview makes Select
                /// throw.
                /// </summary>
                public List<InvoicePreviewLine> ToInvoicePreviewLine()
                {
                    if (datal == null)
                    {
                        datal = this.preview.Select(x => new InvoicePreviewLine(x)).ToList();
                        datal.Insert(0, new InvoicePreviewLine());
                    }
                    return datal;
                }
                /// <summary>
                /// Recomputed on every read by summing Amount and Amount × VAT_p over all lines;
                /// the header line adds nothing. Example: a line with Amount 10 and VAT 22 has
                /// VAT_p 1.22, so it adds 10 to Ammount and 12.2 to Ammount_VAT.
                /// </summary>
                public InvoicePreviewSumm preview_ammount { get
                    {
                        var dl = ToInvoicePreviewLine();
                        decimal total_ammount_vat=0,total_ammount=0;
                        dl.ForEach(x =>{ total_ammount_vat+=x.Amount*x.VAT_p;total_ammount+=x.Amount; });
                        return new InvoicePreviewSumm { Ammount=total_ammount,Ammount_VAT=total_ammount_vat};
                    }
                }
            }
            public class InvoicePreviewSumm {
                public decimal Ammount;
                public decimal Ammount_VAT;
            }
            public class InvoicePreviewLine
            {
                public bool isHeader = false;
                public string Item;
                public decimal VAT, Quantity, Price, VAT_p, Amount;
                public string UnitOfMeasure;
                public bool Access;
                /// <summary>
                /// Values must be strings in Slovenian number format, where the comma separates
                /// decimals and the period groups thousands, so "1.234,56" parses as 1234.56. Any
                /// other type fails the cast.
                /// </summary>
                decimal ConvertToDecimal(object inputstring)
                {
                    return decimal.Parse((string)inputstring,new CultureInfo("sl-si"));
                }
                /// <summary>
                /// Case-insensitive match against da, yes, true and si; any other text gives false.
                /// A null input throws.
                /// </summary>
                bool ToBool(object inputstring)
                {
                    var istrue = inputstring.ToString().ToLower();
                    return istrue == "da" || istrue == "yes" || istrue == "true" | istrue == "si" ? true : false;

                }
                /// <summary>
                /// Creates the header line placed at the top of the preview list. All its numeric
                /// fields stay zero.
                /// </summary>
                public InvoicePreviewLine() { this.isHeader = true; }
                /// <summary>
                /// Every key read below must be present, or the indexer throws
                /// KeyNotFoundException.
                /// </summary>
                public InvoicePreviewLine(Dictionary<string, object> item)
                {
                    this.Item = item["Item"].ToString();
                    this.VAT = ConvertToDecimal(item["VAT"]);
                    // VAT is a percentage, and VAT_p turns it into a multiplier, so 22 becomes
                    // 1.22.
                    this.VAT_p = (this.VAT + 100) / 100;
                    this.Quantity = ConvertToDecimal(item["Quantity"]);
                    this.Price = ConvertToDecimal(item["Price"]);
                    this.UnitOfMeasure = item["UnitOfMeasure"].ToString();
                    this.Access = ToBool(item["Access"]);
                    this.Amount = ConvertToDecimal(item["Amount"]);
                    this.isHeader = false;
                }
            }
        }
        public class LastInvoice
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public string DocumentNo;
                public Request() : base("GetLastInvoice") { }
            }
            public class Response
            {
                public DataCollection invoice;
            }
        }
        public class PriceList
        {
            public class Request : DataModel.Request
            {
                public Request() : base("GetPriceList") { }
            }
            public class Response
            {
                public DataCollection pricelist;
            }
        }
        public class PushNotifications
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public string deviceToken;
                public int subscriptionType;
                public bool enabled;
                public Request() : base("SubscribeToPushNotifications") { }
            }
            public class Response
            {
                public bool Success;
            }
        }
        public class PushSubscriptions
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public string deviceToken;
                public Request() : base("getPushSubscriptions") { }
            }
            public class Response
            {
                public int[] enabledSubscriptions;
            }
        }
        public class ReadingLine
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public Request() : base("GetReadingLine") { }
            }
            public class Response
            {
                public DataCollection readingline;
                public bool CanReadState;
            }
        }
        public class ReadingLineInfo
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public Request() : base("GetReadingLineInfo") { }
            }
            public class Response
            {
                 public bool CanReadState{get;set;}
                public bool StateSent{get;set;}
                public bool IsElectricity{get;set;}
                public bool IsTwoTarifGroup{get;set;}
                public string MeterCode{get;set;}
                public decimal CurrentStateGas{get;set;}
                public decimal CurrentStateEt{get;set;}
                public decimal CurrentStateMt{get;set;}
                public decimal CurrentStateVt{get;set;}
                public DateTime FromData{get;set;}
                public DateTime ToDate{get;set;}
                public DateTime ServerDate{get;set;}
            }
        }
        public class ReadLineSend
        {
            public enum ConsumptionType{
                Gas=1,
                Electricity=2
            }
            public class Request : DataModel.Request
            {
                public Request() : base("SendReadingLine") { }
                public string SupplayPoint{get;set;}
                public int GasConsumption{get;set;}
                public int ET{get;set;}
                public int VT{get;set;}
                public int MT{get;set;}
                /// <summary>
                /// Json.NET's default enum handling sends this as its number, 1 or 2.
                /// </summary>
                public ReadLineSend.ConsumptionType ConsumptionType{get;set;}
                public string MetterCode{get;set;}
                public bool IsTwoTariff{get;set;}
            }
            public class Response
            {
                public bool SendStateSuccess{get;set;}
                public string SendStatusDescription{get;set;}
                public IEnumerable<Dictionary<string, object>> Preview {get;set;}
            }
        }
        public class RegisterNewsLetter
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public string name;
                public string surname;
                public string emailAddress;
                public Request() : base("RegisterNewsLetter") { }
            }
            public class Response
            {
                public bool success;
                public string ErrorMessage;
            }
        }
        public class ResetPassword
        {
            public class Request : DataModel.Request
            {
                public string EmailAddress;
                public Request() : base("ResetPassword") { }
            }
            public class Response
            {
                public string ErrorMesage;
                public bool Success;
            }
        }
        public class Rma
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public string DocumentNo;
                public string EmailAddress;
                public string InvoiceNo;
                public string Cause;
                public string Message;
                public Request() : base("SubmitRma") { }
            }
            public class Response
            {
                public bool Success;
            }
        }
        public class UpdateCustomerData
        {
            public class Request : DataModel.Request
            {
                public string SuplayPoint;
                public string Telephone;
                public string Email;
                public string strEstConsumption;
                public string strUMC;
                public string userComment;
                public Request() : base("UpdateCustomerData") { }
            }
            public class Response
            {
                public string ErrorMesage;
                public bool Success;
            }
        }
        public class UserAuthentification
        {
            public class Request : DataModel.Request
            {
                public string Password;
                public bool RemeberMe;
                public Request() : base("AuthentificateUser") { }
            }
            public class Response
            {
                public bool isAuthentificated;
                public DataCollection CustomersList;
                public string FedAuth = "";
            }
        }
    }
}
