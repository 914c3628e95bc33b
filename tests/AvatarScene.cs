/*
 * Builds in code the avatar prefab that the avatar tests instantiate: an AvatarManagement root
 * linked both ways to a CustomColors child, one CustomizationManager per gender, the shared item
 * icon, the menu objects and the swatch prefab. BuildPrefab creates the ColorsManager child first,
 * because Gender finds the prefab root through the colours object's parent. Gender is called once
 * with the male set and once with the female set. Many fields are filled by name through
 * Engine.SetField, so each string built here (menu + "List", "body_" + cover type, each Arrays
 * entry) must match a field name.
 */
using System;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The avatar prefab "AvatarPrefab": AvatarManagement, ColorsManager, the male and female parents, menus.</summary>
public static class AvatarScene
{
	// By CustomItem.Type: Cloth arrays, menus (<menu>List, <menu>Button), items per gender (first worn, + long, ! hides pants).
	static readonly string[] Arrays = { "faces", "haircuts", "eyes", "noses", "lips", "tops", "pants", "shoes", "beards", "glasses" };
	/// <summary>
	/// Menus lines up with Arrays index by index. That same index is cast to CustomItem.Type for
	/// each item's colours, so the order of both arrays must follow that enum.
	/// </summary>
	static readonly string[] Menus = { "face", "haircuts", "eye", "nose", "lips", "top", "pants", "shoes", "beards", "glasses" };
	/// <summary>
	/// Each entry is a space-separated list of item names. The first name is the one worn. A
	/// trailing '+' sets isLong and '!' sets hidePants, and both marks are trimmed from the object
	/// name: "MTOverall+!" gives the cloth "MTOverall" with both flags true.
	/// </summary>
	static readonly string[] Male = { "MFDefault", "MHCourt MHLong", "MEDefault", "MNDefault", "MLDefault",
		"MTTshirt MTSweat+ MTOverall+!", "MPPants+ MPShort", "MSVans", "MANothing MABeard", "MGNothing" };
	/// <summary>
	/// The empty beards entry splits, with RemoveEmptyEntries, into an empty Cloth array, so a
	/// female avatar has no beards.
	/// </summary>
	static readonly string[] Female = { "FFDefault", "FHLong FHCourt", "FEDefault", "FNDefault", "FLDefault", "FTTshirt", "FPPants+", "FSVans", "", "FGNothing" };
	/// <summary>
	/// Every item's CustomItemColors gets these two colours. Index 1 is the blue the tests pick by
	/// invoking the second swatch.
	/// </summary>
	public static readonly Color[] Swatches = { new Color(1f, .5f, 0f, 1f), new Color(0f, .25f, .75f, 1f) };

	public static GameObject BuildPrefab()
	{
		GameObject prefab = Engine.Prefab("AvatarPrefab");
		AvatarManagement am = prefab.AddComponent<AvatarManagement>();
		CustomColors colors = Child(prefab, "ColorsManager").AddComponent<CustomColors>();
		colors.avatarManagement = am;
		am.customColors = colors;
		// One icon prefab serves every menu. Its button's click calls the item's Select, so
		// invoking onClick in a test takes the same path as a tap.
		GameObject icon = Engine.Prefab("CustomItem");
		CustomItem item = icon.AddComponent<CustomItem>();
		item.icon = icon.AddComponent<Image>();
		item.selected = Child(icon, "Selected");
		icon.AddComponent<Button>().onClick.AddListener(item.Select);
		am.maleParent = Gender(colors, "Male", Male, icon);
		am.femaleParent = Gender(colors, "Female", Female, icon);
		// Only the male parent starts active, and customizationManager starts on it.
		am.femaleParent.SetActive(false);
		am.customizationManager = am.maleParent.GetComponent<CustomizationManager>();
		foreach (string menu in Menus)
		{
			Engine.SetField(am, menu + "List", Child(prefab, menu + "List"));
			Engine.SetField(am, menu + "Button", Child(prefab, menu + "Button"));
		}
		colors.colorList = Child(prefab, "ColorList");
		colors.MSkinColorsParent = Child(prefab, "MSkinColors");
		colors.FSkinColorsParent = Child(prefab, "FSkinColors");
		colors.colorPrefab = Engine.Prefab("Color");
		colors.colorPrefab.AddComponent<Image>();
		colors.colorPrefab.AddComponent<Button>();
		return prefab;
	}

	static GameObject Gender(CustomColors colors, string name, string[] items, GameObject icon)
	{
		GameObject parent = Child(colors.transform.parent.gameObject, name);
		CustomizationManager cm = parent.AddComponent<CustomizationManager>();
		cm.customItemGO = icon;
		cm.skinMaterial = new Material { name = name + "Skin" };
		SkinnedMeshRenderer body = Child(parent, "Body").AddComponent<SkinnedMeshRenderer>();
		body.sharedMaterials = new[] { cm.skinMaterial };
		// Stores one 8x8 texture per cover type in body_<type>, named after the enum value. The
		// tests identify the body texture chosen at run time by that name.
		foreach (Cloth.CoverType t in Enum.GetValues(typeof(Cloth.CoverType)))
			Engine.SetField(cm, "body_" + t, new Texture2D(8, 8) { name = t.ToString() });
		for (int i = 0; i < Arrays.Length; i++)
		{
			string[] names = items[i].Split(' ', StringSplitOptions.RemoveEmptyEntries);
			Cloth[] cloths = new Cloth[names.Length];
			for (int j = 0; j < names.Length; j++)
			{
				string n = names[j].TrimEnd('+', '!');
				GameObject go = Child(parent, n);
				// Only the first item of each category starts worn.
				go.SetActive(j == 0);
				Material mat = new Material { name = n };
				go.AddComponent<MeshRenderer>().sharedMaterial = mat;
				cloths[j] = new Cloth { name = n, gameobject = go, isLong = names[j].Contains('+'), hidePants = names[j].Contains('!') };
				// Each item gets its own "<name>Colors" object under the colours manager, tagged
				// with its category and its index in the cloth array.
				CustomItemColors c = Child(colors.gameObject, n + "Colors").AddComponent<CustomItemColors>();
				c.itemName = n;
				c.associatedMaterial = mat;
				c.colors = Swatches;
				c.type = (CustomItem.Type)i;
				c.itemIndex = j;
				// Only male haircuts get a DriveTransparentMat, bound to the body renderer and the
				// haircut's material.
				if (n.StartsWith("MH"))
				{
					DriveTransparentMat drive = go.AddComponent<DriveTransparentMat>();
					Engine.SetField(drive, "bodySMR", body);
					Engine.SetField(drive, "mat", mat);
					Engine.SetField(drive, "type", DriveTransparentMat.TransparentType.HAIRS);
				}
			}
			Engine.SetField(cm, Arrays[i], cloths);
		}
		return parent;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}
}
