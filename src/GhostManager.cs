using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the ghost, the avatar placeholder of the AR view, while nothing force-hides it. Hub
/// rewrites forceHide every frame, so tracking that KudanObjects stopped or paused keeps it hidden
/// too. While the ghost is visible, every HideWhenGhost object is hidden.
/// </summary>
public class GhostManager : MonoBehaviour
{
    public static GameObject ghost;

    public static bool ghostIsVisible;

    public static bool forceHide;

    // Only the objects hidden here are shown again, so ones hidden by others stay hidden.
    static List<GameObject> hiddenObjects = new List<GameObject>();

    void Update()
    {
        // The ghost is the avatar LoadAvatarOnAwake made from an isGhost placeholder. It is found
        // while active and then kept.
        if (ghost == null)
        {
            foreach (AvatarManagement avatar in FindObjectsOfType<AvatarManagement>())
            {
                if (avatar.ghost)
                {
                    ghost = avatar.gameObject;
                }
            }
        }
        Apply();
    }

    public static void ForceHide(bool hide)
    {
        forceHide = hide;
        Apply();
    }

    static void Apply()
    {
        ghostIsVisible = !forceHide && ghost != null && KudanObjects.isTracking && !KudanObjects.isPaused;
        if (ghost != null)
        {
            // Hidden by its renderers, so it stays active and a hologram can still follow it.
            foreach (Renderer renderer in ghost.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = ghostIsVisible;
            }
        }

        if (ghostIsVisible)
        {
            foreach (HideWhenGhost hideWhenGhost in FindObjectsOfType<HideWhenGhost>())
            {
                hideWhenGhost.gameObject.SetActive(false);
                hiddenObjects.Add(hideWhenGhost.gameObject);
            }
        }
        else if (hiddenObjects.Count > 0)
        {
            foreach (GameObject hidden in hiddenObjects)
            {
                if (hidden != null)
                {
                    hidden.SetActive(true);
                }
            }
            hiddenObjects.Clear();
        }
    }
}
