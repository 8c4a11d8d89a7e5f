// Stands in for Mono.Android's Android.Content, Android.OS, Android.Net, Android.Util, Android.Runtime and Java.Lang types the app uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Java.Lang
{
	public class Object { }
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer }

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode { SingleTop = 1 }
}

namespace Android.Content.Res
{
	[Flags]
	public enum ScreenLayout { SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4, SizeMask = 15 }

	public class Configuration
	{
		/// <summary>
		/// This gives only large or normal, taken from the device setting, never small or xlarge as
		/// Android may report.
		/// </summary>
		public ScreenLayout ScreenLayout => Host.Large ? ScreenLayout.SizeLarge : ScreenLayout.SizeNormal;
	}

	public class Resources
	{
		public Configuration Configuration { get; } = new Configuration();
		public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
		public string GetString(int id) => Host.Value(id, "string");
		public Color GetColor(int id) => Color.ParseColor(Host.Value(id, "color"));
		public Drawable GetDrawable(int id) => new Drawable { name = Host.Name(id) ?? throw Host.Missing(id) };
		/// <summary>
		/// Another package always gives 0 here, while Android looks the name up in that package.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage) => defPackage == Host.Package ? Host.Id(defType, name) : 0;

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}
}

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		internal readonly int gen = Host.Gen;
		public const string ConnectivityService = "connectivity", NotificationService = "notification";
		public Context ApplicationContext => Host.App;
		public Res.Resources Resources { get; } = new Res.Resources();
		public string PackageName => Host.Package;
		public string GetString(int resId) => Resources.GetString(resId);
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Host.Prefs(name);
		public void StartActivity(Intent intent) => Host.Start(this, intent);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));

		public Java.Lang.Object GetSystemService(string name) =>
			name == ConnectivityService ? new Net.ConnectivityManager() :
			name == NotificationService ? new App.NotificationManager() : (Java.Lang.Object)null;
	}

	public class ContextWrapper : Context
	{
		/// <summary>
		/// This returns the object itself, unlike Android, which returns the wrapped base context.
		/// </summary>
		public Context BaseContext => this;
	}

	public abstract class BroadcastReceiver : Java.Lang.Object { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Permission { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { }
		public string[] Categories { get; set; }
	}

	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000 }

	public enum FileCreationMode { Private }

	public class Intent : Java.Lang.Object
	{
		public const string ActionSend = "android.intent.action.SEND", ActionView = "android.intent.action.VIEW", ExtraEmail = "android.intent.extra.EMAIL";
		internal readonly System.Type component;
		internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent(string action) { Action = action; }
		public Intent(string action, Net.Uri uri) : this(action) { Data = uri; }
		public Intent(Context packageContext, System.Type type) { component = type; }

		public string Action { get; }
		public Net.Uri Data { get; private set; }
		public ActivityFlags Flags { get; private set; }

		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, string[] value) => Put(name, value);
		Intent Put(string name, object value) { extras[name] = value; return this; }

		public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
		/// <summary>
		/// This always returns the default and ignores any extra, unlike Android.
		/// </summary>
		public int GetIntExtra(string name, int defaultValue) => defaultValue;
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent SetData(Net.Uri data) { Data = data; return this; }
		/// <summary>
		/// The type is dropped, unlike Android, which stores the MIME type and clears the data.
		/// </summary>
		public Intent SetType(string type) => this;
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		bool Commit();
	}

	// Kept as a JSON file in the device's data folder.
	sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		readonly string file;
		readonly Dictionary<string, string> map;

		internal SharedPreferences(string file)
		{
			this.file = file;
			map = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
		}

		public string GetString(string key, string defValue) => map.TryGetValue(key, out var v) ? v : defValue;
		public ISharedPreferencesEditor Edit() => this;
		/// <summary>
		/// The change goes straight into the map the reader sees, so it shows before Commit;
		/// Android's editor keeps it apart until commit or apply.
		/// </summary>
		public ISharedPreferencesEditor PutString(string key, string value) { map[key] = value; return this; }

		public bool Commit()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, JsonSerializer.Serialize(map));
			return true;
		}
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object { }

	public enum BuildVersionCodes { IceCreamSandwich = 14, Q = 29 }

	public static class Build
	{
		public static class VERSION
		{
			public static string Codename => "REL";
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public override string ToString() => text;
	}

	public enum ConnectivityType { Wifi = 1 }

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected => true;
		public bool IsAvailable => true;
		public ConnectivityType Type => ConnectivityType.Wifi;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
		public NetworkInfo[] GetAllNetworkInfo() => new[] { ActiveNetworkInfo };
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Error(string tag, string msg) => Write("E", tag, msg);
		public static int Info(string tag, string msg) => Write("I", tag, msg);
		static int Write(string level, string tag, string msg) { Console.Error.WriteLine(level + "/" + tag + ": " + msg); return 0; }
	}

	public enum ComplexUnitType { Dip = 1 }

	public class DisplayMetrics { }

	public static class TypedValue
	{
		/// <summary>
		/// The value is scaled by a fixed factor, ignoring the unit and the metrics, where Android
		/// uses the display density.
		/// </summary>
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => value * 2f;
	}
}
