// Stand-in for the Unity engine: Application, the app as it runs on an Android phone.
using StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android = 11
	}

	public static class Application
	{
		public static string persistentDataPath { get { return Settings.DataPath; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string version { get { return "1.0.0"; } }

		/// <summary>The phone opens the URL (a browser, the SMS app...): recorded on the device log.</summary>
		public static void OpenURL(string url)
		{
			Device.Record("OpenURL " + url);
		}
	}
}
