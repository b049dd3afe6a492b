// Stand-in for the JsonFx serializer (Pathfinding.Serialization.JsonFx): reading and writing JSON, handed on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pathfinding.Serialization.JsonFx
{
	public static class JsonReader
	{
		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt;, arrays object[] (typed where all items share a type), whole numbers int (long when
		/// too big), other numbers double.
		/// </summary>
		public static object Deserialize(string value)
		{
			if (string.IsNullOrEmpty(value))
				return null;
			using (JsonDocument doc = JsonDocument.Parse(value, JsonFxOptions.DocumentOptions))
			{
				return JsonFxOptions.ToObject(doc.RootElement);
			}
		}

		public static T Deserialize<T>(string value)
		{
			return (T)Deserialize(value, typeof(T));
		}

		public static object Deserialize(string value, Type type)
		{
			if (string.IsNullOrEmpty(value))
				return null;
			if (type == typeof(object))
				return Deserialize(value);
			return JsonSerializer.Deserialize(value, type, JsonFxOptions.Options);
		}
	}

	public static class JsonWriter
	{
		/// <summary>
		/// Public fields and properties are written; enums as their names.
		/// </summary>
		public static string Serialize(object data)
		{
			return JsonSerializer.Serialize(data, data == null ? typeof(object) : data.GetType(), JsonFxOptions.Options);
		}
	}

	internal static class JsonFxOptions
	{
		internal static readonly JsonDocumentOptions DocumentOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		internal static readonly JsonSerializerOptions Options = MakeOptions();

		private static JsonSerializerOptions MakeOptions()
		{
			JsonSerializerOptions o = new JsonSerializerOptions();
			o.IncludeFields = true;
			o.AllowTrailingCommas = true;
			o.ReadCommentHandling = JsonCommentHandling.Skip;
			o.NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals;
			o.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
			o.Converters.Add(new JsonStringEnumConverter());
			o.Converters.Add(new UntypedConverter());
			return o;
		}

		internal static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
					dict[p.Name] = ToObject(p.Value);
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				Type itemType = null;
				foreach (JsonElement item in e.EnumerateArray())
				{
					object o = ToObject(item);
					Type t = o == null ? typeof(object) : o.GetType();
					itemType = itemType == null || itemType == t ? t : typeof(object);
					list.Add(o);
				}
				// An array whose items are all of one type is typed as such (Dictionary<string, object>[], int[], string[]).
				Array array = Array.CreateInstance(itemType ?? typeof(object), list.Count);
				for (int n = 0; n < list.Count; n++)
					array.SetValue(list[n], n);
				return array;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				int i;
				if (e.TryGetInt32(out i))
					return i;
				long l;
				if (e.TryGetInt64(out l))
					return l;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		/// <summary>
		/// Members typed object read as the plain values above, and are written by their runtime type.
		/// </summary>
		private class UntypedConverter : JsonConverter<object>
		{
			public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				using (JsonDocument doc = JsonDocument.ParseValue(ref reader))
				{
					return ToObject(doc.RootElement);
				}
			}

			public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
			{
				if (value == null || value.GetType() == typeof(object))
				{
					writer.WriteNullValue();
					return;
				}
				JsonSerializer.Serialize(writer, value, value.GetType(), options);
			}
		}
	}
}
