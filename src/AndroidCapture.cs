using UnityEngine;

/// <summary>
/// Android side of the capture: screen recording through the native capture plugin, and the
/// generic share of a capture through AndroidSocialSharing.
/// </summary>
public class AndroidCapture : MonoBehaviour
{
    public static bool useAudio;

    /// <summary>
    /// Records the screen, with the microphone when useAudio is set, until StopRecording writes the
    /// video at path.
    /// </summary>
    public static void StartRecording(string path)
    {
        using (AndroidJavaClass capture = new AndroidJavaClass("com.valnevio.capture.CaptureClass"))
        {
            capture.CallStatic("startRecording", path, useAudio);
        }
    }

    public static void StopRecording()
    {
        using (AndroidJavaClass capture = new AndroidJavaClass("com.valnevio.capture.CaptureClass"))
        {
            capture.CallStatic("stopRecording");
        }
    }

    // No service named: the share is not aimed at one app.
    public static void ShareVideo(string path)
    {
        AndroidSocialSharing.ShareVia(path, string.Empty, true);
    }

    public static void SharePhoto(string path)
    {
        AndroidSocialSharing.ShareVia(path, string.Empty, false);
    }
}
