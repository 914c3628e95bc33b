using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The friends scene: four users in the backend, A logged in, and the scene's objects.</summary>
public static class FriendsScene
{
	public const string A = "100000", B = "100001", C = "100002", D = "100003";
	public const string Tables = "http://backend.example/tables/";
	public static int passes;

	/// <summary>Users Ann, Bob, Cat and Andy, and A logged in as AutoLogin leaves it.</summary>
	public static void Login()
	{
		new GameObject("AzureService").AddComponent<AzureService>();
		string[] names = { A, "Ann", B, "Bob", C, "Cat", D, "Andy" };
		for (int i = 0; i < 8; i += 2)
		{
			Post("Users", "{\"id\":\"" + names[i] + "\",\"firstname\":\"" + names[i + 1] + "\",\"phonenumber\":\"00336" + i + "0000000\"}");
		}
		Temp.me = new UserData(A, "Ann");
		Temp.isLogin = true;
		PPsManager.LoadFromPlayerPrefs();
		Friends.LoadFromPlayerPrefs();
	}

	public static void Post(string table, string json)
	{
		Http.Send("POST", Tables + table, Encoding.UTF8.GetBytes(json), "application/json");
	}

	/// <summary>A Friendship or FriendRequest row, first to second.</summary>
	public static void Pair(string table, string first, string second)
	{
		Post(table, "{\"firstuser\":\"" + first + "\",\"seconduser\":\"" + second + "\"}");
	}

	/// <summary>The table's rows as "first>second".</summary>
	public static List<string> Pairs(string table)
	{
		List<string> pairs = new List<string>();
		foreach (JsonElement row in JsonDocument.Parse(Http.Send("GET", Tables + table).Text).RootElement.EnumerateArray())
		{
			pairs.Add(row.GetProperty("firstuser").GetString() + ">" + row.GetProperty("seconduser").GetString());
		}
		return pairs;
	}

	/// <summary>PhoneContacts and FriendsUpdater, passes counted.</summary>
	public static FriendsUpdater Updater()
	{
		World.Add<PhoneContacts>("PhoneContacts");
		passes = 0;
		FriendsUpdater.OnEndUpdate += () => passes++;
		return World.Add<FriendsUpdater>("FriendsUpdater");
	}

	/// <summary>Runs until the next pass has ended.</summary>
	public static void Pass()
	{
		int n = passes;
		Assert.True(Engine.RunUntil(() => passes > n));
	}

	/// <summary>A row prefab: T on its root, a RawImage, a Text and a Button child handed to its fields.</summary>
	public static GameObject Row<T>(string picture, string name) where T : Component
	{
		GameObject prefab = Engine.Prefab(typeof(T).Name);
		RawImage image = Child<RawImage>(prefab);
		Text text = Child<Text>(prefab);
		Button button = Child<Button>(prefab);
		prefab.AddComponent<Animator>();
		Engine.SetField(prefab.AddComponent<AnimPlayer>(), "animName", "Sel");
		T row = prefab.AddComponent<T>();
		bool objects = row is FriendOfList;
		Engine.SetField(row, picture, objects ? image.gameObject : image);
		Engine.SetField(row, name, objects ? text.gameObject : text);
		if (objects)
		{
			Engine.SetField(row, "moreGO", button.gameObject);
		}
		return prefab;
	}

	static T Child<T>(GameObject parent) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.SetParent(parent.transform);
		return go.AddComponent<T>();
	}

	/// <summary>The rows under a list, by type.</summary>
	public static List<T> Rows<T>(Component list) where T : Component
	{
		List<T> rows = new List<T>();
		for (int i = 0; i < list.transform.childCount; i++)
		{
			rows.Add(list.transform.GetChild(i).GetComponent<T>());
		}
		return rows;
	}

	public static string Names<T>(List<T> rows) where T : Component
	{
		return string.Join(",", rows.ConvertAll(r => r.GetComponentInChildren<Text>().text));
	}
}
