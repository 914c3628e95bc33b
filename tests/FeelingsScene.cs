/*
 * Builds the AR scene for the feelings tests and keeps handles in static fields. It contains six
 * feeling models, an avatar placeholder inside Happy, five trophies with a popup prefab, a feeling
 * book in the hub, and the hologram, ghost and text objects. Build takes a space-separated list of
 * models to flag as new. Model reads that list, so NewModels is set before any model is made.
 * Feeling and Popup let tests find a book icon by its label and read a popup's text.
 */
using System.Collections.Generic;
using System.Linq;
using Kudan.AR;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static World;

/// <summary>The AR scene's objects the feelings jobs use; the book's pages hold 4 icons.</summary>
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

	static string NewModels;

	/// <summary>
	/// With the default "Sad", only Sad is flagged as new.
	/// </summary>
	static Model Model(string name) => new Model { prefab = Engine.Prefab(name), icon = new Sprite(), color = Color.black, isNew = NewModels.Split(' ').Contains(name) };

	static void Trophy<T>(GameObject parent, string name, string model, params object[] fields) where T : Trophy
	{
		// The caller's fields come first, then trophyName and model.
		Add<T>(Obj(name, parent), fields.Concat(new object[] { "trophyName", name, "model", Model(model) }).ToArray());
	}

	public static void Build(string newModels = "Sad")
	{
		NewModels = newModels;
		SceneManager.LoadSceneAsync("AR");
		Engine.Frame();
		World.Add<AzureService>("AzureService");
		Add<Camera>(Obj("Camera")).tag = "MainCamera";
		Driver = Obj("Driver");
		Add<KudanObjects>(Obj("Kudan"), "kudanTracker", Add<KudanTracker>(Obj("Tracker")), "markerlessDriver", Driver, "arrow", Obj("Arrow"));

		// Happy holds an avatar placeholder: rigs, a hat, an animator.
		List<Model> models = new[] { "Happy", "Sad", "Angry", "Love", "Laugh", "Cry" }.Select(Model).ToList();
		// models[0] is Happy, whose prefab holds the placeholder one unit up.
		GameObject placeholder = Obj("Avatar", models[0].prefab);
		placeholder.transform.localPosition = Vector3.up;
		foreach (string rig in new[] { "Male", "Female" })
			Add<Animator>(Obj(rig, placeholder), "runtimeAnimatorController", new RuntimeAnimatorController { name = rig });
		Obj("Hat", placeholder);
		// The placeholder has its own controller with root motion, and the Male and Female rigs
		// carry controllers named after them.
		Add<Animator>(placeholder, "runtimeAnimatorController", new RuntimeAnimatorController(), "applyRootMotion", true);
		placeholder.AddComponent<LoadAvatarOnAwake>();
		Obj("Spark", models[0].prefab).AddComponent<ParticleSystem>();
		Add<ModelsManager>(Obj("Models"), "serializedModels", models);
		GameObject avatar = AvatarScene.BuildPrefab();
		avatar.GetComponent<AvatarManagement>().maleParent.AddComponent<Animator>();
		avatar.GetComponent<AvatarManagement>().femaleParent.AddComponent<Animator>();
		// The avatar prefab is wired with Animators on both gender parents before PrefabsManager
		// gets it.
		Add<PrefabsManager>(Obj("Prefabs"), "_prefabs", new[] { avatar });

		GameObject popup = Engine.Prefab("Popup"), trophies = Obj("Trophies");
		Button button = Add<Button>(Obj("Button", popup));
		Add<Text>(Obj("Label", button.gameObject));
		Add<Popup>(popup, "text", Add<Text>(popup), "button", button);
		Trophy<TrophyRate>(trophies, "Rate", "Star");
		Trophy<TrophyUrl>(trophies, "Url", "Wave", "url", "https://follow.example/us");
		// The share trophy needs two shares with text, through Facebook or Twitter.
		Trophy<TrophyShare>(trophies, "Share", "Dance", "services", new List<string> { "Facebook", "Twitter" }, "withText", true, "nbShares", 2);
		Trophy<TrophyRetention>(trophies, "Days", "Sun", "nbDays", 2);
		Trophy<TrophyInvite>(trophies, "Invite", "Hug");
		Add<TrophiesManager>(trophies, "popupPrefab", popup);

		GameObject arParent = Obj("ARParent");
		ArView = Obj("ARView", arParent);
		Background = Add<Image>(Obj("Background", arParent));
		Icon = Add<Image>(Obj("Icon", arParent));
		GameObject ghost = Obj("Ghost", arParent);
		// The ghost stays inactive so isGhost is set before LoadAvatarOnAwake wakes.
		ghost.SetActive(false);
		Add<LoadAvatarOnAwake>(ghost, "isGhost", true);
		// The AR parent starts hidden.
		Add<ChildrenVisibility>(arParent).Hide();
		Preview = Add<PreVisualisation>(Obj("Preview"));
		Add<AndroidSocialSharing>(Obj("Sharing"), "loadingPrefab", Engine.Prefab("Processing"));

		GameObject hub = Obj("Hub"), book = Obj("Book", hub), page = Engine.Prefab("Page"), icon = Engine.Prefab("Icon");
		Add<RectTransform>(hub);
		Add<Canvas>(hub);
		Add<Animator>(hub);
		Add<AnimPlayer>(hub);
		Add<ChildrenVisibility>(hub);
		Add<Hub>(hub, "arParent", arParent, "preVisualisation", Preview, "feelingBackground", Background, "feelingIcon", Icon);
		Add<RectTransform>(book);
		// Each page takes a 300x500 cell in the book, with 20 spacing and 50 padding on each side.
		Add<GridLayoutGroup>(book, "cellSize", new Vector2(300, 500), "spacing", new Vector2(20, 0), "padding", new RectOffset { left = 50, right = 50 });
		Indicators = Obj("Indicators", hub).transform;
		// In the 240x240 page, two default 100-pixel cells plus 20 spacing take 220, which is why
		// four icons sit two by two.
		Add<RectTransform>(page).sizeDelta = new Vector2(240, 240);
		Add<GridLayoutGroup>(page, "spacing", new Vector2(20, 20));
		Add<FeelingPage>(page, "feelingIconPrefab", icon);
		Image image = Add<Image>(icon);
		// The label Text sits on the icon itself, which is where Feeling looks for it.
		Add<FeelingIcon>(icon, "iconImage", image, "labelImages", new[] { image }, "labelText", Add<Text>(icon),
			"newIndicator", Obj("New", icon), "lockIndicator", Obj("Lock", icon));
		Book = Add<FeelingBook>(book, "feelingPagePrefab", page, "indicatorParent", Indicators,
			"selectedIndicator", Selected, "notSelectedIndicator", new Sprite());

		GameObject bubble = Engine.Prefab("Bubble");
		Add<Text>(Obj("Text", bubble));
		Holo = Add<HologramManager>(Obj("Holograms"), "bubblePrefab", bubble, "dirLight", Lamp = Obj("Light"));
		Add<GhostManager>(Obj("Ghosts"));
		Add<HideWhenGhost>(HideMe = Obj("Hint"));
		// TextManager is added to the input field's own object.
		Typer = Add<TextManager>((Field = Add<InputField>(Obj("Input"))).gameObject);
		Engine.RunFrames(2);
	}

	/// <summary>
	/// Passing true includes inactive icons. First throws when no label matches.
	/// </summary>
	public static FeelingIcon Feeling(string name) => Book.GetComponentsInChildren<FeelingIcon>(true).First(i => i.GetComponent<Text>().text == name);

	// The last popup's text, and its button while shown.
	public static string Popup(out Button button)
	{
		// Last throws when no Popup is active. The text is read from the popup's root, and the
		// button from its children.
		Popup popup = Object.FindObjectsOfType<Popup>().Last();
		button = popup.GetComponentInChildren<Button>();
		return popup.GetComponent<Text>().text;
	}
}
