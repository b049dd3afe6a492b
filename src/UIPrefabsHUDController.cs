/*
 * Exposes one Inspector-assigned MuseumShaderTextureController reference to other scripts.
 */
using UnityEngine;

public class UIPrefabsHUDController : MonoBehaviour 
{
    public MuseumShaderTextureController museumShaderTexture;
}
