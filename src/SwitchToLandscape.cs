using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Turns the screen landscape once the AR scene is active. switchDone stays false until then.
/// </summary>
public static class SwitchToLandscape
{
    public static bool switchDone;

    public static void StartSwitch()
    {
        switchDone = false;
        // AutoLogin destroys itself on the new scene, so the wait runs on the lasting AzureService.
        AzureService.instance.StartCoroutine(Switch());
    }

    static IEnumerator Switch()
    {
        while (SceneManager.GetActiveScene().name != "AR")
        {
            yield return new WaitForEndOfFrame();
        }
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        switchDone = true;
    }
}
