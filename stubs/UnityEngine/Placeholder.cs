// Stand-in for the engine's scene and prefab data: a missing prefab is a blank placeholder whose inspector references are present but blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholder
	{
		// How deep blank children stand below the placeholder they were made for (a widget's own references get one more level).
		const int MaxDepth = 2;

		// A blank placeholder prefab asset: what Resources.Load<GameObject> gives for a path with no file.
		internal static GameObject CreateAsset(string name)
		{
			GameObject go = new GameObject(name);
			go.m_isAsset = true;
			go.m_placeholderDepth = 0;
			return go;
		}

		// A blank placeholder carries the game's or a plug-in's behaviour that is asked of it, as the real prefab would.
		internal static Component Supply(GameObject go, Type t)
		{
			if (go.m_placeholderDepth < 0 || go.m_destroyed || !typeof(MonoBehaviour).IsAssignableFrom(t) || t.IsAbstract
				|| t.Assembly == typeof(GameObject).Assembly) return null;
			return go.AddComponent(t);
		}

		static bool IsReference(Type t)
		{
			return t == typeof(GameObject) || t == typeof(Transform)
				|| (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour));
		}

		static bool IsReferenceList(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && (t.GetElementType() == typeof(GameObject) || typeof(Component).IsAssignableFrom(t.GetElementType()));
			if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(List<>)) return false;
			Type e = t.GetGenericArguments()[0];
			return e == typeof(GameObject) || typeof(Component).IsAssignableFrom(e);
		}

		// A new blank child of a placeholder, one level deeper.
		internal static GameObject Child(GameObject go, string name)
		{
			GameObject child = new GameObject(name);
			child.m_placeholderDepth = go.m_placeholderDepth + 1;
			child.transform.SetParentInternal(go.transform, false);
			return child;
		}

		// A blank reference of type t on a new blank child.
		static object Blank(GameObject go, string name, Type t)
		{
			GameObject child = Child(go, name);
			if (t == typeof(GameObject)) return child;
			if (t == typeof(Transform)) return child.transform;
			return child.AddComponent(t);
		}

		// Fills each null field of the component that the engine would serialize (public or [SerializeField], not
		// [NonSerialized], not static/readonly) with a blank reference: GameObject/Transform/component on a new blank child
		// named after the field; arrays of those with one, lists empty. Called once, when a component is added to a placeholder.
		internal static void Fill(Component c)
		{
			GameObject go = c.gameObject;
			if (go.m_placeholderDepth < 0 || go.m_placeholderDepth >= MaxDepth) return;
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					Type ft = f.FieldType;
					if (f.GetValue(c) != null) continue;
					if (IsReferenceList(ft))
					{
						// An inspector array holds one blank element, as the real prefab's array is not empty; lists stay empty.
						Array one = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), IsReference(ft.GetElementType()) ? 1 : 0) : null;
						if (one != null && one.Length == 1) one.SetValue(Blank(go, f.Name, ft.GetElementType()), 0);
						f.SetValue(c, ft.IsArray ? one : Activator.CreateInstance(ft));
						continue;
					}
					if (!IsReference(ft)) continue;
					f.SetValue(c, Blank(go, f.Name, ft));
				}
			}
		}
	}
}
