using System.Collections.Generic;

public struct BXmlNode
{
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
	public BXmlNodeIterator  Children         { get { return IsValid ? new BXmlNodeIterator(owner, id, null) : BXmlNodeIterator.NullIterator; } }
	public BXmlAttributeIterator Attributes   { get { return IsValid ? new BXmlAttributeIterator(owner, id) : BXmlAttributeIterator.NullIterator; } }
	public IEnumerable<BXmlNode> AllDescendents { get { return IsValid ? owner.GetNodeDescendents(id) : BXmlEmptyEnumerable<BXmlNode>.Instance; } }
	
	public BXmlNode          FindChild       (string name) { return IsValid ? owner.FindNodeChild(id, name) : BXmlNode.NullNode; }
	public BXmlNode          FindSibling     (string name) { return IsValid ? owner.FindNodeSibling(id, name) : BXmlNode.NullNode; }
	public BXmlNodeIterator  FindChildren    (string name) { return IsValid ? new BXmlNodeIterator(owner, id, name) : BXmlNodeIterator.NullIterator; }
	public BXmlAttribute     FindAttribute   (string name) { return IsValid ? owner.FindNodeAttribute(id, name) : BXmlAttribute.NullAttribute; }
	public BXmlNode          AppendChild     (string nodeName, bool isTextNode) { return IsValid ? owner.AppendNodeChild(id, nodeName, isTextNode) : BXmlNode.NullNode; }
	public void              AppendAttribute (string attributeName, string attributeValue) { if (IsValid) owner.AppendNodeAttribute(id, attributeName, attributeValue); }
	
	public override string ToString() { return IsNull ? "null" : Name; }
}
