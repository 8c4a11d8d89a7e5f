// Replaces the supplier's web service: the data it keeps, loaded from seed.json and changed in memory.
using System;
using System.Collections.Generic;

namespace RalnoTix.Server
{
    public sealed class ServiceData
    {
        public List<User> Users;
        public Dictionary<string, Dictionary<string, string>> HtmlBlocks;
        public List<NewsItem> News;
        public string TermsAndConditionsLink;
        /// <summary>Per tariff: PLIN, VT, MT, ET.</summary>
        public Dictionary<string, Tariff> Prices;
        public List<Dictionary<string, string>> NewsLetter;
        /// <summary>Device token to enabled subscription types (0 = device registered).</summary>
        public Dictionary<string, List<int>> PushSubscriptions;
        public List<Dictionary<string, string>> Complaints;
    }

    public sealed class User
    {
        public string UserName, Password;
        public List<SupplyPoint> SupplyPoints;
    }

    public sealed class SupplyPoint
    {
        public string CustomerNo, PostingGroup, Name, Address, City, PhoneNo, EMail, EstimatedYearConsumption, UMCAmount, Comment, MeterCode;
        /// <summary>LOP, EINVOICE, SEPA.</summary>
        public Dictionary<string, bool> Services;
        /// <summary>Current meter state per tariff; its keys are the supply point's tariffs.</summary>
        public Dictionary<string, decimal> State;
        /// <summary>Reading window in days from today.</summary>
        public int ReadFromDays, ReadToDays;
        public bool StateSent;
        public List<Invoice> Invoices;
        /// <summary>Year, then tariff, then 12 monthly values.</summary>
        public Dictionary<string, Dictionary<string, int[]>> Consumption;
    }

    public sealed class Invoice
    {
        public string DocumentNo, Description;
        /// <summary>Document and due date in days from today.</summary>
        public int DocumentDays, DueDays;
        public decimal Amount, RemainingAmount;
    }

    public sealed class Tariff
    {
        public string Item, UnitOfMeasure;
        public decimal Price, VAT;
    }

    public sealed class NewsItem
    {
        public string Title, Headline, Body;
        public DateTime Created;
    }
}
