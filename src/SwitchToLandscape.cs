using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Turns the screen landscape once the AR scene is active. switchDone stays false until then.
/// </summary>
public class SwitchToLandscape : MonoBehaviour
{
    public static bool switchDone;

    /// <summary>
    /// The wait runs on an object of its own kept across the scene load, since the caller's scene
    /// goes away.
    /// </summary>
    public static void StartSwitch()
    {
        switchDone = false;
        GameObject host = new GameObject("SwitchToLandscape");
        DontDestroyOnLoad(host);
        host.AddComponent<SwitchToLandscape>();
    }

    IEnumerator Start()
    {
        while (SceneManager.GetActiveScene().name != "AR")
        {
            yield return new WaitForEndOfFrame();
        }
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        switchDone = true;
        Destroy(gameObject);
    }
}
