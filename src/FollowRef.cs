using UnityEngine;

/// <summary>
/// Mirrors refGO's pose, scaled by this object's scale at its first enable. Renderers and animators are on
/// only while refGO is active.
/// </summary>
public class FollowRef : MonoBehaviour
{
    [SerializeField] GameObject refGO;

    float initScale;

    bool wasActive;
    bool isActive;
    bool firstActivationDone;

    void OnEnable()
    {
        Reset();
        
        // Read at the first enable only, after Reset, and uses x only: refGO scale 2 with
        // initScale 0.5 gives 1. A later enable would read the scale Update already applied.
        if (initScale == 0)
        {
            initScale = transform.localScale.x;
        }
    }

    void Update()
    {
        isActive = refGO.activeInHierarchy;
        if (isActive)
        {
			transform.position = refGO.transform.position;
			transform.rotation = refGO.transform.rotation;
			transform.localScale = refGO.transform.localScale * initScale;
            // On the frame refGO becomes active, the content faces the camera from its new pose
            // before its renderers and animators are switched on.
            if (!wasActive)
            {
                LookAtCamera();
                UpdateRenderers();
                UpdateAnimators();
            }
        }
        else if(wasActive)
        {
            UpdateRenderers();
            UpdateAnimators();
        }

        wasActive = isActive;
    }

    public void Reset()
    {
        isActive = false;
        wasActive = false;
		firstActivationDone = false;
        UpdateRenderers();
        UpdateAnimators();
    }

    void UpdateRenderers()
    {
        bool enabled = isActive;
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = enabled;
        }
    }

    void UpdateAnimators()
    {
        bool enabled = isActive;
        Animator[] animators = GetComponentsInChildren<Animator>();
        for (int i = 0; i < animators.Length; i++)
        {
            animators[i].enabled = enabled;
        }
    }

    void LookAtCamera()
    {
        int childIndex = 0;
        // Child 0 may be a light; in that case child 1 is the one turned. At least one child is
        // required.
        if (transform.GetChild(0).GetComponent<Light>())
        {
            childIndex = 1;
        }
        float dotProd = Vector3.Dot(transform.up, Camera.main.transform.position - transform.position);
        Vector3 pointOnPlane = Camera.main.transform.position - transform.up * dotProd;
        transform.GetChild(childIndex).LookAt(pointOnPlane, transform.up);
    }
}
