using UnityEngine;

/// <summary>
/// The colour swatches of one item, a child of CustomColors; associatedMaterial is the material
/// the colours go to.
/// </summary>
public class CustomItemColors : MonoBehaviour
{
    public string itemName;
    public Material associatedMaterial;
    public Color[] colors;
    public CustomItem.Type type;
    public int itemIndex;
}
