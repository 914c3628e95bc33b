/*
 * Drives startup sign-in. It waits for the connection check, starts the push and analytics
 * services, then resolves the user id. A stored id leads straight to Login. Without one, the id is
 * looked up first by push id, then by device id, and a new user is registered if both fail. Login
 * restores saved data from PlayerPrefs, starts the CustomizationUpdater and loads the next scene
 * asynchronously: known users go to "AR", newly registered ones to "Avatar". This object is
 * destroyed once that scene is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AutoLogin : MonoBehaviour 
{
	[SerializeField]
	private GameObject loadingPrefab;

	private CustomizationUpdater customizationUpdater;

	private GameObject loading;
	private System.DateTime startTime;
	private float nbSecondsLogin = 20f;

	private void Awake()
	{	
		// Stores the running version so a later launch with a different build logs the change.
		if(PlayerPrefs.GetString("ApplicationVersion") != Application.version)
		{
			Debug.Log("Version changed, old:" + PlayerPrefs.GetString("ApplicationVersion") + " new:" + Application.version);
			PlayerPrefs.SetString("ApplicationVersion", Application.version);
		}
	}

	private void Start()
	{
		// Stopping first keeps a restart through Start from running two Init coroutines at once.
		StopAllCoroutines();
		StartCoroutine(Init());
	}

	private IEnumerator Init()
	{
		Debug.Log("AutoLogin started");
		StartLoading();

		Branch.initSession(CallbackWithBranchUniversalObject);

		// Polled once per frame. Push setup and every later network step wait for this flag.
		while(!InternetConnection.init)
		{
			yield return new WaitForEndOfFrame();
		}

		PushNotifications.Init();
		Temp.me.deviceid = SystemInfo.deviceUniqueIdentifier;
		Temp.me.id = PlayerPrefs.GetString("UserID", string.Empty);

		ValnevioFacebook.Initialisation();
		ValnevioAmplitude.Initialisation();

		if(string.IsNullOrEmpty(Temp.me.id))
		{
			Debug.Log("No id in playerprefs");

			PushNotifications.GetIDs();
			// The ids logged and used below are read only after this in-progress flag drops.
			while(PushNotifications.getIdInProgress)
			{
				yield return new WaitForEndOfFrame();
			}
			Debug.Log("OneSignal ids : " + Temp.me.onesignalid + ", " + Temp.me.pushid);

			AzureDatabase.Users azureMe = null;

			if(!string.IsNullOrEmpty(Temp.me.onesignalid))
			{
				Debug.Log("Try to get user with onesignalid=" + Temp.me.onesignalid);
				// Yielding the returned coroutine waits for the lookup. The result is read from a
				// dictionary keyed by the same id, and a missing key means no match.
				yield return AzureDatabase.UsersUtilities.GetUserFromOnesignalID(Temp.me.onesignalid);
				if(AzureDatabase.UsersUtilities.userFromOnesignalID.ContainsKey(Temp.me.onesignalid))
				{
					azureMe = new AzureDatabase.Users(AzureDatabase.UsersUtilities.userFromOnesignalID[Temp.me.onesignalid]);
					Debug.Log("User found with id=" + azureMe.id);
				}
				else
				{
					Debug.Log("User not found");
				}
			}

			// The device id lookup runs only when the push id was empty or found no user.
			if(azureMe == null)
			{
				Debug.Log("Try to get user with deviceid=" + Temp.me.deviceid);
				yield return AzureDatabase.UsersUtilities.GetUserFromDeviceID(Temp.me.deviceid);
				if(AzureDatabase.UsersUtilities.userFromDeviceID.ContainsKey(Temp.me.deviceid))
				{
					azureMe = new AzureDatabase.Users(AzureDatabase.UsersUtilities.userFromDeviceID[Temp.me.deviceid]);
					Debug.Log("User found with id=" + azureMe.id);
				}
				else
				{
					Debug.Log("User not found");
				}
			}

			if(azureMe != null)
			{
				Temp.me.id = azureMe.id;
				PlayerPrefs.SetString("UserID", Temp.me.id);
				// Stores the current device and push ids on the found user record.
				AzureDatabase.UsersUtilities.StartUpdateIDs(Temp.me.id, Temp.me.deviceid, Temp.me.onesignalid, Temp.me.pushid);
				//Fast Login
				Login("AR");
			}
			else
			{
				yield return Register();
				Login("Avatar");
			}

		}
		else 
		{
			if(InternetConnection.connected)
			{
				PushNotifications.GetIDsAndUpdate();
			}
			Login("AR");
		}

		yield return null;
	}

	private void StartLoading()
	{
		if(loadingPrefab != null)
		{
			loading = Instantiate(loadingPrefab) as GameObject;
			loading.GetComponentInChildren<AnimPlayer>().PlayAnim();
			for(int i=0; i<loading.transform.childCount; i++)
			{
				// Example: a child at scale (1,1,1) ends at (0.5,0.5,0.5), turned 90 degrees
				// around z.
				loading.transform.GetChild(i).localScale *= .5f;
				loading.transform.GetChild(i).Rotate(0, 0, 90);
			}
		}
	}

	public void CallbackWithBranchUniversalObject (BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error) 
	{
		if (error != null) 
		{
			Debug.LogError("Oh no, something went wrong: " + error);
		} 
		else if (linkProperties.controlParams.Count > 0)
		{
			Debug.Log("Branch initialization completed with the following params: " + universalObject.ToJsonString() + linkProperties.ToJsonString());
		}
	}

	private IEnumerator Register()
	{
		Debug.Log("Register device id : " + Temp.me.deviceid);
		AzureDatabase.Users newUser = new AzureDatabase.Users(Temp.me.deviceid, Temp.me.onesignalid, Temp.me.pushid);
		// Repeats the creation call until the flag reports success. The id is then read from
		// newUser.
		while(!AzureDatabase.UsersUtilities.newUserCreated)
		{
			yield return AzureDatabase.UsersUtilities.CreateNewUser(newUser);
		}
		Temp.me.id = newUser.id;
		PlayerPrefs.SetString("UserID", Temp.me.id);

		Debug.Log("Register completed with id : " + Temp.me.id);
		yield return null;
	}

	private void Login(string nextScene)
	{
		Debug.Log("Login for userID = " + Temp.me.id + " (" + Temp.me.firstname + ")");

		PPsManager.LoadFromPlayerPrefs();

		Temp.me.LoadUpdateDateFromPlayerPrefs();
		Temp.me.LoadCustomizationFromPlayerPrefs();
		Friends.LoadFromPlayerPrefs();

		Temp.isLogin = true;

		// FindObjectOfType returns an active CustomizationUpdater, so one must be present when
		// Login runs.
		customizationUpdater = FindObjectOfType<CustomizationUpdater>();
		customizationUpdater.Init();

		ValnevioBranch.SetIdentity(Temp.me.id);
		ValnevioAmplitude.SetIdentity(Temp.me);
		if(InternetConnection.connected)
		{
			PushNotifications.UpdateTags();
		}

		// The load continues in the background, and this object lives on until DestroyWhenOnScene
		// sees the target scene active.
		SceneManager.LoadSceneAsync(nextScene);
		if(nextScene == "AR")
		{
			SwitchToLandscape.StartSwitch();
		}
		StartCoroutine(DestroyWhenOnScene(nextScene));
	}

	private IEnumerator DestroyWhenOnScene(string sceneName)
	{
		while(SceneManager.GetActiveScene().name != sceneName)
		{
			yield return new WaitForEndOfFrame();
		}
		Destroy(this.gameObject);
		yield return null;
	}

	private IEnumerator CancelLoginIfTooLong()
	{
		// More than 20 seconds since startTime counts as one failed login. Otherwise the method
		// waits a frame and checks again through a nested call.
		if((System.DateTime.Now - startTime).TotalSeconds > nbSecondsLogin)
		{
			int fails = PlayerPrefs.GetInt("LoginFail", 0);
			fails++;
			// Example: a stored count of 2 becomes 3, so all PlayerPrefs are wiped and the counter
			// restarts at 0. Either way, loading is destroyed and everything restarts through
			// Start.
			if(fails < 3)
			{
				PlayerPrefs.SetInt("LoginFail", fails);
			}
			else
			{
				PlayerPrefs.DeleteAll();
				PlayerPrefs.SetInt("LoginFail", 0);
			}
			DestroyImmediate(loading);
			Start();
		}
		else
		{
			yield return new WaitForEndOfFrame();
			yield return CancelLoginIfTooLong();
		}
		yield return null;
	}

	public static string GetFilesDir()
	{
		string interiorPath = string.Empty;
		try 
		{
			IntPtr cls_ContextWrapper = AndroidJNI.FindClass("android/content/ContextWrapper");
			IntPtr met_getFilesDir = AndroidJNIHelper.GetMethodID(cls_ContextWrapper, "getFilesDir", "()Ljava/io/File;");
			
			using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using(AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// Calls getFilesDir on the current activity through raw JNI, then
					// getAbsolutePath on the returned File.
					IntPtr file = AndroidJNI.CallObjectMethod(activity.GetRawObject(), met_getFilesDir, new jvalue[0]);
					
					IntPtr cls_File = AndroidJNI.FindClass("java/io/File");
					IntPtr met_getAbsolutePath = AndroidJNIHelper.GetMethodID(cls_File, "getAbsolutePath", "()Ljava/lang/String;");
					
					interiorPath = AndroidJNI.CallStringMethod(file, met_getAbsolutePath, new jvalue[0]);

					if (interiorPath != null) 
					{
						Debug.Log("Got internal path: " + interiorPath);
					} 
					else
					{
						Debug.Log("Using fallback path");
						interiorPath = "/data/data/*** YOUR PACKAGE NAME ***/files";
					}
				}
			}
		} 
		catch (Exception e) 
		{
			// After an exception, the empty string set at the start is returned.
			Debug.Log(e.ToString());
		}
		
		return interiorPath;
	}

	private string RemoveNotNumbers(string input)
	{
		string result = input;
		int pivot = 0;
		// Each pass either removes the character at pivot or steps past a digit, so exactly
		// input.Length characters are examined. Example "a1b2": a is removed, 1 is kept, b is
		// removed, 2 is kept, giving "12".
		for (int i=0; i<input.Length; i++)
		{
			int temp;
			if (!int.TryParse(result[pivot].ToString(), out temp))
			{
				result = result.Remove(pivot, 1);
			}
			else
				pivot++;
		}
		return result;
	}
}
