/*
 * Tests the phone contacts import and SMS invites. Contacts are written to Settings.ContactsFile,
 * and the import waits until a user is logged in. Numbers are then normalized and matched against
 * the backend's Users table. In the contacts text, entries are split by ';' and each entry is a
 * name followed by its numbers, split by ','. Other tests check the number-normalizing table
 * through reflection, and the invite list's rows, sort order and SMS links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ContactsTests
{
	/// <summary>
	/// Every SMS invite link is expected to carry this URL-encoded body.
	/// </summary>
	const string Body = "Join%20me%20on%20Valnevio%20%21%20https%3A%2F%2Finvite.example%2Fsms";

	static void User(string id, string firstname, string phone)
	{
		string json = "{\"id\":\"" + id + "\",\"firstname\":\"" + firstname + "\",\"phonenumber\":\"" + phone + "\"}";
		// Status 201 means the row was created.
		Assert.Equal(201, Http.Send("POST", "http://backend.example/tables/Users", Encoding.UTF8.GetBytes(json), "application/json").Status);
	}

	/// <summary>The friends scene's import: contacts on the phone, the updater waiting for the login.</summary>
	static void Scene(string contacts)
	{
		File.WriteAllText(Settings.ContactsFile, contacts);
		World.Add<AzureService>("AzureService");
		World.Add<PhoneContacts>("PhoneContacts");
		World.Add<FriendsUpdater>("FriendsUpdater");
	}

	static FriendsToInvite InviteList(GameObject list)
	{
		GameObject row = Engine.Prefab("FriendToInvite");
		GameObject name = new GameObject("Name");
		name.transform.SetParent(row.transform, false);
		// The name Text is wired into the row prefab before the list copies it.
		Engine.SetField(row.AddComponent<FriendToInvite>(), "nameText", name.AddComponent<Text>());
		return World.Add<FriendsToInvite>("FriendsToInvite", "friendToInvitePrefab", row, "list", list);
	}

	static string[] Names(GameObject list)
	{
		// Reads the first Text under each row, in child order.
		return Enumerable.Range(0, list.transform.childCount).Select(i => list.transform.GetChild(i).GetComponentInChildren<Text>().text).ToArray();
	}

	[Fact]
	public void ImportAfterLoginKeepsFirstEntriesAndFindsEachRegisteredUserOnce()
	{
		World.Fresh();
		User("1", "Ann", "0033612345678");
		User("2", "Bob", "00447700900123");
		User("3", "Al", "0033699999999");
		User("4", "Carl", "0033712345678");
		// Only the first Ann entry is kept, so Al's 0699999999 is never looked up. Dan has no
		// number and gets no key. Bobby's number also matches Bob, so id 2 is listed once.
		Scene("Ann,06 12 34 56 78;Dan;Ann,0699999999;Bob,+44 7700 900123,07700900123;Carl,07.12.34.56.78;Bobby,447700900123;Eve,0700");
		List<string> events = new List<string>();
		PhoneContacts.OnEndImport += () => events.Add("import " + (PhoneContacts.usersInContacts == null));
		PhoneContacts.OnEndProcessing += () => events.Add("processing");

		Engine.RunFrames(5);
		// Nothing is imported before a user id is set.
		Assert.Null(PhoneContacts.contacts);

		Temp.me.id = "9";
		Assert.True(Engine.RunUntil(() => events.Count == 2));
		// The end-of-import event fires before usersInContacts is filled in.
		Assert.Equal(new[] { "import True", "processing" }, events);
		Assert.Equal(new[] { "Ann", "Bob", "Carl", "Bobby", "Eve" }, PhoneContacts.contacts.Keys);
		Assert.Equal(new[] { "06 12 34 56 78" }, PhoneContacts.contacts["Ann"]);
		Assert.Equal(new[] { "1", "2", "4" }, PhoneContacts.usersInContactsIDs);
		Assert.Equal(new[] { "Ann", "Bob", "Carl" }, PhoneContacts.usersInContacts.Select(u => u.firstname));
	}

	[Fact]
	public void NormalizeNumberAndRemoveNotNumbers()
	{
		World.Fresh();
		PhoneContacts contacts = World.Add<PhoneContacts>("PhoneContacts");
		// The private method is looked up by its name, so renaming it breaks this test.
		MethodInfo normalize = typeof(PhoneContacts).GetMethod("NormalizeNumber", BindingFlags.Instance | BindingFlags.NonPublic);
		Func<string, string> n = number => (string)normalize.Invoke(contacts, new object[] { number });

		// Ten-digit 06 or 07 numbers gain 0033 in place of their 0. The eleven-digit 07700 number
		// gains 0044, and a (0) after a country code is dropped.
		Assert.Equal("0033612345678", n("+33 6 12 34 56 78"));
		Assert.Equal("0033612345678", n("0033 06 12 34 56 78"));
		Assert.Equal("0033612345678", n("06-12-34-56-78"));
		Assert.Equal("0033712345678", n("07 12 34 56 78"));
		Assert.Equal("00447700900123", n("44 (0) 7700 900123"));
		Assert.Equal("00447700900123", n("07700 900123"));
		// A landline, a stray extra digit, a missing leading 0, a nine-digit number or a bare
		// country code all give an empty string.
		Assert.Equal("", n("01 23 45 67 89"));
		Assert.Equal("", n("0612345678 9"));
		Assert.Equal("", n("1234567890"));
		Assert.Equal("", n("612345678"));
		Assert.Equal("", n("+33"));

		// Only digits are kept.
		Assert.Equal("3361234", PhoneContacts.RemoveNotNumbers("+33 (6) 12-34"));
		Assert.Equal("", PhoneContacts.RemoveNotNumbers("a b"));
	}

	[Fact]
	public void InviteListShowsContactsByNameAndARowOpensTheSmsAppAndCountsIt()
	{
		World.Fresh();
		Scene("Zoe,06 12&34,0700;Ann,+33 612345678");
		GameObject list = new GameObject("List");
		InviteList(list);
		Temp.me.id = "9";
		bool processed = false;
		PhoneContacts.OnEndProcessing += () => processed = true;
		Assert.True(Engine.RunUntil(() => processed));
		// Rows are sorted by name.
		Assert.Equal(new[] { "Ann", "Zoe" }, Names(list));

		GameObject later = new GameObject("Later");
		// A list created after processing is already filled within one frame.
		InviteList(later);
		Engine.RunFrames(1);
		Assert.Equal(new[] { "Ann", "Zoe" }, Names(later));

		int counted = Amplitude.Instance.Events.Count(e => e.StartsWith("logEvent SMS invite"));
		// Child 1 is Zoe. Her first number is used, with spaces escaped to %20 and & to %26.
		list.transform.GetChild(1).GetComponent<FriendToInvite>().Select();
		Assert.Equal("OpenURL sms:06%2012%2634?body=" + Body, Device.Log.Last());
		Assert.Equal(counted + 1, Amplitude.Instance.Events.Count(e => e.StartsWith("logEvent SMS invite")));
	}

	[Fact]
	public void SmsInviteButtonOpensTheSmsAppThenRaisesSMSInviteSent()
	{
		World.Fresh();
		List<string> seen = new List<string>();
		// The handler records the latest log entry when the event is raised, so the URL must
		// already have been opened.
		SMSInvite.SMSInviteSent += () => seen.Add(Device.Log.Last());
		SMSInvite._SendInvite();
		Assert.Equal(new[] { "OpenURL sms:?body=" + Body }, seen);
	}
}
