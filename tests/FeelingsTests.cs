/*
 * Tests for the feelings scene. Each test calls World.Fresh and then Build, reaching the scene's
 * objects through the static imports of World and FeelingsScene. They cover the paged book of
 * feelings and how it snaps, the hologram shown in AR for a chosen feeling, the text bubble, ghost
 * tracking and following, switching holograms, and how each kind of trophy unlocks. Some tests
 * write PlayerPrefs between World.Fresh and Build, and their assertions show that Build picks
 * those values up. The small helpers read or drive the same scene objects, so they only work after
 * Build.
 */
using System;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static World;
using static FeelingsScene;

public class FeelingsTests
{
	/// <summary>
	/// Joins the texts inside each FeelingPage with commas and the pages with "|", so a book of two
	/// pages with A and B on the first and C on the second reads "A,B|C".
	/// </summary>
	static string Pages() => string.Join("|", Book.GetComponentsInChildren<FeelingPage>().Select(p => string.Join(",", p.GetComponentsInChildren<Text>().Select(t => t.text))));

	static void AtPage(int page)
	{
		// Sixty frames let the book finish moving, because the next line checks an exact resting
		// position.
		Engine.RunFrames(60);
		// Each page sits 320 units further left, starting from 25: page 0 is at 25, page 1 at -295
		// and page 2 at -615.
		Assert.Equal(25 - page * 320, Book.transform.localPosition.x);
		// The indicator whose child index equals the page must carry the Selected sprite.
		Assert.Same(Selected, Indicators.GetChild(page).GetComponent<Image>().sprite);
	}

	static void Swipe(float dx, int page)
	{
		// A single fake touch is held while the book is moved by dx, which stands for a drag. The
		// touch is cleared after one frame, which stands for the release, and the book must then
		// snap to the expected page.
		Input.touches = new Touch[1];
		Book.transform.localPosition += new Vector3(dx, 0, 0);
		Engine.Frame();
		Input.touches = new Touch[0];
		AtPage(page);
	}

	[Fact]
	public void BookHasTrophiesThenNewModelsFirstStartsOnPageOneAndSnapsOnSwipes()
	{
		World.Fresh();
		Build();
		Assert.Equal("Star,Wave,Dance,Sun,Hug|Sad,Happy,Angry,Love|Laugh,Cry", Pages());
		// The book opens on page 1, the first page after the trophies.
		AtPage(1);
		// From page 1 a drag of -60 reaches page 2. The same drag again stays on page 2 because it
		// is the last page, and +60 goes back to page 1.
		Swipe(-60, 2);
		Swipe(-60, 2);
		Swipe(60, 1);

		World.Fresh();
		// When Build gets an order string, the models on the second page follow that order and all
		// six fit on a single page.
		Build("Happy Sad Angry Love Laugh Cry");
		Assert.Equal("Star,Wave,Dance,Sun,Hug|Happy,Sad,Angry,Love,Laugh,Cry", Pages());
	}

	[Fact]
	public void FocusClosestRoundsToTheNearestPageAndClamps()
	{
		World.Fresh();
		Build();
		// Worked cases: -450 is 155 from page 1 (-295) and 165 from page 2 (-615), so it rounds to
		// 1. -500 is closer to page 2. -5000 clamps to the last page and 400 clamps to page 0.
		foreach (var (x, page) in new[] { (-450, 1), (-500, 2), (-5000, 2), (400, 0) })
		{
			Book.transform.localPosition = new Vector3(x, 0, 0);
			Book.FocusClosest();
			AtPage(page);
		}
	}

	[Fact]
	public void UnlockedFeelingShowsInARForTheUserThenTheHubComesBack()
	{
		World.Fresh();
		Build();
		Feeling("Happy").Select();
		Engine.RunFrames(10);
		GameObject holo = HologramManager.hologram;
		// Selecting an unlocked feeling places the hologram of that name, active, under the object
		// named HologramSon.
		Assert.True(holo.name == "Happy" && holo.activeInHierarchy && holo.transform.parent.name == "HologramSon");
		// After the Driver moves, one frame is enough for the hologram's root to reach the same x.
		Driver.transform.position = new Vector3(5, 0, 0);
		Engine.Frame();
		Assert.Equal(5, holo.transform.root.position.x);
		Assert.Same(Temp.me, holo.GetComponentInChildren<AvatarManagement>().currentUser);
		// In AR the book is hidden, ArView is shown and the hub is hidden. The background colour
		// and the icon come from the chosen model.
		Assert.True(!Book.gameObject.activeSelf && ArView.activeSelf && Hub.isHidden);
		Assert.Equal(ModelsManager.models["Happy"].color, Background.color);
		Assert.Same(ModelsManager.models["Happy"].icon, Icon.sprite);
		// ShowHub undoes all three of these states.
		Hub.ShowHub();
		Assert.True(Book.gameObject.activeSelf && !ArView.activeSelf && !Hub.isHidden);
	}

