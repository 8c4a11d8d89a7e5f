/*
 * Checks how consumption records become chart data. One test drives the consumption screen for two
 * years and reads the generated page from a static. The others call
 * ConsumptionPreview.GetChartData and ConsumptionDataSet directly. Table cuts the JSON rows out of
 * a page so they can be compared with serialized expected rows.
 */
using Newtonsoft.Json;
using RalnoTix.Server;
using Xunit;
using static RalnoTix.DataModel;

namespace RalnoTix.Tests
{
	public class ConsumptionTests
	{
		/// <summary>
		/// Used both as record keys and as row labels in the expected tables.
		/// </summary>
		static readonly string[] Months = { "Jan", "Feb", "Mar", "Apr", "Maj", "Jun", "Jul", "Avg", "Sep", "Okt", "Nov", "Dec" };

		static string J(object o) => JsonConvert.SerializeObject(o);

		static string Table(string page)
		{
			// 17 is the length of "arrayToDataTable(", so start is the array's first character;
			// the text runs to the next ");".
			var start = page.IndexOf("arrayToDataTable(") + 17;
			return page.Substring(start, page.IndexOf(");", start) - start);
		}

		/// <summary>
		/// Holds the label under Leto, the twelve monthly values as strings, then any extra keys;
		/// values needs twelve entries.
		/// </summary>
		static Dictionary<string, object> Year(string label, int[] values, params (string, object)[] more)
		{
			var r = new Dictionary<string, object> { ["Leto"] = label };
			for (int m = 0; m < 12; m++)
				r[Months[m]] = values[m].ToString();
			foreach (var (k, v) in more)
				r[k] = v;
			return r;
		}

		[Fact]
		public void TwoYearsGiveAGraphPageOfTheServersMonthlySums()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.SignIn("2000456");
			d.Tap("Poraba");
			d.Tap("#btn_show");
			Assert.Equal(("Napaka", "Prosimo, izpolnite zahtevana polja."), d.Dialogs.Single());
			d.Back();
			d.Type("#tf_year", "2025");
			d.Type("#tf_second_year", "2024");
			d.Tap("#btn_show");
			Assert.True(d.WaitFor(() => d.TopActivity == "ActivityConsumptionGraph"), d.Screen());
			int[] y2025 = { 303, 292, 267, 242, 226, 212, 218, 225, 233, 260, 293, 323 }, y2024 = { 310, 285, 275, 245, 230, 215, 223, 228, 237, 260, 287, 317 };
			// Only the first year's header carries a trailing space, and the server's string
			// values come back as numbers.
			var expected = new object[] { new[] { "Leto", "2025 ", "2024" } }.Concat(Months.Select((m, i) => new object[] { m, y2025[i], y2024[i] }));
			var page = (string)d.Static("RalnoTix.Droid.Activities.Global", "chartHtml");
			Assert.Equal(JsonConvert.SerializeObject(expected), Table(page));
			Assert.Contains("series: {0: {type: \"bars\", color:\"#ffd300\"},1: {type: \"bars\", color:\"#afafaf\"}},", page);
		}

		[Fact]
		public void ChartDataSpreadsTheEmpRowOverAColumnPerRun()
		{
			int[] a = { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120 };
			var one = ConsumptionPreview.GetChartData(new ConsumptionPreview.Response { Consumption = new[] { Year("2024", a) } });
			Assert.Equal(JsonConvert.SerializeObject(new object[] { new[] { "Leto", "2024 " } }.Concat(Months.Select((m, i) => new object[] { m, a[i] }))), Table(one));

			int[] b = { 5, 5, 5, 5, 5, 5, 7, 7, 7, 7, 7, 7 };
			// The empty record's six 5s and six 7s split into two columns with the same label,
			// each holding its run with null elsewhere. Only the first column gets a bar colour,
			// and the all key never shows.
			var page = ConsumptionPreview.GetChartData(new ConsumptionPreview.Response { Consumption = new[] { Year("2025", a, ("all", "780")), Year("empty", b, ("all", "72")) } });
			var expected = new object[] { new[] { "Leto", "2025 ", "empty ", "empty " } }.Concat(Months.Select((m, i) => new object[] { m, a[i], i < 6 ? 5 : null, i < 6 ? null : 7 }));
			Assert.Equal(JsonConvert.SerializeObject(expected), Table(page));
			Assert.Contains("series: {0: {type: \"bars\", color:\"#ffd300\"}},", page);
		}

