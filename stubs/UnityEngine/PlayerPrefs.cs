// Stand-in for UnityEngine.PlayerPrefs: kept in a text file beside the program (one "key<TAB>kind<TAB>value" a line), written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static string path = Path.Combine(AppContext.BaseDirectory, "playerprefs.txt");
		static Dictionary<string, (char kind, string value)> values;

		// The host or a test may point the prefs at another file; it is read on next use.
		public static string filePath { get { return path; } set { path = value; values = null; } }

		static Dictionary<string, (char kind, string value)> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, (char, string)>();
				if (File.Exists(path))
					foreach (string line in File.ReadAllLines(path))
					{
						string[] p = line.Split('\t', 3);
						if (p.Length == 3 && p[1].Length == 1) values[p[0]] = (p[1][0], p[2]);
					}
				return values;
			}
		}

		static void Set(string key, char kind, string value) { Values[key] = (kind, value); Save(); }

		static string Get(string key, char kind)
		{
			return Values.TryGetValue(key, out var v) && v.kind == kind ? v.value : null;
		}

		public static void SetInt(string key, int value) { Set(key, 'i', value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, 's', value.Replace("\n", " ")); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			string s = Get(key, 'i');
			return s == null ? defaultValue : int.Parse(s, CultureInfo.InvariantCulture);
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			string s = Get(key, 'f');
			return s == null ? defaultValue : float.Parse(s, CultureInfo.InvariantCulture);
		}

		public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (var kv in Values) lines.Add(kv.Key + "\t" + kv.Value.kind + "\t" + kv.Value.value);
			File.WriteAllLines(path, lines);
		}
	}
}
