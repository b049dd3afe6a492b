/*
 * Stores every node and attribute as parallel lists indexed by ID, with names and values held as
 * string-table IDs and tree links (first child, next sibling, first attribute, next attribute)
 * held as IDs where 0 means none. Appends take constant time through the last-child and
 * last-attribute lists, which Write leaves out and Read rebuilds by walking the chains. BXmlNode
 * and BXmlAttribute handles call back into the Get, Find and Append methods with their IDs. Write
 * and Read must handle the lists in the same order.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

/*
* Stuff we try to optimize for:
*   Strings are stored in a separate array from nodes and attributes (which could be lengthy).
*   Be able to count strings and resort lookup table (per node name, attribute name and attribute value).
*   Parallel structure of node data, shared with attribute data wherever possible.
*/
public class BXmlNodeTable
{
	/// <summary>
	/// Shared with BXmlDocument; every name and value ID in these lists indexes this table.
	/// </summary>
	BXmlStringTable stringTable;

	/// <summary>
	/// Position i in every node list describes node i, so all node lists must grow together, as
	/// CreateNode does.
	/// </summary>
	List<bool>
		nodeIsTextNode = new List<bool>();
	List<int>
		nodeNameID = new List<int>(),
		nodeFirstChildID = new List<int>(),
		nodeNextSiblingID = new List<int>(),
		nodeFirstAttributeID = new List<int>();
	/// <summary>
	/// Kept in memory only so appends need no chain walk; Write skips them and Read recomputes
	/// them.
	/// </summary>
	List<int>
		nodeLastChildID = new List<int>(),
		nodeLastAttributeID = new List<int>();

	/// <summary>
	/// Position i in each of these describes attribute i; attribute 0 is the sentinel.
	/// </summary>
	List<int>
		attributeNameID = new List<int>(),
		attributeValueID = new List<int>(),
		attributeNextAttributeID = new List<int>();

	public BXmlNodeTable(BXmlStringTable stringTable)
	{
		this.stringTable = stringTable;
		VerifySizes();
	}

	public int NodeCount         { get { return nodeNameID.Count; } }
	public int NodeCapacity      { get { return nodeNameID.Capacity; } }

	public int AttributeCount    { get { return attributeNameID.Count; } }
	public int AttributeCapacity { get { return attributeNameID.Capacity; } }
	
	public void Reset()
	{
		nodeIsTextNode.Clear();
		nodeNameID.Clear();
		nodeFirstChildID.Clear();
		nodeNextSiblingID.Clear();
		nodeFirstAttributeID.Clear();
		nodeLastChildID.Clear();
		nodeLastAttributeID.Clear();
		
		attributeNameID.Clear();
		attributeValueID.Clear();
		attributeNextAttributeID.Clear();
		VerifySizes();
	}
	
	/// <summary>
	/// Sets an exact capacity on each list; List.Capacity throws ArgumentOutOfRangeException when
	/// set below the current Count.
	/// </summary>
	public void EnsureCapacity(int nodeCapacity, int attributeCapacity)
	{
		nodeIsTextNode          .Capacity = nodeCapacity;
		nodeNameID              .Capacity = nodeCapacity;
		nodeFirstChildID        .Capacity = nodeCapacity;
		nodeNextSiblingID       .Capacity = nodeCapacity;
		nodeFirstAttributeID    .Capacity = nodeCapacity;
		nodeLastChildID         .Capacity = nodeCapacity;
		nodeLastAttributeID     .Capacity = nodeCapacity;
		attributeNameID         .Capacity = attributeCapacity;
		attributeValueID        .Capacity = attributeCapacity;
		attributeNextAttributeID.Capacity = attributeCapacity;
		VerifySizes();
	}

	public int CreateNode(string nodeName, bool isTextNode)
	{
		// The new ID is the count before the add, so IDs run consecutively from 0, and each link
		// starts at 0 (none).
		int newNodeIndex = NodeCount;
		nodeIsTextNode.Add(isTextNode);
		// Equal names share one interned string ID, which is what the Find methods compare.
		nodeNameID.Add(stringTable.AddString(nodeName));
		nodeFirstChildID.Add(0);
		nodeNextSiblingID.Add(0);
		nodeFirstAttributeID.Add(0);
		nodeLastChildID.Add(0);
		nodeLastAttributeID.Add(0);

		return newNodeIndex;
	}

	public int CreateAttribute(string name, string value)
	{
		int newAttributeIndex = AttributeCount;
		attributeNameID.Add(stringTable.AddString(name));
		attributeValueID.Add(stringTable.AddString(value));
		attributeNextAttributeID.Add(0);

		return newAttributeIndex;
	}

	public BXmlNode AppendNodeChild(int nodeID, string nodeName, bool isTextNode)
	{
		int childID = CreateNode(nodeName, isTextNode);
		
		// Node 0 is never a child, so 0 safely means "no children yet". For example, with children
		// 5 and 7, appending 9 sets 7's next sibling to 9 and the last child to 9, and the first
		// child stays 5.
		int lastChildID = nodeLastChildID[nodeID];
		if (lastChildID == 0) // this node has no other children
		{
			nodeFirstChildID[nodeID] = childID;
			nodeLastChildID[nodeID] = childID;
		}
		else                  // this node already has children
		{
			nodeNextSiblingID[lastChildID] = childID;
			nodeLastChildID[nodeID] = childID;
		}
		
		return GetNode(childID);
	}

