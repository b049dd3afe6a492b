using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FyberPlugin;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Text;

public static class BundleUpgrader
{

	/// <summary>
	/// Returns false if the bundle cannot be loaded or anything throws, and true only after
	/// BuildBundle has finished. Textures are patched in the file at existingPath before
	/// LoadFromFile, because the load reads the file as it is on disk.
	/// </summary>
	public static bool Upgrade( AssetBundleModel model, string existingPath )
	{
		AssetBundle unityBundle = null;
		try
		{
			List<string> textureNames = GetTextureNames( model );
			if ( textureNames.Count > 0 )
			{
				MakeTexturesReadable( existingPath, textureNames );
			}
			unityBundle = AssetBundle.LoadFromFile( existingPath );
			if ( unityBundle == null )
			{
				DBG.Log( "Bundle upgrade failed because the Unity bundle could not be loaded", DBG.LogSeverity.ERROR );
				return false;
			}
			Object[] objs = unityBundle.LoadAllAssets();
			// Sorting first makes BuildBundle receive the objects in name-and-extension order
			// rather than load order.
			Object[] sortedObjs = OriginalFilenameSort( objs );
			LANRATRAAssetBuilder.BuildBundle( model.LocalPath, sortedObjs );
		}
		catch ( System.Exception e )
		{
			DBG.Log( "Bundle upgrade failed with exception: " + e, DBG.LogSeverity.ERROR );
			return false;
		}
		finally
		{
			if ( unityBundle != null )
			{
				// Unload(true) also destroys the loaded assets, so BuildBundle must already be
				// done with sortedObjs by this point.
				unityBundle.Unload( true );
			}
		}

		return true;
	}

	// So we don't miss the textures when decompressing in the native code, we need to look up the original filenames
	// and send them back to the native code.  The asset bundle model knows the filenames, except for the hacked
	// buildings and image_examples.
	private static List<string> GetTextureNames( AssetBundleModel model )
	{
		List<string> textureNames = new List<string>();
		// The texture name comes from the last path segment. For example, "Buildings/farm" gives
		// "atlas_farm", plus "atlas_farm_SD" when quality is SD.
		if ( model.Name.StartsWith( "Buildings/" ) || model.Name.StartsWith( "Units/" ) )
		{
			string name = model.Name.Substring( model.Name.LastIndexOf( "/" ) + 1 );
			string atlasName = "atlas_" + name;
			textureNames.Add( atlasName );
			if ( ScalabilityMgr.GetAssetQuality() == BundleUtil.Quality.SD )
			{
				textureNames.Add( atlasName + "_SD" );
			}
		}
		else if ( model.Name.StartsWith( "UI/image_" ) ) // UEX
		{
			// Each asset should be the texture name
			// We may have more than one texture, since we may have a _HQ and a _SD version.
			foreach ( string asset in model.Assets )
			{
				// With no '/', LastIndexOf returns -1 and the whole asset string is used.
				string textureName = asset.Substring( asset.LastIndexOf( "/" ) + 1 );
				textureNames.Add( textureName );
				if ( ScalabilityMgr.GetAssetQuality() == BundleUtil.Quality.SD )
				{
					textureNames.Add( textureName + "_SD" );
				}
			}
		}
		else if ( model.Name.StartsWith( "UI/atlas_" ) ) // UEX
		{
			foreach ( string asset in model.Assets )
			{
				string textureName = asset.Substring( asset.LastIndexOf( "/" ) + 1 );
				// Only this branch skips duplicates. The image branch adds one entry per asset
				// even when names repeat.
				if ( !textureNames.Contains( textureName ) )
				{
					textureNames.Add( textureName );
					if ( ScalabilityMgr.GetAssetQuality() == BundleUtil.Quality.SD )
					{
						textureNames.Add( textureName + "_SD" );
					}
				}
			}

		}

		// Any other bundle name gives an empty list, so Upgrade skips patching.
		return textureNames;

	}

