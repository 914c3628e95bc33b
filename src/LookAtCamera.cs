/*
 * Turns toMove about its up axis toward the main camera at end of frame, retrying each frame while
 * toMove is inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LookAtCamera : MonoBehaviour {

    [SerializeField]
    private GameObject toMove;

    public void LookCamera()
    {
        StartCoroutine(LookCameraAfterFrame());
    }

    IEnumerator LookCameraAfterFrame()
    {
        yield return new WaitForEndOfFrame();
        if (toMove.activeInHierarchy)
        {
            // Projects the camera onto toMove's up-axis plane: up (0,1,0), toMove at the origin,
            // camera (3,2,4) gives distance 2 and point (3,0,4).
            float distanceToPlane = Vector3.Dot(toMove.transform.up, Camera.main.transform.position - toMove.transform.position);
            Vector3 pointOnPlane = Camera.main.transform.position - toMove.transform.up * distanceToPlane;
            toMove.transform.LookAt(pointOnPlane, toMove.transform.up);
            yield return null;
        }
        else
        {
            yield return LookCameraAfterFrame();
        }
    }

}
