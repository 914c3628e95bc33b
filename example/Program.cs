using System;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host example: does Unity's part for the first scene. It creates the objects that scene
/// holds, runs frames until AutoLogin has loaded the next scene, and prints the user id and the
/// scene it reached. Without APP_BACKEND_URL it starts the backend stand-in itself.
/// </summary>
public static class Program
{
	public static int Main()
	{
		Settings.Load();
		Backend.Server backend = null;
		if (string.IsNullOrEmpty(Settings.BackendUrl))
		{
			backend = Backend.Server.Start(Environment.GetEnvironmentVariable("BACKEND_DATA_DIR") ?? "run-data/backend");
			Settings.BackendUrl = backend.Url;
		}

		Engine.Reset();
		BuildFirstScene();
		bool loaded = Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Avatar" || SceneManager.GetActiveScene().name == "AR");

		Console.WriteLine("User id: " + Temp.me.id);
		Console.WriteLine("Scene: " + SceneManager.GetActiveScene().name);
		if (backend != null)
		{
			backend.Dispose();
		}
		return loaded ? 0 : 1;
	}

	/// <summary>
	/// The first scene's objects with their serialized fields, as the scene holds them; its services
	/// are kept across scene loads.
	/// </summary>
	public static void BuildFirstScene()
	{
		new GameObject("AzureService").AddComponent<AzureService>().gameObject.AddComponent<DontDestroyOnLoad>();
		new GameObject("InternetConnection").AddComponent<InternetConnection>().gameObject.AddComponent<DontDestroyOnLoad>();
		new GameObject("PushNotifications").AddComponent<PushNotifications>().gameObject.AddComponent<DontDestroyOnLoad>();
		new GameObject("CustomizationUpdater").AddComponent<CustomizationUpdater>().gameObject.AddComponent<DontDestroyOnLoad>();

		GameObject loadingPrefab = Engine.Prefab("Loading");
		GameObject spinner = new GameObject("Spinner");
		spinner.transform.SetParent(loadingPrefab.transform, false);
		spinner.AddComponent<Animator>();
		Engine.SetField(spinner.AddComponent<AnimPlayer>(), "animName", "Loading");

		GameObject autoLogin = new GameObject("AutoLogin");
		autoLogin.SetActive(false);
		Engine.SetField(autoLogin.AddComponent<AutoLogin>(), "loadingPrefab", loadingPrefab);
		autoLogin.SetActive(true);
	}
}
