using UnityEngine;

/// <summary>
/// One icon of the action bar: sprite, title and cost. A click runs the action when its canDo
/// check passes; an icon that is fading out ignores clicks.
/// </summary>
public class ActionIconController : MonoBehaviour
{
	public UISprite iconSprite;
	public UILabel titleLabel;
	public UILabel costLabel;
	public GameObject discountBadge;
	public Animation appearAnimation;

	private ActionIconData m_data;

	/// <summary>
	/// Set by the action bar while the icon fades out, so it is neither reused nor clicked.
	/// </summary>
	public bool IsHiding { get; set; }

	public string GetId()
	{
		return m_data == null ? string.Empty : m_data.id;
	}

	public void SetData(ActionIconData data, UIImageButton imageButton)
	{
		m_data = data;
		IsHiding = false;

		if (iconSprite != null)
		{
			iconSprite.SetUISpriteNameUsingXmlId(data.icon);
		}
		if (titleLabel != null)
		{
			titleLabel.text = data.title;
		}
		if (costLabel != null)
		{
			// Free actions show no cost; timed actions show their time after the cost.
			string cost = string.Empty;
			if (data.cost > 0f)
			{
				cost = NumericFormatter.ToDelimitedString((int)data.cost) + UIMarkup.GetResourceTextIcon(data.costType);
			}
			if (data.time > 0d)
			{
				cost += (cost.Length > 0 ? " " : string.Empty) + UIMarkup.timeIcon + UIMarkup.GetTimeString(data.time);
			}
			costLabel.text = cost;
			costLabel.gameObject.SetActive(cost.Length > 0);
		}
		if (discountBadge != null)
		{
			discountBadge.SetActive(data.showDiscount);
		}

		UIEventListener.Get(gameObject).onClick = OnIconClick;
	}

	private void OnIconClick(GameObject go)
	{
		if (IsHiding || m_data == null || m_data.action == null)
		{
			return;
		}
		if (m_data.canDo != null && !m_data.canDo())
		{
			return;
		}
		DBG.AddEventHistory(m_data.id);
		m_data.action();
	}
}
