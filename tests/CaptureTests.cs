/*
 * Tests the capture flow from start to finish: pausing and resuming tracking, placing the hologram
 * and moving it by touch, taking photos and videos into the preview, sharing and saving,
 * uploading, and the gab viewer's download cache. Each test starts from World.Fresh and
 * CaptureScene.Build. It then checks device logs, plus backend table rows and stored blobs fetched
 * over Http. The Photo and Video helpers take a capture and wait until the preview is open and the
 * AR view is hidden, which the preview calls after them depend on. Gab writes a gab for user 200
 * and LoadGab reads it back.
 */
using System.Collections.Generic;
using System.IO;
using Lean;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static World;
using static CaptureScene;

public class CaptureTests
{
	static string Data(string name)
	{
		return Path.Combine(Application.persistentDataPath, name);
	}

	/// <summary>
	/// Returns the row's JSON text. Stats updates arrive later, so callers poll it with RunUntil
	/// and match it with Contains.
	/// </summary>
	static string Row(string table, string id)
	{
		return Http.Send("GET", "http://backend.example/tables/" + table + "/" + id).Text;
	}

	/// <summary>
	/// Only active objects count, since FindObjectsOfType skips inactive ones.
	/// </summary>
	static bool Exists(string name)
	{
		return System.Array.Exists(Object.FindObjectsOfType<Transform>(), t => t.name == name);
	}

	static Http.Response Blob(string name)
	{
		return Http.Send("GET", "http://storage.example/videos/" + name);
	}

	static void Photo()
	{
		Taker.TakePhoto();
		Assert.True(Engine.RunUntil(() => PreVisualisation.isOpen && !ArView.activeSelf, 100));
	}

	static void Video()
	{
		Taker.ToggleRecording();
		// These 30 frames between the two toggles make the recording that later tests expect to
		// last about a second.
		Engine.RunFrames(30);
		// The UI material is swapped out while recording is running.
		Assert.NotSame(Visible, Invisible.sharedMaterial);
		Taker.ToggleRecording();
		Assert.True(Engine.RunUntil(() => PreVisualisation.isOpen && !ArView.activeSelf, 100));
	}

	[Fact]
	public void TrackingSwitchesTrackerCameraHologramGhostAndArrowTogether()
	{
		World.Fresh();
		Build();
		GameObject holo = HologramManager.hologram = Obj("Holo");
		Tracking tracking = Add<Tracking>(Obj("Tracking"));
		GameObject toAdd = Obj("ToAdd");
		GameObject shadow = Obj("Shadow", toAdd);
		shadow.transform.localPosition = new Vector3(1, 2, 3);
		toAdd.AddComponent<ToAddToDriver>();
		GameObject canvas = Obj("Canvas");
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<RectTransform>();
		GameObject camImage = Obj("CameraImage", canvas);
		// CameraImage stays inactive while KudanCameraTexture is added, so backgroundRenderer is
		// set before the component wakes.
		camImage.SetActive(false);
		camImage.AddComponent<RectTransform>();
		camImage.AddComponent<RawImage>();
		Add<KudanCameraTexture>(camImage, "backgroundRenderer", Tracker._background);
		camImage.SetActive(true);
		// To cover the canvas the image is scaled by the larger ratio. Here 1920/640 = 3 beats
		// 1080/480 = 2.25, so 640x480 becomes 1920x1440.
		Engine.Frame();
		// ToAddToDriver moved Shadow under the driver and kept its local position.
		Assert.Same(Driver.transform, shadow.transform.parent);
		Assert.Equal(new Vector3(1, 2, 3), shadow.transform.localPosition);
		// A 640x480 camera image covers the 1920x1080 canvas.
		Assert.Equal(new Vector2(1920, 1440), camImage.GetComponent<RectTransform>().sizeDelta);
		// A new image wider than the portrait canvas covers it too, keeping its ratio.
		Screen.orientation = ScreenOrientation.Portrait;
		Tracker._background.material.mainTexture = new Texture2D(640, 480);
		Engine.Frame();
		// In portrait the height ratio wins, 1920/480 = 4, so 640x480 becomes 2560x1920.
		Assert.Equal(new Vector2(2560, 1920), camImage.GetComponent<RectTransform>().sizeDelta);
		tracking.StartTracking();
		Engine.Frame();
		// Starting tracking puts the driver 200 units along z.
		Assert.Equal(new Vector3(0, 0, 200), Driver.transform.position);

		KudanObjects.PauseTracking();
		// Pausing turns off the tracker, its camera, the background, the hologram and the arrow
		// together.
		Assert.False(Tracker.ArbiTrackIsTracking() || Tracker.GetComponent<Camera>().enabled || Tracker._background.enabled || holo.activeSelf || Arrow.activeSelf);
		Assert.True(GhostManager.forceHide && KudanObjects.isPaused);
		KudanObjects.ResumeTracking();
		Assert.True(Tracker.GetComponent<Camera>().enabled && Tracker._background.enabled && holo.activeSelf && Arrow.activeSelf);
		Assert.False(GhostManager.forceHide || KudanObjects.isPaused);

		GameObject menu = Obj("Menu");
		menu.SetActive(false);
		// Enabling DisableKudanCamera pauses tracking and hides the ghost, and disabling it
		// resumes tracking.
		menu.AddComponent<DisableKudanCamera>();
		menu.SetActive(true);
		Assert.False(KudanObjects.isTracking || holo.activeSelf || Arrow.activeSelf || !GhostManager.forceHide);
		menu.SetActive(false);
		Assert.True(KudanObjects.isTracking && holo.activeSelf && Arrow.activeSelf);
	}

