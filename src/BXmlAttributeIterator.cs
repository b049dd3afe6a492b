/// <summary>
/// iterates the attributes of a node
/// </summary>
public struct BXmlAttributeIterator
{
	public static BXmlAttributeIterator NullIterator;

	BXmlNodeTable owner;
	int nodeID;
	int currentAttributeID;
	/// <summary>
	/// True until the first MoveNext, which then starts at the node's first attribute instead of
	/// following the current attribute's next link.
	/// </summary>
	bool firstMove;


	public BXmlAttributeIterator( BXmlNodeTable owner, int nodeID )
	{
		this.owner = owner;
		this.nodeID = nodeID;
		currentAttributeID = 0;
		firstMove = true;
	}


	public BXmlAttribute Current
	{
		get { return owner.GetAttribute( currentAttributeID ); }
	}


	public bool IsNull
	{
		// Only the owner is checked; an iterator on node 0 is not null but yields nothing.
		get { return owner == null; }
	}


	public bool IsValid
	{
		get { return owner != null; }
	}


	public bool MoveNext()
	{
		if( nodeID == 0 || owner == null )
			return false;

		currentAttributeID = firstMove ? owner.GetNodeFirstAttributeID( nodeID ) : owner.GetAttributeNextAttributeID( currentAttributeID );
		firstMove = false;

		return currentAttributeID != 0;
	}


	public BXmlAttributeIterator GetEnumerator()
	{
		// Returns a copy, so foreach advances the copy and this iterator keeps its position.
		return this;
	}


	/// <summary>
	/// Walks the attribute chain separately and leaves the iteration position unchanged.
	/// </summary>
	public int Count()
	{
		if( nodeID == 0 || owner == null )
			return 0;

		int count = 0;
		int attributeID = owner.GetNodeFirstAttributeID( nodeID );
		while( attributeID != 0 )
		{
			count++;
			attributeID = owner.GetAttributeNextAttributeID( attributeID );
		}

		return count;
	}


	public override string ToString()
	{
		return BXmlHelper.ToStringEnumerable( this );
	}
}
