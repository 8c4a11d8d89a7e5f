// Stands in for the device: boots the app on the Android stand-in in a fresh load context (a new process), takes input, reads the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using PushSharp.Client;

namespace RalnoTix.Device
{
	public class DeviceOptions
	{
		public bool Large { get; set; }
		public string DataDir { get; set; }
		public string PushType { get; set; }
		public string ServiceUrl { get; set; }
	}

	/// <summary>
	/// Every input runs on the app's looper and returns once the app has settled. A view is named by its
	/// text or by "#id" / "#id:N" (N counts from 1 among the visible views with that id).
	/// Without DataDir it uses a fresh folder.
	/// </summary>
	public sealed class DeviceHost : IDisposable
	{
		const int Quiet = 300;
		AssemblyLoadContext context;
		string ownData;

		public static DeviceHost Boot(DeviceOptions o)
		{
			var d = new DeviceHost();
			var data = Path.GetFullPath(o.DataDir ?? (d.ownData = Directory.CreateTempSubdirectory("ralnotix-").FullName));
			Directory.CreateDirectory(data);
			Environment.SetEnvironmentVariable("RALNOTIX_SERVICE_URL", o.ServiceUrl);
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", data);
			d.context = new AssemblyLoadContext("RalnoTix.Droid", true);
			var app = d.context.LoadFromAssemblyPath(Path.Combine(Path.GetDirectoryName(typeof(DeviceHost).Assembly.Location), "RalnoTix.Droid.dll"));
			d.App = app;
			Host.Boot(app, o.Large, data);
			d.Do(() => {
				Activator.CreateInstance(app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null), IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
				if (o.PushType != null)
					PushHandlerServiceBase.Message(o.PushType);
				else
					Host.Start(null, new Intent(Host.App, app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));
			});
			return d;
		}

		public void Dispose()
		{
			Host.Shutdown();
			context.Unload();
			if (ownData != null)
				try { Directory.Delete(ownData, true); } catch (IOException) { }
		}

		/// <summary>The app as this device loaded it, for reading its own state (its statics are this run's).</summary>
		public Assembly App { get; private set; }
		public string TopActivity => Host.Top?.GetType().Name;
		public string Title => Host.Top?.Title;
		public IReadOnlyList<(string Title, string Message)> Dialogs { get { lock (Host.gate) return Host.Dialogs.Select(x => (x.title, x.message)).ToList(); } }
		public IReadOnlyList<string> Outside { get { lock (Host.gate) return Host.Outside.ToList(); } }
		public bool ScreenHas(string text) => Screen().Contains(text);

		public void Settle() => WaitFor(() => Host.Settled(Quiet), 30000);

		public bool WaitFor(Func<bool> cond, int ms = 10000)
		{
			var end = Environment.TickCount64 + ms;
			while (!cond()) {
				if (Environment.TickCount64 > end)
					return false;
				Host.Wait(50);
			}
			return true;
		}

