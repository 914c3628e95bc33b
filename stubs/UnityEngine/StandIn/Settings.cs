// Stand-in host API: the settings of a run, read from environment variables.
using System;
using System.IO;

namespace StandIn
{
	public static class Settings
	{
		/// <summary>APP_BACKEND_URL, e.g. "http://127.0.0.1:5080": every http(s) request goes there, path kept. Null/empty: no rewrite.</summary>
		public static string BackendUrl;
		/// <summary>APP_DATA_DIR (absolute), default "run-data/device": persistentDataPath, PlayerPrefs.</summary>
		public static string DataPath;
		/// <summary>APP_CONTACTS_FILE, e.g. "contacts.txt": the phone's contacts, "name,number,number;name,number;...".</summary>
		public static string ContactsFile;

		static Settings()
		{
			Load();
		}

		public static void Load()
		{
			BackendUrl = Environment.GetEnvironmentVariable("APP_BACKEND_URL");
			DataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("APP_DATA_DIR") ?? "run-data/device");
			ContactsFile = Environment.GetEnvironmentVariable("APP_CONTACTS_FILE");
		}

		/// <summary>"http(s)://anyhost/path?q" -> BackendUrl + "/path?q"; other URLs unchanged.</summary>
		public static string Rewrite(string url)
		{
			if (string.IsNullOrEmpty(BackendUrl) || url == null)
				return url;
			int scheme = url.IndexOf("://", StringComparison.Ordinal);
			string prefix = scheme < 0 ? "" : url.Substring(0, scheme).ToLowerInvariant();
			if (prefix != "http" && prefix != "https")
				return url;
			int path = url.IndexOfAny(new[] { '/', '?', '#' }, scheme + 3);
			string rest = path < 0 ? "/" : url.Substring(path);
			if (!rest.StartsWith("/"))
				rest = "/" + rest;
			return BackendUrl.TrimEnd('/') + rest;
		}
	}
}