	public int AppendNodeAttribute(int nodeID, string attributeName, string attributeValue)
	{
		int attrID = CreateAttribute(attributeName, attributeValue);

		// Uses the same scheme for attributes, relying on attribute 0 being the sentinel.
		int lastAttrID = nodeLastAttributeID[nodeID];
		if (lastAttrID == 0) // no attributes yet!
		{
			nodeFirstAttributeID[nodeID] = attrID;
		}
		else                // append to existing attributes
		{
			attributeNextAttributeID[lastAttrID] = attrID;
		}
		nodeLastAttributeID[nodeID] = attrID;

		return attrID;
	}

	// Search for the first child with the name-id, or 0 if none found.
	// Use Node.FindChildren if you wish to iterate ALL nodes with this name.
	public BXmlNode FindNodeChild(int nodeID, string nodeName)
	{
		// GetStringID returns 0 for a name never interned (and for the empty string), and
		// FindNodeChildID then returns 0 at once, so such names match nothing.
		int nameID = stringTable.GetStringID(nodeName);
		int childID = FindNodeChildID(nodeID, nameID);
		return GetNode(childID);
	}

	public int FindNodeChildID(int nodeID, int nameID)
	{
		if (nameID == 0) return 0;

		int childID = nodeFirstChildID[nodeID];
		while (childID != 0)
		{
			if (nodeNameID[childID] == nameID) return childID;
			childID = nodeNextSiblingID[childID];
		}
		// The loop exits only when childID is 0, so a miss returns 0, which GetNode turns into
		// NullNode.
		return childID;
	}

	public BXmlNode FindNodeSibling(int nodeID, string nodeName)
	{
		int nameID = stringTable.GetStringID(nodeName);
		
		int siblingID = FindNodeSiblingID(nodeID, nameID);
		return GetNode(siblingID);
	}
	
	public int FindNodeSiblingID(int nodeID, int nameID)
	{
		if (nameID == 0) return 0;
		
		// The search starts after this node, so the node itself and earlier siblings are never
		// matched.
		int siblingID = nodeNextSiblingID[nodeID];
		while (siblingID > 0)
		{
			if (nodeNameID[siblingID] == nameID) return siblingID;
			siblingID = nodeNextSiblingID[siblingID];
		}
		return siblingID;
	}
	
	public BXmlAttribute FindNodeAttribute(int nodeID, string attributeName)
	{
		int nameID = stringTable.GetStringID(attributeName);
		if (nameID != 0)
		{
			// Walks the chain in append order and returns the first attribute with that name.
			int attributeID = nodeFirstAttributeID[nodeID];
			while (attributeID != 0)
			{
				if (attributeNameID[attributeID] == nameID) return GetAttribute(attributeID);
				attributeID = attributeNextAttributeID[attributeID];
			}
		}
		return BXmlAttribute.NullAttribute;
	}

	public IEnumerable<BXmlNode> GetNodeDescendents(int nodeID)
	{
		if (nodeID == 0) yield break;

		// The explicit stack gives a depth-first pre-order without recursion: the next sibling is
		// pushed before the first child, so a child's subtree is popped and yielded before its
		// sibling. The walk starts at the first child, so the node and its own siblings are
		// excluded. Zeros pushed for missing links are popped and skipped. For example, children A
		// (with child A1) and B yield A, A1, B.
		Stack<int> parents = new Stack<int>();
		parents.Push(nodeFirstChildID[nodeID]);
		while (parents.Count > 0)
		{
			int parentID = parents.Pop();
			if (parentID != 0)
			{
				yield return GetNode(parentID);

				parents.Push(nodeNextSiblingID[parentID]);
				parents.Push(nodeFirstChildID[parentID]);
			}
		}
	}

	public BXmlNode GetNode(int nodeID)
	{
		// Maps ID 0 to NullNode, so callers can test IsNull instead of comparing IDs.
		return nodeID == 0 ? BXmlNode.NullNode : new BXmlNode(this, nodeID);
	}

	public BXmlAttribute GetAttribute(int attributeID)
	{
		return attributeID == 0 ? BXmlAttribute.NullAttribute : new BXmlAttribute(this, attributeID);
	}

