/*
 * Shows one required input of a recipe: its icon, its name, and how many the player holds against
 * how many are needed. Either Init overload stores the tag and amount, activates the slot and adds
 * a click handler that logs the click and opens the item's info window, then draws. UpdateUI
 * redraws from the player's current totals, and OnEnable repeats it whenever the slot reappears.
 */
using UnityEngine;

public class CollectionSlotController : MonoBehaviour
{
	public UISprite backSprite;
	public UISprite iconSprite;
	public UILabel amountlabel;
	public UILabel titleLabel;
	// set in inspector
	public bool colorAmount;

	private TagEnum m_type;
	private int m_amountNeeded;

	public void Init(DeltaConfig input)
	{
		gameObject.SetActive(true);
		m_type = input.tag;
		m_amountNeeded = input.GetAmount();
		InputHandler h = gameObject.AddComponent<InputHandler>() as InputHandler;
		h.OnClickEventCallback += delegate() {
			DBG.AddEventHistory ("collection_slot_info_click: " + m_type);
			WinMgr.GetInstance ().ShowInfoWinTradeItem (m_type);
		};
		UpdateUI();
	}

	public void Init(TagEnum type, int amount)
	{
		gameObject.SetActive(true);
		m_type = type;
		m_amountNeeded = amount;
		InputHandler h = gameObject.AddComponent<InputHandler>() as InputHandler;
		h.OnClickEventCallback += delegate() {
			DBG.AddEventHistory ("collection_slot_info_click: " + m_type);
			WinMgr.GetInstance ().ShowInfoWinTradeItem (m_type);
		};
		UpdateUI();
	}

	public void UpdateUI()
	{
		// An UNKNOWN tag leaves every label and the icon as they were.
		if (m_type != TagEnum.UNKNOWN)
		{
			// Museum currencies get an empty title and take their icon key from UIMarkup instead
			// of the tag name.
			string displayName = Util.IsMuseumCurrency(Tag.GetStringFromTag(m_type)) ? string.Empty : CollectibleConfig.Get(m_type).GetDisplayName();
			titleLabel.text = displayName;

			int amountHave = Main.GetInstance().pm.GetTotalStat(m_type);
			string amountText = "";
			// A shortfall is prefixed with the error color: holding 3 of 5 gives the error color
			// then 3/5, while holding 7 gives a plain 7/5.
			if (amountHave < m_amountNeeded)
				amountText += "" + UIMarkup.errorColor + NumericFormatter.ToDelimitedString(amountHave) + "/" + NumericFormatter.ToDelimitedString(m_amountNeeded);
			else
				amountText += "" + NumericFormatter.ToDelimitedString(amountHave) + "/" + NumericFormatter.ToDelimitedString(m_amountNeeded);

			amountlabel.text = amountText;

			var xmlKey = Util.IsMuseumCurrency(Tag.GetStringFromTag(m_type)) ? UIMarkup.GetResourceXmlId(m_type) : m_type.ToString();
			iconSprite.SetUISpriteNameUsingXmlId(xmlKey);
		}
	}

	public void OnEnable()
	{
		UpdateUI();
	}
}