		[Theory]
		[InlineData(1, "Con", "Plin", "#fbd619", "#cdcdcd")]
		[InlineData(10, "et", "ET", "#fbd619", "#cdcdcd")]
		[InlineData(11, "vt mt", "VT MT", "#fbd619 #ccad10", "#cdcdcd #a9a9a9")]
		public void ConsumptionDataSetBuildsTheTariffsTableAndBarColours(int type, string keys, string labels, string colours, string compareColours)
		{
			string[] k = keys.Split(' '), l = labels.Split(' ');
			// In January the previous year counts as the current one.
			var y = DateTime.Today.Month == 1 ? DateTime.Today.Year - 1 : DateTime.Today.Year;
			// Current-year values are 100 plus ten per month plus the key index, so March's second
			// key gives 131 and the year before gives 31.
			int Value(int year, int m, int j) => (year == y ? 100 : 0) + m * 10 + j;
			var records = new List<Dictionary<string, object>>();
			foreach (var year in new[] { y, y - 1 })
				for (int m = 1; m <= (year == y ? 12 : 11); m++) {
					// In the two-tariff case February is typed 10, yet the set still reports two
					// tariffs.
					var r = new Dictionary<string, object> { ["Type"] = type == 11 && m == 2 ? 10 : type, ["Date"] = new DateTime(year, m, 1) };
					for (int j = 0; j < k.Length; j++)
						r[k[j]] = Value(year, m, j);
					records.Add(r);
				}
			var set = new ConsumptionDataSet(records.ToArray());
			Assert.Equal((type == 1, type == 11), (set.IsGasConsumption(), set.Has2Tarrifs()));

			// MinValue adds no comparison year: the header is an empty cell followed by each label
			// with the year, and each row is the month number followed by its values.
			var table = set.GetConsumptionTable(DateTime.MinValue);
			var head = l.Select(x => x + " " + y).ToArray();
			object[] Row(int m, bool compare) => new object[] { m }.Concat(k.Select((_, j) => (object)Value(y, m, j))).Concat(compare ? k.Select((_, j) => (object)(m == 12 ? 0 : Value(y - 1, m, j))) : new object[0]).ToArray();
			var months = Enumerable.Range(1, 12);
			Assert.Equal(J(months.Select(m => Row(m, false)).Prepend(head.Prepend("").ToArray())), J(table));
			Assert.Equal(head.Zip(colours.Split(' ')).ToDictionary(x => x.First, x => x.Second), set.CreateChartBarColors(table));
			var series = k.Select((_, j) => months.Select(m => (object)Value(y, m, j)).Prepend(head[j]));
			// The data set starts with an x row of month dates fixed in year 2000, followed by one
			// series per key.
			Assert.Equal(J(series.Prepend(months.Select(m => $"2000-{m:00}-01").Prepend("x"))), J(set.CreateChartDataSet(table)));

			// A date in the earlier year appends that year's columns and the compare colours after
			// the current ones.
			table = set.GetConsumptionTable(new DateTime(y - 1, 6, 15));
			head = head.Concat(l.Select(x => x + " " + (y - 1))).ToArray();
			Assert.Equal(J(months.Select(m => Row(m, true)).Prepend(head.Prepend("").ToArray())), J(table));
			Assert.Equal(head.Zip((colours + " " + compareColours).Split(' ')).ToDictionary(x => x.First, x => x.Second), set.CreateChartBarColors(table));
		}
	}
}
