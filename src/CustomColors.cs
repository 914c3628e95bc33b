using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// OnEnable and Init also run in the editor. The static dictionaries can then be filled before play
/// starts.
/// </summary>
[ExecuteInEditMode]
public class CustomColors : MonoBehaviour {

	/// <summary>
	/// Chooses which material dictionary a colour change or lookup uses. It is also compared with
	/// avatarManagement.currentType to decide whether to save.
	/// </summary>
	public enum UserType
	{
		ME = 0,
		STRANGER = 1,
		OTHER = 2
	};

	/// <summary>
	/// Points at the most recently enabled instance.
	/// </summary>
	public static CustomColors instance;

	/// <summary>
	/// Shared by all instances and keyed by item name. This holds the source materials used for the
	/// local player.
	/// </summary>
	public static Dictionary<string, Material> materials;
	/// <summary>
	/// Per-item copies for STRANGER, so their colours are independent of ME.
	/// </summary>
	public static Dictionary<string, Material> strangerMaterials;
	public static Dictionary<string, Material> otherMaterials;

	public GameObject colorList;
	public GameObject MSkinColorsParent;
	public GameObject FSkinColorsParent;
	public GameObject colorPrefab;
	public AvatarManagement avatarManagement;

	private int currentHairNb;
	private int currentEyeNb;
	private int currentLipsNb;
	private int currentTopNb;
	private int currentPantsNb;
	private int currentShoesNb;
	private int currentBeardsNb;
	private int currentGlassesNb;

	/// <summary>
	/// Maps item name to its entry GameObject under this transform. It is only meaningful during
	/// RefreshCurrentGenderColors.
	/// </summary>
	private Dictionary<string, GameObject> alreadyCreated = new Dictionary<string, GameObject>();

	/// <summary>
	/// The static dictionaries are built once, when the first instance is enabled. Later instances
	/// just become the static instance and reuse them.
	/// </summary>
	void OnEnable()
	{
		instance = this;
		// strangerMaterials being null is the sign that Init has not run yet.
		if (strangerMaterials == null)
		{
			Init ();
		}
	}

	/// <summary>
	/// Replaces all three dictionaries. Only children with both CustomItemColors and an associated
	/// material get entries, keyed by itemName.
	/// </summary>
	public void Init()
	{
		materials = new Dictionary<string, Material> ();
		strangerMaterials = new Dictionary<string, Material> ();
		otherMaterials = new Dictionary<string, Material> ();
		for (int i = 0; i < this.transform.childCount; i++) 
		{
			CustomItemColors c = this.transform.GetChild (i).GetComponent<CustomItemColors> ();
			if (c != null && c.associatedMaterial != null) 
			{
				// The lookup is by copy name, not item name. Items sharing one source material
				// therefore share one copy, e.g. two items on "Mat" both map to "STRANGERMat".
				Material newMat = AlreadyCreated ("STRANGER" + c.associatedMaterial.name, strangerMaterials);
				Material otherMat = AlreadyCreated ("OTHER" + c.associatedMaterial.name, otherMaterials);
				if (newMat == null) 
				{
					// STRANGER and OTHER get their own copies so their colours never touch the
					// local player's.
					newMat = Instantiate (c.associatedMaterial);
					newMat.name = "STRANGER" + c.associatedMaterial.name;
				}
				if (otherMat == null) 
				{
					otherMat = Instantiate (c.associatedMaterial);
					otherMat.name = "OTHER" + c.associatedMaterial.name;
				}
						
				// Add throws on a repeated itemName, so item names must be unique among the
				// children.
				strangerMaterials.Add (c.itemName, newMat);
				otherMaterials.Add (c.itemName, otherMat);
				// ME uses the source material itself, so recolouring it changes every renderer
				// that shares it.
				materials.Add (c.itemName, c.associatedMaterial);
			}
		}
	}

	/// <summary>
	/// Linear scan by material name rather than key. It returns the first match, or null when none
	/// matches.
	/// </summary>
	Material AlreadyCreated(string matName, Dictionary<string, Material> dic)
	{
		foreach (KeyValuePair<string, Material> a in dic)
		{
			if (a.Value.name == matName)
			{
				return a.Value;
			}
		}
		return null;
	}

