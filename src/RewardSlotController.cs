using UnityEngine;

/// <summary>
/// One reward of a daily video prize: its icon and amount, the layout of the given size shown.
/// </summary>
public class RewardSlotController : MonoBehaviour
{
	public GameObject smallLayout;
	public GameObject mediumLayout;
	public GameObject largeLayout;
	public UISprite iconSprite;
	public UILabel amountLabel;

	public void Init(VideoReward reward, VideoRewardSlotSize size)
	{
		smallLayout.SetActive(size == VideoRewardSlotSize.Small);
		mediumLayout.SetActive(size == VideoRewardSlotSize.Medium);
		largeLayout.SetActive(size == VideoRewardSlotSize.Large);

		iconSprite.SetUISpriteNameUsingXmlId(WinMgr.GetInventoryIcon(reward.tag, reward.amount));
		amountLabel.text = "x" + NumericFormatter.ToDelimitedString(reward.amount);
	}
}
