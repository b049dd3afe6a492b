// Stand-in for the engine's JsonUtility: public and [SerializeField] fields of plain classes/structs, through System.Text.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions s_compact = MakeOptions(false);
		static readonly JsonSerializerOptions s_pretty = MakeOptions(true);

		static JsonSerializerOptions MakeOptions(bool indented)
		{
			DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
			resolver.Modifiers.Add(FieldsOnly);
			return new JsonSerializerOptions { WriteIndented = indented, TypeInfoResolver = resolver, IncludeFields = true };
		}

		// The engine serialises fields, not properties: public ones and [SerializeField] private ones, not [NonSerialized] ones.
		static void FieldsOnly(JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object) return;
			info.Properties.Clear();
			if (typeof(Object).IsAssignableFrom(info.Type) && !typeof(MonoBehaviour).IsAssignableFrom(info.Type) && !typeof(ScriptableObject).IsAssignableFrom(info.Type))
			{
				// a reference to an engine object is written as its instance id, as the engine does
				JsonPropertyInfo id = info.CreateJsonPropertyInfo(typeof(int), "instanceID");
				id.Get = o => ((Object)o).GetInstanceID();
				info.Properties.Add(id);
				return;
			}
			// Fields of nested custom classes are written here whether or not their type carries
			// [Serializable]; Unity skips such fields unless the type is marked with it.
			List<FieldInfo> fields = new List<FieldInfo>();
			Stack<Type> chain = new Stack<Type>();
			for (Type t = info.Type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Push(t);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					fields.Add(f);
				}
			foreach (FieldInfo f in fields)
			{
				FieldInfo field = f;
				JsonPropertyInfo p = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
				p.Get = o => field.GetValue(o);
				p.Set = (o, v) => field.SetValue(o, v);
				info.Properties.Add(p);
			}
		}

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_pretty : s_compact);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
			return JsonSerializer.Deserialize(json, type, s_compact);
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			object fresh = JsonSerializer.Deserialize(json, objectToOverwrite.GetType(), s_compact);
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				for (Type t = objectToOverwrite.GetType(); t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						JsonElement e;
						if (!f.IsInitOnly && doc.RootElement.TryGetProperty(f.Name, out e)) f.SetValue(objectToOverwrite, f.GetValue(fresh));
					}
			}
		}
	}
}
