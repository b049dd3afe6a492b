/*
 * Drives one entry in the crown pass tab list, which is either a plain header label or a clickable
 * sale tab. Each init method toggles which child object is visible. Clicking a tab records a debug
 * event, asks the owning window to activate it by id, and logs an analytics view. The window can
 * use IsTabSlot, GetID and ShowSelected to find and highlight slots.
 */
using UnityEngine;

public class CrownPassTabSlotController : MonoBehaviour
{
	public GameObject saleSlot;

	public UILabel saleTitleLabel;

	public UISprite saleSprite;

	public GameObject saleSlotSelectedWin;

	public UILabel titleSlot;

	private CrownPassWinController m_cpwc;

	private bool m_isTabSlot;

	private string m_id;

	private string m_passId;

	private string m_title;

	private string m_slotSprite;

	private bool m_isLoginBonus;

	public void InitTitle(CrownPassWinController cpwc, string title)
	{
		m_cpwc = cpwc;
		m_title = title;
		m_isTabSlot = false;
		saleSlot.SetActive(false);
		titleSlot.gameObject.SetActive(true);
		titleSlot.text = m_title;
	}

	public void InitTabSlot(CrownPassWinController cpwc, string id, string passId, string title, string slotSprite, bool isLoginBonus)
	{
		m_cpwc = cpwc;
		m_id = id;
		m_passId = passId;
		m_title = title;
		m_slotSprite = slotSprite;
		m_isLoginBonus = isLoginBonus;
		m_isTabSlot = true;
		saleSlot.SetActive(true);
		titleSlot.gameObject.SetActive(false);
		saleTitleLabel.text = m_title;
		saleSprite.SetUISpriteNameUsingXmlId(m_slotSprite, false);
		// The handler reads the fields when clicked, so it uses the id and login-bonus flag stored
		// by the latest InitTabSlot call.
		UIEventListener.Get(saleSlot).onClick = delegate
		{
			DBG.AddEventHistory("treasure_pass_" + m_id + "_do_click");
			m_cpwc.ActivateSlot(m_id, m_isLoginBonus, false);
			// Login-bonus tabs are reported under the active tab group, and all others under
			// available.
			TreasurePassWinEvent.TabGroup view = ((!m_isLoginBonus) ? TreasurePassWinEvent.TabGroup.available : TreasurePassWinEvent.TabGroup.active);
			Analytics.GetEvent<TreasurePassWinEvent>(null).View(view, m_id, m_passId);
		};
	}

	public void ShowSelected(bool selected)
	{
		saleSlotSelectedWin.SetActive(selected);
	}

	public bool IsTabSlot()
	{
		return m_isTabSlot;
	}

	public string GetID()
	{
		return m_id;
	}
}
