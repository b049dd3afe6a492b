using UnityEngine;

/// <summary>
/// One museum resource the player holds (artifact supplies, blueprints, ...): its icon and the
/// amount held, kept current by UpdateUI.
/// </summary>
public class ArtifactInventoryResourceSlotController : MonoBehaviour
{
	public UISprite iconSprite;
	public UILabel amountLabel;

	private TagEnum m_resource = TagEnum.NULL;

	/// <summary>
	/// iconScale sizes the icon against its pixel-perfect size.
	/// </summary>
	public void Init(TagEnum resource, float iconScale)
	{
		m_resource = resource;
		iconSprite.SetUISpriteNameUsingXmlId(UIMarkup.GetResourceXmlId(resource), false);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, iconScale);
		UpdateUI();
	}

	public void UpdateUI()
	{
		if (m_resource == TagEnum.NULL)
		{
			return;
		}
		amountLabel.text = NumericFormatter.ToDelimitedString(Main.GetInstance().pm.GetTotalStat(m_resource));
	}
}
