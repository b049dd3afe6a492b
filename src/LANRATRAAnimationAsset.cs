/*
 * Holds an animation set as a table of sprite and atlas name pairs plus clips whose frames are
 * indexes into that table, and reads or writes it in a compact binary layout. Load and Save walk
 * the same layout in the same order: a 16-bit pair count, then each pair as a length-prefixed
 * UTF-8 sprite name followed by its atlas name, then a 16-bit clip count, then for each clip its
 * name, a float frame rate, a one-byte wrap mode and a 16-bit count of 16-bit frame indexes.
 */
using UnityEngine;
using System.IO;

public class LANRATRAAnimationAsset : LANRATRAAsset {
	public class Clip {
		public string Name;
		public float Framerate;
		public tk2dSpriteAnimationClip.WrapMode WrapMode;

		/// <summary>
		/// Each entry indexes SpriteNames and AtlasNames together; the value 2 means the pair
		/// SpriteNames[2], AtlasNames[2].
		/// </summary>
		public int[] Frames;
	}

	public string[] SpriteNames;
	public string[] AtlasNames;

	public Clip[] Clips;

	public LANRATRAAnimationAsset() {}
	
	public override bool Load(Stream stream) {
		BinaryReader r = new BinaryReader(stream);

		int length = r.ReadUInt16();
		SpriteNames = new string[length];
		AtlasNames = new string[length];

		for (int i = 0; i < length; i++) {
			int nameLength = r.ReadUInt16();
			SpriteNames[i] = System.Text.Encoding.UTF8.GetString(r.ReadBytes(nameLength));

			int atlasLength = r.ReadUInt16();
			AtlasNames[i] = System.Text.Encoding.UTF8.GetString(r.ReadBytes(atlasLength));
		}

		int clipCount = r.ReadUInt16();
		Clips = new Clip[clipCount];
		for (int i = 0; i < clipCount; i++) {
			Clip clip = new Clip();
			Clips[i] = clip;

			int nameLength = r.ReadUInt16();
			clip.Name = System.Text.Encoding.UTF8.GetString(r.ReadBytes(nameLength));
			clip.Framerate = r.ReadSingle();
			clip.WrapMode = (tk2dSpriteAnimationClip.WrapMode)r.ReadByte();

			int frameCount = r.ReadUInt16();
			clip.Frames = new int[frameCount];
			for (int j = 0; j < frameCount; j++) {
				clip.Frames[j] = r.ReadUInt16();
			}
		}
		// Always reports success; a stream that ends early makes BinaryReader throw instead.
		return true;
	}

	public override bool Save(Stream stream) {
		BinaryWriter w = new BinaryWriter(stream);
		
		// Both arrays must have the same length, because the file stores a single count that Load
		// uses for both.
		if (SpriteNames.Length != AtlasNames.Length) {
			LANRATRAAssetBuilder.LogError("Unable to save LANRATRAAnimationAsset due to invalid data size");
			return false;
		}

		w.Write((ushort)SpriteNames.Length);
		for (int i = 0; i < SpriteNames.Length; i++) {
			byte[] nameData = System.Text.Encoding.UTF8.GetBytes(SpriteNames[i]);
			w.Write((ushort)nameData.Length);
			w.Write(nameData);

			byte[] atlasData = System.Text.Encoding.UTF8.GetBytes(AtlasNames[i]);
			w.Write((ushort)atlasData.Length);
			w.Write(atlasData);
		}

		w.Write((ushort)Clips.Length);
		foreach (Clip clip in Clips) {
			byte[] nameData = System.Text.Encoding.UTF8.GetBytes(clip.Name);
			w.Write((ushort)nameData.Length);
			w.Write(nameData);

			w.Write(clip.Framerate);
			w.Write((byte)clip.WrapMode);

			w.Write((ushort)clip.Frames.Length);
			for (int i = 0; i < clip.Frames.Length; i++) {
				w.Write((ushort)clip.Frames[i]);
			}
		}
		
		return true;
	}
}
