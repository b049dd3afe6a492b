/*
 * Defines the base shared by every bundle asset, its type tags, and a factory that picks the
 * subclass for a tag, stamps Name and Type on it, then lets it read itself from a stream.
 */
using UnityEngine;
using System;
using System.IO;

public abstract class LANRATRAAsset {
	public string Name;
	public AssetType Type;
	
	public enum AssetType { 
		Binary = 0,
		Texture = 1,
		SimpleAtlas = 2,
		ComplexAtlas = 3,
		Animation = 4
	}
	
	
	public abstract bool Load(Stream stream);
	public abstract bool Save(Stream stream);

	protected LANRATRAAsset() {}

	public static LANRATRAAsset Create(string name, AssetType type, Stream stream) {
		LANRATRAAsset asset = null;

		switch (type) {
		case AssetType.Texture:
			asset = new LANRATRATextureAsset();
			break;
		case AssetType.SimpleAtlas:
			asset = new LANRATRASimpleAtlasAsset();
			break;
		case AssetType.ComplexAtlas:
			asset = new LANRATRAComplexAtlasAsset();
			break;
		case AssetType.Animation:
			asset = new LANRATRAAnimationAsset();
			break;	
		// Binary has no case of its own, so it lands here along with unknown values.
		default:
			DBG.Log("Tried to create LANRATRAAsset of unknown type", DBG.LogSeverity.ERROR);
			return null;
		}

		asset.Name = name;
		asset.Type = type;

		bool ret = asset.Load(stream);
		return ret ? asset : null;
	}
}
