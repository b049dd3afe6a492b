using UnityEngine;

/// <summary>
/// One troop or spell kind offered for donation: its picture, how many the player has and the
/// housing space one takes. The donate window fills the fields and handles the taps.
/// </summary>
public class DonateTroopsSlotController : MonoBehaviour
{
	public UILabel countLabel;
	public UISprite slotImage;
	public UISprite slotBack;
	public GameObject flagTroopContainer;
	public UISprite troopSprite;

	/// <summary>
	/// The kind this slot donates.
	/// </summary>
	public TagEnum troopType = TagEnum.NULL;
	/// <summary>
	/// Housing space one donation takes.
	/// </summary>
	public int troopPop;
}
