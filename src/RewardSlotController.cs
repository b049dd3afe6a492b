using UnityEngine;

/// <summary>
/// One reward of a daily video prize: its icon and amount, in the layout of the given size.
/// </summary>
public class RewardSlotController : MonoBehaviour
{
	public GameObject smallLayout;
	public GameObject mediumLayout;
	public GameObject largeLayout;
	public UISprite[] iconSprites;
	public UILabel[] amountLabels;

	public void Init(VideoReward reward, VideoRewardSlotSize size)
	{
		smallLayout.SetActive(size == VideoRewardSlotSize.Small);
		mediumLayout.SetActive(size == VideoRewardSlotSize.Medium);
		largeLayout.SetActive(size == VideoRewardSlotSize.Large);

		int layout = (int)size;
		string icon = WinMgr.GetInventoryIcon(reward.tag, reward.amount);
		iconSprites[layout].SetUISpriteNameUsingXmlId(icon);
		amountLabels[layout].text = "x" + NumericFormatter.ToDelimitedString(reward.amount);
	}
}
