/*
 * On Awake, sets the sprite of this GameObject's Image component to androidImage.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlatformSpecificImage : MonoBehaviour
{
    #region Unity Inspector
    [SerializeField]
    private Sprite iOSImage;
    [SerializeField]
    private Sprite androidImage;
    #endregion

    void Awake()
    {
        GetComponent<Image>().sprite = androidImage;
    }
}
