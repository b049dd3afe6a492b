using UnityEngine;

/// <summary>
/// One item of a sale or a treasure pass shown for information only: icon, name and amount.
/// The info button opens the item's own info window (mystery box, artifact or entity).
/// </summary>
public class RecommendationSlotController : MonoBehaviour
{
	public UISprite iconSprite;
	public UILabel nameLabel;
	public UILabel amountLabel;
	public GameObject infoButton;
	public GameObject highlight;
	public GameObject infoPanel;
	public UILabel expirationLabel;

	private string m_key;
	private int m_amount;
	private int m_level;
	private object m_data;
	private GlobalExpirationData m_expiration;

	/// <summary>
	/// data is the item's mystery box or artifact when the key names one.
	/// </summary>
	public void InitInfoOnly(string key, int amount, int level, object data, bool highlighted, GlobalExpirationData expiration)
	{
		m_key = key;
		m_amount = amount;
		m_level = level;
		m_data = data;
		m_expiration = expiration;
		highlight.SetActive(highlighted);
		infoPanel.SetActive(false);
		UIEventListener.Get(infoButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("recommendation_info_" + m_key);
			ShowInfo();
		};
		UpdateUI();
	}

	public void UpdateUI()
	{
		if (m_key == null)
		{
			return;
		}
		string icon = WinMgr.GetInventoryIcon(m_key, m_amount);
		iconSprite.SetUISpriteNameUsingXmlId(icon);
		nameLabel.text = WinMgr.GetDisplayNameTextOnly(m_key, m_amount);
		amountLabel.text = "x" + NumericFormatter.ToDelimitedString(m_amount);
		bool expires = m_expiration != null;
		expirationLabel.gameObject.SetActive(expires);
		if (expires)
		{
			expirationLabel.text = UIMarkup.GetDateStringSansYear(m_expiration.expirationTimeSeconds);
		}
	}

	private void ShowInfo()
	{
		if (m_data is MysteryBox)
		{
			WinMgr.GetInstance().ShowMysteryBoxWinInfoOnly((MysteryBox)m_data);
		}
		else if (m_data is Artifact)
		{
			WinMgr.GetInstance().ShowArtifactWin((Artifact)m_data, true, false);
		}
		else
		{
			string itemKey;
			Util.ParseInventoryKey(m_key, out itemKey);
			WinMgr.GetInstance().ShowInfoWinSimple(Tag.GetTagFromString(itemKey), m_level, m_expiration);
		}
	}
}
