/*
 * Exposes the 7-bit variable-length integer format of BinaryWriter and BinaryReader under the
 * names the BXmlHelper list serializers call; 300 encodes as 0xAC 0x02.
 */
using System.IO;


public class BXmlBinaryWriter : BinaryWriter
{
	public BXmlBinaryWriter( Stream stream ) : base( stream )
	{
	}


	public void Write7BitEncoded( int value )
	{
		base.Write7BitEncodedInt( value );
	}
}


public class BXmlBinaryReader : BinaryReader
{
	public BXmlBinaryReader( Stream stream ) : base( stream )
	{
	}


	public int Read7BitEncoded()
	{
		return base.Read7BitEncodedInt();
	}
}
