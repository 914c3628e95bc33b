// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json under the data folder, written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;

		static string FilePath { get { return Path.Combine(Settings.DataPath, "PlayerPrefs.json"); } }

		internal static void Load()
		{
			store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
		}

		static Store Current
		{
			get
			{
				if (store == null)
					Load();
				return store;
			}
		}

		static void Save()
		{
			Directory.CreateDirectory(Settings.DataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Current));
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Current.ints.TryGetValue(key, out int v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Current.strings.Remove(key);
			Current.ints[key] = value;
			Save();
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Current.strings.TryGetValue(key, out string v) ? v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Current.ints.Remove(key);
			Current.strings[key] = value;
			Save();
		}

		public static void DeleteAll()
		{
			store = new Store();
			Save();
		}
	}
}
