/*
 * Wraps a node table and a node ID in a small value handle; every property and method forwards to
 * the table with that ID. An ID of 0, as in the default value NullNode, answers with empty, false
 * or null results without touching the table. The typed readers parse attribute text with the
 * invariant culture and fall back to the caller's default.
 */
using System.Collections.Generic;

public struct BXmlNode
{
	/// <summary>
	/// Left at its default, so owner is null and id is 0; the IsValid guards are what keep it from
	/// dereferencing owner.
	/// </summary>
	public static BXmlNode NullNode;
	BXmlNodeTable  owner;
	int            id;

	public BXmlNode(BXmlNodeTable owner, int id)
	{
		this.owner = owner;
		this.id = id;
	}

	public bool              IsNull           { get { return id == 0; } }
	public bool              IsValid          { get { return id != 0; } }
	public bool				 IsTextNode   	  { get { return IsValid ? owner.GetNodeIsTextNode(id) : false; } }
	public string            Name             { get { return IsValid ? owner.GetNodeName(id) : string.Empty; } }
	public bool              HasChildren      { get { return IsValid ? owner.GetNodeHasChildren(id) : false; } }
	public bool              HasAttributes    { get { return IsValid ? owner.GetNodeHasAttributes(id) : false; } }
	public BXmlNode          FirstChild       { get { return IsValid ? owner.GetNodeFirstChild(id) : BXmlNode.NullNode; } }
	public BXmlNode          LastChild        { get { return IsValid ? owner.GetNodeLastChild(id) : BXmlNode.NullNode; } }
	public BXmlNode          NextSibling      { get { return IsValid ? owner.GetNodeNextSibling(id) : BXmlNode.NullNode; } }
	public BXmlAttribute     FirstAttribute   { get { return IsValid ? owner.GetNodeFirstAttribute(id) : BXmlAttribute.NullAttribute; } }
	public BXmlAttribute     LastAttribute    { get { return IsValid ? owner.GetNodeLastAttribute(id) : BXmlAttribute.NullAttribute; } }
	/// <summary>
	/// Passes null as the name, where FindChildren passes the caller's name.
	/// </summary>
	public BXmlNodeIterator  Children         { get { return IsValid ? new BXmlNodeIterator(owner, id, null) : BXmlNodeIterator.NullIterator; } }
	public BXmlAttributeIterator Attributes   { get { return IsValid ? new BXmlAttributeIterator(owner, id) : BXmlAttributeIterator.NullIterator; } }
	/// <summary>
	/// Enumerated lazily, depth-first, and the node itself is not included.
	/// </summary>
	public IEnumerable<BXmlNode> AllDescendents { get { return IsValid ? owner.GetNodeDescendents(id) : BXmlEmptyEnumerable<BXmlNode>.Instance; } }
	
	public BXmlNode          FindChild       (string name) { return IsValid ? owner.FindNodeChild(id, name) : BXmlNode.NullNode; }
	public BXmlNode          FindSibling     (string name) { return IsValid ? owner.FindNodeSibling(id, name) : BXmlNode.NullNode; }
	public BXmlNodeIterator  FindChildren    (string name) { return IsValid ? new BXmlNodeIterator(owner, id, name) : BXmlNodeIterator.NullIterator; }
	public BXmlAttribute     FindAttribute   (string name) { return IsValid ? owner.FindNodeAttribute(id, name) : BXmlAttribute.NullAttribute; }
	/// <summary>
	/// On a null node nothing is appended: AppendChild returns NullNode and AppendAttribute does
	/// nothing.
	/// </summary>
	public BXmlNode          AppendChild     (string nodeName, bool isTextNode) { return IsValid ? owner.AppendNodeChild(id, nodeName, isTextNode) : BXmlNode.NullNode; }
	public void              AppendAttribute (string attributeName, string attributeValue) { if (IsValid) owner.AppendNodeAttribute(id, attributeName, attributeValue); }

	// typed attribute reads: an absent or unreadable attribute gives the default
	public string            BXmlString      (string name, string defaultValue) { BXmlAttribute a = FindAttribute(name); return a.IsValid ? a.Value : defaultValue; }
	/// <summary>
	/// An absent attribute gives a null string, TryParse returns false, and the default is
	/// returned. Integer style allows surrounding spaces and a sign, so " -7 " gives -7, while
	/// "4.2" or "0x10" give the default.
	/// </summary>
	public int               BXmlInt         (string name, int defaultValue) { int v; return int.TryParse(BXmlString(name, null), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue; }
	/// <summary>
	/// Float style with the invariant culture turns "1.5e3" into 1500, while "1,5" gives the
	/// default.
	/// </summary>
	public float             BXmlFloat       (string name, float defaultValue) { float v; return float.TryParse(BXmlString(name, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue; }
	public double            BXmlDouble      (string name, double defaultValue) { double v; return double.TryParse(BXmlString(name, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue; }
	public bool              BXmlBool        (string name, bool defaultValue)
	{
		string v = BXmlString(name, null);
		if (string.IsNullOrEmpty(v)) return defaultValue;
		// Words compare case-insensitively, so "TRUE" and "Yes" give true; "1" and "0" must match
		// exactly, so " 1", "2" or "on" give the default.
		if (v == "1" || string.Equals(v, "true", System.StringComparison.OrdinalIgnoreCase) || string.Equals(v, "yes", System.StringComparison.OrdinalIgnoreCase)) return true;
		if (v == "0" || string.Equals(v, "false", System.StringComparison.OrdinalIgnoreCase) || string.Equals(v, "no", System.StringComparison.OrdinalIgnoreCase)) return false;
		return defaultValue;
	}
	// "MAX_X" names the cap of tag X (the reader marks it as a max change apart)
	public TagEnum           BXmlTagEnum     (string name, TagEnum defaultValue)
	{
		TagEnum v;
		string s = BXmlString(name, null);
		if (string.IsNullOrEmpty(s)) return defaultValue;
		s = s.Trim();
		// The prefix is stripped only when the whole text is not itself a member name, so "MAX_X"
		// gives X, while a member literally named with the prefix still parses as itself.
		if (s.StartsWith("MAX_", System.StringComparison.Ordinal) && !System.Enum.IsDefined(typeof(TagEnum), s)) s = s.Substring(4);
		// This TryParse overload is case-sensitive and also accepts numbers; IsDefined rejects
		// numbers or combinations that are not a declared member, so "999" gives the default
		// unless 999 is a member's value.
		return System.Enum.TryParse<TagEnum>(s, out v) && System.Enum.IsDefined(typeof(TagEnum), v) ? v : defaultValue;
	}
	// the tag named by an attribute that the data must give; absent gives TagEnum.NULL
	public TagEnum           BXmlTagEnumNoEdit(string name) { return BXmlTagEnum(name, TagEnum.NULL); }
	
	public override string ToString() { return IsNull ? "null" : Name; }
}