	public void DisplayMaleColors()
	{
		// Thin wrapper for UI events that cannot pass an enum argument.
		DisplaySkinColors (AvatarManagement.Gender.MALE);
	}

	public void DisplayFemaleColors()
	{
		DisplaySkinColors (AvatarManagement.Gender.FEMALE);
	}

	/// <summary>
	/// Does nothing unless both skin palettes are assigned. The other swatches are cleared first,
	/// so only one gender's skin palette shows.
	/// </summary>
	public void DisplaySkinColors(AvatarManagement.Gender gender)
	{
		if (MSkinColorsParent != null && FSkinColorsParent != null) 
		{
			HideColors ();
			switch (gender) 
			{
			case AvatarManagement.Gender.MALE:
				MSkinColorsParent.SetActive (true);
				break;
			case AvatarManagement.Gender.FEMALE:
				FSkinColorsParent.SetActive (true);
				break;
			default:break;
			}
		}
	}

	public void DisplayColors(string itemName)
	{
		if (colorList != null) {
			this.HideColors ();
			// Get item
		    CustomItemColors itemColors = null;
			// There is no break, so if several children share the name, the last one is used.
			for (int a = 0; a < this.transform.childCount; a++) 
			{
				if (this.transform.GetChild (a).GetComponent<CustomItemColors> ().itemName == itemName) 
				{
					itemColors = this.transform.GetChild (a).GetComponent<CustomItemColors> ();
				}
			}
			if (itemColors != null) {
				for (int i = 0; i < itemColors.colors.Length; i++) 
				{
					// Every swatch is rebuilt on each call, after HideColors has removed the
					// previous ones.
					GameObject go = (GameObject)Instantiate (colorPrefab);
					go.transform.SetParent (colorList.transform);
					// SetParent keeps world transform by default, so scale and position are reset
					// to sit plainly inside the list.
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = Vector3.zero;
					go.GetComponent<Image> ().color = itemColors.colors [i];
					// Copy into fresh locals so each listener keeps its own values. A lambda
					// reading colors[i] would see the loop variable after the loop ends, with i
					// equal to colors.Length.
					string tmpName = itemColors.itemName;
					Color tmpColor = itemColors.colors [i];
					CustomItem.Type tmpType = itemColors.type;
					go.GetComponent<Button> ().onClick.AddListener (delegate{
						// Swatches always recolour the local player's materials.
						ChangeColor(CustomColors.UserType.ME, tmpType, tmpName, tmpColor);
					});
				}
			}
		}
	}

	public void HideColors()
	{
		// The skin palettes may be left unassigned, as DisplaySkinColors allows.
		if (colorList != null) 
		{
			if (MSkinColorsParent != null)
				MSkinColorsParent.SetActive (false);
			if (FSkinColorsParent != null)
				FSkinColorsParent.SetActive (false);
			int childCount = colorList.transform.childCount;
			for (int i = 0; i < childCount; i++) {
				// Always takes child 0 with the count read beforehand: DestroyImmediate removes
				// each child at once, so the next one moves to index 0. A deferred Destroy would
				// hit the same child on every pass.
				DestroyImmediate (colorList.transform.GetChild (0).gameObject);
			}
		}
	}

	/// <summary>
	/// Builds entries for both genders by switching the avatar to each one and reading its item
	/// arrays after the switch. The male parent is activated again at the end.
	/// </summary>
	public void RefreshColors()
	{
		// Male
		avatarManagement.SetAsMale ();
		avatarManagement.customizationManager.UpdateNames ();
		RefreshCurrentGenderColors ();
		// Female
		avatarManagement.SetAsFemale ();
		avatarManagement.customizationManager.UpdateNames ();
		RefreshCurrentGenderColors ();
		// Reset to male
		avatarManagement.maleParent.SetActive (true);
	}

