using System.Collections.Generic;
using System.Linq;
using Kudan.AR;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The AR scene's models, prefabs, trophies, hub with its feelings book (4 icons a page), hologram,
/// bubble input, tracking and ghost (a placeholder in the hidden AR view), for the user Temp.me.
/// </summary>
public static class FeelingsScene
{
	public static FeelingBook Book;
	public static Transform Indicators;
	public static Sprite Selected = new Sprite();
	public static GameObject ArView, Driver, Lamp, HideMe;
	public static Image Background, Icon;
	public static InputField Field;
	public static TextManager Typer;
	public static HologramManager Holo;
	public static PreVisualisation Preview;

	public static GameObject Obj(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		return go;
	}

	public static T Add<T>(GameObject go, params object[] fields) where T : Component
	{
		T c = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2)
			Engine.SetField(c, (string)fields[i], fields[i + 1]);
		return c;
	}

	static Model Model(string name) => new Model { prefab = Engine.Prefab(name), icon = new Sprite(), color = Color.black, isNew = name == "Sad" };

	public static void Build()
	{
		SceneManager.LoadSceneAsync("AR");
		Engine.Frame();
		World.Add<AzureService>("AzureService");
		Add<Camera>(Obj("Camera")).tag = "MainCamera";
		Driver = Obj("Driver");
		Add<KudanObjects>(Obj("Kudan"), "kudanTracker", Add<KudanTracker>(Obj("Tracker")), "markerlessDriver", Driver, "arrow", Obj("Arrow"));

		// Happy holds an avatar placeholder with its rigs' controllers, a hat and a root animator.
		List<Model> models = new[] { "Happy", "Sad", "Angry", "Love", "Laugh", "Cry" }.Select(Model).ToList();
		GameObject placeholder = Obj("Avatar", models[0].prefab);
		placeholder.transform.localPosition = Vector3.up;
		foreach (string rig in new[] { "Male", "Female" })
			Add<Animator>(Obj(rig, placeholder), "runtimeAnimatorController", new RuntimeAnimatorController { name = rig });
		Obj("Hat", placeholder);
		Add<Animator>(placeholder, "runtimeAnimatorController", new RuntimeAnimatorController(), "applyRootMotion", true);
		placeholder.AddComponent<LoadAvatarOnAwake>();
		Obj("Spark", models[0].prefab).AddComponent<ParticleSystem>();
		Add<ModelsManager>(Obj("Models"), "serializedModels", models);
		GameObject avatar = AvatarScene.BuildPrefab();
		AvatarManagement am = avatar.GetComponent<AvatarManagement>();
		am.maleParent.AddComponent<Animator>();
		am.femaleParent.AddComponent<Animator>();
		Add<PrefabsManager>(Obj("Prefabs"), "_prefabs", new[] { avatar });

		GameObject popup = Engine.Prefab("Popup");
		Button button = Obj("Button", popup).AddComponent<Button>();
		Obj("Label", button.gameObject).AddComponent<Text>();
		Add<Popup>(popup, "text", popup.AddComponent<Text>(), "button", button);
		GameObject trophies = Obj("Trophies");
		Add<TrophyRate>(Obj("Rate", trophies), "trophyName", "Rate", "model", Model("Star"));
		Add<TrophyUrl>(Obj("Url", trophies), "trophyName", "Url", "model", Model("Wave"), "url", "https://follow.example/us");
		Add<TrophyShare>(Obj("Share", trophies), "trophyName", "Share", "model", Model("Dance"),
			"services", new List<string> { "Facebook", "Twitter" }, "withText", true, "nbShares", 2);
		Add<TrophyRetention>(Obj("Days", trophies), "trophyName", "Days", "model", Model("Sun"), "nbDays", 2);
		Add<TrophyInvite>(Obj("Invite", trophies), "trophyName", "Invite", "model", Model("Hug"));
		Add<TrophiesManager>(trophies, "popupPrefab", popup);

		GameObject arParent = Obj("ARParent");
		arParent.AddComponent<ChildrenVisibility>();
		ArView = Obj("ARView", arParent);
		Background = Obj("Background", arParent).AddComponent<Image>();
		Icon = Obj("Icon", arParent).AddComponent<Image>();
		GameObject ghost = Obj("Ghost", arParent);
		ghost.SetActive(false);
		Add<LoadAvatarOnAwake>(ghost, "isGhost", true);
		arParent.GetComponent<ChildrenVisibility>().Hide();
		Preview = Add<PreVisualisation>(Obj("Preview"));
		Add<AndroidSocialSharing>(Obj("Sharing"), "loadingPrefab", Engine.Prefab("Processing"));

		GameObject hub = Obj("Hub");
		hub.AddComponent<RectTransform>();
		hub.AddComponent<Canvas>();
		hub.AddComponent<Animator>();
		hub.AddComponent<AnimPlayer>();
		hub.AddComponent<ChildrenVisibility>();
		Add<Hub>(hub, "arParent", arParent, "preVisualisation", Preview, "feelingBackground", Background, "feelingIcon", Icon);
		GameObject book = Obj("Book", hub);
		book.AddComponent<RectTransform>();
		Add<GridLayoutGroup>(book, "cellSize", new Vector2(300, 500), "spacing", new Vector2(20, 0), "padding", new RectOffset { left = 50, right = 50 });
		Indicators = Obj("Indicators", hub).transform;
		GameObject page = Engine.Prefab("Page"), icon = Engine.Prefab("Icon");
		page.AddComponent<RectTransform>().sizeDelta = new Vector2(240, 240);
		Add<GridLayoutGroup>(page, "spacing", new Vector2(20, 20));
		Add<FeelingPage>(page, "feelingIconPrefab", icon);
		Image image = icon.AddComponent<Image>();
		Add<FeelingIcon>(icon, "iconImage", image, "labelImages", new[] { image }, "labelText", icon.AddComponent<Text>(),
			"newIndicator", Obj("New", icon), "lockIndicator", Obj("Lock", icon));
		Book = Add<FeelingBook>(book, "feelingPagePrefab", page, "indicatorParent", Indicators,
			"selectedIndicator", Selected, "notSelectedIndicator", new Sprite());

		Lamp = Obj("Light");
		GameObject bubble = Engine.Prefab("Bubble");
		Obj("Text", bubble).AddComponent<Text>();
		Holo = Add<HologramManager>(Obj("Holograms"), "bubblePrefab", bubble, "dirLight", Lamp);
		Obj("Ghosts").AddComponent<GhostManager>();
		HideMe = Obj("Hint");
		HideMe.AddComponent<HideWhenGhost>();
		Field = Obj("Input").AddComponent<InputField>();
		Typer = Field.gameObject.AddComponent<TextManager>();
		Engine.RunFrames(2);
	}

	public static FeelingIcon Feeling(string name) => Book.GetComponentsInChildren<FeelingIcon>(true).First(i => i.GetComponent<Text>().text == name);

	/// <summary>The last popup's text and, when its button shows, the button.</summary>
	public static string Popup(out Button button)
	{
		Popup popup = Object.FindObjectsOfType<Popup>().Last();
		button = popup.GetComponentInChildren<Button>();
		return popup.GetComponent<Text>().text;
	}
}
