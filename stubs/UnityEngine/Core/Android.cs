// Stand-in for the Unity engine's Android side (AndroidJavaClass/Object, JNI) over a small simulated phone:
// the Unity activity, its package manager (every app is installed), the files dir (the data folder), and the
// app's plugins (contacts importer, social sharing, screen capture). What the phone does is recorded on
// StandIn.Device; any other Java class or method is recorded there too and returns the default.
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public struct jvalue
	{
	}

	public class AndroidJavaObject : IDisposable
	{
		internal readonly string className;
		internal object state;

		internal AndroidJavaObject(string className, object state)
		{
			this.className = className;
			this.state = state;
		}

		public void Call(string methodName, params object[] args)
		{
			AndroidDevice.Dispatch(this, methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return (T)(AndroidDevice.Dispatch(this, methodName, args) ?? default(T));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			AndroidDevice.Dispatch(this, methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return (T)(AndroidDevice.Dispatch(this, methodName, args) ?? default(T));
		}

		public T GetStatic<T>(string fieldName)
		{
			return (T)(AndroidDevice.Dispatch(this, fieldName, new object[0]) ?? default(T));
		}

		public IntPtr GetRawObject()
		{
			return AndroidDevice.Handle(this);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, null)
		{
		}
	}

	public static class AndroidJNI
	{
		public static IntPtr FindClass(string name)
		{
			return AndroidDevice.Handle(name.Replace('/', '.'));
		}

		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			return AndroidDevice.Handle(AndroidDevice.Dispatch((AndroidJavaObject)AndroidDevice.Get(obj), (string)AndroidDevice.Get(methodID), new object[0]));
		}

		public static string CallStringMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			return (string)AndroidDevice.Dispatch((AndroidJavaObject)AndroidDevice.Get(obj), (string)AndroidDevice.Get(methodID), new object[0]);
		}
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
		{
			return AndroidDevice.Handle(methodName);
		}
	}

	static class AndroidDevice
	{
		static readonly List<object> handles = new List<object>();
		static readonly AndroidJavaObject activity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity", null);
		static string capturePath;

		internal static IntPtr Handle(object o)
		{
			if (o == null)
				return IntPtr.Zero;
			handles.Add(o);
			return new IntPtr(handles.Count);
		}

		internal static object Get(IntPtr handle)
		{
			return handle == IntPtr.Zero ? null : handles[(int)handle - 1];
		}

		internal static object Dispatch(AndroidJavaObject target, string method, object[] args)
		{
			switch (target.className + "." + method)
			{
				case "com.unity3d.player.UnityPlayer.currentActivity":
					return activity;
				case "com.unity3d.player.UnityPlayerActivity.runOnUiThread":
					((AndroidJavaRunnable)args[0])();
					return null;
				case "com.unity3d.player.UnityPlayerActivity.getPackageManager":
					return new AndroidJavaObject("android.content.pm.PackageManager", null);
				case "android.content.pm.PackageManager.getLaunchIntentForPackage":
					return new AndroidJavaObject("android.content.Intent", args[0]);
				case "com.unity3d.player.UnityPlayerActivity.startActivity":
					Device.Record("startActivity " + ((AndroidJavaObject)args[0]).state);
					return null;
				case "com.unity3d.player.UnityPlayerActivity.getFilesDir":
					return new AndroidJavaObject("java.io.File", Settings.DataPath);
				case "java.io.File.getAbsolutePath":
					return target.state;
				case "com.valnevio.contactimporter.ContactImporterClass.GetContacts":
					return !string.IsNullOrEmpty(Settings.ContactsFile) && File.Exists(Settings.ContactsFile) ? File.ReadAllText(Settings.ContactsFile).Trim() : "";
				case "com.valnevio.socialsharing.SocialSharingClass.instance":
					return new AndroidJavaObject(target.className, null);
				case "com.valnevio.socialsharing.SocialSharingClass.setContext":
					return null;
				case "com.valnevio.socialsharing.SocialSharingClass.setFilePath":
					target.state = args[0];
					return null;
				case "com.valnevio.capture.CaptureClass.startRecording":
					capturePath = (string)args[0];
					Device.Record("Capture.startRecording " + capturePath + (true.Equals(args[1]) ? " with audio" : ""));
					return null;
				case "com.valnevio.capture.CaptureClass.stopRecording":
					// A blank MP4: just its file-type box.
					File.WriteAllBytes(capturePath, new byte[] { 0, 0, 0, 16, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0 });
					Device.Record("Capture.stopRecording " + capturePath);
					return null;
			}
			if (target.className == "com.valnevio.socialsharing.SocialSharingClass")
			{
				Device.Record("SocialSharing." + method + (args.Length > 0 ? " " + string.Join(" ", args) : "") + " " + target.state);
				return null;
			}
			Device.Record(target.className + "." + method + "(" + string.Join(", ", args) + ")");
			return null;
		}
	}
}
