using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One menu icon built by CustomizationManager.GenerateLists.
/// </summary>
public class CustomItem : MonoBehaviour
{
    public enum Type { FACE, HAIRS, EYE, NOSE, LIPS, TOP, PANTS, SHOES, BEARD, GLASSES }

    public CustomizationManager customizationManager;
    public Type type;
    public string itemName;
    public Image icon;
    public GameObject selected;

    /// <summary>
    /// Called by the icon's Button: wears the item, which also highlights this icon.
    /// </summary>
    public void Select()
    {
        customizationManager.SetItem(type, itemName);
    }
}
