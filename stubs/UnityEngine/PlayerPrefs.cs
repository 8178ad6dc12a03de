// Part of the stand-in for the Unity engine (UnityEngine.dll): PlayerPrefs, values kept between
// sessions, here in the text file Engine.PlayerPrefsPath (read on each call, written on each change).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each line: key TAB kind (i, f or s) TAB value, with \ , tab and newline escaped.
		static Dictionary<string, KeyValuePair<char, string>> Read()
		{
			Dictionary<string, KeyValuePair<char, string>> values = new Dictionary<string, KeyValuePair<char, string>>();
			if (!File.Exists(Engine.PlayerPrefsPath))
				return values;
			foreach (string line in File.ReadAllLines(Engine.PlayerPrefsPath))
			{
				string[] parts = line.Split('\t');
				if (parts.Length == 3 && parts[1].Length == 1)
					values[Unescape(parts[0])] = new KeyValuePair<char, string>(parts[1][0], Unescape(parts[2]));
			}
			return values;
		}

		static void Write(Dictionary<string, KeyValuePair<char, string>> values)
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, KeyValuePair<char, string>> kv in values)
				sb.Append(Escape(kv.Key)).Append('\t').Append(kv.Value.Key).Append('\t').Append(Escape(kv.Value.Value)).Append('\n');
			string dir = Path.GetDirectoryName(Engine.PlayerPrefsPath);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			File.WriteAllText(Engine.PlayerPrefsPath, sb.ToString());
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					i++;
					sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
				}
				else
					sb.Append(s[i]);
			}
			return sb.ToString();
		}

		static string Get(char kind, string key)
		{
			KeyValuePair<char, string> v;
			return Read().TryGetValue(key, out v) && v.Key == kind ? v.Value : null;
		}

		static void Set(char kind, string key, string value)
		{
			Dictionary<string, KeyValuePair<char, string>> values = Read();
			values[key] = new KeyValuePair<char, string>(kind, value);
			Write(values);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string v = Get('f', key);
			return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
		}

		public static void SetFloat(string key, float value)
		{
			Set('f', key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get('i', key);
			return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static void SetInt(string key, int value)
		{
			Set('i', key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static string GetString(string key, string defaultValue)
		{
			string v = Get('s', key);
			return v ?? defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static void SetString(string key, string value)
		{
			Set('s', key, value ?? "");
		}

		public static bool HasKey(string key)
		{
			return Read().ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Dictionary<string, KeyValuePair<char, string>> values = Read();
			if (values.Remove(key))
				Write(values);
		}
	}
}
