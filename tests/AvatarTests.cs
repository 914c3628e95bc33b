/*
 * Exercises the avatar customization flow against the prefab from AvatarScene and the backend
 * reached through Http: opening the screen, tapping items and swatches, saving online and offline,
 * showing a friend's avatar, the editor tool that builds colour data, and the customization string
 * format. Each test starts from World.Fresh. Open loads the Avatar scene, sets the user and
 * customization, adds the services and instantiates the prefab. Row reads or writes a
 * Customization table row directly, so a test can seed the backend or check what was saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AvatarTests
{
	/// <summary>
	/// The user's id also names the saved picture, the "&lt;id&gt;Customization" preference and the
	/// "&lt;id&gt;," entry of the offline save queue.
	/// </summary>
	const string Id = "100000";
	// Gender, skin, hairs, beard, top, pants, shoes and their colours; the rest default.
	const string Me = "M;1.00,.75,.50,1.00;MHCourt;.50,.25,.00,1.00;MABeard;.25,.25,.25,1.00;MTTshirt;1.00,.00,.00,1.00;MPPants;.00,.00,1.00,1.00;MSVans;.00,.00,.00,1.00;";
	/// <summary>
	/// Skin and Hair are the skin and hair colours written in Me. Blue is the second swatch.
	/// </summary>
	static readonly Color Blue = AvatarScene.Swatches[1], Skin = new Color(1f, .75f, .5f, 1f), Hair = new Color(.5f, .25f, 0f, 1f);

	static AvatarManagement Open(string customization)
	{
		// One frame after the load request, so the scene is active before the user and the prefab
		// are set up.
		SceneManager.LoadSceneAsync("Avatar");
		Engine.Frame();
		Temp.me.id = Id;
		Temp.me.customization.LoadFromString(customization);
		Services();
		AvatarManagement am = Object.Instantiate(AvatarScene.BuildPrefab()).GetComponent<AvatarManagement>();
		// Two frames let the new components start and fill their menus before any assert.
		Engine.RunFrames(2);
		return am;
	}

	/// <summary>
	/// The table service is added before the updater, whose Init is called directly.
	/// </summary>
	static CustomizationUpdater Services()
	{
		World.Add<AzureService>("AzureService");
		CustomizationUpdater updater = World.Add<CustomizationUpdater>("Updater");
		updater.Init();
		return updater;
	}

	/// <summary>
	/// Picks the first CustomItem under the list with that itemName and invokes its button's
	/// onClick.
	/// </summary>
	static void Tap(GameObject list, string item) =>
		list.GetComponentsInChildren<CustomItem>().First(i => i.itemName == item).GetComponent<Button>().onClick.Invoke();

	/// <summary>
	/// Names of the cloths whose objects are active, e.g. "MTTshirt" when only the T-shirt is worn.
	/// </summary>
	static string Worn(Cloth[] cloths) => string.Join(",", cloths.Where(c => c.gameobject.activeSelf).Select(c => c.name));

	static string Selected(GameObject list) =>
		string.Join(",", list.GetComponentsInChildren<CustomItem>().Where(i => i.selected.activeSelf).Select(i => i.itemName));

	/// <summary>
	/// Defaults to a GET of the current user's row; method "POST" with id "" creates a row. The
	/// body is returned for any status below 300. This includes 0 for a transport failure, whose
	/// body is empty. Otherwise the result is null.
	/// </summary>
	static string Row(string method = "GET", string id = "/" + Id, string json = null)
	{
		Http.Response r = Http.Send(method, "http://backend.example/tables/Customization" + id, json == null ? null : Encoding.UTF8.GetBytes(json));
		return r.Status < 300 ? r.Text : null;
	}

	[Fact]
	public void OpeningTheScreenShowsMyCustomizationAndBuildsTheMenus()
	{
		World.Fresh();
		// Replacing every 'M' gives the female string with F-prefixed item names. The female
		// beards array is empty, so the beards button is expected hidden.
		AvatarManagement am = Open(Me.Replace('M', 'F'));
		CustomizationManager cm = am.customizationManager;
		Assert.True(am.femaleParent.activeSelf && !am.maleParent.activeSelf);
		Assert.Equal("FHCourt", Worn(cm.haircuts));
		Assert.Equal((Hair, Skin), (CustomColors.materials["FHCourt"].color, cm.skinMaterial.color));
		Assert.Equal(2, am.haircutsList.transform.childCount);
		Assert.Equal("FHCourt", Selected(am.haircutsList));
		Assert.False(am.beardsButton.activeSelf);
	}

	[Fact]
	public void TappingItemsDressesOneItemPerCategoryWithTheTopAndPantsRules()
	{
		World.Fresh();
		AvatarManagement am = Open(Me);
		CustomizationManager cm = am.customizationManager;
		AvatarCustomization c = Temp.me.customization;
		Tap(am.haircutsList, "MHLong");
		Assert.Equal("MHLong;MHLong", Worn(cm.haircuts) + ";" + Selected(am.haircutsList));

		// The overall is long and hides pants, so no pants are worn and the top colour resets to
		// white. The body texture name follows top and pants length: LT_LP here, ST_SP once the
		// shorts bring back the T-shirt, and LT_SP with the sweat over the shorts.
		Tap(am.topList, "MTOverall");
		Assert.Equal("MTOverall;", Worn(cm.tops) + ";" + Worn(cm.pants));
		Assert.Equal(("MTOverall", Color.white), (c.top, c.topColor));
		Assert.Equal("LT_LP", cm.skinMaterial.mainTexture.name);
		Tap(am.pantsList, "MPShort");
		Assert.Equal("MTTshirt;MPShort;MTTshirt", Worn(cm.tops) + ";" + Worn(cm.pants) + ";" + c.top);
		Assert.Equal("ST_SP", cm.skinMaterial.mainTexture.name);
		Tap(am.topList, "MTSweat");
		Assert.Equal("LT_SP", cm.skinMaterial.mainTexture.name);
		// Going back from the overall to a T-shirt restores the shorts worn before it.
		Tap(am.topList, "MTOverall");
		Tap(am.topList, "MTTshirt");
		Assert.Equal("MPShort;MTTshirt", Worn(cm.pants) + ";" + Selected(am.topList));
	}

	[Fact]
	public void SwatchesRecolourMyMaterialsAndRecordTheColourSkinAndGender()
	{
		World.Fresh();
		AvatarManagement am = Open(Me);
		CustomColors colors = am.customColors;
		AvatarCustomization c = Temp.me.customization;
		Tap(am.haircutsList, "MHCourt");
		Assert.Equal(2, colors.colorList.transform.childCount);
		// Invoking the second swatch while the haircut is selected recolours the hair and beard
		// materials. It also records both colours, and leaves the material used for other users'
		// avatars unchanged.
		colors.colorList.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
		Assert.Equal((Blue, Blue), (CustomColors.materials["MHCourt"].color, CustomColors.materials["MABeard"].color));
		Assert.Equal((Blue, Blue), (c.hairsColor, c.beardColor));
		Assert.NotEqual(Blue, CustomColors.otherMaterials["MHCourt"].color);

		// The face has no swatches, so the list empties and the male skin palette shows instead.
		Tap(am.faceList, "MFDefault");
		Assert.Equal(0, colors.colorList.transform.childCount);
		Assert.True(colors.MSkinColorsParent.activeSelf);
		am.customizationManager.ChangeSkinColor(Blue);
		Assert.Equal(Blue, am.customizationManager.skinMaterial.color);
		// Without skin palettes the swatches are still rebuilt.
		colors.MSkinColorsParent = colors.FSkinColorsParent = null;
		Tap(am.haircutsList, "MHLong");
		Assert.Equal(2, colors.colorList.transform.childCount);

		am.SetAsFemale();
		Assert.Equal(AvatarManagement.Gender.FEMALE, c.gender);
		Assert.False(am.maleParent.activeSelf);
	}

	[Fact]
	public void SavingOnlineUploadsThePictureAndReplacesTheRow()
	{
		World.Fresh();
		AvatarManagement am = Open(Me);
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, Id + ".jpg"), new Texture2D(8, 8).EncodeToJPG());
		// The seeded "old" field lets the test check that saving replaces the whole row instead of
		// merging into it.
		Row("POST", "", "{\"id\":\"" + Id + "\",\"old\":1}");
		Tap(am.haircutsList, "MHLong");
		am.customizationManager.ChangeSkinColor(Blue);
		am.Save();
		// The save is asynchronous, so the test waits until the local customization cache is
		// written.
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetString(Id + "Customization") != ""));
		string row = Row();
		Assert.Contains("\"hairs\":\"MHLong\"", row);
		Assert.Contains("\"skinColor\":\".00,.25,.75,1.00\"", row);
		// The row's update date must start with today's date.
		Assert.Contains("\"" + System.DateTime.Now.ToString("yyyy-MM-dd "), row);
		Assert.DoesNotContain("old", row);
		Assert.Equal(Temp.me.customization.ToFriendlyString(), PlayerPrefs.GetString(Id + "Customization"));
		// The picture written before saving must now be retrievable from blob storage under the
		// user's id.
		Assert.Equal(200, Http.Send("GET", "https://storage.example/pps/" + Id).Status);
	}

	/// <summary>
	/// An unreachable backend port makes the connection component report offline. Saving then
	/// queues the id as "100000," in UsersToSave instead of sending it.
	/// </summary>
	static void SaveOffline(AvatarManagement am, string hairs)
	{
		Settings.BackendUrl = "http://127.0.0.1:1";
		Assert.True(Engine.RunUntil(() => !InternetConnection.wasConnected));
		Tap(am.haircutsList, hairs);
		am.Save();
		Assert.Equal(Id + ",", PlayerPrefs.GetString("UsersToSave"));
	}

	/// <summary>
	/// Simulates a new start: the world restarts and the user's customization is reloaded from
	/// preferences. Null keeps the current backend.
	/// </summary>
	static CustomizationUpdater Reopen(string backend)
	{
		World.Restart();
		Settings.BackendUrl = backend ?? Settings.BackendUrl;
		Temp.me.id = Id;
		Temp.me.LoadCustomizationFromPlayerPrefs();
		return Services();
	}

	[Fact]
	public void SavingOfflineWaitsForTheConnectionOrTheNextStart()
	{
		World.Fresh();
		AvatarManagement am = Open(Me);
		World.Add<InternetConnection>("Connection");
		string url = Settings.BackendUrl;
		SaveOffline(am, "MHLong");
		// Restoring the backend lets the connection return, and the queued save is flushed.
		Settings.BackendUrl = url;
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetString("UsersToSave") == ""));
		Assert.Contains("MHLong", Row());

		SaveOffline(am, "MHCourt");
		// A start whose save fails keeps the queue for the next start.
		CustomizationUpdater updater = Reopen("http://127.0.0.1:1");
		// Waits for the failed save to finish before checking that the queue is kept.
		Assert.True(Engine.RunUntil(() => !updater.isSaving[Id]));
		Assert.Equal(Id + ",", PlayerPrefs.GetString("UsersToSave"));
		Reopen(null);
		Assert.True(Engine.RunUntil(() => PlayerPrefs.GetString("UsersToSave") == ""));
		Assert.Contains("MHCourt", Row());
	}

	[Fact]
	public void AFriendsAvatarShowsTheirCustomizationOnTheirOwnMaterials()
	{
		World.Fresh();
		Temp.me.id = Id;
		Temp.me.customization.LoadFromString(Me);
		CustomizationUpdater updater = Services();
		Friends.friends = new List<UserData>();
		Friends.AddFriend("7", "Bob");
		UserData bob = Friends.GetFriend("7");
		// His cache from an earlier start, and his row of the same date.
		PlayerPrefs.SetString("7customizationUpdateDate", "2020-01-01 10:00:00");
		// The cached string differs from Me in skin (.25 red) and in haircut and hair colour
		// (MHLong, .75 red).
		PlayerPrefs.SetString("7Customization", Me.Replace("M;1.00", "M;.25").Replace("MHCourt;.50", "MHLong;.75"));
		// The row has the same date as the cache but a different haircut and skin. The asserts
		// below expect the cached values, so an equal date is expected not to download the row.
		Row("POST", "", "{\"id\":\"7\",\"updateDate\":\"2020-01-01 10:00:00\",\"hairs\":\"MHCourt\",\"skinColor\":\".25,.25,.25,1.00\"}");
		updater.StartUpdateCustomization(bob);
		Assert.True(Engine.RunUntil(() => !updater.isUpdating["7"]));

		GameObject prefab = AvatarScene.BuildPrefab();
		AvatarManagement mine = Object.Instantiate(prefab).GetComponent<AvatarManagement>();
		AvatarManagement his = Object.Instantiate(prefab).GetComponent<AvatarManagement>();
		mine.SetUser(Temp.me);
		his.SetUser(bob);
		CustomizationManager cm = his.customizationManager;
		SkinnedMeshRenderer body = cm.GetComponentInChildren<SkinnedMeshRenderer>();
		// The friend's body must use the materials for other users' avatars, so setting his avatar
		// leaves the current user's materials as they were.
		Assert.Equal(new[] { cm.otherSkinMaterial, CustomColors.otherMaterials["MHLong"] }, body.sharedMaterials);
		Assert.Equal((new Color(.25f, .75f, .5f, 1f), new Color(.75f, .25f, 0f, 1f)), (cm.otherSkinMaterial.color, CustomColors.otherMaterials["MHLong"].color));
		Assert.Equal((Skin, Hair), (mine.customizationManager.skinMaterial.color, CustomColors.materials["MHLong"].color));

		// A new date in the backend: downloaded again.
		Row("PATCH", "/7", "{\"updateDate\":\"2021-01-01 10:00:00\"}");
		updater.StartUpdateCustomization(bob);
		Assert.True(Engine.RunUntil(() => !updater.isUpdating["7"]));
		// After the newer date, the row's skin and haircut must have replaced the cache.
		Assert.StartsWith("M;.25,.25,.25,1.00;MHCourt", PlayerPrefs.GetString("7Customization"));
	}

	[Fact]
	public void EditorToolsBuildTheColourData()
	{
		World.Fresh();
		GameObject colorsPrefab = Engine.Prefab("Colors");
		colorsPrefab.AddComponent<CustomColors>();
		GameObject tools = new GameObject("Tools");
		// Inactive while fields are set, then activated, so the tool starts with them in place.
		tools.SetActive(false);
		tools.AddComponent<ModelsManager>().serializedModels = new List<Model> { new Model { prefab = AvatarScene.BuildPrefab() } };
		AddColorsManager add = tools.AddComponent<AddColorsManager>();
		Engine.SetField(add, "colorsManagerPrefab", colorsPrefab);
		Engine.SetField(add, "go", true);
		tools.SetActive(true);
		Engine.Frame();
		AvatarManagement am = Object.FindObjectOfType<AvatarManagement>();
		CustomColors colors = am.GetComponentInChildren<CustomColors>();
		// The tool is expected to add an empty colours manager linked both ways to the avatar's
		// manager.
		Assert.True(colors == am.customColors && colors.avatarManagement == am && colors.transform.childCount == 0);

		colors.RefreshColors();
		colors.SortChildren();
		colors.Init();
		CustomItemColors[] items = colors.GetComponentsInChildren<CustomItemColors>(true);
		// After refresh, sort and init the test expects 21 entries, ordered by name. The haircut
		// entry must take its type, its array index and its material from the prefab, and the
		// stranger material must be named with the STRANGER prefix.
		Assert.Equal(21, items.Length);
		Assert.Equal(items.Select(i => i.name).OrderBy(n => n), items.Select(i => i.name));
		CustomItemColors hair = items.First(i => i.name == "MHCourtColors");
		Assert.Equal((CustomItem.Type.HAIRS, 0, "MHCourt"), (hair.type, hair.itemIndex, hair.associatedMaterial.name));
		Assert.Equal("STRANGERMHCourt", CustomColors.strangerMaterials["MHCourt"].name);
	}

	[Fact]
	public void CustomizationStringsRoundTripAndShortOnesGetDefaults()
	{
		World.Fresh();
		AvatarCustomization a = new AvatarCustomization();
		// Me gives no glasses, eyes, face, lips or nose, so each is expected to take the male
		// default.
		a.LoadFromString(Me);
		Assert.Equal("MGNothing,MEDefault,MFDefault,MLDefault,MNDefault", string.Join(",", a.glasses, a.eye, a.face, a.lips, a.nose));
		string full = a.ToFriendlyString().Replace("MGNothing", "MGRound");
		a.LoadFromString(full);
		Assert.Equal((full, Hair), (a.ToFriendlyString(), a.hairsColor));
		a.LoadFromString(Me.Replace('M', 'F'));
		Assert.Equal("FFDefault", a.face);
		// A string this short counts as empty. The hairs then fall back to FHCourt even though the
		// gender is male.
		a.LoadFromString("M;1.00,1.00,1.00,1.00;MHLong");
		Assert.True(a.empty);
		Assert.Equal("FHCourt", a.hairs);

		// Colours format as two decimals without a leading zero. A string with fewer than four
		// parts parses to black.
		Assert.Equal("1.00,.50,.00,1.00", CustomColors.ColorToString(AvatarScene.Swatches[0]));
		Assert.Equal(AvatarScene.Swatches[0], AvatarManagement.ParseColor("1.00,.50,.00,1.00"));
		Assert.Equal(Color.black, AvatarManagement.ParseColor("1.00,.50"));
	}
}
