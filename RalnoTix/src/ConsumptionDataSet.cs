/*
 * Turns monthly consumption records, each a dictionary with "Type", "Date" and reading keys, into
 * a year-long table and then into chart input. The constructor reads the distinct invoice types
 * once and sets three flags: gas, electricity and two-tariff. Those flags pick the reading keys,
 * the header labels and the bar colors. GetConsumptionTable yields one row per month, optionally
 * after a header row and followed by a compared year's values. CreateChartDataSet and
 * CreateChartBarColors both expect that table with its header row first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoTix
{
    public class ConsumptionDataSet
    {
        /// <summary>
        /// Rows are read by key: "Type" in the constructor, "Date" when matching a month, and
        /// "Con", "vt", "mt" or "et" for readings.
        /// </summary>
        private readonly Dictionary<string, object>[] _consumptionData;
        private readonly bool _isElectricity;
        private readonly bool _hasBigTariff;
        private readonly bool _isGasConsumption;


        /// <summary>
        /// Yellow shades mark the shown year and gray shades the compared year. The darker one of
        /// each pair colors the second tariff column.
        /// </summary>
        private const string ApYelowHexColor = "#fbd619";
        private const string ApYelowDarkColor = "#ccad10";
        private const string ApGrayHexColor = "#cdcdcd";
        private const string ApGrayDarkHexColor = "#a9a9a9";

        public ConsumptionDataSet(Dictionary<string, object>[] consumptionData)
        {

            this._consumptionData = consumptionData;

            // A "Type" value that cannot be converted to int throws here. An int outside the enum
            // still casts without error and simply sets no flag.
            InvType[] invoiceTypes =
                consumptionData.Select(x => (InvType)Convert.ToInt32(x["Type"]))
                    .Distinct()
                    .ToArray();

            _isGasConsumption = invoiceTypes.Any(x => x.Equals(InvType.Gas));//gas je uvijek jednotarifni
            _hasBigTariff = invoiceTypes.Any(x => x.Equals(InvType.Dvotarifni));
            // Gas and electricity flags can both be set for mixed data, and GetConsumptionTable
            // then falls back to the "Con" key.
            _isElectricity = invoiceTypes.Any(x => x.Equals(InvType.Dvotarifni)) || invoiceTypes.Any(x => x.Equals(InvType.Enotarifni));

        }

        /// <summary>
        /// Transposes a table from GetConsumptionTable. Its month rows become columns, and its data
        /// columns become series rows, each led by its name.
        /// </summary>
        public IEnumerable<object[]> CreateChartDataSet(object[][] dataSet)
        {
            var retVal = new List<object[]>();

            var headers = dataSet.First();//x(mjesec), mt(viša tarifa),vt(niža tarifa) || x(mjesec), Gas

            var startDate = new DateTime(2000, 1, 1);

            // Labels are the first day of each month of one fixed year, so only the month part
            // varies.
            var horizontalAxisLabels = Enumerable.Range(0, 12).Select(x => startDate.AddMonths(x).ToString("yyyy-MM-dd")).ToArray();
            retVal.Add(new[] { "x" }.Concat(horizontalAxisLabels).ToArray());

            var dataColumnCount = headers.Length - 1;
            var myRange = Enumerable.Range(0, dataColumnCount);
            // Each series row has 13 cells: a name cell plus one per month. A table with more than
            // 12 month rows would index past the end.
            var seriesRows = myRange.Select(x => new object[13]).ToArray();
            retVal.AddRange(seriesRows);

            int columnIndex = 1;
            foreach (var colName in headers.Skip(1))
            {
                // Header i names series row i because the label row sits at index 0. For example,
                // headers ["", "VT Y", "MT Y"] name rows 1 and 2.
                retVal[columnIndex][0] = headers[columnIndex];
                columnIndex++;
            }

            columnIndex = 1;
            foreach (var monthRow in dataSet.Skip(1))
            {
                var monthNumber = Convert.ToInt32(monthRow.First());
                var monthLabel = new DateTime(200, monthNumber, 1).ToString("MMM", ConfigurationManager.Config.Culture);

                var row = monthRow.ToArray();
                for (int i = 1; i < row.Length; i++)
                {
                    // Cell i of the k-th month row lands in series row i, column k.
                    retVal[i][columnIndex] = row[i];
                }

                columnIndex++;

            }

            return retVal;
        }

        public bool Has2Tarrifs()
        {
            return _hasBigTariff;
        }

        public bool IsGasConsumption()
        {
            return _isGasConsumption;
        }

        /// <summary>
        /// Covers January to December of the current year, or of the previous year while it is
        /// January. Each row reads [month number, shown values..., compared values...]. Pass
        /// DateTime.MinValue to skip comparison; otherwise only the year of comparetToDate is used.
        /// </summary>
        public object[][] GetConsumptionTable(DateTime comparetToDate, bool includeheaders = true)
        {
            var currentYear = DateTime.Now.Year;
            if (DateTime.Now.Month == 1)
            {
                currentYear--;
            }
            var cDateFirst = new DateTime(currentYear, 1, 1);
            var months = Enumerable.Range(0, 12).Select(cDateFirst.AddMonths).ToArray();

            List<object[]> retVal = new List<object[]>();
            var shouldCompere = !comparetToDate.Equals(DateTime.MinValue);


            foreach (var cdate in months)
            {

                var cDateRecord = GetRecordByDate(cdate);

                Dictionary<string, object> compereDateRecord = null;
                if (shouldCompere)
                {
                    compereDateRecord = GetRecordByDate(CreateCompereToDate(cdate, comparetToDate));
                }

                string[] consumptionKeysExtract;

                // "Con" covers gas, mixed data that includes gas, and data with neither
                // electricity type. Electricity alone reads "vt" and "mt" when any record is
                // two-tariff, else "et".
                consumptionKeysExtract = new[] { "Con" };
                if (_isElectricity && _hasBigTariff && !_isGasConsumption)//električna dvotarifna
                {
                    consumptionKeysExtract = new[] { "vt", "mt" };
                }
                else if (_isElectricity && !_hasBigTariff && !_isGasConsumption)//električna enotarifna
                {
                    consumptionKeysExtract = new[] { "et" };
                }

                if (includeheaders)
                {
                    // The header row is added once, just before January's row, so it always comes
                    // first.
                    if (cDateFirst.Equals(cdate))
                    {
                        retVal.Add(GetHeaders(shouldCompere, consumptionKeysExtract, cdate, CreateCompereToDate(cdate, comparetToDate)));
                    }
                }

                if (shouldCompere)
                {

                    // For example, two-tariff data with comparison gives [1, vt, mt, compared vt,
                    // compared mt], in the same order as the headers.
                    var retRow = new object[] { cdate.Month }.Concat(GetValuesFromRow(cDateRecord, consumptionKeysExtract)
                        .Concat(GetValuesFromRow(compereDateRecord, consumptionKeysExtract)))
                        .ToArray();

                    retVal.Add(retRow);
                }
                else
                {
                    retVal.Add(new object[] { cdate.Month }.Concat(GetValuesFromRow(cDateRecord, consumptionKeysExtract)).ToArray());
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Gas readings get the fixed label "Plin"; tariff keys are upper-cased, so "vt" becomes
        /// "VT".
        /// </summary>
        private string GetConsumptionLabel(string consumptionKey)
        {

            if (consumptionKey == "Con")
            {
                return "Plin";
            }


            return consumptionKey.ToUpper();
        }

        private object[] GetHeaders(bool doCpmpere, string[] keys, DateTime cDate, DateTime toDate)
        {
            // The empty first cell sits above the month-number column.
            var headerRow = new object[] { "" };

            if (doCpmpere)
            {
                return headerRow.Concat(keys.Select(x => $"{GetConsumptionLabel(x)} {cDate.Year}")).Concat(keys.Select(x => $"{GetConsumptionLabel(x)} {toDate.Year}")).ToArray();
            }

            return headerRow.Concat(keys.Select(x => $"{GetConsumptionLabel(x)} {cDate.Year}")).ToArray();
        }

        /// <summary>
        /// Only the year comes from the comparison date. Callers pass first-of-month dates, so the
        /// day is valid in any year.
        /// </summary>
        private DateTime CreateCompereToDate(DateTime date, DateTime compereToDateTime)
        {
            return new DateTime(compereToDateTime.Year, date.Month, date.Day);
        }

        /// <summary>
        /// Returns one value per key in key order, with 0 when the record is null or lacks the key.
        /// This way months without data still give full rows.
        /// </summary>
        private object[] GetValuesFromRow(Dictionary<string, object> row, params string[] keys)
        {
            var retVal = new object[keys.Length];
            int index = 0;


            foreach (var key in keys)
            {
                if (row != null && row.ContainsKey(key))
                {
                    retVal[index] = row[key];
                }
                else
                {
                    retVal[index] = 0;
                }

                index++;
            }
            return retVal;
        }

        /// <summary>
        /// Matches on year and month only, and rows whose "Date" is not a DateTime never match.
        /// SingleOrDefault returns null when nothing matches and throws when two rows share a
        /// month. A row without a "Date" key throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, object> GetRecordByDate(DateTime date)
        {
            return _consumptionData.SingleOrDefault(row =>
            {
                var dt = row["Date"];
                if (dt is DateTime)
                {
                    var d = (DateTime)dt;
                    if (d.Year.Equals(date.Year))
                    {
                        if (d.Month.Equals(date.Month))
                        {
                            return true;
                        }
                    }
                }

                return false;
            });
        }

        public Dictionary<string, string> CreateChartBarColors(object[][] dataSet)
        {
            // Dictionary.Add throws on a repeated header, as happens when the compared year equals
            // the shown year.
            var dataSetHeaders = dataSet.First().Select(x => x.ToString()).ToArray();
            var dataColumns = dataSetHeaders.Length - 1;

            var defaultBarColors = new Dictionary<string, string>();

            // For single-series data, column 1 is the shown year and a second column, if present,
            // is the compared year.
            if (_isGasConsumption || (_isElectricity && !_hasBigTariff))
            {
                if (dataColumns == 2)
                {
                    defaultBarColors.Add(dataSetHeaders[1], ApYelowHexColor);
                    defaultBarColors.Add(dataSetHeaders[2], ApGrayHexColor);
                }
                else
                {
                    defaultBarColors.Add(dataSetHeaders[1], ApYelowHexColor);
                }
            }
            else if (dataColumns == 4)
            {
                defaultBarColors.Add(dataSetHeaders[1], ApYelowHexColor);
                defaultBarColors.Add(dataSetHeaders[2], ApYelowDarkColor);
                defaultBarColors.Add(dataSetHeaders[3], ApGrayHexColor);
                defaultBarColors.Add(dataSetHeaders[4], ApGrayDarkHexColor);
            }
            else
            {
                defaultBarColors.Add(dataSetHeaders[1], ApYelowHexColor);
                defaultBarColors.Add(dataSetHeaders[2], ApYelowDarkColor);

            }

            return defaultBarColors;
        }

        /// <summary>
        /// These are the numeric codes expected in each record's "Type" value; Umc sets none of the
        /// three flags.
        /// </summary>
        private enum InvType
        {
            Gas = 1,
            Umc = 2,
            Enotarifni = 10,
            Dvotarifni = 11
        }
    }

    public class MeatterReading{
        
        public MeatterReading(){}

        public decimal VT { get; set; }

        public decimal MT { get; set; }

        public decimal ET { get; set; }

        public bool IsTwoTarifMetterType { get; set; }
    }
}
