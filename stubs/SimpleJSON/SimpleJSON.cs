// Stand-in for the SimpleJSON plug-in: a JSON node tree, parsed with System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			// Malformed text throws System.Text.Json's JsonException here; the plug-in's own
			// hand-written parser accepts some input that this rejects, and throws its own
			// exception otherwise.
			using (JsonDocument doc = JsonDocument.Parse(aJSON, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				return JSONNode.FromElement(doc.RootElement);
			}
		}
	}

	/// <summary>
	/// One value of a JSON tree. A missing key or index gives an empty node (Value null, AsInt 0)
	/// instead of null, so lookups can be chained.
	/// </summary>
	public class JSONNode
	{
		private enum Kind { None, Null, String, Number, Bool, Array, Object }

		private Kind m_kind;
		private string m_value;
		private List<JSONNode> m_list;
		private Dictionary<string, JSONNode> m_dict;

		private JSONNode(Kind kind, string value)
		{
			m_kind = kind;
			m_value = value;
		}

		internal static JSONNode FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				JSONNode obj = new JSONNode(Kind.Object, null);
				obj.m_dict = new Dictionary<string, JSONNode>();
				foreach (JsonProperty p in e.EnumerateObject())
					obj.m_dict[p.Name] = FromElement(p.Value);
				return obj;
			case JsonValueKind.Array:
				JSONNode arr = new JSONNode(Kind.Array, null);
				arr.m_list = new List<JSONNode>();
				foreach (JsonElement item in e.EnumerateArray())
					arr.m_list.Add(FromElement(item));
				return arr;
			case JsonValueKind.String:
				return new JSONNode(Kind.String, e.GetString());
			case JsonValueKind.Number:
				return new JSONNode(Kind.Number, e.GetRawText());
			case JsonValueKind.True:
				return new JSONNode(Kind.Bool, "true");
			case JsonValueKind.False:
				return new JSONNode(Kind.Bool, "false");
			default:
				return new JSONNode(Kind.Null, null);
			}
		}

		public JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				if (m_dict != null && aKey != null && m_dict.TryGetValue(aKey, out node))
					return node;
				// The plug-in's missing-key node compares equal to null and creates the key when
				// assigned to; this empty node does neither, so a == null test on a lookup never
				// matches.
				return new JSONNode(Kind.None, null);
			}
		}

		public JSONNode this[int aIndex]
		{
			get
			{
				if (m_list != null && aIndex >= 0 && aIndex < m_list.Count)
					return m_list[aIndex];
				return new JSONNode(Kind.None, null);
			}
		}

		public int Count
		{
			get
			{
				if (m_list != null) return m_list.Count;
				if (m_dict != null) return m_dict.Count;
				return 0;
			}
		}

		public IEnumerable<string> Keys
		{
			get { return m_dict != null ? (IEnumerable<string>)m_dict.Keys : new string[0]; }
		}

		public IEnumerable<JSONNode> Children
		{
			get
			{
				if (m_list != null) return m_list;
				if (m_dict != null) return m_dict.Values;
				return new JSONNode[0];
			}
		}

		public bool IsNull { get { return m_kind == Kind.Null || m_kind == Kind.None; } }

		public string Value { get { return m_value; } }

		public int AsInt { get { return (int)AsDouble; } }

		public long AsLong
		{
			get
			{
				long l;
				if (m_value != null && long.TryParse(m_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
				return (long)AsDouble;
			}
		}

		public float AsFloat { get { return (float)AsDouble; } }

		public double AsDouble
		{
			get
			{
				double d;
				if (m_value != null && double.TryParse(m_value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
				return 0.0;
			}
		}

		public bool AsBool
		{
			get
			{
				bool b;
				if (m_value != null && bool.TryParse(m_value, out b)) return b;
				return !string.IsNullOrEmpty(m_value);
			}
		}

		public static implicit operator string(JSONNode d)
		{
			return d == null ? null : d.m_value;
		}

		/// <summary>
		/// The node written back as JSON text.
		/// </summary>
		public override string ToString()
		{
			switch (m_kind)
			{
			case Kind.String:
				return JsonSerializer.Serialize(m_value);
			case Kind.Number:
			case Kind.Bool:
				return m_value;
			case Kind.Array:
				List<string> items = new List<string>();
				foreach (JSONNode n in m_list) items.Add(n.ToString());
				return "[" + string.Join(",", items) + "]";
			case Kind.Object:
				List<string> pairs = new List<string>();
				foreach (KeyValuePair<string, JSONNode> kv in m_dict) pairs.Add(JsonSerializer.Serialize(kv.Key) + ":" + kv.Value.ToString());
				return "{" + string.Join(",", pairs) + "}";
			default:
				return "null";
			}
		}
	}
}