		public void Tap(string textOrId) => Do(() => {
			var v = Find(textOrId, out var link);
			if (Modal())
				return;
			if (link != null) {
				if (v is WebView w)
					w.client?.ShouldOverrideUrlLoading(w, link);
				else // a TextView's link (LinkMovementMethod) opens outside
					Host.Start(null, new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)));
				return;
			}
			var scrim = Scrim(v);
			if (scrim != null) {
				scrim.CloseAll();
				return;
			}
			var t = v;
			while (t != null && !t.Listens && !t.Clickable && !(t.parent is AdapterView))
				t = t.parent;
			t ??= v;
			if (t.parent is AdapterView list && !t.Listens) {
				if (t.Enabled)
					list.ItemTap(t);
			} else
				t.Tap();
		});

		public void Type(string id, string text) => Do(() => {
			if (!(Find(id, out _) is EditText e))
				throw new DeviceException(id + " is not an input");
			if (!e.Enabled)
				throw new DeviceException(id + " is disabled");
			// Sets the whole text in one change, replacing what was there. Typing on a device
			// edits it step by step and raises TextChanged for each edit.
			if (!Modal())
				e.Text = text;
		});

		public void Menu() => Do(() => {
			if (!(Host.Top is AppCompatActivity a) || !(a.SupportActionBar.up || a.SupportActionBar.home))
				throw new DeviceException("no home button");
			if (!Modal())
				a.OnOptionsItemSelected(new HomeItem());
		});

		public void Back() => Do(() => {
			Dialog d;
			lock (Host.gate) d = Host.Dialogs.LastOrDefault();
			var top = Host.Top;
			if (d != null) {
				if (d.cancelable)
					d.Dismiss();
			} else if (top != null) {
				// Closes open drawers first, as DrawerLayout does on back. Otherwise it calls
				// Finish directly, so an OnBackPressed override in the activity never runs,
				// whereas Android's back key goes through OnBackPressed.
				var drawers = Visible(top.Window.DecorView).OfType<DrawerLayout>().Where(x => x.Kids.Skip(1).Any(x.IsDrawerOpen)).ToList();
				if (drawers.Count > 0)
					drawers.ForEach(x => x.CloseAll());
				else
					top.Finish();
			}
		});

		public void Push(string type) => Do(() => PushHandlerServiceBase.Message(type));

		public void OpenNotification() => Do(() => {
			Notification n;
			lock (Host.gate) {
				n = Host.Notifications.LastOrDefault() ?? throw new DeviceException("no notification");
				// Removes the notification whether or not it was built with SetAutoCancel, while
				// Android leaves one built without auto-cancel in place after it is opened.
				Host.Notifications.Remove(n);
			}
			Host.Start(null, n.intent);
		});

		public string Screen()
		{
			var sb = new StringBuilder();
			var top = Host.Top;
			sb.AppendLine(top == null ? "(no activity)" : "[" + top.GetType().Name + "] " + top.Title);
			lock (Host.gate) {
				foreach (var d in Host.Dialogs)
					sb.AppendLine((d is ProgressDialog ? "progress: " : "dialog: ") + d.title + (d.message == null ? "" : ": " + d.message));
				foreach (var o in Host.Outside)
					sb.AppendLine("outside: " + o);
				foreach (var n in Host.Notifications)
					sb.AppendLine("notification: " + n.title + ": " + n.text);
			}
			if (top != null)
				Print(sb, top.Window.DecorView, 0);
			return sb.ToString();
		}

		static void Print(StringBuilder sb, View v, int depth)
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			var line = Describe(v);
			if (line != null)
				sb.Append(' ', depth++ * 2).AppendLine(line);
			var kids = v.Kids;
			for (int i = 0; i < kids.Length; i++) {
				var label = v is DrawerLayout d && i > 0 ? (d.IsDrawerOpen(kids[i]) ? "drawer:" : null) : v is AdapterView ? "[" + (i + 1) + "]" : "";
				if (label == "")
					Print(sb, kids[i], depth);
				else if (label != null && kids[i].Visibility == ViewStates.Visible) {
					sb.Append(' ', depth * 2).AppendLine(label);
					Print(sb, kids[i], depth + 1);
				}
			}
		}

		static string Describe(View v)
		{
			var id = v.Id == -1 ? null : Host.Name(v.Id)?.Substring(3);
			var text = v is TextView t ? t.Text : v is WebView w ? Host.Plain(w.html) : "";
			if (id == null && text == "")
				return null;
			var s = v.GetType().Name + (id == null ? "" : " #" + id);
			if (v is WebView)
				s += text == "" ? "" : ": " + text;
			else if (text != "" || v is EditText)
				s += " \"" + text + "\"";
			if (v is EditText e && text == "" && !string.IsNullOrEmpty(e.Hint))
				s += " (" + e.Hint + ")";
			if (v is CompoundButton c)
				s += c.Checked ? " [x]" : " [ ]";
			if (v is ImageView i && i.drawable != null)
				s += " @" + i.drawable.name.Substring(9);
			return v.Enabled ? s : s + " (disabled)";
		}

		// Runs the input on the looper, waits for it and for the app to settle.
		void Do(Action a)
		{
			Exception error = null;
			using (var done = new ManualResetEventSlim()) {
				Host.Post(() => {
					try { a(); } catch (DeviceException e) { error = e; } catch (Exception e) { Host.Error(e); } finally { done.Set(); }
				});
				done.Wait(30000);
			}
			Settle();
			if (error != null)
				throw error;
		}

		// A shown dialog takes the tap: it is cancelled when it allows cancelling from outside.
		static bool Modal()
		{
			Dialog d;
			lock (Host.gate) d = Host.Dialogs.LastOrDefault();
			if (d != null && d.outside)
				d.Dismiss();
			return d != null;
		}

		static IEnumerable<View> Visible(View v)
		{
			if (v.Visibility != ViewStates.Visible)
				yield break;
			yield return v;
			var kids = v.Kids;
			for (int i = 0; i < kids.Length; i++)
				if (!(v is DrawerLayout d) || i == 0 || d.IsDrawerOpen(kids[i]))
					foreach (var k in Visible(kids[i]))
						yield return k;
		}

		// The drawer layout whose open drawer covers v (v is in its content), if any.
		static DrawerLayout Scrim(View v)
		{
			for (var c = v; c.parent != null; c = c.parent)
				if (c.parent is DrawerLayout d && d.Kids.FirstOrDefault() == c && d.Kids.Skip(1).Any(d.IsDrawerOpen))
					return d;
			return null;
		}

		static View Find(string target, out string link)
		{
			link = null;
			var top = Host.Top ?? throw new DeviceException("no activity on the screen");
			var all = Visible(top.Window.DecorView).OrderBy(x => Scrim(x) != null).ToList();
			var m = Regex.Match(target, @"^#(\w+)(?::(\d+))?$");
			if (m.Success) {
				var n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1;
				var id = Host.Id("id", m.Groups[1].Value);
				return all.Where(x => x.Id == id).Skip(n - 1).FirstOrDefault() ?? throw new DeviceException("no visible view " + target);
			}
			var v = all.FirstOrDefault(x => x is TextView t && t.Text.Trim() == target.Trim());
			if (v != null)
				return v;
			foreach (var w in all.Where(x => x is WebView || x is TextView { MovementMethod: not null }))
				foreach (Match a in Regex.Matches((w as WebView)?.html ?? ((TextView)w).html ?? "", @"<a\s[^>]*href\s*=\s*[""']?([^""'\s>]*)[""']?[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
					if (Host.Plain(a.Groups[2].Value) == target.Trim()) {
						link = a.Groups[1].Value;
						return w;
					}
			throw new DeviceException("no visible view with text \"" + target + "\"");
		}

		sealed class HomeItem : Java.Lang.Object, IMenuItem
		{
			public int ItemId => 16908332; // android.R.id.home
		}

		sealed class DeviceException : InvalidOperationException
		{
			public DeviceException(string message) : base(message) { }
		}
	}
}
