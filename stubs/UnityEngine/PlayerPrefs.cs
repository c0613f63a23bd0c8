// Stand-in for UnityEngine.PlayerPrefs: kept in memory, written on Save to the file named by the
// GAME_PREFS_FILE setting and read back from it at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					values = Load();
				}
				return values;
			}
		}

		static string FilePath { get { return Environment.GetEnvironmentVariable("GAME_PREFS_FILE"); } }

		// The file holds one JSON object: each key maps to [type, value] with type "int", "float" or "string".
		static Dictionary<string, object> Load()
		{
			Dictionary<string, object> loaded = new Dictionary<string, object>();
			string path = FilePath;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				return loaded;
			}
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
			{
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				{
					string type = p.Value[0].GetString();
					JsonElement v = p.Value[1];
					loaded[p.Name] = type == "int" ? (object)v.GetInt32() : (type == "float" ? (object)v.GetSingle() : v.GetString());
				}
			}
			return loaded;
		}

		public static void Save()
		{
			string path = FilePath;
			// With GAME_PREFS_FILE unset, Save returns without writing, so values last only in
			// memory; Unity instead writes them to the platform's own preference store.
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
				{
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> p in Values)
					{
						w.WriteStartArray(p.Key);
						if (p.Value is int)
						{
							w.WriteStringValue("int");
							w.WriteNumberValue((int)p.Value);
						}
						else if (p.Value is float)
						{
							w.WriteStringValue("float");
							w.WriteNumberValue((float)p.Value);
						}
						else
						{
							w.WriteStringValue("string");
							w.WriteStringValue((string)p.Value);
						}
						w.WriteEndArray();
					}
					w.WriteEndObject();
				}
				File.WriteAllBytes(path, stream.ToArray());
			}
		}

		// Forgets what is in memory, so that the next read comes from the file (a restart of the game).
		public static void Reload() { values = null; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void DeleteAll() { Values.Clear(); }

		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		// Lists the keys and values, for the host's prefs command.
		public static IEnumerable<KeyValuePair<string, string>> All()
		{
			List<string> keys = new List<string>(Values.Keys);
			keys.Sort(StringComparer.Ordinal);
			foreach (string k in keys)
			{
				object v = Values[k];
				yield return new KeyValuePair<string, string>(k, v is float ? ((float)v).ToString(CultureInfo.InvariantCulture) : v.ToString());
			}
		}
	}
}