	[Fact]
	public void TheHologramFollowsTheDriverFacesTheCameraAndTurnsOnlyInAR()
	{
		World.Fresh();
		Build();
		ModelsManager.models = new Dictionary<string, Model> { { "Hello", new Model { name = "Hello", prefab = Engine.Prefab("Hello") } } };
		HologramManager manager = Add<HologramManager>(Obj("Holograms"), "bubblePrefab", Engine.Prefab("Bubble"), "dirLight", Obj("Light"));
		Driver.transform.position = new Vector3(0, 0, 200);
		Engine.Frame();
		Hub.ShowAR(ModelsManager.models["Hello"]);
		Engine.RunFrames(10);
		// The hologram's parent is the object that gets moved, scaled and turned.
		Transform son = HologramManager.hologram.transform.parent;
		Assert.Equal(Driver.transform.position, son.position);
		Assert.Equal(new Vector3(0, 0, -1), son.forward);
		LeanTouch.SimulatePinch(1.5f);
		LeanTouch.SimulateSoloDrag(new Vector2(40, 0));
		// The pinch and drag made in AR apply, while the ones made after ShowHub change nothing:
		// scale stays at 1.5 and y stays at 340.
		Hub.ShowHub();
		LeanTouch.SimulatePinch(2f);
		LeanTouch.SimulateSoloDrag(new Vector2(40, 0));
		Assert.Equal(Vector3.one * 1.5f, son.localScale);
		Assert.Equal(340f, son.localEulerAngles.y, 3);

		GhostManager.ghost = Obj("Ghost");
		GhostManager.ghost.transform.position = new Vector3(5, 0, 5);
		// While following, the holder takes the ghost's position each frame. After
		// FollowGhost(false), MoveHologram places it directly.
		manager.FollowGhost(true);
		Engine.Frame();
		Assert.Equal(new Vector3(5, 0, 5), son.position);
		manager.FollowGhost(false);
		manager.MoveHologram(new Vector3(0, 0, 100));
		Assert.Equal(new Vector3(0, 0, 100), son.position);

		// A UI model turns with a one-finger drag while it is selected: 420 px at 420 dpi, 15 degrees.
		GameObject uiModel = Obj("UIModel");
		Add<TouchRotate>(uiModel, "toTouch", uiModel);
		Obj("EventSystem").AddComponent<EventSystem>().SetSelectedGameObject(uiModel);
		Input.touches = new[] { new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(420, 0) } };
		Engine.Frame();
		Input.touches = new Touch[0];
		// A 15 degree turn from 0 reads as 345.
		Assert.Equal(345f, uiModel.transform.localEulerAngles.y, 3);
	}

	[Fact]
	public void AFollowRefTakesItsRefsPoseFacingTheCameraAndKeepsItsScaleAcrossEnables()
	{
		World.Fresh();
		Build();
		GameObject target = Obj("Ref"), mirror = Obj("Mirror");
		// Both objects stay inactive so FollowRef's refGO is set before it wakes.
		target.SetActive(false);
		target.transform.position = new Vector3(0, 0, 100);
		target.transform.localScale = Vector3.one * 2;
		mirror.SetActive(false);
		mirror.transform.position = new Vector3(100, 0, 0);
		mirror.transform.localScale = Vector3.one * 0.5f;
		Transform model = Obj("Model", mirror).transform;
		Add<FollowRef>(mirror, "refGO", target);
		mirror.SetActive(true);
		Engine.Frame();
		// The ref becomes active only after a frame, and the model then faces -z.
		target.SetActive(true);
		Engine.Frame();
		Assert.Equal(new Vector3(0, 0, -1), model.forward);
		mirror.SetActive(false);
		mirror.SetActive(true);
		Engine.Frame();
		// After a disable and enable cycle the mirror's scale is expected to read one.
		Assert.Equal(Vector3.one, mirror.transform.localScale);
	}

	[Fact]
	public void APhotoIsTakenWithoutTheInvisiblesAndOpensThePreview()
	{
		World.Fresh();
		Build();
		Taker.TakePhoto();
		// The UI is already hidden right after TakePhoto, before any frame runs, and comes back
		// once the preview is open.
		Assert.NotSame(Visible, Invisible.sharedMaterial);
		Assert.True(Engine.RunUntil(() => PreVisualisation.isOpen && !ArView.activeSelf, 100));
		Assert.Same(Visible, Invisible.sharedMaterial);
		Assert.Equal(Data("Temp.jpg"), PreVisualisation.currentFilePath);
		// The preview image has the full screen width.
		Assert.Equal(Screen.width, Preview.GetComponentInChildren<RawImage>().texture.width);
		Assert.Contains("link.example", IOSCapture.shareText);
		// A photo counts as one creation in the user's stats row.
		Assert.True(Engine.RunUntil(() => Row("UserStats", "100000").Contains("\"creation\":1")));
	}

	[Fact]
	public void APreviewWaitsASecondForItsFileThenClosesAgain()
	{
		World.Fresh();
		Build();
		File.WriteAllBytes(Data("Temp.jpg"), new Texture2D(8, 8).EncodeToJPG());
		// Late.mp4 does not exist yet. Once it is written after 25 frames, the preview opens
		// within 2 frames.
		PreVisualisation.InitWithVideo(Data("Late.mp4"));
		Engine.RunFrames(25);
		File.WriteAllBytes(Data("Late.mp4"), new byte[1]);
		Assert.True(Engine.RunUntil(() => !ArView.activeSelf, 2));
		// While open, a second Init does not replace the current file, even 35 frames later.
		PreVisualisation.InitWithPhoto(Data("Other.jpg"));
		Engine.RunFrames(35);
		Assert.Equal(Data("Late.mp4"), PreVisualisation.currentFilePath);
		Preview.Close();
		Assert.True(ArView.activeSelf);

		// For a file that never appears, the preview is still open at frame 28 and closed by frame
		// 31, and the AR view shows again.
		PreVisualisation.InitWithPhoto(Data("Never.jpg"));
		Engine.RunFrames(28);
		Assert.True(PreVisualisation.isOpen);
		Engine.RunFrames(3);
		Assert.False(PreVisualisation.isOpen);
		Assert.True(ArView.activeSelf);
	}

	[Fact]
	public void SaveSharesAndCloseReachTheDeviceAndCountEachServiceAndFileOnce()
	{
		World.Fresh();
		Build();
		Photo();
		// Device log entries separate the method and its arguments with a space before the path.
		string jpg = " " + Data("Temp.jpg");
		Preview.Save();
		Preview.Share();
		Preview.ShareWithFacebook();
		Preview.ShareWithFacebook();
		Preview.ShareWithMessage();
		Preview.Close();
		Assert.True(ArView.activeSelf);
		// Share logs an empty app name, which is why there are two spaces. Facebook is called
		// twice and logged twice, in call order.
		Assert.Equal(new[] { "SocialSharing.savePhotoToGallery" + jpg, "SocialSharing.sharePhotoVia " + jpg,
			"SocialSharing.sharePhotoVia katana" + jpg, "SocialSharing.sharePhotoVia katana" + jpg, "SocialSharing.sharePhotoViaMessage" + jpg }, Device.Log);
		Assert.True(Exists("Saved(Clone)"));
		// The row is expected to show one creation, two sharings and one save.
		Assert.True(Engine.RunUntil(() => Row("UserStats", "100000").Contains("\"creation\":1,\"sharing\":2,\"save\":1")));
	}

	[Fact]
	public void ASnapchatVideoOnlyOpensTheAppButCountsAsAShare()
	{
		World.Fresh();
		Build();
		Video();
		// Clearing the log leaves only the Snapchat call at index 0.
		Device.Log.Clear();
		Preview.ShareWithSnapchat();
		Assert.Equal(new[] { "startActivity com.snapchat.android" }, Device.Log);
		Preview.Close();
		Photo();
		Preview.ShareWithSnapchat();
		// The log is not cleared again, so the photo's Snapchat share sits at index 1.
		Assert.Equal("SocialSharing.sharePhotoVia snap " + Data("Temp.jpg"), Device.Log[1]);
		// The video's app launch and the photo share each add to sharing.
		Assert.True(Engine.RunUntil(() => Row("UserStats", "100000").Contains("\"sharing\":2")));
	}

	[Fact]
	public void ARecordedVideoIsUploadedWithItsThumbnailAndDated()
	{
		World.Fresh();
		Build();
		Video();
		// The video is recorded to Temp.mp4 with audio.
		Assert.Contains("Capture.startRecording " + Data("Temp.mp4") + " with audio", Device.Log);
		Assert.InRange(ScreenshotTaker.recordingTime, 0.9f, 1.1f);
		Preview.StartShareOnAzure();
		Engine.RunFrames(5);
		Assert.Equal("video/mp4", Blob("100000").ContentType);
		Assert.Equal(File.ReadAllBytes(Data("Temp.mp4")), Blob("100000").Body);
		// The thumbnail is Temp.jpg, stored under the user id with Min appended.
		Assert.Equal(File.ReadAllBytes(Data("Temp.jpg")), Blob("100000Min").Body);
		// The upload also stamps the user's Gabs row with an updateDate.
		Assert.Contains("\"updateDate\":\"", Row("Gabs", "100000"));
	}

	[Fact]
	public void AnUploadedPhotoIsItsOwnThumbnailUnderTheUserId()
	{
		World.Fresh();
		Build();
		PreVisualisation.currentFilePath = Data("Shot.jpg");
		File.WriteAllBytes(PreVisualisation.currentFilePath, new Texture2D(8, 8).EncodeToJPG());
		Preview.StartShareOnAzure();
		Engine.RunFrames(5);
		Assert.Equal("image/jpeg", Blob("100000").ContentType);
		// A photo's thumbnail blob holds the photo itself.
		Assert.Equal(File.ReadAllBytes(Data("Shot.jpg")), Blob("100000Min").Body);
	}

	/// <summary>
	/// The size sets both the thumbnail width and the video's byte count, so a test can tell which
	/// version it loaded. The row is deleted and posted again so that only the given date stands.
	/// </summary>
	static void Gab(string date, int size)
	{
		Http.Send("PUT", "http://storage.example/videos/200Min", new Texture2D(size, 8).EncodeToJPG(), "image/jpeg");
		Http.Send("PUT", "http://storage.example/videos/200", new byte[size], "video/mp4");
		Http.Send("DELETE", "http://backend.example/tables/Gabs/200");
		Http.Send("POST", "http://backend.example/tables/Gabs", System.Text.Encoding.UTF8.GetBytes("{\"id\":\"200\",\"updateDate\":\"" + date + "\"}"), "application/json");
	}

	static RawImage LoadGab(GabViewer viewer)
	{
		viewer.StartLoadingGab("200");
		// Five frames give the download time to finish.
		Engine.RunFrames(5);
		return viewer.GetComponentInChildren<RawImage>();
	}

	[Fact]
	public void TheGabViewerShowsAFriendsLastGabAndPlaysIt()
	{
		World.Fresh();
		Build();
		GameObject go = Obj("Viewer");
		GabViewer viewer = Add<GabViewer>(go, "loadingPrefab", Engine.Prefab("Loading"), "rawImage", Add<RawImage>(Obj("Thumb", go)));
		Gab("1", 64);
		Assert.Equal(64, LoadGab(viewer).texture.width);
		viewer.PlayGab();
		// Playback uses the local copy saved under gabs/200.mp4.
		Assert.Equal("PlayFullScreenMovie file://" + Data("gabs/200.mp4"), Device.Log[0]);
		// The loading indicator is gone once the gab has loaded.
		Assert.False(Exists("Loading(Clone)"));
	}

	[Fact]
	public void TheGabIsDownloadedAgainOnlyWhenItsDateChanged()
	{
		World.Fresh();
		Build();
		GameObject go = Obj("Viewer");
		GabViewer viewer = Add<GabViewer>(go, "loadingPrefab", Engine.Prefab("Loading"), "rawImage", Add<RawImage>(Obj("Thumb", go)));
		Gab("1", 64);
		LoadGab(viewer);
		Gab("1", 48);
		// The date is unchanged, so nothing is downloaded: the thumbnail and file keep the size-64
		// version.
		Assert.Equal(64, LoadGab(viewer).texture.width);
		Assert.Equal(64, new FileInfo(Data("gabs/200.mp4")).Length);
		Gab("2", 48);
		Assert.Equal(48, LoadGab(viewer).texture.width);
		Assert.Equal(48, new FileInfo(Data("gabs/200.mp4")).Length);
		// A newer gab whose download fails is fetched at the next look, not left stale.
		Gab("3", 32);
		// Deleting the stored blob files makes the next download fail.
		File.Delete(Path.Combine(BackendDir, "blobs", "videos", "200.data"));
		File.Delete(Path.Combine(BackendDir, "blobs", "videos", "200Min.data"));
		LoadGab(viewer);
		// The same date is uploaded again. It is still fetched because the failed attempt did not
		// record it.
		Gab("3", 32);
		Assert.Equal(32, LoadGab(viewer).texture.width);
		Assert.Equal(32, new FileInfo(Data("gabs/200.mp4")).Length);
	}

	[Fact]
	public void AFriendWithoutAGabDoesNotStopAnothersLoadedAtOnce()
	{
		World.Fresh();
		Build();
		Gab("1", 64);
		GabViewer[] viewers = new GabViewer[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject go = Obj("Viewer" + i);
			viewers[i] = Add<GabViewer>(go, "loadingPrefab", Engine.Prefab("Loading"), "rawImage", Add<RawImage>(Obj("Thumb", go)));
		}
		viewers[0].StartLoadingGab("200");
		// User 201 has no gab and is loaded at the same time.
		viewers[1].StartLoadingGab("201");
		Engine.RunFrames(5);
		Assert.Equal(64, viewers[0].GetComponentInChildren<RawImage>().texture.width);
		// The last downloaded date is kept in PlayerPrefs under the user id followed by
		// updateDate.
		Assert.Equal("1", PlayerPrefs.GetString("200updateDate"));
	}

	[Fact]
	public void TheStatsRowIsCreatedAtFirstUseAndKeptAcrossStarts()
	{
		World.Fresh();
		Build();
		Photo();
		Assert.True(Engine.RunUntil(() => Row("UserStats", "100000").Contains("\"creation\":1,")));
		// A restart keeps the backend rows, so creation reaches 2 and save 1, while sharing stays
		// 0.
		World.Restart();
		Build();
		Photo();
		Preview.Save();
		Assert.True(Engine.RunUntil(() => Row("UserStats", "100000").Contains("\"creation\":2,\"sharing\":0,\"save\":1")));
	}
}
