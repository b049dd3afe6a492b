/*
 * Cell that shows one collectible's count, name and icon. Init activates it, adds a click handler
 * that opens the trade item info window and fills the UI. UpdateUI can refresh the values later.
 */
using UnityEngine;

public class CollectionCellController : MonoBehaviour
{
	public UISprite iconSprite;
	public UILabel amountlabel;
	public UILabel nameLabel;

	private TagEnum m_type;

	public void Init(TagEnum type)
	{
		gameObject.SetActive(true);
		m_type = type;

		// Each call adds another InputHandler, so calling Init twice registers two click
		// callbacks.
		InputHandler handler = gameObject.AddComponent<InputHandler>();
		handler.OnClickEventCallback += () => 
		{
			// Acts only when the rails manager is off or allows actions in the collections window.
			if (!RailsMgr.Instance.IsEnabled() || RailsMgr.Instance.ShouldAllowCollectionsWinAction())
			{
				DBG.AddEventHistory("collection_cell_info_click");
				WinMgr.GetInstance().HideTradeWinInfoBoxes();
				WinMgr.GetInstance().ShowInfoWinTradeItem(m_type);
			}
		};

		UpdateUI();
	}

	public void UpdateUI()
	{
		int count = Main.GetInstance().pm.GetTotalStat(m_type);

		int max = Main.GetInstance().pm.GetTotalMaxStat(TagEnum.COLLECTIBLES);

		string text = string.Empty;

		text += count.ToString();
		
		// A count at or above the shared collectibles cap gets an NGUI colour tag. Example: count
		// 10 with cap 10 shows "[FFCC04]10".
		if(count >= max)
		{
			amountlabel.text = "[FFCC04]" + text;
		}
		else
		{
			amountlabel.text = text;
		}

		if (nameLabel != null)
		{
			nameLabel.text = CollectibleConfig.Get(m_type).GetDisplayName();
		}

		iconSprite.SetUISpriteNameUsingXmlId(m_type.ToString(), false);
	}

	public void OnEnable()
	{
	}
}
