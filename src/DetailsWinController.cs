using UnityEngine;

/// <summary>
/// The "more info" panel of a window. The opener names itself with SetLabelTag, and the panel
/// shows the text that opener points at.
/// </summary>
public class DetailsWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel bodyLabel;
	public GameObject closeButton;

	private TagEnum m_labelTag = TagEnum.NULL;

	void Awake()
	{
		if (closeButton != null)
		{
			UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
			{
				gameObject.SetActive(false);
			};
		}
	}

	public void SetLabelTag(TagEnum labelTag)
	{
		m_labelTag = labelTag;
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("more_info_title");
		// The info window keeps the key of the text for what it is showing.
		string key = m_labelTag == TagEnum.InfoWin
			? WinMgr.GetInstance().infoWin.GetMoreInfoKey()
			: Tag.GetStringFromTag(m_labelTag).ToLower() + "_more_info";
		bodyLabel.text = string.IsNullOrEmpty(key) ? string.Empty : Main.GetInstance().miscMessagesMgr.GetWithLoc(key);
	}
}
