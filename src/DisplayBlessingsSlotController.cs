/*
 * Shows one blessing in a slot. Init must run first: it clears the slot's state and hooks the tap
 * handler. The caller then fills the slot with SetName, SetEntity or SetType and SetCount, and
 * draws it with UpdateUI and UpdateSprite. A null name marks the slot empty, which also drops the
 * entity and hides the timer and the bubble.
 */
using UnityEngine;

/// <summary>
/// One active blessing (boost) in the blessings list: its icon and time left; a tap shows its
/// name and description in an info bubble.
/// </summary>
public class DisplayBlessingsSlotController : MonoBehaviour
{
	public UISprite m_frontSprite;
	public UILabel m_timeLabel;
	public GameObject m_infoBubble;
	public UILabel m_infoTitleLabel;
	public UILabel m_infoBodyLabel;

	private string m_name;
	private TagEnum m_type = TagEnum.NULL;
	private double m_timeRemaining;
	private EntityController m_entity;

	public void Init()
	{
		m_name = null;
		m_type = TagEnum.NULL;
		m_timeRemaining = 0d;
		m_entity = null;
		m_infoBubble.SetActive(false);
		// Assigning onClick replaces any earlier handler, so calling Init again does not stack
		// taps. A tap toggles the bubble and fills its text only when opening, from the entity at
		// that moment.
		UIEventListener.Get(gameObject).onClick = delegate(GameObject go)
		{
			if (m_entity == null)
			{
				return;
			}
			bool show = !m_infoBubble.activeSelf;
			m_infoBubble.SetActive(show);
			if (show)
			{
				m_infoTitleLabel.text = m_entity.GetDisplayName();
				m_infoBodyLabel.text = m_entity.GetDescription();
			}
		};
	}

	public void SetEntity(EntityController entity)
	{
		m_entity = entity;
		// A later SetType can overwrite this type, and only the type picks the sprite.
		m_type = entity == null ? TagEnum.NULL : entity.entityId;
	}

	public void SetName(string name)
	{
		m_name = name;
		if (name == null)
		{
			m_entity = null;
		}
	}

	public void SetType(TagEnum type)
	{
		m_type = type;
	}

	/// <summary>
	/// Seconds of the blessing left.
	/// </summary>
	public void SetCount(double timeRemaining)
	{
		m_timeRemaining = timeRemaining;
	}

	public void UpdateUI()
	{
		bool filled = m_name != null;
		// The timer shows only for a filled slot with time above zero, so at 0 seconds it is
		// hidden but still gets its text.
		m_timeLabel.gameObject.SetActive(filled && m_timeRemaining > 0d);
		m_timeLabel.text = filled ? UIMarkup.GetTimeString(m_timeRemaining) : string.Empty;
		if (!filled)
		{
			m_infoBubble.SetActive(false);
		}
	}

	public void UpdateSprite()
	{
		if (m_type != TagEnum.NULL)
		{
			m_frontSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(m_type));
		}
	}

	public void HideInfoBubble()
	{
		m_infoBubble.SetActive(false);
	}
}
