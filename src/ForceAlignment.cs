/*
 * Pins this RectTransform vertically so that, with centred pivots, its bottom edge lines up with
 * the bottom of its parent's rect. The position is recalculated whenever its size changes.
 */
using UnityEngine;

public class ForceAlignment : MonoBehaviour
{
    RectTransform rectTransform;
    RectTransform parent;

    void Start()
    {
        rectTransform = transform as RectTransform;
        parent = transform.parent as RectTransform;
        OnRectTransformDimensionsChange();
    }

    void OnRectTransformDimensionsChange()
    {
        // Unity can call this before Start, so it does nothing until the references are set.
        if (rectTransform != null)
        {
            rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, -parent.rect.height / 2 + rectTransform.rect.height / 2, 0);
        }
    }
}
