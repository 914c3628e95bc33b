using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// The capture button. A tap takes a photo; the record toggle starts a video and stops it. Temp.jpg
/// holds the photo, or the video's first frame as its thumbnail, and the preview then opens.
/// </summary>
public class ScreenshotTaker : MonoBehaviour
{
    public static float recordingTime;

    private bool isRecording;

    public void TakePhoto()
    {
        if (!isRecording)
        {
            StartCoroutine(Photo());
        }
    }

    public void ToggleRecording()
    {
        if (!isRecording)
        {
            isRecording = true;
            StartCoroutine(Video());
        }
        else
        {
            isRecording = false;
        }
    }

    IEnumerator Photo()
    {
        recordingTime = 0f;
        InvisbleOnRecord.HideInvisibles();
        yield return WriteScreenshot();
        InvisbleOnRecord.ShowInvisibles();

        PreVisualisation.StartLoading();
        PreVisualisation.InitWithPhoto(Path.Combine(Application.persistentDataPath, "Temp.jpg"));
    }

    IEnumerator Video()
    {
        InvisbleOnRecord.HideInvisibles();
        yield return WriteScreenshot();

        // The old video is removed so the preview waits for the new one.
        string videoPath = Path.Combine(Application.persistentDataPath, "Temp.mp4");
        File.Delete(videoPath);
        float startTime = Time.time;
        AndroidCapture.StartRecording(videoPath);
        while (isRecording)
        {
            yield return null;
        }
        AndroidCapture.StopRecording();
        recordingTime = Time.time - startTime;
        InvisbleOnRecord.ShowInvisibles();

        PreVisualisation.StartLoading();
        PreVisualisation.InitWithVideo(videoPath);
    }

    /// <summary>
    /// Reads the rendered frame once it is complete and writes it to Temp.jpg.
    /// </summary>
    IEnumerator WriteScreenshot()
    {
        yield return new WaitForEndOfFrame();
        Texture2D screenshot = new Texture2D(Screen.width, Screen.height);
        screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "Temp.jpg"), screenshot.EncodeToJPG());
        Destroy(screenshot);
    }
}
