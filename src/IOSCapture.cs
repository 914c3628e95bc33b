/*
 * Holds Inspector capture settings (debug flag, frame rate, audio toggle), a static share text, a
 * static instance slot and a static end-of-capture event whose handlers receive a video path.
 */
using System.Timers;

using UnityEngine;

public class IOSCapture : MonoBehaviour
{
    public static string shareText = "Too much fun with Valnevio !";

    [SerializeField]
    private bool debug = true;

    [SerializeField]
    private int videoFrameRate = 24;

    [SerializeField]
    private bool _useAudio = false;

    public static bool useAudio;

    /// <summary>
    /// Instance of object.
    /// </summary>
    public static IOSCapture instance;

    // Delegates.
    public static event EndCapturingAction OnCaptureEnd;
    public delegate void EndCapturingAction(string videoPath);
}
