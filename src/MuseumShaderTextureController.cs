using UnityEngine;

/// <summary>
/// Keeps the museum's shader texture on the UI texture of its object, so the museum screen draws
/// with it. The texture is set once, when the object wakes.
/// </summary>
public class MuseumShaderTextureController : MonoBehaviour
{
	public Texture shaderTexture;

	void Awake()
	{
		UITexture uiTexture = GetComponent<UITexture>();
		if (uiTexture != null && shaderTexture != null)
		{
			uiTexture.mainTexture = shaderTexture;
		}
	}
}
