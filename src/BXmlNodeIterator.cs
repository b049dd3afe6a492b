/// <summary>
/// iterates the children of a node, optionally only those with a given name
/// </summary>
public struct BXmlNodeIterator : System.Collections.Generic.IEnumerator<BXmlNode>
{
	public static BXmlNodeIterator NullIterator;

	BXmlNodeTable owner;
	/// <summary>
	/// Holds the parent's ID until the first MoveNext, then the current child's ID; 0 ends
	/// iteration.
	/// </summary>
	int currentID;
	/// <summary>
	/// 0 means no name filter.
	/// </summary>
	int searchNameID;
	bool firstMove;


	public BXmlNodeIterator( BXmlNodeTable owner, int id, string searchName )
	{
		this.owner = owner;
		currentID = id;
		searchNameID = 0;
		if( searchName != null )
		{
			// Looked up once here; MoveNext and Count pass only this ID to the owner's find
			// methods.
			searchNameID = owner.GetStringID( searchName );

			// a name that is not in the string table can never match
			if( searchNameID == 0 )
				currentID = 0;
		}
		firstMove = true;
	}


	public BXmlNode Current
	{
		get { return owner.GetNode( currentID ); }
	}


	object System.Collections.IEnumerator.Current
	{
		get { return Current; }
	}


	public void Dispose()
	{
	}


	public void Reset()
	{
		// Not supported; copy the iterator before iterating, or construct a new one, to start
		// over.
		throw new System.NotSupportedException();
	}


	public bool IsNull
	{
		get { return owner == null; }
	}


	public bool IsValid
	{
		get { return owner != null; }
	}


	public bool MoveNext()
	{
		// Once a move has returned false, currentID is 0 and every later call returns false at
		// once.
		if( currentID == 0 || owner == null )
			return false;

		if( searchNameID == 0 )
		{
			currentID = firstMove ? owner.GetNodeFirstChildID( currentID ) : owner.GetNodeNextSiblingID( currentID );
			firstMove = false;
		}
		else
		{
			currentID = firstMove ? owner.FindNodeChildID( currentID, searchNameID ) : owner.FindNodeSiblingID( currentID, searchNameID );
			firstMove = false;
		}

		return currentID != 0;
	}


	public BXmlNodeIterator GetEnumerator()
	{
		return this;
	}


	public int Count()
	{
		// currentID is read as the parent, so the result covers the parent's children only before
		// MoveNext has run on this copy.
		if( currentID == 0 || owner == null )
			return 0;

		int count = 0;
		if( searchNameID == 0 )
		{
			int childID = owner.GetNodeFirstChildID( currentID );
			while( childID != 0 )
			{
				count++;
				childID = owner.GetNodeNextSiblingID( childID );
			}
		}
		else
		{
			int childID = owner.FindNodeChildID( currentID, searchNameID );
			while( childID != 0 )
			{
				count++;
				childID = owner.FindNodeSiblingID( childID, searchNameID );
			}
		}

		return count;
	}
}
