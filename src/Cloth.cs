using UnityEngine;

/// <summary>
/// One wearable entry of a CustomizationManager category, matched by name.
/// </summary>
[System.Serializable]
public class Cloth
{
    /// <summary>
    /// Long top covers the arms, long pants cover the legs. ChooseBodyTexture picks the body
    /// texture by it.
    /// </summary>
    public enum CoverType { NOTHING, LT_LP, LT_SP, ST_LP, ST_SP }

    public string name;
    public GameObject gameobject;
    public Sprite icon;
    public bool hidePants;
    /// <summary>
    /// Long sleeves for a top, long legs for pants.
    /// </summary>
    public bool isLong;

    /// <summary>
    /// The last entry named name, as CustomizationManager.GetIndex picks it; null when none is.
    /// </summary>
    public static Cloth GetInArray(Cloth[] array, string name)
    {
        Cloth res = null;
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].name == name)
            {
                res = array[i];
            }
        }
        return res;
    }

    /// <summary>
    /// NOTHING when the top or the pants is unknown.
    /// </summary>
    public static CoverType CoverTypeOf(Cloth top, Cloth pant)
    {
        if (top == null || pant == null)
        {
            return CoverType.NOTHING;
        }
        if (top.isLong)
        {
            return pant.isLong ? CoverType.LT_LP : CoverType.LT_SP;
        }
        return pant.isLong ? CoverType.ST_LP : CoverType.ST_SP;
    }
}
