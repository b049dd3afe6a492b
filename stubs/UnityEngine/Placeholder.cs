// Stand-in for the engine's scene and prefab data: a missing prefab is a blank placeholder whose inspector references are present but blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholder
	{
		// How deep blank children stand below the placeholder they were made for (a widget's own references get one more level,
		// and those of a slot a list window holds one more).
		const int MaxDepth = 3;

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
			// Of the engine's own parts, it carries the collider a tap needs.
			if (t == typeof(BoxCollider) && go.m_placeholderDepth >= 0 && !go.m_destroyed) return go.AddComponent(t);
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

		// Fills each null field of the component that the engine would serialize (public or [SerializeField], not
		// [NonSerialized], not static/readonly) with a blank reference: GameObject/Transform/component on a new blank child
		// named after the field; arrays and lists of those empty; a [Serializable] class of the game's a new one, its own
		// references filled the same way. Called once, when a component is added to a placeholder.
		internal static void Fill(Component c)
		{
			GameObject go = c.gameObject;
			if (go.m_placeholderDepth < 0 || go.m_placeholderDepth >= MaxDepth) return;
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				FillFields(c, t, go, string.Empty);
			}
		}

		static void FillFields(object target, Type t, GameObject go, string prefix)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
				Type ft = f.FieldType;
				if (f.GetValue(target) != null) continue;
				if (IsReferenceList(ft))
				{
					f.SetValue(target, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
					continue;
				}
				if (IsSerializableClass(ft))
				{
					object inner = Activator.CreateInstance(ft);
					FillFields(inner, ft, go, prefix + f.Name + ".");
					f.SetValue(target, inner);
					continue;
				}
				if (!IsReference(ft)) continue;
				GameObject child = new GameObject(prefix + f.Name);
				child.m_placeholderDepth = go.m_placeholderDepth + 1;
				child.transform.SetParentInternal(go.transform, false);
				object value;
				if (ft == typeof(GameObject)) value = child;
				else if (ft == typeof(Transform)) value = child.transform;
				else value = child.AddComponent(ft);
				f.SetValue(target, value);
			}
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsArray && !t.IsGenericType && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(GameObject).Assembly
				&& t.GetConstructor(Type.EmptyTypes) != null;
		}
	}
}
