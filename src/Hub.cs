using Kudan.AR;


using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Switches between the menu hub and the AR view. isHidden is true while the AR view is shown.
/// </summary>
public class Hub : MonoBehaviour
{
    public static Hub instance = null;

    [SerializeField]
    private GameObject arParent;

    [SerializeField]
    private PreVisualisation preVisualisation;

    [SerializeField]
    private Image feelingBackground;

    [SerializeField]
    private Image feelingIcon;

    public static bool isHidden = false;

    // Use this for initialization
    void Start()
    {
        // Set in Start, so the static wrappers below throw if called before it runs.
        instance = this;
        GhostManager.ForceHide(true);
    }

    void Update()
    {
        // Each frame, the ghost is allowed only in the AR view when the hologram isn't following
        // it. Otherwise it is force-hidden. The flag is written only when it changes.
        if (isHidden && GhostManager.forceHide && !HologramManager.followGhost)
        {
            GhostManager.forceHide = false;
        }
        else if (!isHidden || HologramManager.followGhost)
        {
            if (!GhostManager.forceHide)
            {
                GhostManager.forceHide = true;
            }
        }
    }

    //The ghost is replaced by the hologram when an enchantment with a model is clicked
    public static void ShowAR(Model model)
    {
        instance._ShowAR(model);
    }

    //The ghost is replaced by the hologram when an enchantment with a model is clicked
    public void _ShowAR(Model model)
    {
        HologramManager.instance.SetHologram(model.name);
        GetComponent<AnimPlayer>().PlayAnim();
        // The hub's children are hidden 0.15 s after PlayAnim starts rather than at once.
        GetComponent<ChildrenVisibility>().Invoke("Hide", 0.15f);
        preVisualisation.Close();
        arParent.GetComponent<ChildrenVisibility>().Show();
        feelingBackground.color = model.color;
        feelingIcon.sprite = model.icon;
        // isHidden gates touch scale and rotation in HologramTouchControl and ghost visibility in
        // Update.
        isHidden = true;
    }

    //Changes the ghost by the hub
    public static void ShowHub()
    {
        instance._ShowHub();
    }

    //Changes the ghost by the hub
    public void _ShowHub()
    {
        GetComponent<ChildrenVisibility>().Show();
        GetComponent<AnimPlayer>().PlayRAnim();
        preVisualisation.Close();
        arParent.GetComponent<ChildrenVisibility>().Hide();
        GhostManager.ForceHide(true);
        TextManager.ResetText();
        isHidden = false;
    }

    //Show arparent
    public static void ShowAR()
    {
        instance._ShowAR();
    }

    //Show arparent
    public void _ShowAR()
    {
        arParent.GetComponent<ChildrenVisibility>().Show();
    }

    //Hide arparent
    public static void HideAR()
    {
        instance._HideAR();
    }

    //Hide arparent
    public void _HideAR()
    {
        arParent.GetComponent<ChildrenVisibility>().Hide();
    }

    //Used by the trophies button on the top menu, shows the hub and then the book focused on the feelings
    public static void ShowTrophies()
    {
        ShowHub();
        // Without true, GetComponentInChildren finds only an active FeelingBook, so ShowHub runs
        // first.
        instance.GetComponentInChildren<FeelingBook>().FocusOn(0);
    }
}
