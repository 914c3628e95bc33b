/*
 * Keeps a UI element placed over a world object on screen. It shows its children while worldRef is
 * active and hides them otherwise, and it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowWorldRef : MonoBehaviour
{
    public Transform worldRef;

    void Update()
    {
        if(worldRef.gameObject.activeInHierarchy)
        {
            if (transform.GetChild(0) && !transform.GetChild(0).gameObject.activeSelf)
            {
                GetComponent<ChildrenVisibility>().Show();
            }

            RectTransform RectCanvas = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            Vector2 relPos = Camera.main.WorldToViewportPoint(worldRef.transform.position);
            // Viewport coordinates run from 0 to 1, starting at the bottom-left; subtracting half
            // the canvas size centres them. On a 1080-wide canvas, x 0.75 maps to 270.
            Vector2 posInScreen = new Vector2(
                relPos.x * RectCanvas.sizeDelta.x - RectCanvas.sizeDelta.x * 0.5f,
                relPos.y * RectCanvas.sizeDelta.y - RectCanvas.sizeDelta.y * 0.5f);

            GetComponent<RectTransform>().anchoredPosition = posInScreen;
        }
        else
        {
            GetComponent<ChildrenVisibility>().Hide();
        }
    }
}
