/*
 * Drives a character's look across ten categories (faces, haircuts, eyes, noses, lips, beards,
 * tops, pants, shoes, glasses). Each category is an inspector-set array of Cloth entries, and
 * SetItem switches their GameObjects so that the chosen one is shown and records its name in
 * avatarManagement.currentUser.customization. GenerateLists rebuilds the clickable icon rows under
 * AvatarManagement's list objects, and the SetAsSelected overloads keep the highlight on those
 * icons in step with what is worn. Tops and pants depend on each other: a top flagged hidePants
 * switches the pants off, and picking pants while none are worn restores a remembered top. Three
 * skin materials are swapped on one skinned renderer by user type, and the body texture on the
 * current one is chosen from the top/pants cover type. Init must run before any of this; OnEnable
 * and every public entry point trigger it lazily.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CustomizationManager : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned once per icon by GenerateLists. It must carry a CustomItem component whose
    /// icon field has a sprite, because every clone is configured through
    /// GetComponent&lt;CustomItem&gt;().
    /// </summary>
    public GameObject customItemGO;
    /// <summary>
    /// Each Cloth array is one category. A Cloth's name is the key that GetIndex, the icon arrays
    /// and the saved customization all compare against, and its gameobject is what gets switched on
    /// and off. Array order matters: icon arrays share these indices, and pants[0] and tops[0] are
    /// the fallbacks in SetItem.
    /// </summary>
    public Cloth[] faces;
    public Cloth[] haircuts;
    public Cloth[] eyes;
    public Cloth[] noses;
    public Cloth[] lips;
    public Cloth[] beards;
    public Cloth[] tops;
    public Cloth[] pants;
    public Cloth[] shoes;
    public Cloth[] glasses;

    [HideInInspector]
    public CustomItem[] faceIcons;
    [HideInInspector]
    public CustomItem[] haircutIcons;
    [HideInInspector]
    public CustomItem[] eyeIcons;
    [HideInInspector]
    public CustomItem[] noseIcons;
    [HideInInspector]
    public CustomItem[] lipsIcons;
    [HideInInspector]
    public CustomItem[] topIcons;
    [HideInInspector]
    public CustomItem[] pantIcons;
    [HideInInspector]
    public CustomItem[] shoeIcons;
    [HideInInspector]
    public CustomItem[] beardIcons;
    [HideInInspector]
    public CustomItem[] glasseIcons;

    /// <summary>
    /// Serves three roles: Init looks for it to find the skin renderer, it is the material used for
    /// UserType.ME, and it is the template cloned for the other two types.
    /// </summary>
    public Material skinMaterial;
    [HideInInspector]
    public Material strangerSkinMaterial;
    [HideInInspector]
    public Material otherSkinMaterial;
    /// <summary>
    /// The renderer whose sharedMaterials contained skinMaterial when Init ran. It stays null if
    /// none did, and ChangeSkinMaterial checks for that.
    /// </summary>
    private SkinnedMeshRenderer skinRenderer;

    /// <summary>
    /// One body texture per Cloth.CoverType. Init copies them into bodyTextures, and
    /// ChooseBodyTexture reads them from there.
    /// </summary>
    public Texture2D body_NOTHING;
    public Texture2D body_LT_LP;
    public Texture2D body_LT_SP;
    public Texture2D body_ST_LP;
    public Texture2D body_ST_SP;
    /// <summary>
    /// Holds all five CoverType keys. A cover type outside these five would make the indexer in
    /// ChooseBodyTexture throw KeyNotFoundException.
    /// </summary>
    Dictionary<Cloth.CoverType, Texture2D> bodyTextures;

    AvatarManagement avatarManagement;
    /// <summary>
    /// Guards Init so it runs once. This matters because Dictionary.Add throws on a duplicate key
    /// and CreateSkinMaterials would otherwise clone new materials each time.
    /// </summary>
    bool init = false;

    /// <summary>
    /// The user type whose material ChangeSkinMaterial last put on skinRenderer. Before the first
    /// change it holds the enum's default (zero) value. ChooseBodyTexture also uses it to decide
    /// which material gets the texture.
    /// </summary>
    CustomColors.UserType lastType;
    /// <summary>
    /// Last top worn that did not hide pants. Picking pants restores it when a hidePants top has
    /// removed the pants.
    /// </summary>
    string lastTop = string.Empty;
    /// <summary>
    /// Last pants worn before a hidePants top took them off. They are put back when a top that
    /// shows pants is chosen.
    /// </summary>
    string lastPants = string.Empty;

    void OnEnable ()
    {
        // Lazy initialisation: the public methods repeat this check so they work even if they are
        // called before OnEnable has run.
        if(!init)
        {
            Init();
        }
    }

    void Init()
    {
        init = true;

        // GetComponentInParent searches this GameObject first and then its ancestors. Every later
        // access to currentUser, customColors and the list objects goes through this reference.
        avatarManagement = GetComponentInParent<AvatarManagement>();

        // Passing true also collects renderers on inactive children. When several renderers use
        // skinMaterial, the loop keeps the last one found.
        SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        for(int i = 0; i < smrs.Length; i++)
        {
            if(smrs[i].sharedMaterials.Contains(skinMaterial))
            {
                skinRenderer = smrs[i];
            }
        }

        // The clones must exist before ChangeSkinMaterial, ChangeSkinColor or ChooseBodyTexture
        // touch strangerSkinMaterial or otherSkinMaterial.
        CreateSkinMaterials();

        bodyTextures = new Dictionary<Cloth.CoverType, Texture2D>();
        bodyTextures.Add(Cloth.CoverType.NOTHING, body_NOTHING);
        bodyTextures.Add(Cloth.CoverType.LT_LP, body_LT_LP);
        bodyTextures.Add(Cloth.CoverType.LT_SP, body_LT_SP);
        bodyTextures.Add(Cloth.CoverType.ST_LP, body_ST_LP);
        bodyTextures.Add(Cloth.CoverType.ST_SP, body_ST_SP);
    }

    void CreateSkinMaterials()
    {
        // Instantiate on a Material gives an independent copy. The prefixes make the three
        // materials tell apart by name.
        strangerSkinMaterial = Instantiate(skinMaterial);
        strangerSkinMaterial.name = "STRANGER" + skinMaterial.name;

        otherSkinMaterial = Instantiate(skinMaterial);
        otherSkinMaterial.name = "OTHER" + skinMaterial.name;
    }

    /// <summary>
    /// Gets the current items from the currently active Avatar.
    /// </summary>
    public void GetCurrentFromActives()
    {
        if(!init)
            Init();

        // For each category, the loop writes the name of the active item into the saved
        // customization. If several are active, the last one in array order wins. If none is
        // active, the saved value is left as it was.
        for(int i = 0; i < faces.Length; i++)
        {
            if(faces[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.face = faces[i].name;
            }
        }

        for(int i = 0; i < haircuts.Length; i++)
        {
            if(haircuts[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.hairs = haircuts[i].name;
            }
        }

        for(int i = 0; i < eyes.Length; i++)
        {
            if(eyes[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.eye = eyes[i].name;
            }
        }

        for(int i = 0; i < noses.Length; i++)
        {
            if(noses[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.nose = noses[i].name;
            }
        }

        for(int i = 0; i < lips.Length; i++)
        {
            if(lips[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.lips = lips[i].name;
            }
        }

        for(int i = 0; i < beards.Length; i++)
        {
            if(beards[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.beard = beards[i].name;
            }
        }

        for(int i = 0; i < tops.Length; i++)
        {
            if(tops[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.top = tops[i].name;
            }
        }

        for(int i = 0; i < pants.Length; i++)
        {
            if(pants[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.pants = pants[i].name;
            }
        }

        for(int i = 0; i < shoes.Length; i++)
        {
            if(shoes[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.shoes = shoes[i].name;
            }
        }

        for(int i = 0; i < glasses.Length; i++)
        {
            if(glasses[i].gameobject.activeSelf)
            {
                avatarManagement.currentUser.customization.glasses = glasses[i].name;
            }
        }
    }

    //This delay is needed because some GameObjects with the Selected Component are not yet initialized (activeSelf is false for some reason, and those GOs needs to be set by code)
    void SetCurrentAsSelectedDelayed()
    {
        StartCoroutine(SetCurrentAsSelected());
    }

    IEnumerator SetCurrentAsSelected()
    {
        // Waiting to the end of the frame lets the objects described in the comment above settle
        // before their activeSelf is read.
        yield return new WaitForEndOfFrame();
        // This reads which Cloth GameObjects are active and only updates the icon highlights. The
        // saved customization is not changed.
        for(int i = 0; i < faces.Length; i++)
        {
            if(faces[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.FACE, faces[i].name);
            }
        }

        for(int i = 0; i < haircuts.Length; i++)
        {
            if(haircuts[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.HAIRS, haircuts[i].name);
            }
        }

        for(int i = 0; i < eyes.Length; i++)
        {
            if(eyes[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.EYE, eyes[i].name);
            }
        }

        for(int i = 0; i < noses.Length; i++)
        {
            if(noses[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.NOSE, noses[i].name);
            }
        }

        for(int i = 0; i < lips.Length; i++)
        {
            if(lips[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.LIPS, lips[i].name);
            }
        }

        for(int i = 0; i < beards.Length; i++)
        {
            if(beards[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.BEARD, beards[i].name);
            }
        }

        for(int i = 0; i < tops.Length; i++)
        {
            if(tops[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.TOP, tops[i].name);
            }
        }

        for(int i = 0; i < pants.Length; i++)
        {
            if(pants[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.PANTS, pants[i].name);
            }
        }

        for(int i = 0; i < shoes.Length; i++)
        {
            if(shoes[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.SHOES, shoes[i].name);
            }
        }

        for(int i = 0; i < glasses.Length; i++)
        {
            if(glasses[i].gameobject.activeSelf)
            {
                SetAsSelected(CustomItem.Type.GLASSES, glasses[i].name);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Set the Current AvatarManagement Items
    /// </summary>
    public void SetCurrentItems()
    {
        if(!init)
            Init();
        // Each call goes through the full SetItem path: switch GameObjects, fetch colours if the
        // name changed, show the colour panel and update the highlight.
        SetItem(CustomItem.Type.FACE, avatarManagement.currentUser.customization.face);
        SetItem(CustomItem.Type.HAIRS, avatarManagement.currentUser.customization.hairs);
        SetItem(CustomItem.Type.EYE, avatarManagement.currentUser.customization.eye);
        SetItem(CustomItem.Type.NOSE, avatarManagement.currentUser.customization.nose);
        SetItem(CustomItem.Type.LIPS, avatarManagement.currentUser.customization.lips);
        SetItem(CustomItem.Type.BEARD, avatarManagement.currentUser.customization.beard);
        // Pants are applied before the top. If no pants are worn (for example under a hidePants
        // top), SetItem for pants swaps the top to lastTop. The following top call then restores
        // the saved top, and if that top hides pants it removes them again, so the final state
        // matches the saved customization.
        SetItem(CustomItem.Type.PANTS, avatarManagement.currentUser.customization.pants);
        SetItem(CustomItem.Type.TOP, avatarManagement.currentUser.customization.top);
        SetItem(CustomItem.Type.SHOES, avatarManagement.currentUser.customization.shoes);
        SetItem(CustomItem.Type.GLASSES, avatarManagement.currentUser.customization.glasses);
    }

    /// <summary>
    /// Update the names of all Cloth items (Useful when the Order of Clothes is changed)
    /// </summary>
    public void UpdateNames()
    {
        // Copies each GameObject's name into its Cloth.name, skipping entries with no GameObject.
        // Since names are the lookup keys, this should run after items are renamed or reordered
        // and before GenerateLists.
        for (int i = 0; i < faces.Length; i++)
        {
            if (faces[i].gameobject != null)
            {
                faces[i].name = faces[i].gameobject.name;
            }
        }
        for (int i = 0; i < haircuts.Length; i++)
        {
            if (haircuts[i].gameobject != null)
            {
                haircuts[i].name = haircuts[i].gameobject.name;
            }
        }
        for (int i = 0; i < eyes.Length; i++)
        {
            if (eyes[i].gameobject != null)
            {
                eyes[i].name = eyes[i].gameobject.name;
            }
        }
        for (int i = 0; i < noses.Length; i++)
        {
            if (noses[i].gameobject != null)
            {
                noses[i].name = noses[i].gameobject.name;
            }
        }
        for (int i = 0; i < lips.Length; i++)
        {
            if (lips[i].gameobject != null)
            {
                lips[i].name = lips[i].gameobject.name;
            }
        }
        for (int i = 0; i < tops.Length; i++)
        {
            if (tops[i].gameobject != null)
            {
                tops[i].name = tops[i].gameobject.name;
            }
        }
        for (int i = 0; i < pants.Length; i++)
        {
            if (pants[i].gameobject != null)
            {
                pants[i].name = pants[i].gameobject.name;
            }
        }
        for (int i = 0; i < shoes.Length; i++)
        {
            if (shoes[i].gameobject != null)
            {
                shoes[i].name = shoes[i].gameobject.name;
            }
        }
        for (int i = 0; i < beards.Length; i++)
        {
            if (beards[i].gameobject != null)
            {
                beards[i].name = beards[i].gameobject.name;
            }
        }
        for (int i = 0; i < glasses.Length; i++)
        {
            if (glasses[i].gameobject != null)
            {
                glasses[i].name = glasses[i].gameobject.name;
            }
        }
    }

    /// <summary>
    /// Rebuilds all ten icon rows from the Cloth arrays. The sequence is: clear old children, clone
    /// one icon per item, show or hide each category button by whether the category has items, then
    /// highlight the active items a frame later.
    /// </summary>
    public void GenerateLists()
    {
        if(!init)
            Init();

        // childCount is read once up front. DestroyImmediate removes a child at once and the next
        // one moves to index 0, so destroying GetChild(0) childCount times empties the list. For
        // example, with 3 children, index 0 is destroyed three times.
        int childCount = avatarManagement.faceList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.faceList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.haircutsList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.haircutsList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.eyeList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.eyeList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.noseList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.noseList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.lipsList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.lipsList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.topList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.topList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.pantsList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.pantsList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.shoesList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.shoesList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.beardsList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.beardsList.transform.GetChild(0).gameObject);
        }
        childCount = avatarManagement.glassesList.transform.childCount;
        for(int i = 0; i < childCount; i++)
        {
            DestroyImmediate(avatarManagement.glassesList.transform.GetChild(0).gameObject);
        }
        // A new array is only created when the category has items. An empty category leaves the
        // field as it was.
        if(faces.Length > 0)
        {
            faceIcons = new CustomItem[faces.Length];
        }
        for(int i = 0; i < faces.Length; i++)
        {
            // SetParent without a second argument keeps the world transform, which is why local
            // scale and position are reset right after.
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.faceList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.FACE;
            go.GetComponent<CustomItem>().itemName = faces[i].name;
            go.GetComponent<CustomItem>().icon.sprite = faces[i].icon;
            faceIcons[i] = go.GetComponent<CustomItem>();
        }

        if(haircuts.Length > 0)
        {
            haircutIcons = new CustomItem[haircuts.Length];
        }
        for(int i = 0; i < haircuts.Length; i++)
        {
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.haircutsList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.HAIRS;
            go.GetComponent<CustomItem>().itemName = haircuts[i].name;
            go.GetComponent<CustomItem>().icon.sprite = haircuts[i].icon;
            haircutIcons[i] = go.GetComponent<CustomItem>();
        }

        if(eyes.Length > 0)
        {
            eyeIcons = new CustomItem[eyes.Length];
        }
        for(int i = 0; i < eyes.Length; i++)
        {
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.eyeList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.EYE;
            go.GetComponent<CustomItem>().itemName = eyes[i].name;
            go.GetComponent<CustomItem>().icon.sprite = eyes[i].icon;
            eyeIcons[i] = go.GetComponent<CustomItem>();
        }

        if(noses.Length > 0)
        {
            noseIcons = new CustomItem[noses.Length];
        }
        for(int i = 0; i < noses.Length; i++)
        {
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.noseList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.NOSE;
            go.GetComponent<CustomItem>().itemName = noses[i].name;
            go.GetComponent<CustomItem>().icon.sprite = noses[i].icon;
            noseIcons[i] = go.GetComponent<CustomItem>();
        }

        if(lips.Length > 0)
        {
            lipsIcons = new CustomItem[lips.Length];
        }
        for(int i = 0; i < lips.Length; i++)
        {
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.lipsList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.LIPS;
            go.GetComponent<CustomItem>().itemName = lips[i].name;
            go.GetComponent<CustomItem>().icon.sprite = lips[i].icon;
            lipsIcons[i] = go.GetComponent<CustomItem>();
        }

        if(tops.Length > 0)
        {
            topIcons = new CustomItem[tops.Length];
        }
        for(int i = 0; i < tops.Length; i++)
        {
            // The top with this exact name gets no icon, so topIcons[i] stays null for it.
            if(tops[i].name != "MTGabsee")
            {
                GameObject go = Instantiate(customItemGO);
                go.transform.SetParent(avatarManagement.topList.transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                go.GetComponent<CustomItem>().customizationManager = this;
                go.GetComponent<CustomItem>().type = CustomItem.Type.TOP;
                go.GetComponent<CustomItem>().itemName = tops[i].name;
                go.GetComponent<CustomItem>().icon.sprite = tops[i].icon;
                topIcons[i] = go.GetComponent<CustomItem>();
            }
        }

        if(pants.Length > 0)
        {
            pantIcons = new CustomItem[pants.Length];
        }
        for(int i = 0; i < pants.Length; i++)
        {
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.pantsList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.PANTS;
            go.GetComponent<CustomItem>().itemName = pants[i].name;
            go.GetComponent<CustomItem>().icon.sprite = pants[i].icon;
            pantIcons[i] = go.GetComponent<CustomItem>();
        }

        if(shoes.Length > 0)
        {
            shoeIcons = new CustomItem[shoes.Length];
        }
        for(int i = 0; i < shoes.Length; i++)
        {
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.shoesList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.SHOES;
            go.GetComponent<CustomItem>().itemName = shoes[i].name;
            go.GetComponent<CustomItem>().icon.sprite = shoes[i].icon;
            shoeIcons[i] = go.GetComponent<CustomItem>();
        }
        if(beards.Length > 0)
        {
            beardIcons = new CustomItem[beards.Length];
        }
        for(int i = 0; i < beards.Length; i++)
        {
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.beardsList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.BEARD;
            go.GetComponent<CustomItem>().itemName = beards[i].name;
            go.GetComponent<CustomItem>().icon.sprite = beards[i].icon;
            beardIcons[i] = go.GetComponent<CustomItem>();
        }
        if(glasses.Length > 0)
        {
            glasseIcons = new CustomItem[glasses.Length];
        }
        for(int i = 0; i < glasses.Length; i++)
        {
            GameObject go = Instantiate(customItemGO);
            go.transform.SetParent(avatarManagement.glassesList.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.GetComponent<CustomItem>().customizationManager = this;
            go.GetComponent<CustomItem>().type = CustomItem.Type.GLASSES;
            go.GetComponent<CustomItem>().itemName = glasses[i].name;
            go.GetComponent<CustomItem>().icon.sprite = glasses[i].icon;
            glasseIcons[i] = go.GetComponent<CustomItem>();
        }

        // A category button is shown only if its Cloth array has at least one entry.
        if(faces.Length == 0)
            avatarManagement.faceButton.SetActive(false);
        else
            avatarManagement.faceButton.SetActive(true);

        if(haircuts.Length == 0)
            avatarManagement.haircutsButton.SetActive(false);
        else
            avatarManagement.haircutsButton.SetActive(true);

        if(eyes.Length == 0)
            avatarManagement.eyeButton.SetActive(false);
        else
            avatarManagement.eyeButton.SetActive(true);

        if(noses.Length == 0)
            avatarManagement.noseButton.SetActive(false);
        else
            avatarManagement.noseButton.SetActive(true);

        if(lips.Length == 0)
            avatarManagement.lipsButton.SetActive(false);
        else
            avatarManagement.lipsButton.SetActive(true);

        if(beards.Length == 0)
            avatarManagement.beardsButton.SetActive(false);
        else
            avatarManagement.beardsButton.SetActive(true);

        if(tops.Length == 0)
            avatarManagement.topButton.SetActive(false);
        else
            avatarManagement.topButton.SetActive(true);

        if(pants.Length == 0)
            avatarManagement.pantsButton.SetActive(false);
        else
            avatarManagement.pantsButton.SetActive(true);

        if(shoes.Length == 0)
            avatarManagement.shoesButton.SetActive(false);
        else
            avatarManagement.shoesButton.SetActive(true);

        if(glasses.Length == 0)
            avatarManagement.glassesButton.SetActive(false);
        else
            avatarManagement.glassesButton.SetActive(true);

        // The highlight is applied a frame later through the coroutine, for the reason given above
        // SetCurrentAsSelectedDelayed.
        SetCurrentAsSelectedDelayed();
    }

    /// <summary>
    /// Enables the given item and calls the ColorSetter to load the correct color for each item
    /// </summary>
    public void SetItem(CustomItem.Type type, string itemName)
    {
        if(!init)
            Init();
        // Every case first switches off the whole category and then switches on the named item, so
        // exactly one item is visible. If the name is not found, GetIndex falls back to index 0
        // and the first item is shown. The saved name and colour are only rewritten when the name
        // differs from the saved one.
        switch(type)
        {
            case CustomItem.Type.FACE:
                SetInactive(faces);
                SetActive(faces, itemName);

                // Face and nose only store the name. The other categories also fetch that item's
                // current colour for the active user type.
                if(itemName != avatarManagement.currentUser.customization.face)
                    avatarManagement.currentUser.customization.face = itemName;

                break;
            case CustomItem.Type.HAIRS:
                SetInactive(haircuts);
                SetActive(haircuts, itemName);

                if(itemName != avatarManagement.currentUser.customization.hairs)
                {
                    // The colour is fetched before the name is stored, and only on a real change.
                    // Reselecting the same haircut keeps the saved hairsColor.
                    avatarManagement.currentUser.customization.hairsColor = avatarManagement.customColors.GetCurrentColor(avatarManagement.currentType, itemName);
                    avatarManagement.currentUser.customization.hairs = itemName;
                }

                break;
            case CustomItem.Type.EYE:
                SetInactive(eyes);
                SetActive(eyes, itemName);

                if(itemName != avatarManagement.currentUser.customization.eye)
                {
                    avatarManagement.currentUser.customization.eyeColor = avatarManagement.customColors.GetCurrentColor(avatarManagement.currentType, itemName);
                    avatarManagement.currentUser.customization.eye = itemName;
                }
                break;
            case CustomItem.Type.NOSE:
                SetInactive(noses);
                SetActive(noses, itemName);

                if(itemName != avatarManagement.currentUser.customization.nose)
                {
                    avatarManagement.currentUser.customization.nose = itemName;
                }
                break;
            case CustomItem.Type.LIPS:
                SetInactive(lips);
                SetActive(lips, itemName);

                if(itemName != avatarManagement.currentUser.customization.lips)
                {
                    avatarManagement.currentUser.customization.lipsColor = avatarManagement.customColors.GetCurrentColor(avatarManagement.currentType, itemName);
                    avatarManagement.currentUser.customization.lips = itemName;
                }
                break;
            case CustomItem.Type.TOP:
                string currentTop = GetCurrentTop();
                // The outgoing top is remembered only if it shows pants. That way lastTop always
                // names a top under which pants can be worn.
                if(!string.IsNullOrEmpty(currentTop) && !tops[GetIndex(tops, currentTop)].hidePants)
                {
                    lastTop = currentTop;
                }

                SetInactive(tops);
                SetActive(tops, itemName);

                // From here on, currentTop refers to the incoming top, so the hidePants check
                // below tests the newly chosen item.
                currentTop = itemName;

                if(itemName != avatarManagement.currentUser.customization.top)
                {
                    avatarManagement.currentUser.customization.topColor = avatarManagement.customColors.GetCurrentColor(avatarManagement.currentType, itemName);
                    avatarManagement.currentUser.customization.top = itemName;
                }

                // Before all pants are switched off, the worn ones are saved to lastPants so a
                // later top that shows pants can put them back.
                if(tops[GetIndex(tops, currentTop)].hidePants)     //Hide Pants if the selected top has "hidePants" setted true .
                {
                    string currentPants = GetCurrentPants();
                    if(!string.IsNullOrEmpty(currentPants))
                    {
                        lastPants = currentPants;
                    }

                    SetInactive(pants);
                }
                else  //Else, if it doesn't have a pants on, put one on
                {
                    // Pants are only added if none are worn. Pants already on are left alone.
                    if(string.IsNullOrEmpty(GetCurrentPants()))
                    {
                        string lastPantsName;

                        // The preferred fallback is the pants taken off by a hidePants top,
                        // otherwise the first pants entry. For example, after top B (hidePants)
                        // removed pants P, choosing top A restores P.
                        if(!string.IsNullOrEmpty(lastPants))
                            lastPantsName = lastPants;
                        else
                            lastPantsName = pants[0].name;

                        SetActive(pants, lastPantsName);
                    }
                }

                break;
            case CustomItem.Type.PANTS:
                // No pants being worn is taken to mean the current top hides them.
                string cPants = GetCurrentPants();
                if(string.IsNullOrEmpty(cPants)) //If the user wants to have a pants on wears a top that hides his pants, change his Top for another one that doesn't hide his pants
                {
                    // Switching every top off first means the nested SetItem call finds no current
                    // top, so lastTop is not overwritten during the swap.
                    SetInactive(tops);
                    string lastTopName;

                    if(!string.IsNullOrEmpty(lastTop))
                        lastTopName = lastTop;
                    else
                        lastTopName = tops[0].name;

                    // Recursive call. Worked example: wearing top A with pants P, the user picks
                    // top B (hidePants), which sets lastTop=A and lastPants=P and removes P.
                    // Picking pants Q then comes here, re-equips A, and A's branch briefly puts P
                    // back on. The two lines below then replace P with Q.
                    SetItem(CustomItem.Type.TOP, lastTopName);
                }

                SetInactive(pants);
                SetActive(pants, itemName);

                if(itemName != avatarManagement.currentUser.customization.pants)
                {
                    avatarManagement.currentUser.customization.pantsColor = avatarManagement.customColors.GetCurrentColor(avatarManagement.currentType, itemName);
                    avatarManagement.currentUser.customization.pants = itemName;
                }

                break;
            case CustomItem.Type.SHOES:
                SetInactive(shoes);
                SetActive(shoes, itemName);

                if(itemName != avatarManagement.currentUser.customization.shoes)
                {
                    avatarManagement.currentUser.customization.shoesColor = avatarManagement.customColors.GetCurrentColor(avatarManagement.currentType, itemName);
                    avatarManagement.currentUser.customization.shoes = itemName;
                }

                break;
            case CustomItem.Type.BEARD:
                SetInactive(beards);

                // SetActive indexes the array directly, so beards and glasses are skipped when
                // empty. In that case the saved name and colour stay unchanged.
                if(beards.Length > 0)
                {
                    SetActive(beards, itemName);

                    if(itemName != avatarManagement.currentUser.customization.beard)
                    {
                        avatarManagement.currentUser.customization.beardColor = avatarManagement.customColors.GetCurrentColor(avatarManagement.currentType, itemName);
                        avatarManagement.currentUser.customization.beard = itemName;
                    }
                }
                break;
            case CustomItem.Type.GLASSES:
                SetInactive(glasses);

                if(glasses.Length > 0)
                {
                    SetActive(glasses, itemName);

                    if(itemName != avatarManagement.currentUser.customization.glasses)
                    {
                        avatarManagement.currentUser.customization.glassesColor = avatarManagement.customColors.GetCurrentColor(avatarManagement.currentType, itemName);
                        avatarManagement.currentUser.customization.glasses = itemName;
                    }
                }

                break;
        }

        if(avatarManagement.customColors != null && type != CustomItem.Type.FACE) //Added Face so that the Skin Colors are only displayed when the user selects the Body in the customization menu
        {
            avatarManagement.customColors.DisplayColors(itemName);
        }
        else if(avatarManagement.customColors != null && type == CustomItem.Type.FACE)
        {
            avatarManagement.customColors.DisplaySkinColors(avatarManagement.currentUser.customization.gender);
        }

        // Only tops and pants change which body skin is covered, so only they trigger a texture
        // change.
        if(type == CustomItem.Type.PANTS || type == CustomItem.Type.TOP)
        {
            ChooseBodyTexture();
        }

        // The highlight runs on every selection, including the nested top swap triggered from the
        // pants case.
        SetAsSelected(type, itemName);

    }
    /// <summary>
    /// Routes a category to its icon array. A category whose icon array is still null, for example
    /// before GenerateLists, is skipped.
    /// </summary>
    void SetAsSelected(CustomItem.Type type, string itemName)
    {
        switch(type)
        {
            case CustomItem.Type.FACE:
                if(faceIcons != null)
                {
                    SetAsSelected(itemName, faceIcons);
                }
                break;
            case CustomItem.Type.HAIRS:
                if(haircutIcons != null)
                {
                    SetAsSelected(itemName, haircutIcons);
                }
                break;
            case CustomItem.Type.EYE:
                if(eyeIcons != null)
                {
                    SetAsSelected(itemName, eyeIcons);
                }
                break;
            case CustomItem.Type.NOSE:
                if(noseIcons != null)
                {
                    SetAsSelected(itemName, noseIcons);
                }
                break;
            case CustomItem.Type.LIPS:
                if(lipsIcons != null)
                {
                    SetAsSelected(itemName, lipsIcons);
                }
                break;
            case CustomItem.Type.TOP:
                if(topIcons != null)
                {
                    SetAsSelected(itemName, topIcons);
                }
                break;
            case CustomItem.Type.PANTS:
                if(pantIcons != null)
                {
                    SetAsSelected(itemName, pantIcons);
                }
                break;
            case CustomItem.Type.SHOES:
                if(shoeIcons != null)
                {
                    SetAsSelected(itemName, shoeIcons);
                }
                break;
            case CustomItem.Type.BEARD:
                if(beardIcons != null)
                {
                    SetAsSelected(itemName, beardIcons);
                }
                break;
            case CustomItem.Type.GLASSES:
                if(glasseIcons != null)
                {
                    SetAsSelected(itemName, glasseIcons);
                }
                break;
        }
    }
    void SetAsSelected(string itemName, CustomItem[] itemArray)
    {
        // Switches on the marker of every icon with a matching name and switches off the rest.
        // Null slots are ignored. Switching off only happens when a marker is active, which avoids
        // redundant SetActive calls.
        for(int i = 0; i < itemArray.Length; i++)
        {
            if(itemArray[i] != null)
            {
                if(itemArray[i].itemName == itemName)
                {
                    itemArray[i].selected.SetActive(true);
                }
                else if(itemArray[i].selected.activeSelf)
                {
                    itemArray[i].selected.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// The cover type is derived from the saved top and pants names, not from which GameObjects are
    /// active. That is why SetItem stores the names before calling this.
    /// </summary>
    void ChooseBodyTexture()
    {
        Cloth top = Cloth.GetInArray(tops, avatarManagement.currentUser.customization.top);
        Cloth pant = Cloth.GetInArray(pants, avatarManagement.currentUser.customization.pants);

        Cloth.CoverType coverType = Cloth.CoverTypeOf(top, pant);

        // The texture goes on the material for lastType, which is the one ChangeSkinMaterial last
        // put on skinRenderer. It is not chosen by avatarManagement.currentType.
        if(lastType == CustomColors.UserType.ME)
        {
            skinMaterial.mainTexture = bodyTextures[coverType];
        }
        else if(lastType == CustomColors.UserType.OTHER)
        {
            otherSkinMaterial.mainTexture = bodyTextures[coverType];
        }
        else
        {
            strangerSkinMaterial.mainTexture = bodyTextures[coverType];
        }
    }

    /// <summary>
    /// Switches off every active item in the array. Entries whose GameObject is missing or already
    /// destroyed are skipped.
    /// </summary>
    void SetInactive(Cloth[] gos)
    {
        for(int i = 0; i < gos.Length; i++)
        {
            if(gos[i].gameobject != null && gos[i].gameobject.activeSelf)
            {
                gos[i].gameobject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Activates the single item GetIndex picks. Together with a prior SetInactive, this leaves one
    /// visible item.
    /// </summary>
    void SetActive(Cloth[] list, string itemName)
    {
        int index = GetIndex(list, itemName);
        if(list[index].gameobject != null && !list[index].gameobject.activeSelf)
        {
            list[index].gameobject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the index of the last entry whose name matches, or 0 when none matches. For example,
    /// names [A, B, A] with "A" give 2, and "Z" gives 0, which makes callers act on the first
    /// entry.
    /// </summary>
    int GetIndex(Cloth[] list, string itemName)
    {
        int index = 0;
        for(int i = 0; i < list.Length; i++)
        {
            if(list[i].name == itemName)
            {
                index = i;
            }
        }
        return index;
    }

    /// <summary>
    /// Changes the skinMaterial color to the specified one
    /// </summary>
    public void ChangeSkinColor(Color color)
    {
        if(!init)
            Init();
        // The colour goes on the material for avatarManagement.currentType. ChooseBodyTexture, by
        // contrast, uses lastType.
        switch(avatarManagement.currentType)
        {
            case CustomColors.UserType.ME:
                skinMaterial.color = color;
                break;
            case CustomColors.UserType.STRANGER:
                strangerSkinMaterial.color = color;
                break;
            case CustomColors.UserType.OTHER:
                otherSkinMaterial.color = color;
                break;
        }
    }

    /// <summary>
    /// Select the correct skinMaterial for the Cultural Identity
    /// </summary>
    public void ChangeSkinMaterial(CustomColors.UserType type)
    {
        if(!init)
            Init();
        // Nothing happens if the type is unchanged or no skin renderer was found. In particular,
        // lastType is then not updated.
        if(type != lastType && skinRenderer != null)
        {
            // Unity's sharedMaterials getter returns a copy of the array. The new array is
            // therefore built in full and assigned back at the end, which is what applies the
            // change.
            Material[] materials = new Material[skinRenderer.sharedMaterials.Length];
            Material ourSkinMaterial = skinMaterial;
            // Finds the material that was put in place for the previous type. Only slots holding
            // exactly that material are replaced.
            switch(lastType)
            {
                case CustomColors.UserType.ME:
                    ourSkinMaterial = skinMaterial;
                    break;
                case CustomColors.UserType.STRANGER:
                    ourSkinMaterial = strangerSkinMaterial;
                    break;
                case CustomColors.UserType.OTHER:
                    ourSkinMaterial = otherSkinMaterial;
                    break;
            }
            // For example, a renderer with [skinMaterial, hairMat], lastType ME and type OTHER
            // becomes [otherSkinMaterial, hairMat]. Every other slot is copied through unchanged.
            switch(type)
            {
                case CustomColors.UserType.ME:
                    for(int i = 0; i < skinRenderer.sharedMaterials.Length; i++)
                    {
                        if(skinRenderer.sharedMaterials[i] == ourSkinMaterial)
                        {
                            materials[i] = skinMaterial;
                        }
                        else
                        {
                            materials[i] = skinRenderer.sharedMaterials[i];
                        }
                    }
                    break;
                case CustomColors.UserType.STRANGER:
                    for(int i = 0; i < skinRenderer.sharedMaterials.Length; i++)
                    {
                        if(skinRenderer.sharedMaterials[i] == ourSkinMaterial)
                        {
                            materials[i] = strangerSkinMaterial;
                        }
                        else
                        {
                            materials[i] = skinRenderer.sharedMaterials[i];
                        }
                    }
                    break;
                case CustomColors.UserType.OTHER:
                    for(int i = 0; i < skinRenderer.sharedMaterials.Length; i++)
                    {
                        if(skinRenderer.sharedMaterials[i] == ourSkinMaterial)
                        {
                            materials[i] = otherSkinMaterial;
                        }
                        else
                        {
                            materials[i] = skinRenderer.sharedMaterials[i];
                        }
                    }
                    break;
            }
            skinRenderer.sharedMaterials = materials;
            lastType = type;
        }
    }

    /// <summary>
    /// Returns the first active pants name, or an empty string when none are worn. SetItem treats
    /// empty as "no pants on".
    /// </summary>
    string GetCurrentPants()
    {
        for(int i = 0; i < pants.Length; i++)
        {
            if(pants[i].gameobject != null && pants[i].gameobject.activeSelf)
            {
                return pants[i].name;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the first active top name, or an empty string when none is active. SetItem uses this
    /// to decide whether to record lastTop.
    /// </summary>
    string GetCurrentTop()
    {
        for(int i = 0; i < tops.Length; i++)
        {
            if(tops[i].gameobject != null && tops[i].gameobject.activeSelf)
            {
                return tops[i].name;
            }
        }
        return string.Empty;
    }

    //Used to destroy useless Clothes while in Play Mode
    public void DestroyUselessGOs()
    {
        // Uses the deferred Destroy, so removal happens at the end of the frame. Afterwards the
        // references in the Cloth entries compare equal to null, which the null checks in
        // SetInactive, SetActive, GetCurrentPants and GetCurrentTop account for.
        for(int i = 0; i < faces.Length; i++)
        {
            if(faces[i].gameobject != null && !faces[i].gameobject.activeSelf)
                Destroy(faces[i].gameobject);
        }

        for(int i = 0; i < haircuts.Length; i++)
        {
            if(haircuts[i].gameobject != null && !haircuts[i].gameobject.activeSelf)
                Destroy(haircuts[i].gameobject);
        }

        for(int i = 0; i < eyes.Length; i++)
        {
            if(eyes[i].gameobject != null && !eyes[i].gameobject.activeSelf)
                Destroy(eyes[i].gameobject);
        }

        for(int i = 0; i < noses.Length; i++)
        {
            if(noses[i].gameobject != null && !noses[i].gameobject.activeSelf)
                Destroy(noses[i].gameobject);
        }

        for(int i = 0; i < lips.Length; i++)
        {
            if(lips[i].gameobject != null && !lips[i].gameobject.activeSelf)
                Destroy(lips[i].gameobject);
        }

        for(int i = 0; i < tops.Length; i++)
        {
            if(tops[i].gameobject != null && !tops[i].gameobject.activeSelf)
                Destroy(tops[i].gameobject);
        }

        for(int i = 0; i < pants.Length; i++)
        {
            if(pants[i].gameobject != null && !pants[i].gameobject.activeSelf)
                Destroy(pants[i].gameobject);
        }

        for(int i = 0; i < shoes.Length; i++)
        {
            if(shoes[i].gameobject != null && !shoes[i].gameobject.activeSelf)
                Destroy(shoes[i].gameobject);
        }

        for(int i = 0; i < beards.Length; i++)
        {
            if(beards[i].gameobject != null && !beards[i].gameobject.activeSelf)
                Destroy(beards[i].gameobject);
        }

        for(int i = 0; i < glasses.Length; i++)
        {
            if(glasses[i].gameobject != null && !glasses[i].gameobject.activeSelf)
                Destroy(glasses[i].gameobject);
        }
    }

    //Destruction useless objects on Build
    public void DestroyImmediateClothes()
    {
        // Unlike DestroyUselessGOs, this destroys every Cloth GameObject in each category at once,
        // active or not. Categories whose array is null are skipped.
        if(faces != null)
        {
            for(int i = 0; i < faces.Length; i++)
            {
                DestroyImmediate(faces[i].gameobject);
            }
        }

        if(haircuts != null)
        {
            for(int i = 0; i < haircuts.Length; i++)
            {
                DestroyImmediate(haircuts[i].gameobject);
            }
        }

        if(eyes != null)
        {
            for(int i = 0; i < eyes.Length; i++)
            {
                DestroyImmediate(eyes[i].gameobject);
            }
        }

        if(noses != null)
        {
            for(int i = 0; i < noses.Length; i++)
            {
                DestroyImmediate(noses[i].gameobject);
            }
        }

        if(lips != null)
        {
            for(int i = 0; i < lips.Length; i++)
            {
                DestroyImmediate(lips[i].gameobject);
            }
        }

        if(tops != null)
        {
            for(int i = 0; i < tops.Length; i++)
            {
                DestroyImmediate(tops[i].gameobject);
            }
        }

        if(pants != null)
        {
            for(int i = 0; i < pants.Length; i++)
            {
                DestroyImmediate(pants[i].gameobject);
            }
        }

        if(shoes != null)
        {
            for(int i = 0; i < shoes.Length; i++)
            {
                DestroyImmediate(shoes[i].gameobject);
            }
        }

        if(beards != null)
        {
            for(int i = 0; i < beards.Length; i++)
            {
                DestroyImmediate(beards[i].gameobject);
            }
        }

        if(glasses != null)
        {
            for(int i = 0; i < glasses.Length; i++)
            {
                DestroyImmediate(glasses[i].gameobject);
            }
        }

    }
}