	/// <summary>
	/// Edits the file in place. For each listed texture name, a square size found just after it has
	/// its flag bytes set.
	/// </summary>
	private static void MakeTexturesReadable( string filename, List<string> textures )
	{
		// _names are to find names, _sizes are to find texture sizes near names
		// The _names list is the names of all the textures we need to set to readable
		List<byte[]> pattern_names = new List<byte[]>();
		foreach ( string texture_name in textures )
		{
			// Each name pattern is a 4-byte length in BitConverter's native byte order, followed
			// by the UTF-8 bytes. For example, "atlas_a" gives 07 00 00 00 and then 7 bytes on a
			// little-endian device.
			int size = Encoding.UTF8.GetByteCount( texture_name );
			List<byte> bytes = new List<byte>();
			bytes.AddRange( BitConverter.GetBytes( size ) );
			bytes.AddRange( Encoding.UTF8.GetBytes( texture_name ) );
			pattern_names.Add( bytes.ToArray() );
		}

		// For finding all the texture sizes that we need to set to readable.  We modify the texture
		// only when we find the size next to the name.
		List<byte[]> pattern_sizes = new List<byte[]>();
		// Builds 8 patterns for 16, 32, ... 2048, each with width equal to height. Non-square
		// textures and larger sizes never match.
		for ( int i = 16; i <= 2048; i <<= 1 )
		{
			List<byte> bytes = new List<byte>();
			bytes.AddRange( BitConverter.GetBytes( i ) ); // The size is the same for width and height
			bytes.AddRange( BitConverter.GetBytes( i ) );
			pattern_sizes.Add( bytes.ToArray() );
		}

		using ( FileStream stream = File.Open( filename, FileMode.Open, FileAccess.ReadWrite ) )
		{
			// A name match leaves the stream just past the name. With a range of 32, the size
			// search reads at most 31 further bytes.
			while ( MultiPatternMatch( stream, pattern_names, int.MaxValue ) ) // Find all textures in the decompressed file we still need to modify
			{
				bool match = MultiPatternMatch( stream, pattern_sizes, 32 );
				if ( match )
				{
					SetReadWriteFlag( stream );
				}
			}
		}
	}

	private static void SetReadWriteFlag( FileStream stream )
	{
		// Assumes the stream sits just past a matched width/height pair. The length is assembled
		// little-endian, whatever the platform.
		int size = stream.ReadByte(); // Read the length of the texture name
		size |= stream.ReadByte() << 8;
		size |= stream.ReadByte() << 16;
		size |= stream.ReadByte() << 24;

		// At end of file ReadByte returns -1, which makes size negative, so nothing is written.
		if ( size <= 0 ) // Just to be safe for strings that aren't really strings
			return;

		stream.Seek( 8, SeekOrigin.Current ); // Skip over the width & height, which we already have
		stream.WriteByte( 1 ); // Now set read/writable to YES, an increment offset
		stream.WriteByte( 1 );
		// The next name search resumes from the position this seek leaves.
		stream.Seek( size + 40, SeekOrigin.Current ); // Skip the name length, actual name string, and 32 bytes

	}

	// Searches a stream to match a pattern.  Returns when the pattern is found or when maxRange bytes are read.
	private static bool MultiPatternMatch( FileStream stream, List<byte[]> patterns, int maxRange )
	{
		// Keep lists of pattern indexes and offsets
		List<int> currIndex = new List<int>();
		// Parallel lists: currIndex[i] is a pattern number, and currOffset[i] is how far into that
		// pattern the candidate has matched.
		List<int> currOffset = new List<int>();
		int byt = -1;
		int bytes = 0;
		while ( ( ++bytes < maxRange ) && ( byt = stream.ReadByte() ) >= 0 )
		{
			// Increment all the patterns by 1
			for ( int i = 0; i < currOffset.Count; ++i )
			{
				// Offsets advance before comparing, so each candidate is checked against the byte
				// just read.
				++currOffset[ i ];
			}

			// Start by examining current tentative matches
			for ( int i = 0; i < currIndex.Count; ++i )
			{
				int pat = currIndex[ i ];
				int cur = currOffset[ i ];

				// If pattern doesn't match, remove from lists
				if ( patterns[ pat ][ cur ] != byt )
				{
					// Removing at i and stepping i back keeps the loop on the element that shifted
					// into slot i.
					currIndex.RemoveAt( i );
					currOffset.RemoveAt( i );
					--i;
				}
				else
				{
					// Check whether we've completed the pattern and return if we have
					if ( cur == ( patterns[ pat ].Length - 1 ) )
					{
						// Returns with the stream positioned right after the pattern's last byte.
						return true;
					}
				}
			}

			// Start any new matches
			for ( int i = 0; i < patterns.Count; ++i )
			{
				// Check if any first characters match, add to lists if so
				if ( byt == patterns[ i ][ 0 ] )
				{
					// A new candidate is only checked for completion on later bytes, so a pattern
					// must be at least two bytes long to be found.
					currIndex.Add( i );
					currOffset.Add( 0 );
				}
			}
		}
		
		// Reached at end of stream or when the range runs out. The stream stays wherever reading
		// stopped.
		return false;
	}

	// Reorder objects based on the original filename
	private static Object[] OriginalFilenameSort( Object[] objs )
	{
		List<Object> retVal = new List<Object>( objs );
		// The sort key is name plus ".png" for textures, ".prefab" for GameObjects, and the bare
		// name otherwise. For example, texture "b" sorts before GameObject "b", since "b.png"
		// comes before "b.prefab". List.Sort is not stable, so equal keys may swap.
		retVal.Sort( ( a, b ) =>
		   {
			   string grandA = a.name;
			   if ( a is Texture )
				   grandA += ".png";
			   else if ( a is GameObject )
				   grandA += ".prefab";
			   string grandB = b.name;
			   if ( b is Texture )
				   grandB += ".png";
			   else if ( b is GameObject )
				   grandB += ".prefab";
			   return grandA.CompareTo( grandB );
		   } );
		return retVal.ToArray();
	}

}
