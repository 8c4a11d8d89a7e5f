// Stands in for the Android system under Mono.Android: the main looper, the activity manager, the app's resource table, dialogs and notifications.
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Runtime
{
	internal static class Host
	{
		internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
		internal static int Gen;
		internal static Assembly AppAssembly;
		internal static bool Large;
		internal static string DataDir, Package, Label;
		internal static Application App;
		internal static readonly List<Activity> Stack = new List<Activity>();
		internal static readonly List<Dialog> Dialogs = new List<Dialog>();
		internal static readonly List<Notification> Notifications = new List<Notification>();
		internal static readonly List<string> Outside = new List<string>();
		static Dictionary<int, string> names;
		static Dictionary<string, int> ids;
		static Dictionary<string, string> files, values;
		static readonly Dictionary<string, XElement> layouts = new Dictionary<string, XElement>();

		internal static void Boot(Assembly app, bool large, string dataDir)
		{
			Shutdown();
			lock (gate) {
				AppAssembly = app; Large = large; DataDir = dataDir;
				looper = new Thread(Loop) { IsBackground = true, Name = "main" };
			}
			var r = app.GetType(app.GetCustomAttribute<ResourceDesignerAttribute>().FullName);
			names = new Dictionary<int, string>(); ids = new Dictionary<string, int>();
			foreach (var t in r.GetNestedTypes())
				foreach (var f in t.GetFields()) {
					var k = t.Name.ToLowerInvariant() + "/" + f.Name;
					names[(int)f.GetRawConstantValue()] = k;
					ids[k] = (int)f.GetRawConstantValue();
				}
			files = new Dictionary<string, string>(); values = new Dictionary<string, string>(); layouts.Clear();
			foreach (var n in app.GetManifestResourceNames()) {
				var p = n.Split('/');
				if (p.Length == 3 && p[0] == "Resources")
					files[p[1] + "/" + p[2].Split('.')[0]] = n;
				if (p.Length == 3 && p[1] == "values")
					foreach (var e in Xml(n).Elements().Where(x => x.Attribute("name") != null))
						values[e.Name.LocalName + "/" + ((string)e.Attribute("name")).Replace('.', '_')] = Unescape(e.Value);
			}
			var m = Xml("Properties/AndroidManifest.xml");
			Package = (string)m.Attribute("package");
			Label = Text((string)m.Element("application")?.Attribute(A + "label")) ?? "";
			looper.Start(Gen);
		}

		internal static void Shutdown()
		{
			lock (gate) {
				Gen++;
				looper = null; queue.Clear(); http = 0; pending.Clear(); waiting.Clear();
				Stack.Clear(); Dialogs.Clear(); Notifications.Clear(); Outside.Clear();
				App = null; AppAssembly = null;
				Monitor.PulseAll(gate);
			}
		}

		static XElement Xml(string name)
		{
			using (var s = AppAssembly.GetManifestResourceStream(name))
				return XDocument.Load(s).Root;
		}

		static string Unescape(string v)
		{
			v = v.Trim();
			if (v.Length > 1 && v[0] == '"' && v[v.Length - 1] == '"')
				v = v.Substring(1, v.Length - 2);
			// Only \n gets a meaning; any other escaped character stands for itself, so \t gives a
			// t, while Android turns \t into a tab.
			return Regex.Replace(v, @"\\(.)", x => x.Groups[1].Value == "n" ? "\n" : x.Groups[1].Value);
		}

		internal static string Name(int id) => names.TryGetValue(id, out var n) ? n : null;
		internal static int Id(string type, string name) => ids.TryGetValue(type + "/" + name, out var v) ? v : 0;
		internal static Exception Missing(int id) => new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
		internal static string Value(int id, string type) => Name(id) is string n && n.StartsWith(type + "/") && values.TryGetValue(n, out var v) ? v : throw Missing(id);

		// A reference like "@string/x" is resolved, anything else is literal text.
		internal static string Text(string v) => v == null || !v.StartsWith("@string/") ? v
			: values.TryGetValue("string/" + v.Substring(8), out var s) ? s : throw new Resources.NotFoundException("String resource " + v);

		internal static XElement Layout(int id)
		{
			var n = Name(id) ?? throw Missing(id);
			// Only the layout-large folder is tried as an alternative, where Android weighs many
			// qualifiers.
			var key = Large && files.ContainsKey("layout-large/" + n.Substring(7)) ? "layout-large/" + n.Substring(7) : n;
			lock (layouts) {
				if (!layouts.TryGetValue(key, out var x))
					layouts[key] = x = Xml(files[key]);
				return x;
			}
		}

		// HTML as a reader sees it: no tags, styles or scripts, entities decoded, spaces collapsed.
		internal static string Plain(string html)
		{
			html = Regex.Replace(html ?? "", @"<(style|script|title)[^>]*>.*?</\1>|<!--.*?-->", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			html = Regex.Replace(html, @"</?(p|br|div|li|h\d|tr|td|th|table|ul|ol)\b[^>]*>", " ", RegexOptions.IgnoreCase);
			html = Regex.Replace(html, @"<[^>]*>", "");
			return Regex.Replace(WebUtility.HtmlDecode(html), @"\s+", " ").Trim();
		}

		internal static void Error(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			Console.Error.WriteLine("E/AndroidRuntime: " + e);
		}

		#region looper and settling
		internal static readonly object gate = new object();
		static readonly Queue<Action> queue = new Queue<Action>();
		static readonly HashSet<int> pending = new HashSet<int>(), waiting = new HashSet<int>();
		static readonly AsyncLocal<int> origin = new AsyncLocal<int>();
		static readonly Tasks tasks = new Tasks();
		static Thread looper;
		static bool busy;
		static int http;
		static long last;

		internal static bool OnLooper => Thread.CurrentThread == looper;

		internal static void Post(Action a)
		{
			lock (gate) {
				queue.Enqueue(a);
				Touch();
			}
		}

		internal static void Run(Action a)
		{
			if (OnLooper) a(); else Post(a);
		}

		internal static void Touch()
		{
			lock (gate) {
				last = Environment.TickCount64;
				Monitor.PulseAll(gate);
			}
		}

		static void Loop(object gen)
		{
			origin.Value = (int)gen;
			while (true) {
				Action a;
				lock (gate) {
					while (queue.Count == 0 && looper == Thread.CurrentThread)
						Monitor.Wait(gate);
					if (looper != Thread.CurrentThread)
						return;
					a = queue.Dequeue();
					busy = true;
				}
				// An exception is logged and the loop goes on, whereas on Android an uncaught
				// exception on the main thread ends the app.
				try { a(); } catch (Exception e) { Error(e); }
				lock (gate) {
					busy = false;
					Touch();
				}
			}
		}

		internal static void Http(int gen, int d)
		{
			lock (gate)
				if (gen == Gen) {
					http += d;
					Touch();
				}
		}

		// Nothing queued or running on the looper, no request in flight, no delay or task of the app
		// pending, and nothing happened for the quiet time.
		internal static bool Settled(int quietMs)
		{
			lock (gate)
				return queue.Count == 0 && !busy && http == 0 && pending.Count == 0 && Environment.TickCount64 - last >= quietMs;
		}

		internal static void Wait(int ms)
		{
			lock (gate) Monitor.Wait(gate, ms);
		}

		// Follows the app's Task.Delay, Task.Run and queued continuations through the runtime's task events;
		// work counts as the app's when it was started from the looper (the flow carries origin).
		sealed class Tasks : EventListener
		{
			protected override void OnEventSourceCreated(EventSource s)
			{
				if (s.Name == "System.Threading.Tasks.TplEventSource")
					EnableEvents(s, EventLevel.Informational, (EventKeywords)0xB);
			}

			protected override void OnEventWritten(EventWrittenEventArgs e)
			{
				var p = e.Payload;
				lock (gate) {
					if (e.EventName == "TraceOperationBegin" && origin.Value == Gen && Gen > 0) {
						var n = (string)p[1];
						if (n == "Task.Delay" || n.StartsWith("Task: "))
							pending.Add((int)p[0]);
						else if (n.StartsWith("Task.ContinueWith"))
							waiting.Add((int)p[0]);
					} else if (e.EventName == "TaskScheduled" && waiting.Remove((int)p[2]))
						pending.Add((int)p[2]);
					else if (e.EventName == "TraceOperationEnd") {
						waiting.Remove((int)p[0]);
						if (pending.Remove((int)p[0]))
							Touch();
					}
				}
			}
		}
		#endregion

		#region activity manager
		internal static Activity Top { get { lock (gate) return Stack.LastOrDefault(); } }

		internal static void Start(Context from, Intent i)
		{
			if (from != null && from.gen != Gen)
				return;
			if (!OnLooper) {
				Post(() => Start(null, i));
				return;
			}
			var t = i.component;
			if (t == null) {
				// An intent with no component is only recorded in Outside, not resolved to another
				// app by its filters as on Android.
				lock (gate) Outside.Add(string.Join(" ", new object[] { i.Action, i.Data }.Concat(i.extras.Values.Select(v => v is string[] a ? string.Join(",", a) : v)).Where(v => v != null)));
				Touch();
				return;
			}
			var at = t.GetCustomAttribute<ActivityAttribute>();
			bool single = at.LaunchMode == LaunchMode.SingleTop;
			int k;
			lock (gate)
				k = (i.Flags & ActivityFlags.ClearTop) != 0 ? Stack.FindLastIndex(a => a.GetType() == t)
					: single && Stack.LastOrDefault()?.GetType() == t ? Stack.Count - 1 : -1;
			if (k >= 0) {
				var a = Stack[k];
				while (Top != a)
					Destroy(Top);
				if (single) {
					Pause(a);
					Resume(a);
					return;
				}
				Destroy(a);
			}
			var old = Top;
			Pause(old);
			var n = (Activity)Activator.CreateInstance(t);
			n.Intent = i;
			n.Title = Text(at.Label) ?? Label;
			lock (gate) Stack.Add(n);
			n.OnCreate(null);
			if (Top == n)
				Resume(n);
			if (old != null && Stack.Contains(n) && Stack.Contains(old) && old.GetType().GetCustomAttribute<ActivityAttribute>().NoHistory)
				Destroy(old);
		}

		internal static void Finish(Activity a)
		{
			if (a.gen != Gen)
				return;
			if (!OnLooper) {
				Post(() => Finish(a));
				return;
			}
			if (!Stack.Contains(a))
				return;
			var top = Top == a;
			Destroy(a);
			if (top && Top != null)
				Resume(Top);
		}

		static void Pause(Activity a)
		{
			// Pausing only clears the flag and calls no OnPause, as Android would, and no OnStop
			// or OnStart happens either.
			if (a != null)
				a.resumed = false;
		}

		static void Resume(Activity a)
		{
			if (!a.resumed) {
				a.resumed = true;
				a.OnResume();
			}
			Touch();
		}

		static void Destroy(Activity a)
		{
			Pause(a);
			lock (gate) {
				Stack.Remove(a);
				Dialogs.RemoveAll(d => d.owner == a);
			}
			a.OnDestroy();
			Touch();
		}

		internal static void Show(Dialog d, bool show)
		{
			if (d.owner.gen != Gen)
				return;
			Run(() => {
				lock (gate) {
					Dialogs.Remove(d);
					if (show && Stack.Contains(d.owner))
						Dialogs.Add(d);
				}
				Touch();
			});
		}

		internal static ISharedPreferences Prefs(string name) => new SharedPreferences(Path.Combine(DataDir, "shared_prefs", name + ".json"));
		#endregion
	}
}
