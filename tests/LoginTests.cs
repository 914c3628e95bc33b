/*
 * Tests sign-up, login, import from the files under backend/ovh, new-id allocation, user lookups
 * and id updates against the backend's /tables HTTP endpoints. Each test starts from World.Fresh()
 * and seeds rows with POSTs. It then drives the app by building the first scene or by running its
 * coroutines on an AzureService object. Results are read from the active scene, PlayerPrefs and
 * the app's statics, and from rows fetched back with GET.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using AzureDatabase;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LoginTests
{
	/// <summary>
	/// A customization string. The import test reads gender "F", top "FTDress" and topColor
	/// ".90,.10,.10,1.00" from it, and the stored-id test expects top "FTDress".
	/// </summary>
	const string Look = "F;1.00,.80,.60,1.00;FHLong;.10,.10,.10,1.00;FANothing;.00,.00,.00,1.00;FTDress;.90,.10,.10,1.00;FPSkirt;.00,.00,.00,1.00;FSBoots;.20,.20,.20,1.00;";

	static void Row(string table, string json)
	{
		// Any status other than 201 fails the test at the seeding step, not later at some
		// unrelated assertion.
		Assert.Equal(201, Http.Send("POST", "http://backend.example/tables/" + table, Encoding.UTF8.GetBytes(json), "application/json").Status);
	}

	static JsonNode Get(string table, string id)
	{
		Http.Response r = Http.Send("GET", "http://backend.example/tables/" + table + "/" + id);
		// Any status other than 200 yields null, so tests check that a row is absent with
		// Assert.Null.
		return r.Status == 200 ? JsonNode.Parse(r.Text) : null;
	}

	static bool Reached(string scene)
	{
		return Engine.RunUntil(() => SceneManager.GetActiveScene().name == scene);
	}

	/// <summary>Runs a coroutine on AzureService, as the app's database calls run, to its end.</summary>
	static void Run(IEnumerator routine)
	{
		bool done = false;
		// Each call adds a new AzureService object. Then flips done only once the routine has
		// ended, so a routine that does not finish within the 2000 limit fails the assertion.
		World.Add<AzureService>("AzureService").StartCoroutine(Then(routine, () => done = true));
		Assert.True(Engine.RunUntil(() => done, 2000));
	}

	static IEnumerator Then(IEnumerator routine, System.Action after)
	{
		// The routine is yielded as a nested coroutine, so after() runs only when it is complete.
		yield return routine;
		after();
	}

	static void Legacy(string json)
	{
		// The pp folder is where the import test puts the picture 42.jpg. users.json holds the
		// JSON array of users that GetUserOrImportFromOVH reads.
		Directory.CreateDirectory(Path.Combine(World.BackendDir, "ovh", "pp"));
		File.WriteAllText(Path.Combine(World.BackendDir, "ovh", "users.json"), json);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void FoundDeviceLogsInToARWithItsIdsRefreshed(bool byOnesignal)
	{
		World.Fresh();
		string onesignal = null, push = null;
		// The captured ids are both what the seeded row may be matched by and what the updated row
		// must hold afterwards.
		OneSignal.IdsAvailable((o, p) => { onesignal = o; push = p; });
		string device = SystemInfo.deviceUniqueIdentifier;
		// With byOnesignal true the row matches only by onesignal id and holds a stale device id;
		// with false it is the other way round. Either way, login must find 100004.
		Row("Users", "{\"id\":\"100004\",\"username\":\"ann\",\"phonenumber\":\"\",\"onesignalid\":\"" + (byOnesignal ? onesignal : "old") + "\",\"deviceid\":\"" + (byOnesignal ? "old" : device) + "\"}");

		Program.BuildFirstScene();
		Assert.True(Reached("AR"));
		Assert.Equal("100004", PlayerPrefs.GetString("UserID"));
		// Reaching AR comes before the id update has reached the backend, so frames are run before
		// the row is read.
		Engine.RunFrames(10);
		JsonNode row = Get("Users", "100004");
		Assert.Equal("ann", (string)row["username"]);
		Assert.Equal(device, (string)row["deviceid"]);
		Assert.Equal(onesignal, (string)row["onesignalid"]);
		Assert.Equal(push, (string)row["pushid"]);
		// No second user was created alongside the found one.
		Assert.Null(Get("Users", "100005"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void StoredIdLogsInToARWithTheSavedFriendsCustomizationAndPictureDates(bool online)
	{
		World.Fresh();
		Row("Users", "{\"id\":\"100002\",\"phonenumber\":\"\"}");
		PlayerPrefs.SetString("UserID", "100002");
		// Friends entries are "id,name;" and updateDates entries are "id,date;". The customization
		// keys are prefixed with the user id.
		PlayerPrefs.SetString("Friends", "100003,Bob;");
		PlayerPrefs.SetString("100002Customization", Look);
		PlayerPrefs.SetString("100002customizationUpdateDate", "2020-01-02 03:04:05");
		PlayerPrefs.SetString("updateDates", "100003,2020-01-01 00:00:00;");
		if (!online)
		{
			// StopBackend points requests at port 1, so every call fails. Login must still reach
			// AR from PlayerPrefs alone, with connected false.
			World.StopBackend();
		}

		Program.BuildFirstScene();
		Assert.True(Reached("AR"));
		Assert.Equal("100002", Temp.me.id);
		Assert.Equal(online, InternetConnection.connected);
		Assert.True(Friends.IsAFriend("100003"));
		Assert.Equal("FTDress", Temp.me.customization.top);
		Assert.Equal(new System.DateTime(2020, 1, 2, 3, 4, 5), Temp.me.customizationUpdateDate);
		Assert.Equal("2020-01-01 00:00:00", PPsManager.updateDates["100003"]);
		if (online)
		{
			Engine.RunFrames(10);
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)Get("Users", "100002")["deviceid"]);
		}
	}

	/// <summary>
	/// Builds the sign-up screen with its fields set by serialized name. AzureService and
	/// CustomizationUpdater get DontDestroyOnLoad so they survive the load of Avatar, where the
	/// saved customization is checked. The Loading prefab gets a Spinner child carrying an
	/// AnimPlayer, whose presence the refusal test checks.
	/// </summary>
	static PostDigitsRegister Profile(string username, string firstname, string lastname, out Text error)
	{
		World.Add<AzureService>("AzureService").gameObject.AddComponent<DontDestroyOnLoad>();
		World.Add<CustomizationUpdater>("CustomizationUpdater").gameObject.AddComponent<DontDestroyOnLoad>();
		GameObject loading = Engine.Prefab("Loading");
		GameObject spinner = new GameObject("Spinner");
		spinner.transform.SetParent(loading.transform, false);
		spinner.AddComponent<Animator>();
		spinner.AddComponent<AnimPlayer>();
		error = World.Add<Text>("Error");
		return World.Add<PostDigitsRegister>("Profile",
			"usernameIF", World.Add<InputField>("Username", "text", username),
			"firstnameIF", World.Add<InputField>("Firstname", "text", firstname),
			"lastnameIF", World.Add<InputField>("Lastname", "text", lastname),
			"errorText", error, "loadingPrefab", loading);
	}

	[Fact]
	public void SignUpCreatesTheUserSavesItsCustomizationAndLoadsAvatar()
	{
		World.Fresh();
		// With no rows, the first id handed out is 100000.
		Profile("ann", "Ann", "Lee", out Text error).TryRegister();
		Assert.True(Reached("Avatar"));
		JsonNode row = Get("Users", "100000");
		Assert.Equal("ann", (string)row["username"]);
		Assert.Equal("Lee", (string)row["lastname"]);
		Assert.Equal("100000", Temp.me.id);
		Assert.True(Temp.isLogin);
		// A new user's default customization starts with "M;".
		Assert.StartsWith("M;", PlayerPrefs.GetString("100000Customization"));
		Assert.NotNull(Object.FindObjectOfType<CustomizationUpdater>().toSave);
		Assert.Equal("", error.text);
	}

	[Fact]
	public void SignUpRefusesAMissingFieldAndAUsernameTakenHereOrInTheLegacyDatabase()
	{
		World.Fresh();
		// "ann" is taken in Users and "bob" only in the ovh file, so both sources must be checked.
		Row("Users", "{\"id\":\"100000\",\"username\":\"ann\",\"phonenumber\":\"\"}");
		Legacy("[{\"id\":\"7\",\"username\":\"bob\",\"phonenumber\":\"0611111111\"}]");
		// Each case is username, first name, last name and the expected error. The first has an
		// empty last name.
		string[][] cases = { new[] { "cat", "Cat", "", "Oops.. something's missing" },
			new[] { "ann", "Ann", "Lee", "Oops.. ann is already taken" },
			new[] { "bob", "Bob", "Ray", "Oops.. bob is already taken" } };
		foreach (string[] c in cases)
		{
			Profile(c[0], c[1], c[2], out Text error).TryRegister();
			Engine.RunFrames(5);
			Assert.Equal(c[3], error.text);
			Assert.Null(Object.FindObjectOfType<AnimPlayer>());
		}
		// No user was created, since the next free id would have been 100001, and no scene was
		// loaded.
		Assert.Null(Get("Users", "100001"));
		Assert.Equal("", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ALegacyUserIsImportedWithItsPictureAndCustomizationAndAKnownPhoneIsLeft()
	{
		World.Fresh();
		Row("Users", "{\"id\":\"100000\",\"username\":\"cat\",\"phonenumber\":\"0622222222\"}");
		// User 42 has a new phone and a picture, 43's phone already belongs to 100000, and 44's
		// phone has spaces.
		Legacy("[{\"id\":\"42\",\"username\":\"bob\",\"firstname\":\"Bob\",\"lastname\":\"Ray\",\"phonenumber\":\"0611111111\",\"pushid\":\"p42\",\"customization\":\"" + Look + "\"},"
			+ "{\"id\":\"43\",\"username\":\"cat\",\"phonenumber\":\"0622222222\"},"
			+ "{\"id\":\"44\",\"username\":\"dan\",\"phonenumber\":\"06 33 33 33 33\",\"customization\":\"" + Look + "\"}]");
		byte[] picture = { 0xFF, 0xD8, 1, 2, 3 };
		File.WriteAllBytes(Path.Combine(World.BackendDir, "ovh", "pp", "42.jpg"), picture);

		Run(UsersUtilities.GetUserOrImportFromOVH("0611111111"));
		Run(UsersUtilities.GetUserOrImportFromOVH("0622222222"));
		Run(UsersUtilities.GetUserOrImportFromOVH("06 33 33 33 33"));
		// The spaced phone is looked up twice. The cache key has its spaces removed
		// ("0633333333").
		Run(UsersUtilities.GetUserOrImportFromOVH("06 33 33 33 33"));

		JsonNode row = Get("Users", "42");
		Assert.Equal("bob Bob Ray 0611111111 p42", row["username"] + " " + row["firstname"] + " " + row["lastname"] + " " + row["phonenumber"] + " " + row["pushid"]);
		Assert.Equal(picture, Http.Send("GET", "https://storage.example/pps/42").Body);
		JsonNode look = Get("Customization", "42");
		Assert.Equal("F FTDress .90,.10,.10,1.00", look["gender"] + " " + look["top"] + " " + look["topColor"]);
		// User 43 is not imported because its phone already maps to the existing user 100000.
		Assert.Null(Get("Users", "43"));
		Assert.Equal("100000", UsersUtilities.userFromPhone["0622222222"].id);
		Assert.Equal("44", UsersUtilities.userFromPhone["0633333333"].id);
	}

	[Fact]
	public void NewIdsStartAt100000AboveLegacyIdsThenFollowTheHighest()
	{
		World.Fresh();
		// Id 42 lies below 100000, so the first new id is 100000 and the second follows the
		// highest, 100001.
		Row("Users", "{\"id\":\"42\",\"phonenumber\":\"\"}");
		Users first = new Users("d1", "o1", "p1");
		Run(UsersUtilities.CreateNewUser(first));
		Users second = new Users("d2", "o2", "p2");
		Run(UsersUtilities.CreateNewUser(second));
		Assert.Equal("100000", first.id);
		Assert.Equal("100001", second.id);
		Assert.Equal("d2", (string)Get("Users", "100001")["deviceid"]);
		// Creating a user also writes a Customization row with the default top "MTTshirt".
		Assert.Equal("MTTshirt", (string)Get("Customization", "100001")["top"]);
	}

	[Fact]
	public void LookupsFindOneRowAndNoneWhenAbsentOrSeveral()
	{
		World.Fresh();
		// Rows 2 and 3 share "o2", "d2" and "bob", so those lookups find several rows and cache
		// nothing. "o3", "d3" and "cat" find none, leaving one key per cache.
		Row("Users", "{\"id\":\"1\",\"username\":\"ann\",\"onesignalid\":\"o1\",\"deviceid\":\"d1\"}");
		Row("Users", "{\"id\":\"2\",\"username\":\"bob\",\"onesignalid\":\"o2\",\"deviceid\":\"d2\"}");
		Row("Users", "{\"id\":\"3\",\"username\":\"bob\",\"onesignalid\":\"o2\",\"deviceid\":\"d2\"}");
		Run(UsersUtilities.GetUserFromOnesignalID("o1"));
		Run(UsersUtilities.GetUserFromOnesignalID("o2"));
		Run(UsersUtilities.GetUserFromOnesignalID("o3"));
		Run(UsersUtilities.GetUserFromDeviceID("d1"));
		Run(UsersUtilities.GetUserFromDeviceID("d2"));
		Run(UsersUtilities.GetUserFromDeviceID("d3"));
		Run(UsersUtilities.GetUserFromUsername("ann"));
		Run(UsersUtilities.GetUserFromUsername("bob"));
		Run(UsersUtilities.GetUserFromUsername("cat"));
		Assert.Equal(new[] { "o1" }, UsersUtilities.userFromOnesignalID.Keys);
		Assert.Equal("1", UsersUtilities.userFromOnesignalID["o1"].id);
		Assert.Equal(new[] { "d1" }, UsersUtilities.userFromDeviceID.Keys);
		Assert.Equal("1", UsersUtilities.userFromDeviceID["d1"].id);
		Assert.Equal(new[] { "ann" }, UsersUtilities.userFromUsername.Keys);
		Assert.Equal("1", UsersUtilities.userFromUsername["ann"].id);
	}

	[Fact]
	public void AnUpdateOnAndroidDeletesThenInsertsTheWholeRow()
	{
		World.Fresh();
		// The "extra" column is gone after the update while the username and phone remain, which
		// shows the row is rebuilt whole rather than patched.
		Row("Users", "{\"id\":\"100000\",\"username\":\"ann\",\"phonenumber\":\"061\",\"onesignalid\":\"o1\",\"deviceid\":\"d1\",\"extra\":\"x\"}");
		Run(UsersUtilities.UpdateIDs("100000", "d2", "o2", "p2"));
		JsonNode row = Get("Users", "100000");
		Assert.Equal("ann 061 d2 o2 p2", row["username"] + " " + row["phonenumber"] + " " + row["deviceid"] + " " + row["onesignalid"] + " " + row["pushid"]);
		Assert.Null(row["extra"]);
	}
}
