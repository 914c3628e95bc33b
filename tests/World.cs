using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh world for each test: its own backend stand-in and data folders, a reset engine and the
/// app's static state as it is when the program starts.
/// </summary>
public static class World
{
	static Backend.Server server;
	static Dictionary<FieldInfo, object> initialStatics;

	public static string Root;
	public static string BackendDir { get { return Path.Combine(Root, "backend"); } }

	/// <summary>A new device and a new backend.</summary>
	public static void Fresh()
	{
		Root = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
		StartBackend();
		Restart();
	}

	/// <summary>The same device and backend, as after the app is closed and started again.</summary>
	public static void Restart()
	{
		ResetStatics();
		Settings.BackendUrl = server.Url;
		Settings.ContactsFile = Path.Combine(Root, "contacts.txt");
		Engine.Reset(Path.Combine(Root, "device"));
	}

	public static void StartBackend()
	{
		if (server != null)
		{
			server.Dispose();
		}
		server = Backend.Server.Start(BackendDir);
	}

	public static void StopBackend()
	{
		server.Dispose();
		Settings.BackendUrl = "http://127.0.0.1:1";
	}

	/// <summary>Sets every static field of the app's scripts back to its value at start.</summary>
	static void ResetStatics()
	{
		if (initialStatics == null)
		{
			initialStatics = new Dictionary<FieldInfo, object>();
			foreach (FieldInfo field in Statics())
			{
				initialStatics[field] = field.GetValue(null);
			}
		}
		foreach (KeyValuePair<FieldInfo, object> entry in initialStatics)
		{
			object value = entry.Value;
			// An empty collection or an object made by an initializer is made anew, not shared with
			// the last test; tables filled by an initializer stay.
			bool table = value is Array || (value is System.Collections.ICollection c && c.Count > 0);
			if (value != null && !table && !(value is string) && !entry.Key.FieldType.IsValueType && !(value is Delegate))
			{
				value = Activator.CreateInstance(value.GetType());
			}
			entry.Key.SetValue(null, value is Delegate ? null : value);
		}
	}

	static IEnumerable<FieldInfo> Statics()
	{
		foreach (Type type in typeof(AutoLogin).Assembly.GetTypes())
		{
			if (type.ContainsGenericParameters)
			{
				continue;
			}
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!field.IsLiteral && !field.IsInitOnly)
				{
					yield return field;
				}
			}
		}
	}

	public static GameObject Obj(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	/// <summary>Adds a component and sets its serialized fields (name, value, …).</summary>
	public static T Add<T>(GameObject go, params object[] fields) where T : Component
	{
		T component = go.AddComponent<T>();
		for (int i = 0; i < fields.Length; i += 2)
		{
			Engine.SetField(component, (string)fields[i], fields[i + 1]);
		}
		return component;
	}

	/// <summary>Adds a component on an inactive object, sets its serialized fields, then wakes it.</summary>
	public static T Add<T>(string name, params object[] fields) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		T component = Add<T>(go, fields);
		go.SetActive(true);
		return component;
	}
}
