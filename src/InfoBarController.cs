using UnityEngine;

/// <summary>
/// One info bar row: icon, stat name, value, the change at the next level and a bar filled
/// current/max.
/// </summary>
public class InfoBarController : MonoBehaviour
{
	public UISprite icon;
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UILabel reqLabel;
	public UILabel changeLabel;
	public GameObject changeArrow;
	public UISlider bar;

	public void SetData(InfoBarData data)
	{
		if (icon == null)
		{
			Transform iconTransform = transform.Find("icon");
			if (iconTransform != null)
			{
				icon = iconTransform.GetComponent<UISprite>();
			}
		}
		if (icon != null)
		{
			icon.SetUISpriteNameUsingXmlId(data.spriteId);
		}

		if (titleLabel != null)
		{
			titleLabel.text = data.title;
		}
		if (subtitleLabel != null)
		{
			subtitleLabel.text = data.subtitle;
		}
		if (reqLabel != null)
		{
			reqLabel.text = data.reqtitle;
			reqLabel.gameObject.SetActive(!string.IsNullOrEmpty(data.reqtitle));
		}

		// A bar with no maximum draws empty rather than dividing by zero.
		if (bar != null)
		{
			bar.value = data.max > 0f ? Mathf.Clamp01(data.current / data.max) : 0f;
		}

		bool showChange = data.hideChange != 1 && !string.IsNullOrEmpty(data.changedAmount);
		if (changeLabel != null)
		{
			changeLabel.gameObject.SetActive(showChange);
			if (showChange)
			{
				string color = data.negativeChange == 1 ? UIMarkup.errorColor : UIMarkup.upgradeColor;
				changeLabel.text = color + data.changedAmount + UIMarkup.endMarkup;
			}
		}
		if (changeArrow != null)
		{
			changeArrow.SetActive(showChange);
		}
	}
}