	void RefreshCurrentGenderColors()
	{
		// Rebuilt from the current children, so entries made for the other gender are reused
		// rather than duplicated when names match.
		alreadyCreated = new Dictionary<string, GameObject> ();

		for (int i = 0; i < this.transform.childCount; i++) 
		{
			// Every child must carry CustomItemColors and a unique itemName, or this line throws.
			alreadyCreated.Add (this.transform.GetChild(i).GetComponent<CustomItemColors>().itemName, this.transform.GetChild(i).gameObject);
		}

		// Get number of items
		currentHairNb = avatarManagement.customizationManager.haircuts.Length;
		currentEyeNb = avatarManagement.customizationManager.eyes.Length;
		currentLipsNb = avatarManagement.customizationManager.lips.Length;
		currentTopNb = avatarManagement.customizationManager.tops.Length;
		currentPantsNb = avatarManagement.customizationManager.pants.Length;
		currentShoesNb = avatarManagement.customizationManager.shoes.Length;
		currentBeardsNb = avatarManagement.customizationManager.beards.Length;
		currentGlassesNb = avatarManagement.customizationManager.glasses.Length;

		// Hairs
		for (int i = 0; i < currentHairNb; i++) 
		{
			// Instantiate an empty gameobject for this item if there's no already created
			
			// Check if there's already an empty gameobject with this name
			if (!alreadyCreated.ContainsKey (avatarManagement.customizationManager.haircuts [i].name)) 
			{
				// If not instantiate an empty gameobject for this item
				GameObject item = new GameObject ();

				// Set ItemColors parent
				item.transform.SetParent (this.transform);

				// Add CustomItemColors to the empty gameobject
				item.AddComponent<CustomItemColors> ();

				// Set item name
				item.GetComponent<CustomItemColors> ().itemName = avatarManagement.customizationManager.haircuts [i].name;

				// Set associated material
				if (avatarManagement.customizationManager.haircuts [i].gameobject.GetComponentInChildren<Renderer> ()) 
				{
					Material[] mats = avatarManagement.customizationManager.haircuts [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.haircuts [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					// Prefers the renderer material named exactly like the item, otherwise the
					// renderer's first material. If several match, the last one wins. Only the
					// first Renderer found under the item is examined.
					foreach (Material mat in mats) 
					{
						if (mat.name == item.GetComponent<CustomItemColors>().itemName) 
						{
							currentMaterial = mat;
						}
					}
					item.GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}

				// Set gameobject name
				item.name = item.GetComponent<CustomItemColors> ().itemName + "Colors";

				// Set item type
				item.GetComponent<CustomItemColors> ().type = CustomItem.Type.HAIRS;

				// Set index
				item.GetComponent<CustomItemColors> ().itemIndex = i;

				// Add to dictionnary
				alreadyCreated.Add (item.GetComponent<CustomItemColors>().itemName, item);
			} 
			else
			{
				// If the object has already been created but has no material
				if (avatarManagement.customizationManager.haircuts [i].gameobject.GetComponentInChildren<Renderer> () && alreadyCreated[ avatarManagement.customizationManager.haircuts [i].name].GetComponent<CustomItemColors>().associatedMaterial == null) 
				{
					Material[] mats = avatarManagement.customizationManager.haircuts [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.haircuts [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == avatarManagement.customizationManager.haircuts [i].name)
						{
							currentMaterial = mat;
						}
					}
					alreadyCreated[ avatarManagement.customizationManager.haircuts [i].name].GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}
			}
		}

		// Eyes
		for (int i = 0; i < currentEyeNb; i++) {
			// Instantiate an empty gameobject for this item if there's no already created

			// Check if there's already an empty gameobject with this name
			if (!alreadyCreated.ContainsKey (avatarManagement.customizationManager.eyes [i].name)) {
				// If not instantiate an empty gameobject for this item
				GameObject item = new GameObject ();

				// Set ItemColors parent
				item.transform.SetParent (this.transform);

				// Add CustomItemColors to the empty gameobject
				item.AddComponent<CustomItemColors> ();

				// Set item name
				item.GetComponent<CustomItemColors> ().itemName = avatarManagement.customizationManager.eyes [i].name;

				// Set associated material
				if (avatarManagement.customizationManager.eyes [i].gameobject.GetComponentInChildren<Renderer> ()) {
					Material[] mats = avatarManagement.customizationManager.eyes [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.eyes [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) {
						if (mat.name == item.GetComponent<CustomItemColors> ().itemName) {
							currentMaterial = mat;
						}
					}
					item.GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}

				// Set gameobject name
				item.name = item.GetComponent<CustomItemColors> ().itemName + "Colors";

				// Set item type
				item.GetComponent<CustomItemColors> ().type = CustomItem.Type.EYE;

				// Set index
				item.GetComponent<CustomItemColors> ().itemIndex = i;

				// Add to dictionnary
				alreadyCreated.Add (item.GetComponent<CustomItemColors> ().itemName, item);
			}
			else
			{
				// If the object has already been created but has no material
				if (avatarManagement.customizationManager.eyes [i].gameobject.GetComponentInChildren<Renderer> () && alreadyCreated[ avatarManagement.customizationManager.eyes [i].name].GetComponent<CustomItemColors>().associatedMaterial == null) 
				{
					Material[] mats = avatarManagement.customizationManager.eyes [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.eyes [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == avatarManagement.customizationManager.eyes [i].name)
						{
							currentMaterial = mat;
						}
					}
					alreadyCreated[ avatarManagement.customizationManager.eyes [i].name].GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}
			}
		}

		// Lips
		for (int i = 0; i < currentLipsNb; i++)
		{
			// Instantiate an empty gameobject for this item if there's no already created

			// Check if there's already an empty gameobject with this name
			if (!alreadyCreated.ContainsKey (avatarManagement.customizationManager.lips [i].name)) 
			{
				// If not instantiate an empty gameobject for this item
				GameObject item = new GameObject ();

				// Set ItemColors parent
				item.transform.SetParent (this.transform);

				// Add CustomItemColors to the empty gameobject
				item.AddComponent<CustomItemColors> ();

				// Set item name
				item.GetComponent<CustomItemColors> ().itemName = avatarManagement.customizationManager.lips [i].name;

				// Set associated material
				if (avatarManagement.customizationManager.lips [i].gameobject.GetComponentInChildren<Renderer> ()) 
				{
					Material[] mats = avatarManagement.customizationManager.lips [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.lips [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == item.GetComponent<CustomItemColors>().itemName) 
						{
							currentMaterial = mat;
						}
					}
					item.GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}

				// Set gameobject name
				item.name = item.GetComponent<CustomItemColors> ().itemName + "Colors";

				// Set item type
				item.GetComponent<CustomItemColors> ().type = CustomItem.Type.LIPS;

				// Set index
				item.GetComponent<CustomItemColors> ().itemIndex = i;

				// Add to dictionnary
				alreadyCreated.Add (item.GetComponent<CustomItemColors>().itemName, item);
			}
			else
			{
				// If the object has already been created but has no material
				if (avatarManagement.customizationManager.lips [i].gameobject.GetComponentInChildren<Renderer> () && alreadyCreated[ avatarManagement.customizationManager.lips [i].name].GetComponent<CustomItemColors>().associatedMaterial == null) 
				{
					Material[] mats = avatarManagement.customizationManager.lips [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.lips [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == avatarManagement.customizationManager.lips [i].name)
						{
							currentMaterial = mat;
						}
					}
					alreadyCreated[ avatarManagement.customizationManager.lips [i].name].GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}
			}
		}

		// Tops
		for (int i = 0; i < currentTopNb; i++)
		{
			// Instantiate an empty gameobject for this item if there's no already created

			// Check if there's already an empty gameobject with this name
			if (!alreadyCreated.ContainsKey (avatarManagement.customizationManager.tops [i].name)) 
			{
				// If not instantiate an empty gameobject for this item
				GameObject item = new GameObject ();

				// Set ItemColors parent
				item.transform.SetParent (this.transform);

				// Add CustomItemColors to the empty gameobject
				item.AddComponent<CustomItemColors> ();

				// Set item name
				item.GetComponent<CustomItemColors> ().itemName = avatarManagement.customizationManager.tops [i].name;

				// Set associated material
				if (avatarManagement.customizationManager.tops [i].gameobject.GetComponentInChildren<Renderer> ()) 
				{
					Material[] mats = avatarManagement.customizationManager.tops [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.tops [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == item.GetComponent<CustomItemColors>().itemName) 
						{
							currentMaterial = mat;
						}
					}
					item.GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}

				// Set gameobject name
				item.name = item.GetComponent<CustomItemColors> ().itemName + "Colors";

				// Set item type
				item.GetComponent<CustomItemColors> ().type = CustomItem.Type.TOP;

				// Set index
				item.GetComponent<CustomItemColors> ().itemIndex = i;

				// Add to dictionnary
				alreadyCreated.Add (item.GetComponent<CustomItemColors>().itemName, item);
			}
			else
			{
				// If the object has already been created but has no material
				if (avatarManagement.customizationManager.tops [i].gameobject.GetComponentInChildren<Renderer> () && alreadyCreated[ avatarManagement.customizationManager.tops [i].name].GetComponent<CustomItemColors>().associatedMaterial == null) 
				{
					Material[] mats = avatarManagement.customizationManager.tops [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.tops [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == avatarManagement.customizationManager.tops [i].name) 
						{
							currentMaterial = mat;
						}
					}
					alreadyCreated[ avatarManagement.customizationManager.tops [i].name].GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}
			}
		}

		// Pants
		for (int i = 0; i < currentPantsNb; i++)
		{
			// Instantiate an empty gameobject for this item if there's no already created

			// Check if there's already an empty gameobject with this name
			if (!alreadyCreated.ContainsKey (avatarManagement.customizationManager.pants [i].name)) 
			{
				// If not instantiate an empty gameobject for this item
				GameObject item = new GameObject ();

				// Set ItemColors parent
				item.transform.SetParent (this.transform);

				// Add CustomItemColors to the empty gameobject
				item.AddComponent<CustomItemColors> ();

				// Set item name
				item.GetComponent<CustomItemColors> ().itemName = avatarManagement.customizationManager.pants [i].name;

				// Set associated material
				if (avatarManagement.customizationManager.pants [i].gameobject.GetComponentInChildren<Renderer> ()) 
				{
					Material[] mats = avatarManagement.customizationManager.pants [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.pants [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == item.GetComponent<CustomItemColors>().itemName) 
						{
							currentMaterial = mat;
						}
					}
					item.GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}

				// Set gameobject name
				item.name = item.GetComponent<CustomItemColors> ().itemName + "Colors";

				// Set item type
				item.GetComponent<CustomItemColors> ().type = CustomItem.Type.PANTS;

				// Set index
				item.GetComponent<CustomItemColors> ().itemIndex = i;

				// Add to dictionnary
				alreadyCreated.Add (item.GetComponent<CustomItemColors>().itemName, item);
			}
			else
			{
				// If the object has already been created but has no material
				if (avatarManagement.customizationManager.pants [i].gameobject.GetComponentInChildren<Renderer> () && alreadyCreated[ avatarManagement.customizationManager.pants [i].name].GetComponent<CustomItemColors>().associatedMaterial == null) 
				{
					Material[] mats = avatarManagement.customizationManager.pants [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.pants [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == avatarManagement.customizationManager.pants [i].name)
						{
							currentMaterial = mat;
						}
					}
					alreadyCreated[ avatarManagement.customizationManager.pants [i].name].GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}
			}
		}

		// Shoes
		for (int i = 0; i < currentShoesNb; i++)
		{
			// Instantiate an empty gameobject for this item if there's no already created

			// Check if there's already an empty gameobject with this name
			if (!alreadyCreated.ContainsKey (avatarManagement.customizationManager.shoes [i].name)) 
			{
				// If not instantiate an empty gameobject for this item
				GameObject item = new GameObject ();

				// Set ItemColors parent
				item.transform.SetParent (this.transform);

				// Add CustomItemColors to the empty gameobject
				item.AddComponent<CustomItemColors> ();

				// Set item name
				item.GetComponent<CustomItemColors> ().itemName = avatarManagement.customizationManager.shoes [i].name;

				// Set associated material
				if (avatarManagement.customizationManager.shoes [i].gameobject.GetComponentInChildren<Renderer> ()) 
				{
					Material[] mats = avatarManagement.customizationManager.shoes [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.shoes [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == item.GetComponent<CustomItemColors>().itemName) 
						{
							currentMaterial = mat;
						}
					}
					item.GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}

				// Set gameobject name
				item.name = item.GetComponent<CustomItemColors> ().itemName + "Colors";

				// Set item type
				item.GetComponent<CustomItemColors> ().type = CustomItem.Type.SHOES;

				// Set index
				item.GetComponent<CustomItemColors> ().itemIndex = i;

				// Add to dictionnary
				alreadyCreated.Add (item.GetComponent<CustomItemColors>().itemName, item);
			}
			else
			{
				// If the object has already been created but has no material
				if (avatarManagement.customizationManager.shoes [i].gameobject.GetComponentInChildren<Renderer> () && alreadyCreated[ avatarManagement.customizationManager.shoes [i].name].GetComponent<CustomItemColors>().associatedMaterial == null) 
				{
					Material[] mats = avatarManagement.customizationManager.shoes [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.shoes [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == avatarManagement.customizationManager.shoes [i].name)
						{
							currentMaterial = mat;
						}
					}
					alreadyCreated[ avatarManagement.customizationManager.shoes [i].name].GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}
			}
		}

		// Beard
		for (int i = 0; i < currentBeardsNb; i++)
		{
			// Instantiate an empty gameobject for this item if there's no already created

			// Check if there's already an empty gameobject with this name
			if (!alreadyCreated.ContainsKey (avatarManagement.customizationManager.beards [i].name)) 
			{
				// If not instantiate an empty gameobject for this item
				GameObject item = new GameObject ();

				// Set ItemColors parent
				item.transform.SetParent (this.transform);

				// Add CustomItemColors to the empty gameobject
				item.AddComponent<CustomItemColors> ();

				// Set item name
				item.GetComponent<CustomItemColors> ().itemName = avatarManagement.customizationManager.beards [i].name;

				// Set associated material
				if (avatarManagement.customizationManager.beards [i].gameobject.GetComponentInChildren<Renderer> ()) 
				{
					Material[] mats = avatarManagement.customizationManager.beards [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.beards [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == item.GetComponent<CustomItemColors>().itemName) 
						{
							currentMaterial = mat;
						}
					}
					item.GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}

				// Set gameobject name
				item.name = item.GetComponent<CustomItemColors> ().itemName + "Colors";

				// Set item type
				item.GetComponent<CustomItemColors> ().type = CustomItem.Type.BEARD;

				// Set index
				item.GetComponent<CustomItemColors> ().itemIndex = i;

				// Add to dictionnary
				alreadyCreated.Add (item.GetComponent<CustomItemColors>().itemName, item);
			}
			else
			{
				// If the object has already been created but has no material
				if (avatarManagement.customizationManager.beards [i].gameobject.GetComponentInChildren<Renderer> () && alreadyCreated[ avatarManagement.customizationManager.beards [i].name].GetComponent<CustomItemColors>().associatedMaterial == null) 
				{
					Material[] mats = avatarManagement.customizationManager.beards [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.beards [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == avatarManagement.customizationManager.beards [i].name)
						{
							currentMaterial = mat;
						}
					}
					alreadyCreated[ avatarManagement.customizationManager.beards [i].name].GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}
			}
		}

		// Glasses
		for (int i = 0; i < currentGlassesNb; i++)
		{
			// Instantiate an empty gameobject for this item if there's no already created

			// Check if there's already an empty gameobject with this name
			if (!alreadyCreated.ContainsKey (avatarManagement.customizationManager.glasses [i].name)) 
			{
				// If not instantiate an empty gameobject for this item
				GameObject item = new GameObject ();

				// Set ItemColors parent
				item.transform.SetParent (this.transform);

				// Add CustomItemColors to the empty gameobject
				item.AddComponent<CustomItemColors> ();

				// Set item name
				item.GetComponent<CustomItemColors> ().itemName = avatarManagement.customizationManager.glasses [i].name;

				// Set associated material
				if (avatarManagement.customizationManager.glasses [i].gameobject.GetComponentInChildren<Renderer> ()) 
				{
					Material[] mats = avatarManagement.customizationManager.glasses [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.glasses [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == item.GetComponent<CustomItemColors>().itemName) 
						{
							currentMaterial = mat;
						}
					}
					item.GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}

				// Set gameobject name
				item.name = item.GetComponent<CustomItemColors> ().itemName + "Colors";

				// Set item type
				item.GetComponent<CustomItemColors> ().type = CustomItem.Type.GLASSES;

				// Set index
				item.GetComponent<CustomItemColors> ().itemIndex = i;

				// Add to dictionnary
				alreadyCreated.Add (item.GetComponent<CustomItemColors>().itemName, item);
			}
			else
			{
				// If the object has already been created but has no material
				if (avatarManagement.customizationManager.glasses [i].gameobject.GetComponentInChildren<Renderer> () && alreadyCreated[ avatarManagement.customizationManager.glasses [i].name].GetComponent<CustomItemColors>().associatedMaterial == null) 
				{
					Material[] mats = avatarManagement.customizationManager.glasses [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterials;
					Material currentMaterial = avatarManagement.customizationManager.glasses [i].gameobject.GetComponentInChildren<Renderer> ().sharedMaterial;
					foreach (Material mat in mats) 
					{
						if (mat.name == avatarManagement.customizationManager.glasses [i].name)
						{
							currentMaterial = mat;
						}
					}
					alreadyCreated[ avatarManagement.customizationManager.glasses [i].name].GetComponent<CustomItemColors> ().associatedMaterial = currentMaterial;
				}
			}
		}

	}

	/// <summary>
	/// Same index-0 pattern as HideColors. It removes every entry under this transform.
	/// </summary>
	void KillChildren()
	{
		int childCount = this.transform.childCount;
		for (int i = 0; i < childCount; i++) {
			DestroyImmediate (this.transform.GetChild (0).gameObject);
		}
	}

	/// <summary>
	/// Looks up the material for the user type and saves the colour to the current user's
	/// customization. It then recolours the material and, for hair, the related entries.
	/// </summary>
	public void ChangeColor(UserType _userType, CustomItem.Type _type, string _itemName, Color _color)
	{
		// Builds the dictionaries on demand in case this runs before any OnEnable.
		if (strangerMaterials == null) 
		{
			Init ();
		}
		// A null or empty item name does nothing at all, including no saving.
		if (!string.IsNullOrEmpty(_itemName)) 
		{
			Material currentMaterial = null;

			switch (_userType) 
			{
			case UserType.ME:				
				if (materials.ContainsKey (_itemName)) 
				{
					currentMaterial = materials [_itemName];
				}
				else 
				{
					currentMaterial = null;
				}
				break;
			case UserType.STRANGER:
				if (strangerMaterials.ContainsKey (_itemName)) 
				{
					currentMaterial = strangerMaterials [_itemName];
				}
				else 
				{
					currentMaterial = null;
				}
				break;
			case UserType.OTHER:
				if (otherMaterials.ContainsKey (_itemName)) 
				{
					currentMaterial = otherMaterials [_itemName];
				}
				else 
				{
					currentMaterial = null;
				}
				break;
			default:break;
			}

			// Save data
			if (_userType == avatarManagement.currentType) 
			{
				switch (_type) 
				{
				case CustomItem.Type.HAIRS:
					// Hair colour is saved as the beard colour as well. A later BEARD change
					// overwrites only the beard.
					avatarManagement.currentUser.customization.hairsColor = _color;
					avatarManagement.currentUser.customization.beardColor = _color;
					break;
				case CustomItem.Type.EYE:
					avatarManagement.currentUser.customization.eyeColor = _color;
					break;
				case CustomItem.Type.LIPS:
					avatarManagement.currentUser.customization.lipsColor = _color;
					break;
				case CustomItem.Type.TOP:
					avatarManagement.currentUser.customization.topColor = _color;
					break;
				case CustomItem.Type.PANTS:
					avatarManagement.currentUser.customization.pantsColor = _color;
					break;
				case CustomItem.Type.SHOES:
					avatarManagement.currentUser.customization.shoesColor = _color;
					break;
				case CustomItem.Type.BEARD:
					avatarManagement.currentUser.customization.beardColor = _color;
					break;
				case CustomItem.Type.GLASSES:
					avatarManagement.currentUser.customization.glassesColor = _color;
					break;
				default:
					break;
				}
			}

			if (currentMaterial != null)
			{
				// Setting color on a material changes every renderer that uses it.
				currentMaterial.color = _color;
				if (_type == CustomItem.Type.HAIRS) 
				{
					switch (_userType) 
					{
					case CustomColors.UserType.ME:
						foreach (KeyValuePair<string, Material> m in materials) 
						{
							// Reads the second character of every key, so each key must be at
							// least two characters long or Substring throws. For example, a key
							// "xH1" gives "H".
							string type = m.Key.Substring (1, 1);
							// Every entry whose key has "H" or "A" at index 1 gets the hair colour
							// too. This runs only when the chosen item's own material was found.
							if (type == "H" || type == "A")
							{
								m.Value.color = _color;
							}
						}
						break;
					case UserType.STRANGER:
						foreach (KeyValuePair<string, Material> m in strangerMaterials) 
						{
							string type = m.Key.Substring (1, 1);
							if (type == "H" || type == "A")
							{
								m.Value.color = _color;
							}
						}
						break;
					case CustomColors.UserType.OTHER:
						foreach (KeyValuePair<string, Material> m in otherMaterials) 
						{
							string type = m.Key.Substring (1, 1);
							if (type == "H" || type == "A")
							{
								m.Value.color = _color;
							}
						}
						break;
					default:break;
						
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns black when the item has no entry. Unlike ChangeColor it does not call Init, so the
	/// dictionaries must already exist. A null name makes ContainsKey throw.
	/// </summary>
	public Color GetCurrentColor(UserType _userType, string _itemName)
	{
		Color res = Color.black;
		switch (_userType) 
		{
		case CustomColors.UserType.ME:				
			if (materials.ContainsKey (_itemName)) 
			{
				res = materials [_itemName].color;
			}
			break;
		case CustomColors.UserType.STRANGER:
			if (strangerMaterials.ContainsKey (_itemName)) 
			{
				res = strangerMaterials [_itemName].color;
			}
			break;
		case CustomColors.UserType.OTHER:
			if (otherMaterials.ContainsKey (_itemName)) 
			{
				res = otherMaterials [_itemName].color;
			}
			break;
		}
		return res;
	}

	/// <summary>
	/// "#.00" keeps two decimals but drops a leading zero. For example, (1, 0.5, 0, 1) gives
	/// "1.00,.50,.00,1.00".
	/// </summary>
	public static string ColorToString(Color _color)
	{
		string res = string.Empty;
		res = _color.r.ToString ("#.00") + "," + _color.g.ToString ("#.00") + "," + _color.b.ToString ("#.00") + "," + _color.a.ToString ("#.00");
		return res;
	}

	/// <summary>
	/// Sorts children by GameObject name using string comparison, so "Item10Colors" comes before
	/// "Item2Colors". The new sibling order is the order in which Init and DisplayColors visit the
	/// children.
	/// </summary>
	public void SortChildren()
	{
		List<Transform> childList = new List<Transform>();
		
		for (int i = 0; i < this.transform.childCount; i++){
			childList.Add(this.transform.GetChild(i));
		}
		
		// OrderBy is stable, so children with equal names keep their current relative order.
		childList = childList.OrderBy(child => child.gameObject.name).ToList();

		for (int i = 0; i < childList.Count; i++){
			// Assigning indices in ascending order leaves the hierarchy exactly in list order.
			childList[i].SetSiblingIndex(i);
		}
	}
}
