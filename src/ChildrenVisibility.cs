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
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(active);
        }
    }
}
