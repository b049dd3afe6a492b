// Stand-in for the NGUI plug-in: UIAtlas and UISpriteData, the sprite sheet and the rectangles of its sprites.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x;
	public int y;
	public int width;
	public int height;
	public int borderLeft;
	public int borderRight;
	public int borderTop;
	public int borderBottom;
	public int paddingLeft;
	public int paddingRight;
	public int paddingTop;
	public int paddingBottom;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	// The size of the texture the sprite rectangles were measured on (0: the texture's own size).
	public int mOriginalWidth;
	public int mOriginalHeight;

	// How many sprites use this atlas while it is loaded from a bundle (kept by the callers).
	public int refCount;

	public Material spriteMaterial
	{
		get { return material; }
		set { material = value; }
	}

	public Texture texture
	{
		get { return material != null ? material.mainTexture : null; }
	}

	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
		set { mSprites = value ?? new List<UISpriteData>(); }
	}

	public int GetOriginalTextureWidth()
	{
		if (mOriginalWidth > 0) return mOriginalWidth;
		Texture tex = texture;
		return tex != null ? tex.width : 0;
	}

	public int GetOriginalTextureHeight()
	{
		if (mOriginalHeight > 0) return mOriginalHeight;
		Texture tex = texture;
		return tex != null ? tex.height : 0;
	}

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		for (int i = 0; i < mSprites.Count; i++)
		{
			UISpriteData s = mSprites[i];
			if (s != null && s.name == name) return s;
		}
		return null;
	}
}
