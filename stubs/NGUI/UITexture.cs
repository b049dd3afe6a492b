// Stand-in for the NGUI plug-in: UITexture, a widget showing a whole texture (kept as a reference only).
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	// Gives the widget the texture's own size.
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mTexture != null) SetDimensions(mTexture.width, mTexture.height);
	}
}