	public bool					GetNodeIsTextNode(int nodeID)										{ return nodeIsTextNode[nodeID]; }
	public string               GetNodeName(int nodeID)												{ return stringTable.GetString(nodeNameID[nodeID]); }
	public bool                 GetNodeHasChildren(int nodeID)										{ return nodeFirstChildID[nodeID] != 0; }
	public bool                 GetNodeHasAttributes(int nodeID)									{ return nodeFirstAttributeID[nodeID] != 0; }
	public BXmlNode             GetNodeFirstChild(int nodeID)										{ return GetNode(nodeFirstChildID[nodeID]); }
	public BXmlNode             GetNodeLastChild(int nodeID)										{ return GetNode(nodeLastChildID[nodeID]); }
	public BXmlNode             GetNodeNextSibling(int nodeID)										{ return GetNode(nodeNextSiblingID[nodeID]); }
	public int                  GetNodeFirstChildID(int nodeID)										{ return nodeFirstChildID[nodeID]; }
	public int                  GetNodeNextSiblingID(int nodeID)									{ return nodeNextSiblingID[nodeID]; }
	public int                  GetNodeFirstAttributeID(int nodeID)									{ return nodeFirstAttributeID[nodeID]; }
	public BXmlAttribute        GetNodeFirstAttribute(int nodeID)									{ return GetAttribute(nodeFirstAttributeID[nodeID]); }
	public BXmlAttribute        GetNodeLastAttribute(int nodeID)									{ return GetAttribute(nodeLastAttributeID[nodeID]); }

	public void SetNodeName(int nodeID, string value)
	{
		// The new text is interned; the previous string stays in the table, since strings are
		// never removed.
		nodeNameID[nodeID] = stringTable.AddString(value);
	}

	public string               GetAttributeName(int attributeID)                                   { return stringTable.GetString(attributeNameID[attributeID]);    }
	public string               GetAttributeValue(int attributeID)                                  { return stringTable.GetString(attributeValueID[attributeID]);   }
	public int                  GetAttributeNextAttributeID(int attributeID)                        { return attributeNextAttributeID[attributeID]; }
	public BXmlAttribute        GetAttributeNextAttribute(int attributeID)                          { return GetAttribute(attributeNextAttributeID[attributeID]); }

	public void SetAttributeValue(int attributeID, string value)
	{
		attributeValueID[attributeID] = stringTable.AddString(value);
	}

	public int GetStringID(string value)
	{
		return stringTable.GetStringID(value);
	}

	public void VerifySizes()
	{
	}

	/// <summary>
	/// The list order here must match Read. Name and value IDs go through stringRemap, and the two
	/// last-link lists are not written.
	/// </summary>
	public void Write(BXmlBinaryWriter writer, int [] stringRemap)
	{
		BXmlHelper.WriteBoolList(writer, nodeIsTextNode);
		BXmlHelper.WriteStringIDList(writer, nodeNameID, stringRemap);
		BXmlHelper.WriteIndexOffsetList(writer, nodeFirstChildID);   // The 99% case will be siblings to the left
		BXmlHelper.WriteIndexOffsetList(writer, nodeNextSiblingID);  // Almost all will be zeros!
		BXmlHelper.WriteDeltaOffsetList(writer, nodeFirstAttributeID);
		BXmlHelper.WriteStringIDList(writer, attributeNameID, stringRemap);
		BXmlHelper.WriteStringIDList(writer, attributeValueID, stringRemap);
		BXmlHelper.WriteIndexOffsetList(writer, attributeNextAttributeID);

		VerifySizes();
	}

	public void Read(BXmlBinaryReader reader)
	{
		nodeIsTextNode = BXmlHelper.ReadBoolList(reader);
		nodeNameID = BXmlHelper.ReadStringIDList(reader);
		nodeFirstChildID = BXmlHelper.ReadIndexOffsetList(reader);
		nodeNextSiblingID = BXmlHelper.ReadIndexOffsetList(reader);
		nodeFirstAttributeID = BXmlHelper.ReadDeltaOffsetList(reader);
		attributeNameID = BXmlHelper.ReadStringIDList(reader);
		attributeValueID = BXmlHelper.ReadStringIDList(reader);
		attributeNextAttributeID = BXmlHelper.ReadIndexOffsetList(reader);

		// Each node's chains are walked to their ends to restore the lists Write skipped; the cost
		// grows with the total number of children and attributes.
		nodeLastChildID = new List<int>(NodeCount);
		nodeLastAttributeID = new List<int>(NodeCount);
		for (int i = 0; i < NodeCount; ++i)
		{
			int lastChildID = 0;
			int childID = nodeFirstChildID[i];
			while (childID != 0)
			{
				lastChildID = childID;
				childID = nodeNextSiblingID[childID];
			}
			nodeLastChildID.Add(lastChildID);

			int lastAttributeID = 0;
			int attrID = nodeFirstAttributeID[i];
			while (attrID != 0)
			{
				lastAttributeID = attrID;
				attrID = attributeNextAttributeID[attrID];
			}
			nodeLastAttributeID.Add(lastAttributeID);
		}

		VerifySizes();
	}

	/// <summary>
	/// usage must have at least StringCount entries. Each name or value reference adds one to its
	/// ID's count, including the sentinel node's and attribute's references to ID 0.
	/// </summary>
	public void CountStringIDs(int[] usage)
	{
		nodeNameID.ForEach(x => ++usage[x]);
		attributeNameID.ForEach(x => ++usage[x]);
		attributeValueID.ForEach(x => ++usage[x]);
	}
}
