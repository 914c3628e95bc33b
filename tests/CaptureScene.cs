/*
 * Builds the AR scene that the capture tests drive and keeps its key objects in static fields, so
 * tests can use the tracker, screenshot taker and preview and then check what they did. Each test
 * calls Build right after World.Fresh or World.Restart. Build loads the scene, sets a landscape
 * screen and the user id that stats rows and blobs are stored under, and then links the tracker,
 * hub, preview, sharing and recording objects to each other by field name.
 */
using Kudan.AR;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using static World;

/// <summary>The AR scene's objects the tracking, capture, preview and gab jobs use, for a logged-in user.</summary>
public static class CaptureScene
{
	public static GameObject ArView, Arrow, Driver;
	public static KudanTracker Tracker;
	public static PreVisualisation Preview;
	public static ScreenshotTaker Taker;
	/// <summary>
	/// This renderer is on the UI object. Tests compare its material with Visible to tell whether a
	/// capture is hiding the UI.
	/// </summary>
	public static MeshRenderer Invisible;
	/// <summary>
	/// This material is handed to InvisbleOnRecord as the visible one, so Assert.Same against it
	/// shows that the UI is back.
	/// </summary>
	public static Material Visible = new Material();

	public static void Build()
	{
		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("AR");
		// Gives the asynchronous scene load a frame before objects are added.
		Engine.Frame();
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		World.Add<AzureService>("AzureService");
		// User id 100000 is the row id in UserStats and Gabs and the blob name that the tests look
		// up.
		Temp.me.id = "100000";

		GameObject tracker = Obj("Kudan");
		MeshRenderer background = Add<MeshRenderer>(Obj("Background", tracker));
		background.sharedMaterial = new Material();
		// Add takes the object followed by field-name and value pairs; here the tracker's
		// _background field gets the renderer.
		Tracker = Add<KudanTracker>(tracker, "_background", background);
		Add<Camera>(tracker).tag = "MainCamera";
		Driver = Obj("Driver");
		Arrow = Obj("Arrow");
		Add<KudanObjects>(Obj("KudanObjects"), "kudanTracker", Tracker, "arrow", Arrow, "markerlessDriver", Driver,
			"markerless", Add<TrackingMethodMarkerless>(Obj("Markerless"), "_kudanTracker", Tracker, "_driver", Driver));

		GameObject arParent = Obj("ARParent");
		arParent.AddComponent<ChildrenVisibility>();
		ArView = Obj("ARView", arParent);

		GameObject preview = Obj("Preview");
		preview.AddComponent<ChildrenVisibility>();
		Preview = Add<PreVisualisation>(preview, "videoRawImage", Add<RawImage>(Obj("Image", preview)),
			"background", Obj("Background"), "loadingPrefab", Engine.Prefab("Loading"), "savePopupPrefab", Engine.Prefab("Saved"));
		GameObject hub = Obj("Hub");
		hub.AddComponent<Animator>();
		hub.AddComponent<AnimPlayer>();
		hub.AddComponent<ChildrenVisibility>();
		Add<Hub>(hub, "arParent", arParent, "preVisualisation", Preview, "feelingBackground", Add<Image>(Obj("Bg")), "feelingIcon", Add<Image>(Obj("Icon")));
		Add<AndroidSocialSharing>(Obj("Sharing"), "loadingPrefab", Engine.Prefab("Processing"));
		Taker = Add<ScreenshotTaker>(Obj("CaptureButton"));
		Add<MicManager>(Obj("Mic"));

		GameObject ui = Obj("UI");
		// The object stays inactive while InvisbleOnRecord is added, so its fields are set before
		// Unity runs its Awake and OnEnable on activation.
		ui.SetActive(false);
		Invisible = ui.AddComponent<MeshRenderer>();
		Add<InvisbleOnRecord>(ui, "visibleMaterial", Visible, "invisibleMaterial", new Material());
		ui.SetActive(true);
		// Two frames let the new components start before a test acts.
		Engine.RunFrames(2);
	}
}
