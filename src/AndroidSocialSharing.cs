/*
 * Bridges the game to a native Android sharing plugin. Static calls hand a file path to a plugin
 * object, then ask it, on the Android UI thread, to share or save the photo or video. InitPlugin
 * fetches the plugin and the current activity on first use and keeps them in static fields for
 * later calls. Sharing calls raise isProcessing, which Update turns into a loading overlay, and
 * OnApplicationFocus clears it when the app comes back to the foreground. The static methods go
 * through instance, so a component must have run Start first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AndroidSocialSharing : MonoBehaviour
{
	[SerializeField]
	private GameObject loadingPrefab;
	private GameObject loadingGO;

	/// <summary>
	/// While true, Update shows the loading overlay. It is cleared by OnApplicationFocus or by a
	/// failed app launch in StartApplication.
	/// </summary>
	public bool isProcessing;

	private static AndroidSocialSharing instance;

	private static AndroidJavaObject facebookSharingClass = null;
	private static AndroidJavaObject activityContext = null;

	/// <summary>
	/// Services listed here cannot share video. For them ShareVia opens the app whose package is
	/// mapped in bundleIDs, so every entry here needs a key there.
	/// </summary>
	private static string[] dontSupportVideo = new string[] { "snap" };
	private static Dictionary<string, string> bundleIDs = new Dictionary<string, string> { { "snap", "com.snapchat.android" } };

	// Use this for initialization
	void Start () 
	{
		instance = this;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(isProcessing)
		{
			// The overlay is created once, on first need, and afterwards only switched active or
			// inactive.
			if(loadingGO == null)
			{
				loadingGO = Instantiate(loadingPrefab) as GameObject;
			}
			else if(!loadingGO.activeSelf)
			{
				loadingGO.SetActive(true);
			}
		}
		else if(loadingGO != null && loadingGO.activeSelf)
		{
			loadingGO.SetActive(false);
		}
	}

	private void OnApplicationFocus(bool focus)
	{
		// Coming back to the app after the share sheet or a launched app counts as the end of the
		// operation.
		if(focus)
		{
			isProcessing = false;
		}
	}

	public static void ShareVia(string filePath, string service, bool isVideo)
	{
		instance.isProcessing = true;

		if(facebookSharingClass == null)
		{
			InitPlugin();
		}

		// For example, a video sent to "snap" skips the plugin and only launches the mapped
		// package.
		if(isVideo && dontSupportVideo.Contains(service))
		{
			StartApplication(bundleIDs[service]);
			return;
		}

		// The path is set before the runOnUiThread call because the queued share call reads it
		// from the plugin.
		facebookSharingClass.Call("setFilePath", filePath);

		activityContext.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				if(isVideo)
				{
					facebookSharingClass.Call("shareVideoVia", service);
				}
				else
				{
					facebookSharingClass.Call("sharePhotoVia", service);
				}
			}));
	}

	public static void ShareViaMessage(string filePath, bool isVideo)
	{
		instance.isProcessing = true;

		if(facebookSharingClass == null)
		{
			InitPlugin();
		}

		facebookSharingClass.Call("setFilePath", filePath);

		activityContext.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				if(isVideo)
				{
					facebookSharingClass.Call("shareVideoViaMessage");
				}
				else
				{
					facebookSharingClass.Call("sharePhotoViaMessage");
				}
			}));
	}

	/// <summary>
	/// Unlike the share methods, this leaves isProcessing untouched, so no overlay appears.
	/// </summary>
	public static void SaveInGallery(string filePath, bool isVideo)
	{
		if(facebookSharingClass == null)
		{
			InitPlugin();
		}

		facebookSharingClass.Call("setFilePath", filePath);

		activityContext.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				if(isVideo)
				{
					facebookSharingClass.Call("saveVideoToGallery");
				}
				else
				{
					facebookSharingClass.Call("savePhotoToGallery");
				}
			}));
	}

	public static void StartApplication(string bundleID)
	{
		instance.isProcessing = true;
		bool fail = false;
		using(AndroidJavaObject packageManager = activityContext.Call<AndroidJavaObject>("getPackageManager")) 
		{
			AndroidJavaObject launchIntent = null;
			try 
			{
				// Android returns null here when the package has no launch activity, and that case
				// is handled like an exception below.
				launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
			} 
			catch (System.Exception) 
			{                   
				fail = true;
			}

			if(!fail && launchIntent != null)
			{
				activityContext.Call("startActivity", launchIntent);
			}
			else
			{
				// Clearing the flag here hides the overlay, because no app switch will come to
				// reset it.
				instance.isProcessing = false;
			}

			packageManager.Dispose();
			if(launchIntent != null)
			{
				launchIntent.Dispose();
			}
		}
	}

	private static void InitPlugin()
	{
		// On other platforms nothing is fetched, and both static fields stay null.
		if(facebookSharingClass == null && Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				activityContext = jc.GetStatic<AndroidJavaObject>("currentActivity");

			using (AndroidJavaClass jnp = new AndroidJavaClass("com.valnevio.socialsharing.SocialSharingClass")) 
			{
				if (jnp != null) 
				{
					facebookSharingClass = jnp.CallStatic<AndroidJavaObject> ("instance");
					facebookSharingClass.Call ("setContext", activityContext);
				}
			}
		}
	}
}
