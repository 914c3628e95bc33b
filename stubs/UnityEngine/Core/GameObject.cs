// Stand-in for the Unity engine: GameObject, a scene object holding components in a transform hierarchy.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool dontDestroyOnLoad, isPrefab;

		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Engine.Register(this);
			AddComponent(typeof(Transform));
		}

		internal GameObject(string name, bool active)
		{
			this.name = name;
			activeSelfValue = active;
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public bool CompareTag(string t)
		{
			return tag == t;
		}

		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentTransform)
					if (!t.owner.activeSelfValue || t.owner.isPrefab)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue == value)
				return;
			activeSelfValue = value;
			Engine.SyncHierarchy(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			Component c = Cloner.Create(type);
			if (c is Transform t && components.Count > 0)
			{
				// A RectTransform takes the place of the plain Transform, as in Unity.
				Transform old = transform;
				t.CopyFrom(old);
				components[0] = t;
				t.owner = this;
				old.destroyed = true;
				Engine.Register(t);
				return t;
			}
			c.owner = this;
			components.Add(c);
			Engine.Register(c);
			Engine.Sync(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return default(T);
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			Collect(transform, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !t.owner.activeInHierarchy)
				return;
			foreach (Component c in t.owner.components)
				if (c is T x)
					found.Add(x);
			foreach (Transform child in t.children)
				Collect(child, includeInactive, found);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parentTransform)
			{
				if (!t.owner.activeInHierarchy)
					continue;
				T c = t.owner.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}
	}
}
