/*
 * Covers the screens that show server HTML blocks: contact, about us, e-news, news and direct web
 * content. Also covers the HTML block cache and its file. Outgoing intents are recorded in
 * d.Outside as action plus data, so links, calls and mail are checked there. The e-news list is
 * read under a lock on server.Data.
 */
using System.Runtime.Loader;
using Android.Content;
using RalnoTix.Droid.Activities;
using RalnoTix.Server;
using Xunit;

namespace RalnoTix.Tests
{
	public class ContentTests
	{
		[Fact]
		public void ContactShowsInfoAndCallsAndMailsTheServersAddresses()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.Tap("Kontakt");
			Assert.Contains("#TextWebView: Gartaro d.o.o. Dunajska cesta 101", d.Screen());
			d.Tap("Pokličite nas");
			d.Tap("Pišite nam");
			// Both intents appear in tap order: the number as a tel VIEW and the mail address as a
			// SEND.
			Assert.Equal(new[] { "android.intent.action.VIEW tel:080 12 34", "android.intent.action.SEND info@gartaro.example" }, d.Outside);
		}

		[Fact]
		public void AboutUsShowsBothBlocksAndItsSiteLinkOpensOutside()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.Tap("O nas");
			Assert.Contains("#web_view: O nas Gartaro d.o.o. že več kot dvajset let", d.Screen());
			Assert.Contains("#web_view_bottom: Več o nas na spletni strani.", d.Screen());
			d.Tap("spletni strani");
			Assert.Equal("android.intent.action.VIEW http://www.gas-supplier.example/o-podjetju", Assert.Single(d.Outside));
		}

		[Fact]
		public void ENewsChecksTheFormThenSignsUpOnceAndShowsTheServersRefusal()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.Tap("E-novice");
			Assert.Contains("#web_view: Prijavite se na e-novice", d.Screen());
			// Checks the single dialog as title, colon and message, then dismisses it so more
			// fields can be typed.
			void Submit(string dialog)
			{
				d.Tap("#btn_submit");
				Assert.Equal(dialog, d.Dialogs.Single().Title + ": " + d.Dialogs.Single().Message);
				d.Back();
			}
			const string Required = "Napaka: Prosimo, izpolnite zahtevana polja.";
			d.Type("#tf_priimek", "Novak");
			d.Type("#tf_email", "ana@example.si");
			// Three failing tries follow: no first name, then no surname, then an e-mail without
			// an at sign; none of them reaches the server's list.
			Submit(Required);
			d.Type("#tf_ime", "Ana");
			d.Type("#tf_priimek", "");
			Submit(Required);
			d.Type("#tf_priimek", "Novak");
			d.Type("#tf_email", "ana.example.si");
			Submit(Required);
			lock (server.Data) Assert.Empty(server.Data.NewsLetter);
			d.Type("#tf_email", "ana@example.si");
			Submit("Uspešno: Prijava na e-novice je uspela.");
			// The stored entry's values join in order as first name, surname and e-mail.
			lock (server.Data) Assert.Equal("Ana Novak ana@example.si", string.Join(" ", server.Data.NewsLetter.Single().Values));
			// The same address again is refused, and the message names it.
			Submit("Napaka: E-poštni naslov ana@example.si je že prijavljen na e-novice.");
		}

		[Fact]
		public void NewsListOpensAnItemWithTitleDateAndBodyWhoseLinkOpensOutside()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			d.SignIn("1000123");
			d.Tap("Obvestila");
			Assert.Equal("ActivityNews", d.TopActivity);
			var screen = d.Screen();
			foreach (var line in new[] { "Cene v novem letu", "01.12.2026", "Nasveti za varčevanje", "15.11.2026", "Prenovljena aplikacija", "20.10.2026" })
				Assert.Contains("\"" + line + "\"", screen);
			d.Tap("Nasveti za varčevanje");
			Assert.Equal("ActivityNewsItem", d.TopActivity);
			screen = d.Screen();
			Assert.Contains("#news_body_title \"Nasveti za varčevanje\"", screen);
			Assert.Contains("#news_body_date \"15.11.2026\"", screen);
			Assert.Contains("#webview_text: Prostore zračite na kratko", screen);
			d.Tap("Več nasvetov");
			Assert.Equal("android.intent.action.VIEW http://www.gas-supplier.example/nasveti", Assert.Single(d.Outside));
		}

		[Fact]
		public void WebContentShowsTheBlockNamedByItsIntent()
		{
			using var server = ServiceServer.Start();
			using var d = Phone.Boot(server);
			// Gets the application context through reflection and starts the web content activity
			// directly: key picks the block, and name becomes the title.
			var app = (Context)d.App.GetType("RalnoTix.Droid.MyApplication").GetMethod("getAppContext").Invoke(null, null);
			app.StartActivity(new Intent(app, d.App.GetType("RalnoTix.Droid.Activities.ActivityWebViewContent")).PutExtra("key", "storitev_sepa_bottom").PutExtra("name", "Trajnik"));
			Assert.True(d.WaitFor(() => d.ScreenHas("#web_view: Soglasje lahko kadar koli prekličete.")), d.Screen());
			Assert.Equal("ActivityWebViewContent", d.TopActivity);
			Assert.Equal("Trajnik", d.Title);
		}

		[Fact]
		public void HtmlBlocksAreFetchedOnceKeptInTheFileAndReloadedAfterDropCache()
		{
			var dir = Phone.Temp();
			var file = Path.Combine(dir, "htmlcache.json");
			// Points the documents directory at the temp folder, where the cache file is expected.
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", dir);
			// A fresh copy of the app, so no other test's statics (config, cache path) leak in.
			var alc = new AssemblyLoadContext("cache", true);
			try
			{
				var c = alc.LoadFromAssemblyPath(typeof(RalnoTix.CachableHtmlBlocks).Assembly.Location).GetType("RalnoTix.CachableHtmlBlocks");
				// Calls the static GetValue through reflection and blocks on its task. Raw true
				// returns the bare block. Raw false wraps it in a page that has font-size only
				// when font is nonzero.
				string Get(string key, int font = 0, bool raw = true) => ((Task<string>)c.GetMethod("GetValue").Invoke(null, new object[] { key, font, raw })).Result;
				using (var first = ServiceServer.Start())
				{
					Environment.SetEnvironmentVariable("RALNOTIX_SERVICE_URL", first.Url);
					Assert.Equal("080 12 34", Get("number_poklici_nas"));
					Assert.Contains("\"number_poklici_nas\"", File.ReadAllText(file));
					Assert.StartsWith("<h3>O nas</h3><p>Gartaro", Get("about_us"));
					var page = Get("about_us", 14, false);
					Assert.Contains("font-size:14px;", page);
					Assert.Matches(@"^\s*<!DOCTYPE html>.*<body>\s*<h3>O nas</h3><p>Gartaro.*</p>\s*</body>\s*</html>$", page.Replace("\n", " "));
					Assert.DoesNotContain("font-size", Get("about_us", 0, false));
				}
				// With the first server gone, the value still comes back.
				Assert.Equal("080 12 34", Get("number_poklici_nas"));
				using var second = ServiceServer.Start();
				lock (second.Data) second.Data.HtmlBlocks["number_poklici_nas"]["body"] = "01 234 56 78";
				Environment.SetEnvironmentVariable("RALNOTIX_SERVICE_URL", second.Url);
				// DropCache deletes the file, so the next read fetches the changed body from the
				// second server and writes the file again.
				c.GetMethod("DropCache").Invoke(null, null);
				Assert.False(File.Exists(file));
				Assert.Equal("01 234 56 78", Get("number_poklici_nas"));
				Assert.True(File.Exists(file));
				second.Dispose(); // offline: the next start of the app reads the blocks kept in the file
				var next = new AssemblyLoadContext("cache-offline", true);
				c = next.LoadFromAssemblyPath(typeof(RalnoTix.CachableHtmlBlocks).Assembly.Location).GetType("RalnoTix.CachableHtmlBlocks");
				// A new load context with no server running gets the value from the file.
				Assert.Equal("01 234 56 78", Get("number_poklici_nas"));
				next.Unload();
			}
			finally { alc.Unload(); }
		}

		[Fact]
		public void ClearLinksMakesRootLinksAbsoluteAndFormatHtmlWrapsWithTheFontSize()
		{
			// A root-relative href gets the site address prefixed; an absolute one is left alone.
			Assert.Equal("<a href=\"http://www.gas-supplier.example/nasveti\">x</a> <a href=\"https://a.example/b\">y</a>",
				Global.clearLinks("<a href=\"/nasveti\">x</a> <a href=\"https://a.example/b\">y</a>"));
			var page = Global.formatHtml("<p>Besedilo</p>", 16);
			Assert.Contains("font-size:16px;", page);
			Assert.Matches(@"<body>\s*<p>Besedilo</p>\s*</body>\s*</html>$", page);
			Assert.DoesNotContain("font-size", Global.formatHtml("<p>Besedilo</p>", 0));
		}
	}
}
