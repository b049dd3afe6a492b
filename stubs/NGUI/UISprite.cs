// Stand-in for the NGUI plug-in: UISprite, a widget that shows one named sprite of an atlas (nothing is drawn).
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	// Set on sprites whose atlas comes from a bundle and is reference-counted by the callers.
	public bool usesMemoryManagedAtlas;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	// The rectangle of the current sprite in the atlas, or null.
	public UISpriteData GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
	}

	// Lets go of the atlas, dropping the reference it held on a reference-counted one.
	public void UnlinkAtlas()
	{
		if (mAtlas == null) return;
		if (usesMemoryManagedAtlas) mAtlas.refCount--;
		mAtlas = null;
	}

	// Gives the widget the size of its sprite, padding included.
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		UISpriteData sp = GetAtlasSprite();
		if (sp == null) return;
		SetDimensions(sp.width + sp.paddingLeft + sp.paddingRight, sp.height + sp.paddingTop + sp.paddingBottom);
	}

	// The pixel-perfect size scaled by percent (1 = the sprite's own size).
	public void MakePixelPerfectTimesPercent(float percent)
	{
		MakePixelPerfect();
		SetDimensions(Mathf.RoundToInt(width * percent), Mathf.RoundToInt(height * percent));
	}
}

// A sprite that may show a tk2d sprite instead of an atlas sprite (UsesTK).
public class tkUISprite : UISprite
{
	public bool UsesTK;
}
