/*
 * Stores one texture as a header of 16-bit width and height plus single bytes for mip count,
 * format, wrap and filter mode, followed by raw data for every mip level. CalculateSize derives
 * the expected byte count from the format's bits per pixel and block width. Load uses that count
 * to read the data, and Save uses it to reject mismatched data. Loaded arrays are shared through a
 * static size-keyed cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LANRATRATextureAsset : LANRATRAAsset
{
	/// <summary>
	/// Each mode, and each format below, is stored as its member's position in a byte, so
	/// reordering or inserting members changes how existing data is read.
	/// </summary>
	public enum TextureWrapMode
	{
		Clamp,
		Repeat
	}
	
	public enum TextureFilterMode
	{
		Bilinear,
		Trilinear,
		Point
	}
	
	// Directly mirrors TextureFormat since the enum exists to aid in deserialization
	public enum TextureFormat
	{
		RGBA32,
		RGB24,
		RGBA16,
		A8,
		ETC_RGB4,
		DXT1_RGB4,
		DXT5_RGBA8,
		ATC_RGB4,
		ATC_RGBA8,
		PVRTC_RGB2,
		PVRTC_RGBA2,
		PVRTC_RGB4,
		PVRTC_RGBA4
	}
	
	public int Width;
	public int Height;
	public int MipLevels;
	public TextureFormat Format;
	public TextureWrapMode WrapMode;
	public TextureFilterMode FilterMode;
	public byte[] Data;
	
	public override bool Load(Stream stream)
	{
		BinaryReader br = new BinaryReader(stream);
		Width = br.ReadUInt16();
		Height = br.ReadUInt16();
		MipLevels = br.ReadByte();
		Format = (TextureFormat)br.ReadByte();
		WrapMode = (TextureWrapMode)br.ReadByte();
		FilterMode = (TextureFilterMode)br.ReadByte();
		// Zero is treated as an unknown format, though zero mip levels, width or height also
		// produce it.
		int dataSize = CalculateSize();
		if (dataSize == 0)
		{
			DBG.Log("Encountered unknown format while loading LANRATRATextureAsset", DBG.LogSeverity.ERROR);
			return false;
		}
		// Get the data from the cache if it has been loaded before
		if (BufferCache.ContainsKey(dataSize))
			Data = BufferCache[dataSize].Target as byte[];
		
		// If it's still not found, load the data from file
		if (Data == null)
		{
			Data = br.ReadBytes(dataSize);
			BufferCache[dataSize] = new WeakReference(Data);
		}
		else
		{
			// A still-live cached array of the same size is refilled in place, so every texture
			// loaded with that data size shares this one array.
			br.Read(Data, 0, dataSize);
		}
		return true;	
	}
	
	/// <summary>
	/// Keyed by data size in bytes; weak references let an array be collected once nothing else
	/// holds it, after which the next load of that size allocates anew.
	/// </summary>
	static Dictionary<int, WeakReference> BufferCache = new Dictionary<int, WeakReference>();
	
	public override bool Save(Stream stream)
	{
		BinaryWriter bw = new BinaryWriter(stream);
		bw.Write((UInt16)Width);
		bw.Write((UInt16)Height);
		bw.Write((byte)MipLevels);
		bw.Write((byte)Format);
		bw.Write((byte)WrapMode);
		bw.Write((byte)FilterMode);
		// The header bytes are already written when this check fails, so the stream is left
		// holding them.
		if (Data.Length != CalculateSize())
		{
			LANRATRAAssetBuilder.LogError("Unable to save LANRATRATextureAsset due to invalid data size");
			return false;
		}
		bw.Write(Data);
		return true;
	}
	
	public static int GetBitsPerPixel(TextureFormat format)
	{
		switch (format)
		{
		case TextureFormat.RGBA32:	return 32;
		case TextureFormat.RGB24:	return 24;
		case TextureFormat.RGBA16:	return 16;
		case TextureFormat.A8:		return 8;
		case TextureFormat.ETC_RGB4:	return 4;
		case TextureFormat.DXT1_RGB4:	return 4;
		case TextureFormat.DXT5_RGBA8:	return 8;
		case TextureFormat.ATC_RGB4:	return 4;
		case TextureFormat.ATC_RGBA8:	return 8;
		case TextureFormat.PVRTC_RGB2:	return 2;
		case TextureFormat.PVRTC_RGBA2:	return 2;
		case TextureFormat.PVRTC_RGB4:	return 4;
		case TextureFormat.PVRTC_RGBA4:	return 4;
		}
		return 0;
	}
	
	public static int GetBlockWidth(TextureFormat format)
	{
		switch (format)
		{
		case TextureFormat.RGBA32:	return 1;
		case TextureFormat.RGB24:	return 1;
		case TextureFormat.RGBA16:	return 1;
		case TextureFormat.A8:		return 1;
		case TextureFormat.ETC_RGB4:		return 4;
		case TextureFormat.DXT1_RGB4:		return 4;
		case TextureFormat.DXT5_RGBA8:		return 4;
		case TextureFormat.ATC_RGB4:		return 4;
		case TextureFormat.ATC_RGBA8:		return 4;
		case TextureFormat.PVRTC_RGB2:		return 8;
		case TextureFormat.PVRTC_RGBA2:		return 8;
		case TextureFormat.PVRTC_RGB4:		return 8;
		case TextureFormat.PVRTC_RGBA4:		return 8;
		}
		return 0;
	}
	
	private int CalculateSize()
	{
		int bitsPerPixel = GetBitsPerPixel(Format);
		int blockWidth = GetBlockWidth(Format);
		int numBytes = 0;
		for (int i = 0; i < MipLevels; i++)
		{
			int divisor = 1 << i;
			// Each level halves the dimensions and rounds up to whole blocks: RGBA32 64x32 with 3
			// mips gives 8192 + 2048 + 512 = 10752 bytes, and DXT1 10x10 with 2 mips pads to 12x12
			// and 8x8 for 72 + 32 = 104.
			int w = (int)Math.Ceiling((float)Width / divisor / blockWidth) * blockWidth;
			int h = (int)Math.Ceiling((float)Height / divisor / blockWidth) * blockWidth;
			numBytes += w * h * bitsPerPixel / 8;
		}
		return numBytes;
	}
}
