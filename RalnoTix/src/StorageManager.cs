/*
 * Keeps a string-keyed dictionary of settings in memory. It is loaded from config.json in the
 * Personal folder on the first Get or Put, and the whole file is rewritten after every Put. Both
 * accessors hold _mutex, so loading and committing happen inside the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalnoTix
{
	public static class StorageManager
	{
		private static Dictionary<string, object> values;

		private static readonly object _mutex = new object();
		private static bool Commiting = false;

		/// <summary>
		/// A missing file and unparsable JSON both produce an empty store instead of an error.
		/// </summary>
		private static void Load()
		{
			if (!File.Exists(SavePath))
			{
				values = new Dictionary<string, object>();
				return;
			}

			string json = File.ReadAllText(SavePath, Encoding.UTF8);
			try
			{
				values = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
			}
			catch
			{
				values = new Dictionary<string, object>();
			}
		}

		private static string SavePath
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "config.json");
			}
		}

		private static void Commit()
		{
			if (Commiting)
				return;

			// Write failures are swallowed, so the in-memory values stay updated even when the
			// file is not.
			try
			{
				Commiting = true;
				string json = JsonConvert.SerializeObject(values);
				File.WriteAllText(SavePath, json, Encoding.UTF8);
			}
			catch
			{
			}
			finally
			{
				Commiting = false;
			}
		}

		public static T Get<T>(string key)
		{
			object value = Get(key);
			// A missing key gives default(T), for example 0 for int, and so does a value that
			// fails to convert.
			if (value == null)
				return default(T);

			T result;
			try
			{
				// After a restart the JSON gives numbers as long and objects as JObject.
				result = value is T ? (T)value : JToken.FromObject(value).ToObject<T>();
			}
			catch
			{
				result = default(T);
			}
			return result;
		}

		public static object Get(string key)
		{
			lock (_mutex)
			{
				if (values == null)
					Load();

				object value = null;
				if (values.TryGetValue(key, out value))
					return value;

				return null;
			}
		}

		public static void Put(string key, object value)
		{
			lock (_mutex)
			{
				if (values == null)
					Load();

				if (!values.ContainsKey(key))
					values.Add(key, value);
				else
					values[key] = value;

				Commit();
			}
		}
	}
}
