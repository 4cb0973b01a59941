// Stand-in for Anti-Cheat Toolkit: ObscuredPrefs keeps typed values in memory (a store separate from PlayerPrefs).
using System.Collections.Generic;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		/// <summary>
		/// Values live only in this dictionary while the process runs, unlike Anti-Cheat Toolkit's
		/// ObscuredPrefs, which stores them encrypted in PlayerPrefs so they persist between runs.
		/// </summary>
		private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		private static T Get<T>(string key, T defaultValue)
		{
			object v;
			if (values.TryGetValue(key, out v) && v is T)
				return (T)v;
			return defaultValue;
		}

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { values[key] = value; }

		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static void SetFloat(string key, float value) { values[key] = value; }

		public static long GetLong(string key) { return Get(key, 0L); }
		public static long GetLong(string key, long defaultValue) { return Get(key, defaultValue); }
		public static void SetLong(string key, long value) { values[key] = value; }

		public static double GetDouble(string key) { return Get(key, 0.0); }
		public static void SetDouble(string key, double value) { values[key] = value; }

		public static bool GetBool(string key) { return Get(key, false); }
		public static bool GetBool(string key, bool defaultValue) { return Get(key, defaultValue); }
		public static void SetBool(string key, bool value) { values[key] = value; }

		public static string GetString(string key) { return Get(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetString(string key, string value) { values[key] = value; }

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }

		internal static void ResetStandIn() { values.Clear(); }
	}
}
