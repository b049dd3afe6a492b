/*
 * Moves data between System.Xml trees and BXmlNode trees, gathers node, attribute and text counts,
 * gzip-compresses streams through SharpZipLib, and writes and reads integer and bool lists in
 * binary. Loading and saving recurse depth-first and handle attributes before children, so
 * document order is kept. Each list is written as a 7-bit count followed by its values. Each
 * writer has a matching reader, so lists must be read back with that reader and in the order they
 * were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;


public static class BXmlHelper
{
	#region XmlDocument conversion

	/// <summary>
	/// Attributes are copied before any child. Comments are dropped. Text is appended with the flag
	/// true, and SaveXmlNodeRecursive rebuilds text nodes from their Name. Any other child type,
	/// such as CDATA or whitespace, is logged and skipped along with its subtree.
	/// </summary>
	public static void LoadXmlNodeRecursive( BXmlNode node, XmlNode source )
	{
		XmlAttributeCollection attributes = source.Attributes;
		if( attributes != null )
		{
			for( int i = 0; i < attributes.Count; i++ )
			{
				XmlAttribute attribute = attributes[i];
				node.AppendAttribute( attribute.Name, attribute.Value );
			}
		}

		for( XmlNode child = source.FirstChild; child != null; child = child.NextSibling )
		{
			switch( child.NodeType )
			{
				case XmlNodeType.Comment:
					break;
				case XmlNodeType.Text:
					node.AppendChild( child.Value, true );
					break;
				case XmlNodeType.Element:
					BXmlNode childNode = node.AppendChild( child.Name, false );
					LoadXmlNodeRecursive( childNode, child );
					break;
				default:
					Debug.LogWarningFormat( "[BXML] Unrecognized NodeType: {0} for XML: {1}", child.NodeType, child.OuterXml );
					break;
			}
		}
	}


	/// <summary>
	/// Each element is appended to parent before its children are visited, so the children land
	/// under the node just created. XmlElement.SetAttribute overwrites an existing name, so
	/// repeated attribute names keep only the last value.
	/// </summary>
	public static void SaveXmlNodeRecursive( BXmlNode node, XmlDocument outputDocument, XmlNode parent )
	{
		if( node.IsTextNode )
		{
			XmlText textNode = outputDocument.CreateTextNode( node.Name );
			parent.AppendChild( textNode );
		}
		else
		{
			XmlElement element = outputDocument.CreateElement( node.Name );
			for( BXmlAttribute attribute = node.FirstAttribute; !attribute.IsNull; attribute = attribute.NextAttribute )
				element.SetAttribute( attribute.Name, attribute.Value );

			XmlNode appended = parent.AppendChild( element );
			for( BXmlNode child = node.FirstChild; !child.IsNull; child = child.NextSibling )
				SaveXmlNodeRecursive( child, outputDocument, appended );
		}
	}

	#endregion


	#region statistics

	/// <summary>
	/// The starting node counts as a node unless it is text, and its attributes add their Count.
	/// For &lt;a x="1"&gt;&lt;b/&gt;hi&lt;/a&gt; the result is nodeCount 2, attributeCount 1 and
	/// textCount 1. Comments are neither counted nor descended into. Counts add to the caller's
	/// values, so start them at zero.
	/// </summary>
	public static void XmlStats( XmlNode node, ref int nodeCount, ref int attributeCount, ref int textCount )
	{
		if( node.NodeType == XmlNodeType.Text )
			textCount = textCount + 1;
		else
			nodeCount = nodeCount + 1;

		XmlAttributeCollection attributes = node.Attributes;
		if( attributes != null )
			attributeCount = attributeCount + attributes.Count;

		for( XmlNode child = node.FirstChild; child != null; child = child.NextSibling )
		{
			switch( child.NodeType )
			{
				case XmlNodeType.Comment:
					break;
				case XmlNodeType.Element:
				case XmlNodeType.Text:
					XmlStats( child, ref nodeCount, ref attributeCount, ref textCount );
					break;
				default:
					Debug.LogWarningFormat( "[BXML] Unrecognized NodeType: {0} for XML: {1}", child.NodeType, child.OuterXml );
					break;
			}
		}
	}


	/// <summary>
	/// Gives the same totals as XmlStats; only the way attributes are handled differs.
	/// </summary>
	public static void TraversalStats( XmlNode node, ref int nodeCount, ref int attributeCount, ref int textCount )
	{
		if( node.NodeType == XmlNodeType.Text )
			textCount = textCount + 1;
		else
			nodeCount = nodeCount + 1;

		XmlAttributeCollection attributes = node.Attributes;
		if( attributes != null )
		{
			// touch every attribute so the traversal cost is measured
			for( int i = 0; i < attributes.Count; i++ )
			{
				attributeCount = attributeCount + 1;
				XmlAttribute attribute = attributes[i];
			}
		}

		for( XmlNode child = node.FirstChild; child != null; child = child.NextSibling )
		{
			switch( child.NodeType )
			{
				case XmlNodeType.Comment:
					break;
				case XmlNodeType.Element:
				case XmlNodeType.Text:
					TraversalStats( child, ref nodeCount, ref attributeCount, ref textCount );
					break;
				default:
					Debug.LogWarningFormat( "[BXML] Unrecognized NodeType: {0} for XML: {1}", child.NodeType, child.OuterXml );
					break;
			}
		}
	}


	/// <summary>
	/// BXml counterpart: attributes are counted by following NextAttribute links, and a text node
	/// adds to textCount only, with no attribute or child walk.
	/// </summary>
	public static void TraversalStats( BXmlNode node, ref int nodeCount, ref int attributeCount, ref int textCount )
	{
		if( node.IsTextNode )
		{
			textCount = textCount + 1;
		}
		else
		{
			nodeCount = nodeCount + 1;
			for( BXmlAttribute attribute = node.FirstAttribute; !attribute.IsNull; attribute = attribute.NextAttribute )
				attributeCount = attributeCount + 1;

			for( BXmlNode child = node.FirstChild; !child.IsNull; child = child.NextSibling )
				TraversalStats( child, ref nodeCount, ref attributeCount, ref textCount );
		}
	}

	#endregion


	#region compression

	/// <summary>
	/// Copies from source's current position to its end in 4096-byte chunks. Finish writes the
	/// remaining compressed data and the gzip trailer without closing the gzip stream, so
	/// destination stays open for the caller.
	/// </summary>
	public static void CompressGZIP( Stream source, Stream destination )
	{
		var gzipStream = new GZipOutputStream( destination );
		StreamUtils.Copy( source, gzipStream, new byte[4096] );
		gzipStream.Finish();
	}


	/// <summary>
	/// The gzip stream is not closed, so source stays open; output is written at destination's
	/// current position.
	/// </summary>
	public static void DecompressGZIP( Stream source, Stream destination )
	{
		var gzipStream = new GZipInputStream( source );
		StreamUtils.Copy( gzipStream, destination, new byte[4096] );
	}

	#endregion


	#region list serialization

	public static void WriteBoolList( BXmlBinaryWriter writer, List<bool> values )
	{
		// The count goes first so the reader can size its list; each bool then takes one byte.
		writer.Write7BitEncoded( values.Count );
		values.ForEach( x => writer.Write( x ) );
	}


	public static List<bool> ReadBoolList( BXmlBinaryReader reader )
	{
		int count = reader.Read7BitEncoded();
		var result = new List<bool>( count );
		for( int i = 0; i < count; i++ )
			result.Add( reader.ReadBoolean() );

		return result;
	}


	public static void WriteStringIDList( BXmlBinaryWriter writer, List<int> values, int[] stringRemap )
	{
		writer.Write7BitEncoded( values.Count );
		// With a remap table, each ID x is written as stringRemap[x]; ReadStringIDList returns the
		// written IDs and does not undo the remap.
		if( stringRemap == null )
			values.ForEach( x => writer.Write7BitEncoded( x ) );
		else
			values.ForEach( x => writer.Write7BitEncoded( stringRemap[x] ) );
	}


	public static List<int> ReadStringIDList( BXmlBinaryReader reader )
	{
		int count = reader.Read7BitEncoded();
		var result = new List<int>( count );
		for( int i = 0; i < count; i++ )
			result.Add( reader.Read7BitEncoded() );

		return result;
	}


	/// <summary>
	/// stores each non-zero value relative to its own index
	/// </summary>
	public static void WriteIndexOffsetList( BXmlBinaryWriter writer, List<int> values )
	{
		writer.Write7BitEncoded( values.Count );
		for( int i = 0; i < values.Count; i++ )
		{
			int offset = 0;
			if( values[i] != 0 )
				offset = values[i] - i;

			writer.Write7BitEncoded( offset );
		}
	}


	public static List<int> ReadIndexOffsetList( BXmlBinaryReader reader )
	{
		int count = reader.Read7BitEncoded();
		var result = new List<int>( count );
		for( int i = 0; i < count; i++ )
		{
			int value = reader.Read7BitEncoded();
			if( value != 0 )
				value += i;

			result.Add( value );
		}

		return result;
	}


	/// <summary>
	/// stores each non-zero value relative to the previous non-zero value
	/// </summary>
	public static void WriteDeltaOffsetList( BXmlBinaryWriter writer, List<int> values )
	{
		writer.Write7BitEncoded( values.Count );
		int previous = 0;
		for( int i = 0; i < values.Count; i++ )
		{
			int delta = 0;
			if( values[i] != 0 )
			{
				delta = values[i] - previous;
				// Zeros leave previous unchanged, so {0, 5, 7, 0, 9} writes 0, 5, 2, 0, 2.
				previous = values[i];
			}

			writer.Write7BitEncoded( delta );
		}
	}


	public static List<int> ReadDeltaOffsetList( BXmlBinaryReader reader )
	{
		int count = reader.Read7BitEncoded();
		var result = new List<int>( count );
		int previous = 0;
		for( int i = 0; i < count; i++ )
		{
			int value = reader.Read7BitEncoded();
			if( value != 0 )
			{
				// previous moves only on non-zero values, as in the writer, so 0, 5, 2, 0, 2 reads
				// back as 0, 5, 7, 0, 9.
				value += previous;
				previous = value;
			}

			result.Add( value );
		}

		return result;
	}

	#endregion


	#region string helpers

	/// <summary>
	/// Null gives "null" and an empty sequence gives "{}"; {1, 2} prints as "{1, 2}", and a null
	/// item adds nothing between its separators.
	/// </summary>
	public static string ToStringEnumerable<T>( IEnumerable<T> lhs )
	{
		if( lhs == null )
			return "null";

		var builder = new StringBuilder();
		builder.Append( "{" );
		bool isFirst = true;
		foreach( T item in lhs )
		{
			if( isFirst )
				isFirst = false;
			else
				builder.Append( ", " );

			builder.Append( item );
		}
		builder.Append( "}" );

		return builder.ToString();
	}


	/// <summary>
	/// Separate overload because BXmlAttributeIterator is not an IEnumerable; foreach uses its
	/// GetEnumerator, and each attribute prints as Name=Value or as null.
	/// </summary>
	public static string ToStringEnumerable( BXmlAttributeIterator lhs )
	{
		var builder = new StringBuilder();
		builder.Append( "{" );
		bool isFirst = true;
		foreach( BXmlAttribute attribute in lhs )
		{
			if( isFirst )
				isFirst = false;
			else
				builder.Append( ", " );

			builder.Append( attribute );
		}
		builder.Append( "}" );

		return builder.ToString();
	}

	#endregion
}
