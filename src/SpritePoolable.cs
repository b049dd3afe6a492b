/*
 * Marker component: DismissSprite only pools objects carrying it, and CreateNewSprite adds it.
 */
using UnityEngine;

public class SpritePoolable : MonoBehaviour {
	
	public SpritePoolable()
	{
	}
}
