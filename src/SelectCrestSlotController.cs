/*
 * Holds one crest slot's front sprite and sprite id; its methods are empty.
 */
using UnityEngine;

public class SelectCrestSlotController : MonoBehaviour 
{	
	public UISprite frontSprite;
	public string spriteID;

	public void Init()
	{ }

	public void Update()
	{ }

	public void Close()
	{ }
}
