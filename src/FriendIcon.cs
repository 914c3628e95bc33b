/*
 * Shows a friend's face picture and first name; Init must be called after user is set. While the
 * picture is still missing, Update asks the user for it again every frame. Select forwards index
 * to the parent FriendIconsManager. The texture in use is destroyed with the icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendIcon : MonoBehaviour
{
    [HideInInspector] public UserData user;

    [SerializeField] RawImage faceImg;
    [SerializeField] Text nameText;

    bool init;

    [HideInInspector] public int index = -1;

    public void Init()
    {
        init = true;
        faceImg.texture = user.getPP();
        nameText.text = user.firstname;
    }

    void Update()
    {
        if (init && faceImg.texture == null)
        {
            faceImg.texture = user.getPP();
        }
    }

    public void Select()
    {
        GetComponentInParent<FriendIconsManager>().Select(index);
    }

    void OnDestroy()
    {
        Destroy(faceImg.texture);
    }
}
