/*
 * Tests the app's smaller behaviours, one scenario each: connectivity polling and its indicator,
 * push ids and tags, start-up analytics and share links, tutorial states and steps, the feedback
 * mail link, animation players, scene loading and text fillers, and model helpers. On builds a
 * component as a scene would: it adds it to an inactive object, sets its fields by name, then
 * activates it. Anim and Tuto build on On. Output captures console text written during an action,
 * which several asserts search.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BehavioursTests
{
	/// <summary>Adds a component to host's object, sets its fields, then wakes it, as a scene does.</summary>
	static T On<T>(Component host, params object[] fields) where T : Component
	{
		host.gameObject.SetActive(false);
		T c = host.gameObject.AddComponent<T>();
		// Fields alternate name and value: { "animName", "Come" } sets animName to "Come".
		for (int i = 0; i < fields.Length; i += 2)
		{
			Engine.SetField(c, (string)fields[i], fields[i + 1]);
		}
		host.gameObject.SetActive(true);
		return c;
	}

	static AnimPlayer Anim(string anim, params object[] fields)
	{
		// The animator object is named after its animation, which is also set as animName.
		return On<AnimPlayer>(World.Add<Animator>(anim), new object[] { "animName", anim }.Concat(fields).ToArray());
	}

	static bool Is(Component c, string state)
	{
		return c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
	}

	static TutoState Tuto(string name, params object[] fields)
	{
		// The hidden "Hint" child is what Shown reads: the state counts as shown when its first
		// child is active.
		ChildrenVisibility host = World.Add<ChildrenVisibility>(name);
		new GameObject("Hint").transform.SetParent(host.transform, false);
		host.transform.GetChild(0).gameObject.SetActive(false);
		return On<TutoState>(host, new object[] { "stateName", name }.Concat(fields).ToArray());
	}

	static bool Shown(Component c)
	{
		return c.transform.GetChild(0).gameObject.activeSelf;
	}

	static string Output(Action act)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			act();
		}
		finally
		{
			// Restored in finally so a failing action does not leave the console redirected for
			// later tests.
			Console.SetOut(console);
		}
		return log.ToString();
	}

	[Fact]
	public void ConnectivityIsFoundAfterAnOfflineStartAndLostAfterNbTriesFailuresEventsOnChangeOnly()
	{
		World.Fresh();
		int lost = 0, found = 0;
		InternetConnection.OnInternetConnectionLoss += () => lost++;
		InternetConnection.OnInternetConnectionFound += () => found++;
		string url = Settings.BackendUrl;
		// An unreachable port makes the first checks fail, so the first result must be a loss.
		Settings.BackendUrl = "http://127.0.0.1:1";
		AnimPlayer indicator = Anim("NoInternet");
		World.Add<InternetConnection>("InternetConnection", "noInternetIndicator", indicator.gameObject);
		Assert.True(Engine.RunUntil(() => InternetConnection.init, 3));
		Assert.False(InternetConnection.connected);
		// Exactly one loss event, and the indicator plays its forward animation.
		Assert.True(lost == 1 && Is(indicator, "NoInternet"));

		Settings.BackendUrl = url;
		Assert.True(Engine.RunUntil(() => InternetConnection.connected, 200));
		// Extra frames prove that events fire on a change only: one found event, with the
		// indicator's reverse "rNoInternet" playing.
		Engine.RunFrames(300);
		Assert.True(found == 1 && Is(indicator, "rNoInternet"));

		Settings.BackendUrl = "http://127.0.0.1:1";
		float cut = Time.time;
		Assert.True(Engine.RunUntil(() => !InternetConnection.connected));
		// After the cut, losing the connection takes between 6.1 and 9.1 seconds of game time, so
		// one failed check is not enough.
		Assert.InRange(Time.time - cut, 6.1f, 9.1f);
		Engine.RunFrames(300);
		Assert.True(lost == 2 && found == 1 && Is(indicator, "NoInternet"));
	}

	[Fact]
	public void PushTagsAndIdsReachOneSignalAndTheUsersRow()
	{
		World.Fresh();
		// Seeds the user's row so the ids can be written into it.
		Http.Send("POST", "http://backend.example/tables/Users", Encoding.UTF8.GetBytes("{\"id\":\"100007\",\"phonenumber\":\"\"}"), "application/json");
		Temp.me.id = "100007";
		World.Add<AzureService>("AzureService");
		World.Add<PushNotifications>("PushNotifications");
		Engine.Frame();
		PushNotifications.Init();
		PushNotifications.UpdateTags();
		Assert.Equal("Android 100007 1.0.0", OneSignal.Tags["platform"] + " " + OneSignal.Tags["userid"] + " " + OneSignal.Tags["appversion"]);
		PushNotifications.GetIDs();
		Assert.False(PushNotifications.getIdInProgress);
		// At least one of the two ids must be set once GetIDs returns.
		Assert.NotEmpty(Temp.me.onesignalid + Temp.me.pushid);

		PushNotifications.GetIDsAndUpdate();
		Assert.False(PushNotifications.getIdInProgress);
		// A few frames let the update reach the Users row before it is read.
		Engine.RunFrames(5);
		string row = Http.Send("GET", "http://backend.example/tables/Users/100007").Text;
		Assert.Contains("\"onesignalid\":\"" + Temp.me.onesignalid + "\"", row);
		Assert.Contains("\"pushid\":\"" + Temp.me.pushid + "\"", row);
	}

	[Fact]
	public void TheStartOpensBranchFacebookAndAmplitudeWithTheUserAndShareTextsGetTheirLink()
	{
		World.Fresh();
		// Events recorded by earlier tests are skipped by this count.
		int n = Amplitude.Instance.Events.Count;
		string log = Output(() =>
		{
			Program.BuildFirstScene();
			Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Avatar"));
			ValnevioAnalytics.SetGender(AvatarManagement.Gender.FEMALE);
		});
		Assert.Contains("[Branch] initSession", log);
		Assert.Contains("[Facebook] ActivateApp", log);
		Assert.Contains("[Branch] setIdentity 100000", log);
		Assert.Contains("[analytics] Gender gender=FEMALE", log);
		string[] events = Amplitude.Instance.Events.Skip(n).ToArray();
		Assert.StartsWith("init ", events[0]);
		Assert.Contains("setUserId 100000", events);

		string text = IOSCapture.shareText;
		ValnevioBranch.SetShareText(PreVisualisation.MediaType.VIDEO);
		ValnevioBranch.SetShareText(PreVisualisation.MediaType.PHOTO);
		// The PHOTO text equals the original text plus one link, so each call rebuilds from the
		// base text. The video link is replaced, not appended. The link holds the escaped user id
		// and media type.
		Assert.Equal(text + " https://link.example/gab%2F100000%2FPHOTO", IOSCapture.shareText);
	}

	[Fact]
	public void TutoClickWalksItsStepsThenMarksClickDoneAndShowsRecord()
	{
		World.Fresh();
		Temp.me.id = "100000";
		TutoState click = Tuto("Click");
		// Record starts hidden, to be shown once Click is done.
		TutoState record = Tuto("Record", "showOnEnable", false);
		ParticleSystem particles = World.Add<ParticleSystem>("Particles");
		particles.transform.SetParent(On<Kudan.AR.KudanTracker>(World.Add<Camera>("Camera")).transform, false);
		AnimPlayer[] steps = { Anim("Step0"), Anim("Step1"), Anim("Step2") };
		World.Add<TutoClick>("Tuto", "stepGOs", steps.Select(s => s.gameObject).ToArray());
		Engine.Frame();
		Assert.True(Shown(click) && !Shown(record));

		int n = Amplitude.Instance.Events.Count;
		// Each step sends the current panel out and the next in. The first step also starts the
		// particles under the camera.
		TutoClick.NextStep();
		Assert.True(Is(steps[0], "Leave") && Is(steps[1], "Come") && particles.isPlaying);
		TutoClick.NextStep();
		Assert.True(Is(steps[1], "Leave") && Is(steps[2], "Come"));
		// The last step stays for over 100 frames and leaves within 10 more. Only then is Click
		// marked done, its hint hidden and Record shown.
		Engine.RunFrames(100);
		Assert.True(Is(steps[2], "Come"));
		Engine.RunFrames(10);
		Assert.True(Is(steps[2], "Leave") && TutoState.IsDone("Click") && !Shown(click) && Shown(record));
		Assert.Equal(1, PlayerPrefs.GetInt("Click"));
		// Completion is stored as 1 under "Click" and logged exactly once.
		Assert.Equal("logEvent Tuto done {\"user\":\"100000\",\"state\":\"Click\"}", Amplitude.Instance.Events.Skip(n).Single());
		// Once done, further steps change nothing.
		TutoClick.NextStep();
		Assert.True(Is(steps[2], "Leave"));
	}

	[Fact]
	public void TutoStepsCountOnceASessionUntilNbTimesAndShowOnADependancyOfExactlyOne()
	{
		World.Fresh();
		PlayerPrefs.SetInt("A", 1);
		PlayerPrefs.SetInt("B", 2);
		for (int session = 0; session < 3; session++)
		{
			// Each pass is a new start with the same preferences. Twice must show in the first two
			// sessions and be done in the third. A second SetAsDone in one session does not count
			// again. OnA shows because A is exactly 1, and OnB stays hidden at 2.
			World.Restart();
			TutoState twice = Tuto("Twice", "nbTimes", 2);
			TutoState a = Tuto("OnA", "showOnEnable", false, "dependancy", "A");
			TutoState b = Tuto("OnB", "showOnEnable", false, "dependancy", "B");
			Engine.Frame();
			Assert.Equal(session < 2, Shown(twice));
			Assert.Equal(session == 2, TutoState.IsDone("Twice"));
			Assert.True(Shown(a) && !Shown(b));
			TutoState.SetAsDone("Twice");
			TutoState.SetAsDone("Twice");
			Assert.Equal(Math.Min(session + 1, 2), PlayerPrefs.GetInt("Twice"));
			Assert.False(Shown(twice));
		}
		// Show displays a state whatever its count.
		TutoState.Show("OnB");
		Assert.True(Shown(TutoState.instances["OnB"]));
		Assert.False(TutoState.IsDone("Unknown"));
	}

	[Fact]
	public void FeedbackOpensTheMailAppWithEscapedSubjectAndBodyAndAnEmptyFieldSendsNothing()
	{
		World.Fresh();
		Temp.me.firstname = "Ann & Co";
		InputField field = World.Add<InputField>("Field");
		FeedbacksManager feedback = World.Add<FeedbacksManager>("Feedback", "inputField", field);
		// With an empty field nothing is opened.
		feedback.SendFeedback();
		Assert.Empty(Device.Log);
		field.text = "Hi? 100% & more";
		feedback.SendFeedback();
		// Subject and body are percent-encoded: space %20, & %26, ? %3F and % %25. After sending,
		// the field is cleared.
		Assert.Equal("OpenURL mailto:support@app.example?subject=Feedback%20from%20Ann%20%26%20Co&body=Hi%3F%20100%25%20%26%20more", Device.Log.Single());
		Assert.Equal("", field.text);
	}

	[Fact]
	public void AnimPlayerPlaysNoReverseBeforeForwardEndsNorForwardBeforeReverseEndsAndWaitsForItsTuto()
	{
		World.Fresh();
		AnimPlayer p = Anim("Come");
		// A reverse before any forward play does nothing. A reverse while forward runs is ignored,
		// and so is a forward while reverse runs. About 31 frames end either animation, after
		// which Toggle plays forward again.
		p.PlayRAnim();
		Assert.True(Is(p, "Default"));
		p.PlayAnim();
		p.PlayRAnim();
		Assert.True(Is(p, "Come"));
		Engine.RunFrames(31);
		p.PlayRAnim();
		p.PlayAnim();
		Assert.True(Is(p, "rCome"));
		Engine.RunFrames(31);
		p.ToggleAnim();
		Assert.True(Is(p, "Come"));

		TutoState click = Tuto("Click");
		// The hint waits for Click. After Click is done it still stays idle while the ghost is
		// visible, and plays on the first frame after the ghost is hidden.
		AnimPlayer hint = Anim("Hint", "tutoDependancy", "Click", "hasTutoDependancy", true);
		hint.gameObject.AddComponent<HideWhenGhost>();
		Engine.Frame();
		Assert.True(Is(hint, "Default"));
		click.Done();
		GhostManager.ghostIsVisible = true;
		hint.gameObject.SetActive(false);
		hint.gameObject.SetActive(true);
		Assert.True(Is(hint, "Default"));
		GhostManager.ghostIsVisible = false;
		Engine.Frame();
		Assert.True(Is(hint, "Hint"));
	}

	[Fact]
	public void SceneUILoadsWithItsAnimationKeepsServicesAndFillsTexts()
	{
		World.Fresh();
		Temp.me.firstname = "Ann Marie";
		Text welcome = World.Add<Text>("Welcome");
		welcome.gameObject.AddComponent<WelcomeMessage>();
		Text version = World.Add<Text>("Version", "text", "0.9");
		version.gameObject.AddComponent<VersionIndicator>();
		Sprite android = new Sprite();
		Image logo = World.Add<Image>("Logo");
		On<PlatformSpecificImage>(logo, "androidImage", android);
		SystemInfo.deviceModel = "iPad7,3";
		InvisibleOnIPad ipad = World.Add<InvisibleOnIPad>("Rate");
		SystemInfo.deviceModel = "Android Phone";
		GameObject service = World.Add<DontDestroyOnLoad>("Service").gameObject;
		GameObject loading = Engine.Prefab("Loading");
		GameObject spinner = new GameObject("Spinner");
		spinner.transform.SetParent(loading.transform, false);
		spinner.AddComponent<Animator>();
		Engine.SetField(spinner.AddComponent<AnimPlayer>(), "animName", "Loading");
		LoadScene button = World.Add<LoadScene>("Button", "sceneName", "AR", "loadingPrefab", loading);
		Engine.Frame();
		// Only the first name is used, and the version text is replaced by the app version.
		Assert.Equal("Hey Ann ! 1.0.0", welcome.text + " " + version.text);
		Assert.Same(android, logo.sprite);
		// The component added while the device model reads as an iPad is expected destroyed.
		Assert.True(ipad == null);

		// Load must show the loading prefab's animation at once and switch scene on the next
		// frame. The DontDestroyOnLoad object survives the switch, and the scene's text is
		// destroyed.
		button.Load();
		Assert.True(Is(UnityEngine.Object.FindObjectOfType<AnimPlayer>(), "Loading"));
		Engine.Frame();
		Assert.Equal("AR", SceneManager.GetActiveScene().name);
		Assert.True(service != null && welcome == null);
	}

	[Fact]
	public void ModelBehavioursDriveBlendshapesJawLightExplosionsAlignmentAndLock()
	{
		World.Fresh();
		SkinnedMeshRenderer body = World.Add<SkinnedMeshRenderer>("Body", "sharedMesh", new Mesh { blendShapeNames = new[] { "Smile", "Open", "Blink" } });
		body.SetBlendShapeWeight(1, 50);
		body.SetBlendShapeWeight(2, 30);
		DriveBlendshapes drive = World.Add<DriveBlendshapes>("Face", "bodySMR", body, "blendshapes",
			new[] { new BlendshapeValue { value = 80 }, new BlendshapeValue(), new BlendshapeValue { value = -1 } });
		// Value 80 is applied, the default entry leaves weight 50 unchanged, and -1 sets the
		// weight to 0.
		Assert.Equal("80 50 0", body.GetBlendShapeWeight(0) + " " + body.GetBlendShapeWeight(1) + " " + body.GetBlendShapeWeight(2));
		TeethManager jaw = World.Add<TeethManager>("Jaw", "body", body, "closedMouthRotation", 0f, "openMouthRotation", new[] { 20f }, "openMouthBlendshapes", new[] { "Open" });
		Engine.Frame();
		// With "Open" at 50, the jaw sits halfway between 0 and 20 degrees, at 10. At 100 it
		// reaches 20.
		Assert.Equal(10f, jaw.transform.localEulerAngles.x, 3);
		drive.gameObject.SetActive(false);
		body.SetBlendShapeWeight(1, 100);
		Engine.Frame();
		Assert.Equal(20f, jaw.transform.localEulerAngles.x, 3);
		// Disabling the driver resets its driven weight to 0.
		Assert.Equal(0f, body.GetBlendShapeWeight(0));

		Light sun = World.Add<Light>("Sun", "type", LightType.Directional);
		World.Add<Light>("Lamp");
		GameObject studio = World.Add<DisableDirectionnal>("Studio").gameObject;
		// Only the directional light is turned off while the studio is active, and it comes back
		// when the studio is disabled.
		Assert.False(sun.gameObject.activeSelf);
		studio.SetActive(false);
		Assert.True(sun.gameObject.activeSelf);

		Explosion fountain = World.Add<Explosion>("Fountain", "explosionPrefab", Engine.Prefab("Boom"));
		Engine.Frame();
		Engine.SetField(fountain, "startDate", DateTime.Now.AddSeconds(-6.5));
		Engine.Frame();
		// 6.5 seconds after its start date the fountain has no child. At 7 seconds, two frames
		// give exactly one explosion.
		Assert.Equal(0, fountain.transform.childCount);
		Engine.SetField(fountain, "startDate", DateTime.Now.AddSeconds(-7));
		Engine.Frame();
		Engine.Frame();
		Assert.Equal(1, fountain.transform.childCount);

		RectTransform panel = World.Add<RectTransform>("Panel", "size", new Vector2(400, 800));
		RectTransform bar = World.Add<RectTransform>("Bar");
		bar.SetParent(panel, false);
		On<ForceAlignment>(bar);
		Engine.Frame();
		Assert.Equal(-350f, bar.localPosition.y);

		Model model = new Model { prefab = new GameObject("Dance"), unlocked = false };
		GameObject padlock = new GameObject("Lock");
		Text label = World.Add<Text>("Label");
		FeelingIcon icon = World.Add<FeelingIcon>("Icon", "iconImage", World.Add<Image>("Icon"), "labelImages", new Image[0], "labelText", label, "lockIndicator", padlock);
		icon.Init(model);
		Engine.Frame();
		// A locked model shows the padlock and disables the label, but the label text is still the
		// prefab's name.
		Assert.True(padlock.activeSelf && !label.enabled && label.text == "Dance");
		model.unlocked = true;
		Engine.Frame();
		Assert.True(!padlock.activeSelf && label.enabled);
		// An icon without a lock indicator.
		World.Add<FeelingIcon>("Bare", "iconImage", World.Add<Image>("Icon"), "labelImages", new Image[0], "labelText", World.Add<Text>("Label")).Init(model);
		Assert.DoesNotContain("Exception", Output(Engine.Frame));
	}
}
