/*
 * On Start, copies the tracker, the markerless method, the driver object and the arrow from the
 * scene's KudanObjects into public fields for other scripts to read. StartTracking starts
 * arbitrary tracking at the pose returned by floor placement, and StopTracking ends it. Both need
 * Start to have run, because kudanTracker is null until then.
 */
using UnityEngine;
using Kudan.AR;

public class Tracking : MonoBehaviour
{
	[HideInInspector]
	public KudanTracker kudanTracker;

    #region MARKERLESS_ACTIONS
    [HideInInspector]
    public TrackingMethodMarkerless markerlessTracking;
    #endregion

    [HideInInspector]
    public GameObject markerlessDriver;

    [HideInInspector]
    public GameObject arrow;


    bool init;

    void Start()
    {
        var kudanObjects = FindObjectOfType<KudanObjects>();

        kudanTracker = kudanObjects.kudanTracker;

        markerlessTracking = kudanObjects.markerless;

        markerlessDriver = kudanObjects.markerlessDriver;

        arrow = kudanObjects.arrow;


        init = true;
    }

    

    public void StartTracking(){
        Debug.Log("Start tracking");
        Vector3 location;
        Quaternion rotation;
        // The floor-placement pose becomes the anchor from which ArbiTrack starts.
        kudanTracker.FloorPlaceGetPose(out location, out rotation);
        kudanTracker.ArbiTrackStart(location, rotation);
	}

	public void StopTracking(){
        Debug.Log("Stop tracking");
        kudanTracker.ArbiTrackStop();
    }

}