	[Fact]
	public void PlaceholderBecomesTheAvatarKeepingTransformAnimatorsChildren()
	{
		World.Fresh();
		Build();
		// The placeholder is the first child of the Happy prefab. The two Hat objects added under
		// it must end up under the avatar.
		GameObject placeholder = ModelsManager.models["Happy"].prefab.transform.GetChild(0).gameObject;
		Obj("Hat", placeholder);
		Obj("Hat", placeholder);
		Holo.SetHologram("Happy");
		Engine.RunFrames(10);
		AvatarManagement avatar = HologramManager.hologram.GetComponentInChildren<AvatarManagement>();
		Assert.Equal("Avatar", avatar.name);
		Assert.Equal(Vector3.up, avatar.transform.localPosition);
		Assert.Equal("MaleFemale", avatar.maleParent.GetComponent<Animator>().runtimeAnimatorController.name + avatar.femaleParent.GetComponent<Animator>().runtimeAnimatorController.name);
		Assert.True(avatar.GetComponent<Animator>().applyRootMotion);
		// Three direct Hat children are expected under the avatar, and two of them are the ones
		// added to the placeholder above.
		Assert.Equal(3, avatar.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith("Hat") && t.parent == avatar.transform));
		// The true argument also counts inactive objects, so no LoadAvatarOnAwake may remain
		// anywhere in the hologram.
		Assert.Empty(HologramManager.hologram.GetComponentsInChildren<LoadAvatarOnAwake>(true));
	}

	[Fact]
	public void TypingShowsTheBubbleAndEmptyOrResetTextHidesIt()
	{
		World.Fresh();
		Build();
		Feeling("Happy").Select();
		Engine.RunFrames(10);
		GameObject bubble = HologramManager.bubble;
		Type("Hello");
		Assert.True(bubble.activeSelf && TextManager.HasText());
		Assert.Equal("Hello", bubble.GetComponentInChildren<Text>().text);
		// Empty text hides the bubble again.
		Type("");
		Assert.False(bubble.activeSelf);
		Type("Hi");
		// Going back to the hub with text still typed must hide the bubble and empty both the
		// input field and the bubble's text.
		Hub.ShowHub();
		Assert.False(bubble.activeSelf || TextManager.HasText());
		Assert.Equal("", Field.text + bubble.GetComponentInChildren<Text>(true).text);
	}

	static void Type(string text)
	{
		Field.text = text;
		Typer.UpdateText();
	}

	static bool Shows(GameObject ghost)
	{
		// A ghost whose renderers are all disabled counts as hidden even while its object is
		// active.
		return ghost.activeInHierarchy && ghost.GetComponentsInChildren<Renderer>().Any(r => r.enabled);
	}

	[Fact]
	public void GhostShowsInARUntilForceHiddenAndTheHologramCanFollowIt()
	{
		World.Fresh();
		Build();
		Feeling("Happy").Select();
		Engine.RunFrames(10);
		GameObject ghost = GhostManager.ghost;
		Assert.True(ghost.GetComponent<AvatarManagement>().ghost && Shows(ghost) && !Lamp.activeSelf && !HideMe.activeSelf);
		// Losing tracking hides the ghost and shows Lamp and HideMe. Getting tracking back shows
		// the ghost and hides HideMe.
		KudanObjects.StopTracking();
		Engine.RunFrames(2);
		Assert.True(!Shows(ghost) && Lamp.activeSelf && HideMe.activeSelf);
		KudanObjects.StartTracking();
		Engine.RunFrames(2);
		Assert.True(Shows(ghost) && !HideMe.activeSelf);
		ghost.transform.position = new Vector3(2, 0, 6);
		Driver.transform.position = new Vector3(-1, 0, 3);
		// Following the ghost moves the hologram's Follow onto the ghost's position, hides the
		// ghost and sets the animator speed to 0.
		Holo.FollowGhost(true);
		Engine.RunFrames(5);
		Follow follow = HologramManager.hologram.GetComponentInParent<Follow>();
		Assert.True(follow.toFollow == ghost && !Shows(ghost));
		Assert.Equal(ghost.transform.position, follow.transform.position);
		Animator anim = HologramManager.hologram.GetComponentInChildren<Animator>();
		Assert.Equal(0, anim.speed);
		// The animator belongs to Happy, so the test switches to Sad, stops following, and then
		// switches back to Happy to see its speed restored to 1.
		Holo.SetHologram("Sad");
		Engine.RunFrames(10);
		Holo.FollowGhost(false);
		Engine.RunFrames(2);
		Assert.True(follow.toFollow == Driver && Shows(ghost));
		Assert.Equal(Driver.transform.position, follow.transform.position);
		Holo.SetHologram("Happy");
		Engine.RunFrames(10);
		Assert.Equal(1, anim.speed);

		Hub.ShowHub();
		Engine.RunFrames(2);
		Assert.True(!Shows(ghost) && HideMe.activeSelf && Lamp.activeSelf);
	}

	[Fact]
	public void SetHologramIgnoresUnknownAndRepeatedModelsAndEndsOnTheNewOne()
	{
		World.Fresh();
		Build();
		// An unknown name is ignored, so Happy is the one shown.
		Holo.SetHologram("Nope");
		Holo.SetHologram("Happy");
		Engine.RunFrames(10);
		GameObject happy = HologramManager.hologram;
		Animator anim = happy.GetComponentInChildren<Animator>();
		anim.Play("Wave");
		// Asking again for the model already shown leaves it alone, so the Wave state keeps
		// playing.
		Holo.SetHologram("Happy");
		Engine.RunFrames(10);
		Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
		// Sad is asked for and Angry follows one frame later, and only Angry may remain as the
		// single child under HologramSon.
		Holo.SetHologram("Sad");
		Engine.Frame();
		Holo.SetHologram("Angry");
		Engine.RunFrames(10);
		Transform son = happy.transform.parent;
		Assert.Equal("Angry", son.GetComponentsInChildren<Transform>().Single(t => t.parent == son).name);
		Holo.SetHologram("Happy");
		Engine.RunFrames(10);
		// Happy comes back as the same object, with its particles playing, its scale at one and
		// its animation reset.
		Assert.True(happy == HologramManager.hologram && happy.GetComponentInChildren<ParticleSystem>().isPlaying && happy.transform.localScale == Vector3.one);
		Assert.False(anim.GetCurrentAnimatorStateInfo(0).IsName("Wave"));

		// A model without its prefab yet shows Default; choosing another one drops the wait.
		ModelsManager.models["Default"] = new Model { prefab = Engine.Prefab("Default") };
		// With Love's prefab set to null, asking for Love shows Default. Asking for Cry afterwards
		// cancels the wait, so restoring Love's prefab later does not switch back to Love.
		Holo.SetHologram("Default");
		GameObject love = ModelsManager.models["Love"].prefab;
		ModelsManager.models["Love"].prefab = null;
		Holo.SetHologram("Love");
		Engine.RunFrames(10);
		Assert.Equal("Default", HologramManager.hologram.name);
		Holo.SetHologram("Cry");
		Engine.RunFrames(10);
		ModelsManager.models["Love"].prefab = love;
		Engine.RunFrames(10);
		Assert.Equal("Cry", HologramManager.hologram.name);
	}

	static bool Unlocked(string model) => ModelsManager.models[model].unlocked;

	/// <summary>
	/// A feeling counts as locked while its second child, index 1, is active.
	/// </summary>
	static bool Locked(string model) => Feeling(model).transform.GetChild(1).gameObject.activeSelf;

	static Button Hint(string model)
	{
		Feeling(model).Select();
		// Hint selects the feeling and returns the popup's button.
		Popup(out Button go);
		return go;
	}

	[Fact]
	public void TrophiesStartLockedOrSavedAndRateOrInviteUnlockWhenBackWithin60s()
	{
		World.Fresh();
		// A saved TrophyDays of 1 makes Sun, and only Sun, start unlocked.
		PlayerPrefs.SetInt("TrophyDays", 1);
		Build();
		Assert.All(new[] { "Star", "Wave", "Dance", "Sun", "Hug" }, m => Assert.True(ModelsManager.models[m].isTrophy && Unlocked(m) == (m == "Sun") && Locked(m) != (m == "Sun")));
		Feeling("Star").Select();
		Assert.StartsWith("Rate ", Popup(out Button go));
		Assert.Equal("GO", go.GetComponentInChildren<Text>().text);
		go.onClick.Invoke();
		Assert.Contains(Device.Log, l => l.StartsWith("OpenURL market://"));
		// The wait started by the first click is moved back 61 seconds, so coming back does not
		// unlock the trophy.
		Engine.SetField(TrophiesManager.trophyForModel["Star"], "startWaitingTime", DateTime.Now.AddSeconds(-61));
		Engine.Focus(true);
		Assert.False(Unlocked("Star"));
		// A second click starts a fresh wait, so coming back right away unlocks it and stores
		// TrophyRate. One more frame removes the lock and enables the feeling's Text.
		go.onClick.Invoke();
		Engine.Focus(true);
		Assert.Equal(1, PlayerPrefs.GetInt("TrophyRate"));
		Engine.Frame();
		Assert.True(!Locked("Star") && Feeling("Star").GetComponent<Text>().enabled);

		// The invite trophy opens an sms link and unlocks when the app regains focus.
		Hint("Hug").onClick.Invoke();
		Assert.Contains(Device.Log, l => l.StartsWith("OpenURL sms:?body="));
		Assert.False(Unlocked("Hug"));
		Engine.Focus(true);
		Assert.True(Unlocked("Hug"));
	}

	[Fact]
	public void UrlTrophyUnlocksOnItsUrlFromItsButtonOrAnOpenURL()
	{
		World.Fresh();
		Build();
		// Opening an unrelated URL unlocks nothing. The Wave hint button opens the follow URL, and
		// the next focus unlocks Wave.
		Add<OpenURL>(Obj("Other"), "url", "https://other.example").Open();
		Engine.Focus(true);
		Assert.False(Unlocked("Wave"));
		Hint("Wave").onClick.Invoke();
		Assert.Contains("OpenURL https://follow.example/us", Device.Log);
		Engine.Focus(true);
		Assert.True(Unlocked("Wave"));

		World.Fresh();
		Build();
		// Opening the follow URL through any OpenURL component also unlocks Wave.
		Add<OpenURL>(Obj("Follow"), "url", "https://follow.example/us").Open();
		Engine.Focus(true);
		Assert.True(Unlocked("Wave"));
	}

	[Fact]
	public void ShareTrophyCountsSharesToItsServicesWithTextAcrossStarts()
	{
		World.Fresh();
		Build();
		Feeling("Happy").Select();
		Type("Hi");
		// Of these three shares, only the Facebook share made with non-empty text raises the count
		// to 1. The Messenger share and the share with empty text are not counted.
		Preview.ShareWithMessenger();
		Type("");
		Preview.ShareWithFacebook();
		Type("Hi");
		Preview.ShareWithFacebook();
		Assert.Equal(1, PlayerPrefs.GetInt("TrophyShareFacebookTwitter"));
		Engine.Focus(true);
		Assert.False(Unlocked("Dance"));

		// The count survives World.Restart, and the popup shows one share still needed. A Twitter
		// share with text then unlocks Dance.
		World.Restart();
		Build();
		Feeling("Dance").Select();
		Assert.EndsWith("(1 remaining)", Popup(out _));
		Feeling("Happy").Select();
		Type("Hi");
		Preview.ShareWithTwitter();
		Engine.Focus(true);
		Assert.True(Unlocked("Dance"));
	}

	[Fact]
	public void DaysTrophyUnlocksOnConsecutiveDaysOnceLandscape()
	{
		int d = DateTime.Now.DayOfYear;
		World.Fresh();
		// UseDays holds day-of-year numbers separated by ";". Here only yesterday is stored.
		PlayerPrefs.SetString("UseDays", (d - 1) + ";");
		Build();
		// Switching to landscape adds today, giving "d-1;d;". Two days are not enough, and the
		// popup has no button.
		SwitchToLandscape.StartSwitch();
		Engine.RunFrames(5);
		Assert.False(Unlocked("Sun"));
		Assert.Equal((d - 1) + ";" + d + ";", PlayerPrefs.GetString("UseDays"));
		Feeling("Sun").Select();
		Assert.StartsWith("Come 3 days", Popup(out Button none));
		Assert.Null(none);

		World.Fresh();
		// With two earlier days stored, the build alone does not unlock Sun. Only the switch to
		// landscape adds the third day and unlocks it.
		PlayerPrefs.SetString("UseDays", (d - 2) + ";" + (d - 1) + ";");
		Build();
		Engine.RunFrames(5);
		Assert.False(Unlocked("Sun"));
		SwitchToLandscape.StartSwitch();
		Engine.RunFrames(5);
		Assert.True(Unlocked("Sun"));
		Assert.StartsWith("Congrats", Popup(out Button go));
		// The button on the congratulations popup takes the book to page 0.
		go.onClick.Invoke();
		AtPage(0);
	}
}
