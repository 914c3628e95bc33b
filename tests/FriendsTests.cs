/*
 * Tests for friend syncing, run against a backend filled by FriendsScene's Login: four users, with
 * A logged in. Updater installs PhoneContacts and FriendsUpdater and counts each finished pass,
 * and Pass waits for the next one. The tests check when passes run, how they read friendships and
 * requests, and how they stop when the connection is lost and resume when it returns. They also
 * cover the friends, contacts, requests and icon lists that a pass rebuilds, picture downloads
 * keyed on update dates, user search, and the queues that remove duplicates. Pointing
 * Settings.BackendUrl at an unreachable local port is how the tests simulate being offline.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static FriendsScene;

public class FriendsTests
{
	/// <summary>
	/// Lists are compared by id so that order matters.
	/// </summary>
	static List<string> Ids(List<UserData> users)
	{
		return users.ConvertAll(u => u.id);
	}

	[Fact]
	public void SyncPassesEveryPeriodReadRequestsBothWaysStopOfflineAndResume()
	{
		World.Fresh();
		Login();
		// Setup: A and B are friends, C has sent A a request, and A has sent B a request. A pass
		// must read requests in both directions.
		Pair("Friendship", A, B);
		Pair("FriendRequest", C, A);
		Pair("FriendRequest", A, B);
		World.Add<InternetConnection>("InternetConnection");
		Updater();
		Pass();
		Assert.Equal(new[] { B }, Ids(Friends.friends));
		Assert.True(Friends.InvitedBy(C) && !Friends.AlreadySent(C));
		Assert.True(Friends.AlreadySent(B) && !Friends.InvitedBy(B));

		Pair("Friendship", D, A);
		// The next pass starts at least about 9.9 seconds after the last one, and the new D>A
		// friendship appears in it, listed before B.
		float start = Time.time;
		Pass();
		Assert.True(Time.time - start >= 9.9f);
		Assert.Equal(new[] { D, B }, Ids(Friends.friends));

		// Cut right after a pass: the loss is seen before the next one.
		string url = Settings.BackendUrl;
		// The backend becomes unreachable, the connection is seen as lost, and 900 frames then
		// pass without another pass ending.
		Settings.BackendUrl = "http://127.0.0.1:1";
		Assert.True(Engine.RunUntil(() => !InternetConnection.connected));
		int n = passes;
		Engine.RunFrames(900);
		Assert.Equal(n, passes);

		Settings.BackendUrl = url;
		Pair("Friendship", A, C);
		// After reconnecting, C gets a stored picture and a Customization date, so its picture can
		// be fetched once the connection is back.
		Http.Send("PUT", "https://storage.example/pps/" + C, new Texture2D(8, 8).EncodeToJPG(), "image/jpeg");
		Post("Customization", "{\"id\":\"" + C + "\",\"updateDate\":\"2020-01-01 00:00:00\"}");
		Pass();
		Assert.Equal(3, Friends.friends.Count);
		// Pictures are fetched again after the connection came back.
		new UserData(C).getPP();
		Assert.True(Engine.RunUntil(() => File.Exists(Application.persistentDataPath + "/" + C + ".jpg"), 300));
	}

	[Fact]
	public void FailedFriendshipsReadKeepsFriendsAndPassesGoOn()
	{
		// This test adds no InternetConnection. A pass that fails to read friendships still ends
		// and keeps the friends already known.
		World.Fresh();
		Login();
		Pair("Friendship", A, B);
		Pair("Friendship", C, A);
		Updater();
		Pass();
		string url = Settings.BackendUrl;
		Settings.BackendUrl = "http://127.0.0.1:1";
		Pass();
		Assert.Equal(new[] { B, C }, Ids(Friends.friends));
		Settings.BackendUrl = url;
		Pass();
		Assert.Equal(new[] { B, C }, Ids(Friends.friends));
	}

	[Fact]
	public void PassStoppedByConnectionLossLeavesNothingThatBlocksTheNextPass()
	{
		World.Fresh();
		Login();
		Pair("Friendship", A, B);
		Pair("Friendship", C, A);
		InternetConnection connection = World.Add<InternetConnection>("InternetConnection");
		Updater();
		Pass();
		Assert.True(Engine.RunUntil(() => Friends.isUpdating));
		string url = Settings.BackendUrl;
		Settings.BackendUrl = "http://127.0.0.1:1";
		int n = passes;
		// ForceCheck against the dead URL marks the connection as lost within one frame, while a
		// pass is in progress, and that pass does not end.
		connection.StartCoroutine(connection.ForceCheck());
		Engine.RunFrames(1);
		Assert.False(InternetConnection.connected);
		Assert.Equal(n, passes);

		Settings.BackendUrl = url;
		// Once the check succeeds again, a pass completes with the full list, so the interrupted
		// pass left nothing that blocks it.
		connection.StartCoroutine(connection.ForceCheck());
		Pass();
		Assert.Equal(new[] { B, C }, Ids(Friends.friends));
	}

	[Fact]
	public void UpdaterTurnedOffAndOnSyncsAgainMidPassOrOffline()
	{
		World.Fresh();
		Login();
		Pair("Friendship", A, B);
		Http.Send("PUT", "https://storage.example/pps/" + C, new Texture2D(8, 8).EncodeToJPG(), "image/jpeg");
		Post("Customization", "{\"id\":\"" + C + "\",\"updateDate\":\"2020-01-01 00:00:00\"}");
		World.Add<InternetConnection>("InternetConnection");
		GameObject updater = Updater().gameObject;
		// Off while a pass waits on the backend and a picture downloads.
		new UserData(B).getPP();
		Assert.True(Engine.RunUntil(() => Friends.isUpdating && PPsManager.isUpdating));
		updater.SetActive(false);
		updater.SetActive(true);
		Pass();
		Assert.Equal(new[] { B }, Ids(Friends.friends));
		new UserData(C).getPP();
		// C's picture still downloads afterwards, so the download state was not left stuck.
		Assert.True(Engine.RunUntil(() => File.Exists(Application.persistentDataPath + "/" + C + ".jpg"), 300));

		// Off and on while offline: the connection's return resumes the passes.
		string url = Settings.BackendUrl;
		Settings.BackendUrl = "http://127.0.0.1:1";
		Assert.True(Engine.RunUntil(() => !InternetConnection.connected));
		// Toggling the updater while offline must not stop future passes once the backend is
		// reachable again.
		updater.SetActive(false);
		updater.SetActive(true);
		Settings.BackendUrl = url;
		Pair("Friendship", C, A);
		Pass();
		Assert.Equal(new[] { B, C }, Ids(Friends.friends));
	}

	[Fact]
	public void FriendsListRebuildsAfterPassAndRowDeletesFriendshipBothWays()
	{
		World.Fresh();
		Login();
		Text message = World.Add<Text>("Message");
		FriendsList list = World.Add<FriendsList>("FriendsList", "friendPrefab", Row<FriendOfList>("pictureGO", "nameGO"), "messageText", message);
		Pair("Friendship", A, B);
		// Friendship rows exist in both directions for A and B, yet Bob is listed only once.
		Pair("Friendship", B, A);
		Pair("Friendship", C, A);
		Updater();
		Engine.RunFrames(1);
		// Before any pass has run, the list is empty and shows the no-friend message.
		Assert.Equal("No friend found ..", message.text);
		Assert.Empty(Rows<FriendOfList>(list));

		Pass();
		Assert.Equal("", message.text);
		Assert.Equal("Bob,Cat", Names(Rows<FriendOfList>(list)));

		// Deleting Bob removes both A>B and B>A. The list, Friends.friends and the "id,name;"
		// entry in PlayerPrefs drop him as well.
		Rows<FriendOfList>(list)[0].StartDeleteFriendship();
		Assert.True(Engine.RunUntil(() => list.transform.childCount == 1, 30));
		Assert.Equal(new[] { C + ">" + A }, Pairs("Friendship"));
		Assert.Equal(new[] { C }, Ids(Friends.friends));
		Assert.Equal(C + ",Cat;", PlayerPrefs.GetString("Friends"));
		Pass();
		Assert.Equal("Cat", Names(Rows<FriendOfList>(list)));
	}

	[Fact]
	public void ContactsNotFriendsGetRowsAndRequestIsSentOnlineOnly()
	{
		World.Fresh();
		Login();
		// The contacts file holds "name,number;" entries. Login gives user i the number "00336"
		// followed by i and seven zeros. Bob's "06 20 00 00 00" matches B despite the spaces, and
		// Cat matches C. Andy matches D but is already a friend, and Zed matches no user, so the
		// rows are Bob and Cat.
		File.WriteAllText(Settings.ContactsFile, "Bob,06 20 00 00 00;Cat,0640000000;Andy,0660000000;Zed,0699999999");
		Pair("Friendship", A, D);
		Pair("FriendRequest", A, C);
		FriendsToAdd toAdd = World.Add<FriendsToAdd>("FriendsToAdd", "friendToAddPrefab", Row<FriendToAdd>("profilePicture", "nameText"));
		Updater();
		Assert.True(Engine.RunUntil(() => toAdd.transform.childCount > 0, 300));
		List<FriendToAdd> rows = Rows<FriendToAdd>(toAdd);
		Assert.Equal("Bob,Cat", Names(rows));
		// Cat's add button is hidden because A has already sent C a request.
		Assert.False(rows[1].GetComponentInChildren<Button>(true).gameObject.activeSelf);

		GameObject button = rows[0].GetComponentInChildren<Button>(true).gameObject;
		// While offline, sending a request writes nothing and the button stays visible.
		InternetConnection.connected = false;
		rows[0].StartSendRequest();
		Engine.RunFrames(5);
		Assert.True(button.activeSelf);
		Assert.Equal(new[] { A + ">" + C }, Pairs("FriendRequest"));

		InternetConnection.connected = true;
		// While online, the request reaches the backend, the button hides and Friends records it
		// as sent.
		rows[0].StartSendRequest();
		Engine.RunFrames(5);
		Assert.False(button.activeSelf);
		Assert.Equal(new[] { A + ">" + C, A + ">" + B }, Pairs("FriendRequest"));
		Assert.True(Friends.AlreadySent(B));
	}

	[Fact]
	public void RequestsAcceptAndDeclineShowAtOnceAndHoldThroughAPassThatReadBefore()
	{
		World.Fresh();
		Login();
		Pair("Friendship", A, D);
		Pair("FriendRequest", B, A);
		Pair("FriendRequest", C, A);
		// D's request arrives although D is already a friend, so a pass deletes it and no row is
		// shown for it.
		Pair("FriendRequest", D, A);
		FriendsList list = World.Add<FriendsList>("FriendsList", "friendPrefab", Row<FriendOfList>("pictureGO", "nameGO"));
		FriendRequestManager requests = World.Add<FriendRequestManager>("Requests", "requestGO", Row<Request>("profilePicture", "nameText"));
		Updater();
		Pass();
		Engine.RunFrames(5);
		Assert.Equal("Bob,Cat", Names(Rows<Request>(requests)));
		Assert.Equal(new[] { B + ">" + A, C + ">" + A }, Pairs("FriendRequest"));

		// Each tap comes after a pass has read the backend and before it ends.
		Assert.True(Engine.RunUntil(() => Friends.isUpdating));
		// Accepting moves Bob into the friends list at once, and the request row goes away on the
		// next frame. The pass that read the backend before the tap must not bring the row back.
		Rows<Request>(requests)[0].Accept();
		Assert.Equal("Andy,Bob", Names(Rows<FriendOfList>(list)));
		Engine.RunFrames(1);
		Assert.Equal("Cat", Names(Rows<Request>(requests)));
		Assert.True(Friends.isUpdating);
		Pass();
		Assert.Equal("Cat", Names(Rows<Request>(requests)));
		Assert.Equal("Andy,Bob", Names(Rows<FriendOfList>(list)));
		Assert.Contains(A + ">" + B, Pairs("Friendship"));

		Assert.True(Engine.RunUntil(() => Friends.isUpdating));
		// Declining removes the row, and the request is gone from the backend after the pass.
		Rows<Request>(requests)[0].Decline();
		Engine.RunFrames(1);
		Assert.Empty(Rows<Request>(requests));
		Pass();
		Assert.Empty(Rows<Request>(requests));
		Assert.Empty(Pairs("FriendRequest"));
	}

	[Fact]
	public void IconsComeFromPlayerPrefsIdZeroFirstOneSelected()
	{
		World.Fresh();
		// Friends stored as "id,name;" come out sorted by id: 0 Bob, 3 Ann, 5 Zoe. The first one
		// is selected at start.
		PlayerPrefs.SetString("Friends", "5,Zoe;0,Bob;3,Ann;");
		GameObject manager = new GameObject("FriendIcons");
		// The manager starts inactive so that its fields can be set before it is enabled.
		manager.SetActive(false);
		Transform listTransform = new GameObject("List").transform;
		listTransform.SetParent(manager.transform);
		FriendIconsManager icons = manager.AddComponent<FriendIconsManager>();
		Engine.SetField(icons, "listTransform", listTransform);
		Engine.SetField(icons, "friendPrefab", Row<FriendIcon>("faceImg", "nameText"));
		manager.SetActive(true);
		Engine.RunFrames(40);
		List<FriendIcon> rows = Rows<FriendIcon>(listTransform);
		Assert.Equal("Bob,Ann,Zoe", Names(rows));
		Assert.Equal("0", icons.currentSelectedUser.id);

		rows[2].Select();
		Assert.Equal("Zoe", icons.currentSelectedUser.firstname);
		// After selecting Zoe, the previously selected row plays rSel, the untouched row stays in
		// Default and the chosen row plays Sel.
		Assert.Equal(new[] { "rSel", "Default", "Sel" }, rows.ConvertAll(r => new[] { "Sel", "rSel", "Default" }.First(r.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName)));

		Friends.SaveInPlayerPrefs();
		// Saving writes the friends back in the sorted order.
		Assert.Equal("0,Bob;3,Ann;5,Zoe;", PlayerPrefs.GetString("Friends"));

		// No friends left: no icon and nothing selected.
		Friends.friends.Clear();
		// Enabling the manager again with no friends builds no icons and sets the selected index
		// to -1.
		manager.SetActive(false);
		manager.SetActive(true);
		Assert.Equal(0, listTransform.childCount);
		Assert.Equal(-1, icons.currentSelectedIndex);
	}

	[Fact]
	public void PicturesFetchedThenOnlyWhenDateChangesAndMyPictureDownloaded()
	{
		World.Fresh();
		// Pictures of 40 and 50 pixels give different bytes, so the saved file shows which one was
		// downloaded.
		byte[] first = new Texture2D(40, 40).EncodeToJPG(), second = new Texture2D(50, 50).EncodeToJPG();
		string file = Path.Combine(World.Root, "device", B + ".jpg");
		Http.Send("PUT", "https://storage.example/pps/" + B, first, "image/jpeg");
		Post("Customization", "{\"id\":\"" + B + "\",\"updateDate\":\"2020-01-01 00:00:00\"}");
		Pair("Friendship", A, B);
		// Run 0 downloads the first picture. Before run 1, a new picture is uploaded but the date
		// stays the same, so run 1 keeps the old file. Before run 2, the date changes to
		// 2020-01-02, so run 2 downloads the second picture and stores the new date in
		// updateDates.
		for (int run = 0; run < 3; run++)
		{
			Login();
			FriendsList list = World.Add<FriendsList>("FriendsList", "friendPrefab", Row<FriendOfList>("pictureGO", "nameGO"));
			Updater();
			Pass();
			Assert.True(Engine.RunUntil(() => PPsManager.done.Contains(B) && !PPsManager.isUpdating && PPsManager.queue.Count == 0, 100));
			Engine.RunFrames(2);
			Assert.Equal(run < 2 ? first : second, File.ReadAllBytes(file));
			Assert.NotNull(Rows<FriendOfList>(list)[0].GetComponentInChildren<RawImage>().texture);
			Assert.Contains(B + ",2020-01-0" + (run < 2 ? 1 : 2) + " 00:00:00;", PlayerPrefs.GetString("updateDates"));
			Http.Send("PUT", "https://storage.example/pps/" + B, second, "image/jpeg");
			Http.Send("PATCH", Tables + "Customization/" + B, System.Text.Encoding.UTF8.GetBytes(run == 0 ? "{}" : "{\"updateDate\":\"2020-01-02 00:00:00\"}"), "application/json");
			// Restart must keep the device files and PlayerPrefs, because the next run relies on
			// the saved picture and on updateDates.
			World.Restart();
		}

		Login();
		Http.Send("PUT", "https://storage.example/pps/" + A, first, "image/jpeg");
		GameObject mine = new GameObject("MyPP");
		mine.SetActive(false);
		RawImage image = mine.AddComponent<RawImage>();
		// MyPP downloads the logged-in user's own picture, saves it on the device and shows it
		// with its 40-pixel width.
		mine.AddComponent<MyPP>();
		mine.SetActive(true);
		Engine.RunFrames(2);
		Assert.Equal(40, image.texture.width);
		Assert.True(File.Exists(Path.Combine(World.Root, "device", A + ".jpg")));
	}

	[Fact]
	public void SearchUsersByFirstLetters()
	{
		World.Fresh();
		Login();
		// Searching "An" matches the first names Ann and Andy, and returns only those two.
		AzureService.instance.StartCoroutine(AzureDatabase.UsersUtilities.SearchUsers("An"));
		Engine.RunFrames(2);
		Assert.Equal(new[] { A, D }, System.Array.ConvertAll(AzureDatabase.UsersUtilities.searchResults, u => u.id));
	}

	[Fact]
	public void QueuesKeepOneEntryPerIdAndTheLaterFriendChangeWins()
	{
		World.Fresh();
		Updater();
		Engine.RunFrames(1);
		UserData user = new UserData(B);
		// Adding after removing cancels the removal, and adding twice keeps a single entry.
		// Removing again moves B back into toRemove, so the later change wins.
		FriendsUpdater.FriendToRemove(user);
		FriendsUpdater.FriendToAdd(user);
		FriendsUpdater.FriendToAdd(user);
		Assert.Equal(new[] { B }, Ids(FriendsUpdater.toAdd));
		Assert.Empty(FriendsUpdater.toRemove);
		FriendsUpdater.FriendToRemove(user);
		Assert.Empty(FriendsUpdater.toAdd);
		Assert.Equal(new[] { B }, Ids(FriendsUpdater.toRemove));
		FriendsUpdater.RequestToRemove(user);
		FriendsUpdater.RequestToRemove(user);
		Assert.Single(FriendsUpdater.requestsToRemove);

		// Duplicate ids and empty or null ids are left out of the picture queue.
		PPsManager.StartUpdatePP("5");
		PPsManager.StartUpdatePP("5");
		PPsManager.StartUpdatePP("");
		PPsManager.StartUpdatePP(null);
		Assert.Equal(new[] { "5" }, PPsManager.queue);
		new GameObject("AzureService").AddComponent<AzureService>();
		AzureService.instance.StartCoroutine(PPsManager.ProcessQueue());
		Engine.RunFrames(5);
		// Once "5" has been processed, asking for it again does not queue it.
		PPsManager.StartUpdatePP("5");
		Assert.Empty(PPsManager.queue);
	}
}
