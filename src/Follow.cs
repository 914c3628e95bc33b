/*
 * Makes this object ride along with toFollow through a generated parent object, and can turn it to
 * face the main camera. Init must run before Update: it creates the parent, named after this
 * object plus "Papa", and puts this object under it with a reset local transform. Each frame the
 * parent copies toFollow's pose while toFollow is active, and otherwise parks at inactivePosition
 * with zero rotation. The parent is destroyed together with this component.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
    public Vector3 inactivePosition;
    
    public GameObject toFollow;

    GameObject papa;

    bool wasActive;

	bool followCamera;

    public void Init()
    {
        papa = new GameObject();
        papa.name = gameObject.name + "Papa";

        transform.SetParent(papa.transform);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
		ForceUpdate();
    }

    void OnDisable()
    {
        // Disabling resets the local transform under the parent.
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
    }

    void Update()
    {
        if (toFollow.activeInHierarchy)
        {
            papa.transform.position = toFollow.transform.position;
			papa.transform.rotation = toFollow.transform.rotation;
			// When toFollow becomes active, the turn toward the camera is repeated over half a
			// second.
			if(!wasActive)
    		{
				StartLookAtCamera();
    		}
        }
        else
        {
            papa.transform.position = inactivePosition;
			papa.transform.eulerAngles = Vector3.zero;
        }
		wasActive = toFollow.activeInHierarchy;

		if(followCamera)
		{
			LookAtCamera();
		}
    }

    public void ForceUpdate()
    {
        papa.transform.position = toFollow.transform.position;
		papa.transform.rotation = toFollow.transform.rotation;
    }

	public void StartFollowCamera()
	{
		followCamera = true;
	}

	public void StopFollowCamera()
	{
		followCamera = false;
	}

    public void StartLookAtCamera()
    {
        LookAtCamera();
        // Repeats the turn every 0.1 s up to 0.5 s, six turns in all counting the immediate call.
        Invoke(nameof(LookAtCamera), 0.1f);
        Invoke(nameof(LookAtCamera), 0.2f);
        Invoke(nameof(LookAtCamera), 0.3f);
        Invoke(nameof(LookAtCamera), 0.4f);
        Invoke(nameof(LookAtCamera), 0.5f);
    }

    void LookAtCamera()
    {
		LookAtCamera(transform, Camera.main);
    }

    public static void LookAtCamera(Transform transform, Camera camera)
    {
        // Projects the camera position onto the plane through this object whose normal is
        // transform.up, then looks at that point, so the object turns only around its up axis.
        // With up = (0,1,0), a camera 5 units above is treated as level with the object.
        float dotProd = Vector3.Dot(transform.up, camera.transform.position - transform.position);
        Vector3 pointOnPlane = camera.transform.position - transform.up * dotProd;
        transform.LookAt(pointOnPlane, transform.up);
    }

    void OnDestroy()
    {
        Destroy(papa);
    }
}
