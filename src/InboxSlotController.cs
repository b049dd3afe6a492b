using UnityEngine;

/// <summary>
/// One item in the inbox's inventory tab: an item kind the player holds, with its count. Claiming
/// uses the item; only one token claim may be under way at a time.
/// </summary>
public class InboxSlotController : MonoBehaviour
{
	/// <summary>
	/// Set while a token claim waits for the server; other claims, replays and revenges wait.
	/// </summary>
	public static bool isClaimingAnotherToken = false;

	public UISprite iconSprite;
	public UILabel titleLabel;
	public UILabel countLabel;
	public GameObject claimButton;
	public UILabel claimButtonLabel;

	private TagEnum m_key;
	private int m_level;

	public void Init(TagEnum key, int level, int count)
	{
		m_key = key;
		m_level = level;
		EntityConfig config = EntityConfig.Get(key);
		titleLabel.text = config.GetDisplayName();
		countLabel.text = "x" + NumericFormatter.ToDelimitedString(count);
		string icon = WinMgr.GetInventoryIcon(Tag.GetStringFromTag(key), level);
		iconSprite.SetUISpriteNameUsingXmlId(icon);
		claimButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_claim_reward_button");

		// Only usable items can be claimed here; stored buildings are placed from the market.
		claimButton.SetActive(config.itemHelperConfig != null);
		UIEventListener.Get(claimButton).onClick = delegate(GameObject go)
		{
			Claim();
		};
		UpdateClaimButton();
	}

	private void Claim()
	{
		DBG.AddEventHistory("inbox_claim_" + Tag.GetStringFromTag(m_key));
		if (isClaimingAnotherToken)
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
			return;
		}
		if (!ItemUtil.CanClaimItem(m_key, m_level))
		{
			ItemUtil.ShowCannotClaimMessage(m_key, m_level);
			return;
		}
		Main.GetInstance().pm.RemoveFromStash(Tag.GetStringFromTag(m_key));
		ItemUtil.ClaimItem(m_key, m_level);
		ItemUtil.ShowClaimMessage(m_key);
		Main.GetInstance().SavePlayerModel();
		WinMgr.GetInstance().attackHistoryWin.UpdateUI(false, false);
	}

	/// <summary>
	/// The claim button greys out while another claim is under way.
	/// </summary>
	public void UpdateClaimButton()
	{
		UIButton button = claimButton.GetComponent<UIButton>();
		if (button != null)
		{
			Util.EnableOtherButton(button, !isClaimingAnotherToken);
		}
	}
}
