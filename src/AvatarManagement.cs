using UnityEngine;
using UnityEngine.SceneManagement;
using System.Globalization;

/// <summary>
/// On the avatar prefab "AvatarPrefab": shows one user's avatar through the CustomizationManager of
/// the shown gender and the CustomColors. In the "Avatar" scene it is the avatar screen, where the
/// user dresses Temp.me and saves.
/// </summary>
public class AvatarManagement : MonoBehaviour
{
    public enum Gender { MALE, FEMALE }

    public bool ghost;
    public CustomColors.UserType currentType;
    public UserData currentUser;
    public CustomColors customColors;
    public CustomizationManager customizationManager;
    public GameObject maleParent;
    public GameObject femaleParent;

    // The avatar screen's item menus and category buttons, filled by GenerateLists.
    public GameObject faceList;
    public GameObject haircutsList;
    public GameObject eyeList;
    public GameObject noseList;
    public GameObject lipsList;
    public GameObject topList;
    public GameObject pantsList;
    public GameObject shoesList;
    public GameObject beardsList;
    public GameObject glassesList;
    public GameObject faceButton;
    public GameObject haircutsButton;
    public GameObject eyeButton;
    public GameObject noseButton;
    public GameObject lipsButton;
    public GameObject topButton;
    public GameObject pantsButton;
    public GameObject shoesButton;
    public GameObject beardsButton;
    public GameObject glassesButton;

    void Start()
    {
        if (SceneManager.GetActiveScene().name == "Avatar")
        {
            SetUser(Temp.me);
            customizationManager.GenerateLists();
        }
    }

    public void SetAsMale()
    {
        ShowGender(maleParent, femaleParent, Gender.MALE);
    }

    public void SetAsFemale()
    {
        ShowGender(femaleParent, maleParent, Gender.FEMALE);
    }

    void ShowGender(GameObject shown, GameObject hidden, Gender gender)
    {
        hidden.SetActive(false);
        shown.SetActive(true);
        customizationManager = shown.GetComponentInChildren<CustomizationManager>(true);
        if (currentUser != null)
        {
            currentUser.customization.gender = gender;
        }
    }

    /// <summary>
    /// Shows the user's gender, skin, items and item colours. Temp.me is ME, a friend OTHER and
    /// anyone else STRANGER. An empty customization leaves the items as they are.
    /// </summary>
    public void SetUser(UserData user)
    {
        currentUser = user;
        if (user.id == Temp.me.id)
        {
            currentType = CustomColors.UserType.ME;
        }
        else if (Friends.IsAFriend(user.id))
        {
            currentType = CustomColors.UserType.OTHER;
        }
        else
        {
            currentType = CustomColors.UserType.STRANGER;
        }

        AvatarCustomization c = user.customization;
        if (c.gender == Gender.FEMALE)
        {
            SetAsFemale();
        }
        else
        {
            SetAsMale();
        }
        customizationManager.ChangeSkinMaterial(currentType);
        if (c.empty)
        {
            return;
        }
        customizationManager.ChangeSkinColor(c.skinColor);
        customizationManager.SetCurrentItems();

        if (customColors != null)
        {
            // The hair colour is also saved as the beard colour and given to the beard
            // materials, so the beard colour is kept first and applied last.
            Color beardColor = c.beardColor;
            customColors.ChangeColor(currentType, CustomItem.Type.HAIRS, c.hairs, c.hairsColor);
            customColors.ChangeColor(currentType, CustomItem.Type.EYE, c.eye, c.eyeColor);
            customColors.ChangeColor(currentType, CustomItem.Type.LIPS, c.lips, c.lipsColor);
            customColors.ChangeColor(currentType, CustomItem.Type.TOP, c.top, c.topColor);
            customColors.ChangeColor(currentType, CustomItem.Type.PANTS, c.pants, c.pantsColor);
            customColors.ChangeColor(currentType, CustomItem.Type.SHOES, c.shoes, c.shoesColor);
            customColors.ChangeColor(currentType, CustomItem.Type.GLASSES, c.glasses, c.glassesColor);
            customColors.ChangeColor(currentType, CustomItem.Type.BEARD, c.beard, beardColor);
        }
    }

    /// <summary>
    /// The avatar screen's save button: records what is worn and the skin colour, then saves at
    /// once when online or queues the user until a connection is found.
    /// </summary>
    public void Save()
    {
        customizationManager.GetCurrentFromActives();
        currentUser.customization.skinColor = customizationManager.skinMaterial.color;
        currentUser.customization.empty = false;

        CustomizationUpdater customizationUpdater = FindObjectOfType<CustomizationUpdater>();
        if (InternetConnection.connected)
        {
            customizationUpdater.StartSaveCustomization(currentUser);
        }
        else
        {
            customizationUpdater.AddUserToSave(currentUser);
        }
    }

    /// <summary>
    /// Reads what CustomColors.ColorToString writes, e.g. "1.00,.50,.00,1.00"; black when the
    /// text is missing or malformed.
    /// </summary>
    public static Color ParseColor(string colorString)
    {
        if (!string.IsNullOrEmpty(colorString))
        {
            string[] v = colorString.Split(',');
            float r, g, b, a;
            if (v.Length == 4
                && float.TryParse(v[0], NumberStyles.Float, CultureInfo.InvariantCulture, out r)
                && float.TryParse(v[1], NumberStyles.Float, CultureInfo.InvariantCulture, out g)
                && float.TryParse(v[2], NumberStyles.Float, CultureInfo.InvariantCulture, out b)
                && float.TryParse(v[3], NumberStyles.Float, CultureInfo.InvariantCulture, out a))
            {
                return new Color(r, g, b, a);
            }
        }
        return Color.black;
    }
}
