using UnityEngine;

/// <summary>
/// Shows or hides every direct child; the object itself stays active, so Invoke still reaches it.
/// </summary>
public class ChildrenVisibility : MonoBehaviour
{
    public void Show()
    {
        SetChildrenActive(true);
    }

    public void Hide()
    {
        SetChildrenActive(false);
    }

    void SetChildrenActive(bool active)
    {
        // A snapshot, so a child that replaces itself when it wakes doesn't make the loop skip one.
        foreach (Transform child in new System.Collections.Generic.List<Transform>(GetComponentsInChildren<Transform>(true)))
        {
            if (child.parent == transform)
            {
                child.gameObject.SetActive(active);
            }
        }
    }
}
