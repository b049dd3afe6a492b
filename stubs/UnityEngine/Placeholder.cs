// Stand-in for the engine's scene and prefab data: a missing prefab is a blank placeholder whose inspector references are present but blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
	internal static class Placeholder
	{
		// How deep blank children stand below the placeholder they were made for (a widget's own references get one more level,
		// and a slot template in a window's sub-window one more).
		const int MaxDepth = 3;

		// How many blank elements an inspector array of references holds: the real prefab's rows are not empty, and the
		// longest row that the windows index holds five (a craft's modifiers, an artifact's or a result's stars, a library
		// leaf's level pips).
		const int RowLength = 5;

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
			// Of the engine's own parts, it carries the collider a tap needs and the mesh parts a display draws with.
			if ((t == typeof(BoxCollider) || t == typeof(MeshFilter) || t == typeof(MeshRenderer)) && go.m_placeholderDepth >= 0 && !go.m_destroyed) return go.AddComponent(t);
			if (go.m_placeholderDepth < 0 || go.m_destroyed || !typeof(MonoBehaviour).IsAssignableFrom(t) || t.IsAbstract
				|| t.Assembly == typeof(GameObject).Assembly || CallerAddsItself(t)) return null;
			Component c = go.AddComponent(t);
			// A behaviour the game asks for has its own references below the usual depth too, within a bound (a blank
			// behaviour asking for another on a new blank child would otherwise go on for ever).
			if (go.m_placeholderDepth >= MaxDepth && go.m_placeholderDepth < 2 * MaxDepth) Fill(c, true);
			return c;
		}

		// A blank placeholder's child looked up by name, made blank the first time, as the real prefab would carry it.
		internal static Transform Child(Transform parent, string name)
		{
			GameObject go = parent.gameObject;
			if (go.m_placeholderDepth < 0 || go.m_destroyed) return null;
			GameObject child = new GameObject(name);
			child.m_placeholderDepth = go.m_placeholderDepth + 1;
			child.transform.SetParentInternal(go.transform, false);
			return child.transform;
		}

		static bool IsReference(Type t)
		{
			return t == typeof(GameObject) || t == typeof(Transform)
				|| (typeof(Component).IsAssignableFrom(t) && Concrete(t) != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour));
		}

		// The kind a blank reference carries: the field's own, or for an abstract kind of the game or a plug-in the first
		// concrete kind of its assembly by name (the real prefab holds some concrete one).
		static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>();

		static Type Concrete(Type t)
		{
			if (!t.IsAbstract) return t;
			if (t.Assembly == typeof(GameObject).Assembly) return null;
			lock (s_concrete)
			{
				Type found;
				if (s_concrete.TryGetValue(t, out found)) return found;
				foreach (Type k in t.Assembly.GetTypes())
					if (!k.IsAbstract && t.IsAssignableFrom(k) && k.GetConstructor(Type.EmptyTypes) != null && (found == null || string.CompareOrdinal(k.Name, found.Name) < 0))
						found = k;
				s_concrete[t] = found;
				return found;
			}
		}

		static bool IsReferenceList(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && (t.GetElementType() == typeof(GameObject) || typeof(Component).IsAssignableFrom(t.GetElementType()));
			if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(List<>)) return false;
			Type e = t.GetGenericArguments()[0];
			return e == typeof(GameObject) || typeof(Component).IsAssignableFrom(e);
		}

		// A new blank child of a placeholder, one level deeper. Its active state is open until the code sets it or asks it.
		internal static GameObject Child(GameObject go, string name)
		{
			GameObject child = new GameObject(name);
			child.m_placeholderDepth = go.m_placeholderDepth + 1;
			child.m_activeUnset = true;
			child.transform.SetParentInternal(go.transform, false);
			return child;
		}

		// A blank reference of type t on a new blank child.
		static object Blank(GameObject go, string name, Type t)
		{
			GameObject child = Child(go, name);
			if (t == typeof(GameObject)) return child;
			if (t == typeof(Transform)) return child.transform;
			return child.AddComponent(Concrete(t));
		}

		// Fills each null field of the component that the engine would serialize (public or [SerializeField], not
		// [NonSerialized], not static/readonly) with a blank reference: GameObject/Transform/component on a new blank child
		// named after the field; arrays of those with a row of them, lists empty; a [Serializable] class of the game's a new one, its own
		// references filled the same way. Called once, when a component is added to a placeholder.
		internal static void Fill(Component c, bool asked = false)
		{
			GameObject go = c.gameObject;
			if (go.m_placeholderDepth < 0 || (!asked && go.m_placeholderDepth >= MaxDepth)) return;
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				FillFields(c, t, go, string.Empty);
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
					// An inspector array holds a row of blank elements, as the real prefab's array is not empty; lists stay empty.
					Array row = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), IsReference(ft.GetElementType()) ? RowLength : 0) : null;
					for (int i = 0; row != null && i < row.Length; i++) row.SetValue(Blank(go, prefix + f.Name, ft.GetElementType()), i);
					f.SetValue(target, ft.IsArray ? row : Activator.CreateInstance(ft));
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
				f.SetValue(target, Blank(go, prefix + f.Name, ft));
			}
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsArray && !t.IsGenericType && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(GameObject).Assembly
				&& t.GetConstructor(Type.EmptyTypes) != null;
		}

		// A blank part that the code asks whether it is shown before it ever showed or hid it is one the code shows on
		// demand (a sub-view, pop-up, bubble or loading overlay), which the real prefab holds inactive.
		internal static void HideUnset(GameObject go)
		{
			go.SetActive(false);
		}

		// Whether the game's code that asks for a component follows its GetComponent with a null test and an AddComponent of
		// its own of the same kind: then the real prefab doesn't carry it, and the blank one gives none either.
		static readonly Dictionary<(MethodBase, Type, int), bool> s_addsItself = new Dictionary<(MethodBase, Type, int), bool>();

		static bool CallerAddsItself(Type t)
		{
			foreach (StackFrame frame in new StackTrace(2, false).GetFrames())
			{
				MethodBase m = frame.GetMethod();
				if (m == null || m.DeclaringType == null || m.DeclaringType.Assembly == typeof(GameObject).Assembly) continue;
				(MethodBase, Type, int) key = (m, t, frame.GetILOffset());
				lock (s_addsItself)
				{
					bool adds;
					if (!s_addsItself.TryGetValue(key, out adds)) s_addsItself[key] = adds = AddsItself(m, t, key.Item3);
					return adds;
				}
			}
			return false;
		}

		// The call is the caller's last GetComponent of that kind at or before the frame's offset (which may point past it).
		static bool AddsItself(MethodBase m, Type t, int offset)
		{
			List<KeyValuePair<OpCode, int>> code = ReadIL(m);
			int at = -1;
			for (int i = 0, pos = 0; i < code.Count; pos += code[i].Key.Size + OperandSize(code[i].Key, code[i].Value), i++)
			{
				string name = CalledName(m, code, i);
				if (name != null && name.StartsWith("GetComponent") && KindOf(m, code, i) == t && (at < 0 || pos <= offset)) at = i;
			}
			bool tested = false;
			for (int i = at + 1; at >= 0 && i < code.Count && i <= at + 6 && !tested; i++)
			{
				string name = CalledName(m, code, i);
				tested = name == "op_Equality" || name == "op_Inequality" || name == "op_Implicit"
					|| code[i].Key.FlowControl == FlowControl.Cond_Branch;
			}
			for (int i = at + 1; tested && i < code.Count; i++)
				if (CalledName(m, code, i) == "AddComponent" && KindOf(m, code, i) == t) return true;
			return false;
		}

		// The kind a GetComponent/AddComponent call at i names: its type argument, or the typeof just before it.
		static Type KindOf(MethodBase m, List<KeyValuePair<OpCode, int>> code, int i)
		{
			MethodBase called = Called(m, code, i);
			if (called.IsGenericMethod) return called.GetGenericArguments()[0];
			for (int j = i - 1; j >= 0 && j >= i - 3; j--)
				if (code[j].Key == OpCodes.Ldtoken) return m.Module.ResolveMember(code[j].Value, GenericArgs(m.DeclaringType), m.IsGenericMethod ? m.GetGenericArguments() : null) as Type;
			return null;
		}

		static string CalledName(MethodBase m, List<KeyValuePair<OpCode, int>> code, int i)
		{
			MethodBase called = Called(m, code, i);
			return called == null ? null : called.Name;
		}

		static MethodBase Called(MethodBase m, List<KeyValuePair<OpCode, int>> code, int i)
		{
			if (code[i].Key != OpCodes.Call && code[i].Key != OpCodes.Callvirt) return null;
			try
			{
				return m.Module.ResolveMethod(code[i].Value, GenericArgs(m.DeclaringType), m.IsGenericMethod ? m.GetGenericArguments() : null);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		static Type[] GenericArgs(Type t)
		{
			return t != null && t.IsGenericType ? t.GetGenericArguments() : null;
		}

		// A method's IL as its op codes, each with its 4-byte operand (a token) or 0.
		static readonly OpCode[] s_oneByte = new OpCode[256], s_twoByte = new OpCode[256];

		static List<KeyValuePair<OpCode, int>> ReadIL(MethodBase m)
		{
			if (s_oneByte[0].Size == 0)
				foreach (FieldInfo f in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					OpCode op = (OpCode)f.GetValue(null);
					(op.Size == 1 ? s_oneByte : s_twoByte)[op.Value & 0xff] = op;
				}
			List<KeyValuePair<OpCode, int>> code = new List<KeyValuePair<OpCode, int>>();
			MethodBody body = m.GetMethodBody();
			byte[] il = body == null ? new byte[0] : body.GetILAsByteArray();
			for (int p = 0; p < il.Length;)
			{
				OpCode op = il[p] == 0xfe ? s_twoByte[il[p + 1]] : s_oneByte[il[p]];
				p += op.Size;
				int operand = p + 4 <= il.Length ? BitConverter.ToInt32(il, p) : 0;
				code.Add(new KeyValuePair<OpCode, int>(op, operand));
				p += OperandSize(op, operand);
			}
			return code;
		}

		static int OperandSize(OpCode op, int operand)
		{
			switch (op.OperandType)
			{
				case OperandType.InlineNone: return 0;
				case OperandType.ShortInlineBrTarget: case OperandType.ShortInlineI: case OperandType.ShortInlineVar: return 1;
				case OperandType.InlineVar: return 2;
				case OperandType.InlineI8: case OperandType.InlineR: return 8;
				case OperandType.InlineSwitch: return 4 + 4 * operand;
				default: return 4;
			}
		}
	}
}
