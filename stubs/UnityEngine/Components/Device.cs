// Stand-in for the Unity engine: the phone's screen, touch input, system info, movie player and audio.
using System;
using System.IO;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	/// <summary>The host puts the fingers on the screen by setting Input.touches.</summary>
	public static class Input
	{
		public static Touch[] touches = new Touch[0];

		public static int touchCount { get { return touches.Length; } }

		public static Touch GetTouch(int index) { return touches[index]; }

		/// <summary>As on a phone, the first touch is mouse button 0.</summary>
		public static bool GetMouseButton(int button) { return button == 0 && touches.Length > 0; }
	}

	public enum ScreenOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		AutoRotation,
		Landscape = LandscapeLeft
	}

	/// <summary>A 1080x1920 portrait phone; a landscape orientation swaps width and height.</summary>
	public static class Screen
	{
		const int w = 1080, h = 1920;
		public static float dpi = 420f;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;

		static bool Landscape
		{
			get { return orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight; }
		}

		public static int width { get { return Landscape ? Math.Max(w, h) : Math.Min(w, h); } }
		public static int height { get { return Landscape ? Math.Min(w, h) : Math.Max(w, h); } }
	}

	public static class SystemInfo
	{
		public static string deviceModel = "Android Phone";

		/// <summary>Made once per data folder and kept there in the file "device-id".</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(path))
				{
					Directory.CreateDirectory(Application.persistentDataPath);
					File.WriteAllText(path, Guid.NewGuid().ToString("N"));
				}
				return File.ReadAllText(path);
			}
		}
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path)
		{
			StandIn.Device.Record("PlayFullScreenMovie " + path);
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		public bool mute;
	}
}
