/*
 * Stops tracking while this component is enabled; when disabled, restarts tracking if it is not
 * running and startKudanOnDisable is set.
 */
using UnityEngine;

public class DisableKudanCamera : MonoBehaviour
{
    [SerializeField] bool startKudanOnDisable = true;

    bool wasEnabled = true;
    void OnEnable()
    {
        if (KudanObjects.isTracking)
        {
            KudanObjects.StopTracking();
        }
    }

    void OnDisable()
    {
        if (!KudanObjects.isTracking && startKudanOnDisable)
        {
            KudanObjects.StartTracking();
        }
    }
}
