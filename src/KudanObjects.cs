/*
 * Holds the scene's Kudan tracker, markerless tracking method, markerless driver and arrow, and
 * exposes static start, stop, pause and resume calls that forward to the instance set in Start.
 * Each call changes the tracker, turns the static hologram and the arrow on or off, tells
 * GhostManager to hide or show the ghost, and updates isTracking or isPaused. Stop and start tear
 * down and restart the tracker itself, while pause and resume only switch its camera and
 * background.
 */
using Kudan.AR;

using UnityEngine;

public class KudanObjects : MonoBehaviour
{
    public static KudanObjects instance;

    public KudanTracker kudanTracker;

    public TrackingMethodMarkerless markerless;

    /// <summary>
    /// Default Follow target of HologramManager's rig.
    /// </summary>
    public GameObject markerlessDriver;

	public GameObject arrow;

    [SerializeField]
    private string[] arScenes;

    private bool startTracking = false;

    string lastSceneName = string.Empty;

    public static bool isTracking = true;

    public static bool isPaused = false;

    void Start()
    {
        // Assigned in Start, so the static calls need this to have run first.
        instance = this;
    }

    //---------------------------------
    /// START
    public static void StartTracking()
    {
        instance._StartTracking();
    }

    protected void _StartTracking()
    {
        Debug.Log("Start Kudan");
        // Calls the tracker's own Start directly to bring it back after StopTracking's OnDestroy.
        kudanTracker.Start();
        if (HologramManager.hologram != null)
        {
            HologramManager.hologram.SetActive(true);
        }
        GhostManager.ForceHide(false);
		arrow.SetActive(true);
        isTracking = true;
    }

    //---------------------------------
    /// STOP
    public static void StopTracking()
    {
        instance._StopTracking();
    }

    protected void _StopTracking()
    {
        Debug.Log("Stop Kudan");
        kudanTracker.OnDestroy();
        if (HologramManager.hologram != null)
        {
            HologramManager.hologram.SetActive(false);
        }

        GhostManager.ForceHide(true);

		arrow.SetActive(false);

        isTracking = false;
    }

    //---------------------------------
    /// PAUSE

    public static void PauseTracking()
    {
        instance._PauseTracking();
    }

    protected void _PauseTracking()
    {
        Debug.Log("Pause Kudan");
        //Stop ArbiTrack if it is tracking anything
        if (kudanTracker.ArbiTrackIsTracking())
        {
            kudanTracker.ArbiTrackStop();
        }
        //Disable the kudan tracker camera and its background
        kudanTracker.GetComponent<Camera>().enabled = false;
        kudanTracker._background.enabled = false;

        if (HologramManager.hologram != null)
        {
            HologramManager.hologram.SetActive(false);
        }

        GhostManager.ForceHide(true);

		arrow.SetActive(false);
        // isPaused and isTracking are separate; start and stop leave isPaused untouched.
        isPaused = true;

    }

    public static void ResumeTracking()
    {
        instance._ResumeTracking();
    }

    protected void _ResumeTracking()
    {
        Debug.Log("Resume Kudan");
        kudanTracker.GetComponent<Camera>().enabled = true;
        kudanTracker._background.enabled = true;

        if(HologramManager.hologram != null)
        {
            HologramManager.hologram.SetActive(true);
        }

        GhostManager.ForceHide(false);

		arrow.SetActive(true);
        isPaused = false;

    }
}
