/*
 * Reads and writes two binary sprite-atlas layouts through the base asset's Load and Save
 * overrides. Both start with a 16-bit sprite count followed by length-prefixed UTF-8 texture and
 * shader names. The complex form stores each sprite as a vertex count, a name, that many positions
 * and then that many UVs. The simple form adds a 16-bit atlas width and height and stores each
 * sprite as a name plus twelve floats. In each class Save writes fields in exactly the order Load
 * reads them, so any change must be made to both.
 */
using System;
using System.IO;
using UnityEngine;

public class LANRATRAComplexAtlasAsset : LANRATRAAsset
{
	/// <summary>
	/// One mesh-shaped sprite; Positions and UVs pair up by index and must have equal length for
	/// Save to accept them.
	/// </summary>
	public class Sprite
	{
		public string Name;
		public Vector2[] Positions;
		public Vector2[] UVs;
	}
	
	public string TextureName;
	public string ShaderName;
	public Sprite[] Sprites;
	
	public override bool Load(Stream stream)
	{
		BinaryReader br = new BinaryReader(stream);
		// Counts and string lengths are 16-bit unsigned here, so at most 65535 sprites and 65535
		// name bytes round-trip, while the per-sprite vertex count below is a full 32-bit int.
		int numSprites = br.ReadUInt16();
		Sprites = new Sprite[numSprites];
		int textureNameLen = br.ReadUInt16();
		TextureName = System.Text.Encoding.UTF8.GetString(br.ReadBytes(textureNameLen));
		int shaderNameLen = br.ReadUInt16();
		ShaderName = System.Text.Encoding.UTF8.GetString(br.ReadBytes(shaderNameLen));
		
		for (int i = 0; i < numSprites; i++)
		{
			Sprite s = new Sprite();
			int vertCount = br.ReadInt32();
			int nameLen = br.ReadUInt16();
			s.Name = System.Text.Encoding.UTF8.GetString(br.ReadBytes(nameLen));
			// All positions come before all UVs rather than interleaved, so a sprite with 3
			// vertices reads 6 position floats and then 6 UV floats.
			s.Positions = new Vector2[vertCount];
			for (int v = 0; v < vertCount; v++)
			{
				s.Positions[v].x = br.ReadSingle();
				s.Positions[v].y = br.ReadSingle();
			}
			s.UVs = new Vector2[vertCount];
			for (int v = 0; v < vertCount; v++)
			{
				s.UVs[v].x = br.ReadSingle();
				s.UVs[v].y = br.ReadSingle();
			}
			Sprites[i] = s;
		}
		return true;
	}
	
	public override bool Save(Stream stream)
	{
		BinaryWriter bw = new BinaryWriter(stream);
		// The cast keeps only the low 16 bits, so a count of 70000 would be written as 4464.
		bw.Write((UInt16)Sprites.Length);
		byte[] textureName = System.Text.Encoding.UTF8.GetBytes(TextureName);
		bw.Write((UInt16)textureName.Length);
		bw.Write(textureName);
		byte[] shaderName = System.Text.Encoding.UTF8.GetBytes(ShaderName);
		bw.Write((UInt16)shaderName.Length);
		bw.Write(shaderName);
		foreach (var sprite in Sprites)
		{
			// Only one vertex count is stored per sprite, so mismatched arrays could not be read
			// back; returning here leaves the header and any earlier sprites already written in
			// the stream.
			if (sprite.Positions.Length != sprite.UVs.Length)
			{
				LANRATRAAssetBuilder.LogError("Unable to save LANRATRAAtlasAsset due to invalid data size");
				return false;
			}
			bw.Write(sprite.Positions.Length);
			byte[] name = System.Text.Encoding.UTF8.GetBytes(sprite.Name);
			bw.Write((UInt16)name.Length);
			bw.Write(name);
			for (int v = 0; v < sprite.Positions.Length; v++)
			{
				bw.Write(sprite.Positions[v].x);
				bw.Write(sprite.Positions[v].y);
			}
			for (int v = 0; v < sprite.UVs.Length; v++)
			{
				bw.Write(sprite.UVs[v].x);
				bw.Write(sprite.UVs[v].y);
			}
		}
		return true;
	}
}


