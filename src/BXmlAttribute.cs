/// <summary>
/// lightweight handle to a single attribute stored in a node table
/// </summary>
public struct BXmlAttribute
{
	/// <summary>
	/// Default value with a null owner and ID 0; IsNull is true, and Name, Value and NextAttribute
	/// return empty results without touching the owner.
	/// </summary>
	public static BXmlAttribute NullAttribute;

	BXmlNodeTable owner;
	/// <summary>
	/// Index into the owner's attribute storage; 0 means no attribute.
	/// </summary>
	int id;


	public BXmlAttribute( BXmlNodeTable owner, int id )
	{
		this.owner = owner;
		this.id = id;
	}


	public bool IsNull
	{
		get { return id == 0; }
	}


	public bool IsValid
	{
		get { return id != 0; }
	}


	public string Name
	{
		get { return id != 0 ? owner.GetAttributeName( id ) : string.Empty; }
	}


	public string Value
	{
		get { return id != 0 ? owner.GetAttributeValue( id ) : string.Empty; }
	}


	public BXmlAttribute NextAttribute
	{
		get { return id != 0 ? owner.GetAttributeNextAttribute( id ) : NullAttribute; }
	}


	public void SetValue( string value )
	{
		// Writes on a null handle are silently ignored.
		if( IsValid )
			owner.SetAttributeValue( id, value );
	}


	public override string ToString()
	{
		return IsNull ? "null" : Name + "=" + Value;
	}
}
