// Stand-in for the Unity engine: what Instantiate does to a GameObject or Component, a deep copy of its hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using StandIn;

namespace UnityEngine
{
	static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Component Create(Type type)
		{
			try
			{
				return (Component)Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return (Component)RuntimeHelpers.GetUninitializedObject(type);
			}
		}

		/// <summary>
		/// Copies the original's whole GameObject hierarchy: objects, components and their fields; references to
		/// objects inside the copied hierarchy point at the copies. Returns the copy of original.
		/// </summary>
		internal static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyObjects(source, map);
			copy.name = source.name + "(Clone)";
			copy.transform.position = source.transform.position;
			copy.transform.rotation = source.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && pair.Key.GetType() != typeof(Transform))
					CopyFields(pair.Key, pair.Value, map);
			Register(copy);
			Engine.SyncHierarchy(copy);
			return map[original];
		}

		static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name, source.activeSelfValue) { tag = source.tag };
			map[source] = go;
			foreach (Component c in source.components)
			{
				Component cc = Create(c.GetType());
				cc.owner = go;
				if (c is Behaviour b)
					((Behaviour)cc).enabledValue = b.enabledValue;
				go.components.Add(cc);
				map[c] = cc;
			}
			Transform t = go.transform;
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			foreach (Transform child in source.transform.children)
			{
				Transform ct = CopyObjects(child.owner, map).transform;
				ct.parentTransform = t;
				t.children.Add(ct);
			}
			return go;
		}

		static void Register(GameObject go)
		{
			Engine.Register(go);
			foreach (Component c in go.components)
				Engine.Register(c);
			foreach (Transform child in go.transform.children)
				Register(child.owner);
		}

		/// <summary>
		/// Copies the fields Unity would: all of an engine component's, and a script's serialized ones (public or
		/// [SerializeField], not [NonSerialized]); the others keep the values the script's initializers gave them.
		/// </summary>
		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (!engineType && !Serialized(f))
						continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		static bool Serialized(FieldInfo f)
		{
			return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly
				&& SerializedType(f.FieldType);
		}

		static bool SerializedType(Type t)
		{
			if (t.IsArray)
				return SerializedType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return SerializedType(t.GetGenericArguments()[0]);
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null || value is string || value.GetType().IsValueType)
				return value;
			if (value is Object obj)
				return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					copy.Add(CopyValue(item, map));
				return copy;
			}
			if (value is Delegate d)
			{
				Delegate result = null;
				foreach (Delegate single in d.GetInvocationList())
					result = Delegate.Combine(result, single.Target is Object target && map.TryGetValue(target, out Object mappedTarget)
						? Delegate.CreateDelegate(type, mappedTarget, single.Method) : single);
				return result;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
			{
				object copy = RuntimeHelpers.GetUninitializedObject(type);
				for (Type t = type; t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Fields))
						f.SetValue(copy, CopyValue(f.GetValue(value), map));
				return copy;
			}
			return value;
		}
	}
}