public class LANRATRASimpleAtlasAsset : LANRATRAAsset
{
	public class Sprite
	{
		public string Name;
		public Vector4 Rect; 	// x = left, y = bottom, z = right, w = top
		public Vector4 Border; 	// x = left, y = bottom, z = right, w = top
		public Vector4 Padding; // x = left, y = bottom, z = right, w = top
	}
	
	public string TextureName;
	public string ShaderName;
	public int Width;
	public int Height;
	public Sprite[] Sprites;
	
	public override bool Load(Stream stream)
	{
		BinaryReader br = new BinaryReader(stream);
		int numSprites = br.ReadUInt16();
		Sprites = new Sprite[numSprites];
		int textureNameLen = br.ReadUInt16();
		TextureName = System.Text.Encoding.UTF8.GetString(br.ReadBytes(textureNameLen));
		int shaderNameLen = br.ReadUInt16();
		ShaderName = System.Text.Encoding.UTF8.GetString(br.ReadBytes(shaderNameLen));
		// Width and height follow the shader name and are limited to 0 to 65535 by the 16-bit
		// encoding.
		Width = br.ReadUInt16();
		Height = br.ReadUInt16();
		
		for (int i = 0; i < numSprites; i++)
		{
			Sprite s = new Sprite();
			int nameLen = br.ReadUInt16();
			s.Name = System.Text.Encoding.UTF8.GetString(br.ReadBytes(nameLen));
			// Rect, Border and Padding are each stored as x, y, z, w in that order, twelve 4-byte
			// floats per sprite after the name.
			s.Rect.x = br.ReadSingle();
			s.Rect.y = br.ReadSingle();
			s.Rect.z = br.ReadSingle();
			s.Rect.w = br.ReadSingle();
			s.Border.x = br.ReadSingle();
			s.Border.y = br.ReadSingle();
			s.Border.z = br.ReadSingle();
			s.Border.w = br.ReadSingle();
			s.Padding.x = br.ReadSingle();
			s.Padding.y = br.ReadSingle();
			s.Padding.z = br.ReadSingle();
			s.Padding.w = br.ReadSingle();
			Sprites[i] = s;
		}
		return true;
	}
	
	public override bool Save(Stream stream)
	{
		BinaryWriter bw = new BinaryWriter(stream);
		bw.Write((UInt16)Sprites.Length);
		byte[] textureName = System.Text.Encoding.UTF8.GetBytes(TextureName);
		bw.Write((UInt16)textureName.Length);
		bw.Write(textureName);
		byte[] shaderName = System.Text.Encoding.UTF8.GetBytes(ShaderName);
		bw.Write((UInt16)shaderName.Length);
		bw.Write(shaderName);
		bw.Write((UInt16)Width);
		bw.Write((UInt16)Height);
		foreach (var sprite in Sprites)
		{
			byte[] name = System.Text.Encoding.UTF8.GetBytes(sprite.Name);
			bw.Write((UInt16)name.Length);
			bw.Write(name);
			bw.Write(sprite.Rect.x);
			bw.Write(sprite.Rect.y);
			bw.Write(sprite.Rect.z);
			bw.Write(sprite.Rect.w);
			bw.Write(sprite.Border.x);
			bw.Write(sprite.Border.y);
			bw.Write(sprite.Border.z);
			bw.Write(sprite.Border.w);
			bw.Write(sprite.Padding.x);
			bw.Write(sprite.Padding.y);
			bw.Write(sprite.Padding.z);
			bw.Write(sprite.Padding.w);
		}
		return true;
	}
}
