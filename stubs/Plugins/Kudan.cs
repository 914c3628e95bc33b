// Stand-in for the Kudan AR SDK (Kudan.AR): the tracker keeps its state (running, ArbiTrack on/off and
// its pose) and the markerless method holds its driver at the tracked pose. No camera, no vision.
using UnityEngine;

namespace Kudan.AR
{
    public class KudanTracker : MonoBehaviour
    {
        // Floor placement puts the pose this far in front of the camera.
        const float FloorDistance = 200f;

        public Renderer _background;

        internal bool arbiTracking;
        internal Vector3 arbiTrackPosition;
        internal Quaternion arbiTrackRotation;

        /// <summary>Starts the camera feed: the background shows a blank camera frame.</summary>
        public void Start()
        {
            Debug.Log("[Kudan] tracker started");
            if (_background != null && _background.material.mainTexture == null)
            {
                _background.material.mainTexture = new Texture2D(640, 480);
            }
        }

        /// <summary>Stops the tracker: ArbiTrack ends.</summary>
        public void OnDestroy()
        {
            Debug.Log("[Kudan] tracker stopped");
            arbiTracking = false;
        }

        public void FloorPlaceGetPose(out Vector3 position, out Quaternion orientation)
        {
            position = transform.position + transform.forward * FloorDistance;
            orientation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
        }

        public void ArbiTrackStart(Vector3 position, Quaternion orientation)
        {
            arbiTrackPosition = position;
            arbiTrackRotation = orientation;
            arbiTracking = true;
        }

        public void ArbiTrackStop()
        {
            arbiTracking = false;
        }

        public bool ArbiTrackIsTracking()
        {
            return arbiTracking;
        }
    }

    /// <summary>While ArbiTrack tracks, the driver sits at the tracked pose.</summary>
    public class TrackingMethodMarkerless : MonoBehaviour
    {
        public KudanTracker _kudanTracker;

        public GameObject _driver;

        void Update()
        {
            if (_kudanTracker != null && _driver != null && _kudanTracker.arbiTracking)
            {
                _driver.transform.position = _kudanTracker.arbiTrackPosition;
                _driver.transform.rotation = _kudanTracker.arbiTrackRotation;
            }
        }
    }
}
