using UnityEngine;

/// <summary>
/// Marker for an entity that needs attention while it is off screen: it sits at the edge of the
/// screen bounds in the entity's direction and hides while the entity is in view. Tapping it
/// moves the camera to the entity. A selected entity uses the selected bounds instead.
/// </summary>
public class OffScreenNotifController : MonoBehaviour
{
	/// <summary>
	/// Space kept between the marker and the edge of the bounds.
	/// </summary>
	public float edgeMargin = 40f;
	public GameObject marker;

	private GameObject m_target;
	private EntityController m_entity;
	private UIPanel m_defaultPanel;
	private UIPanel m_selectedPanel;

	public void Init(GameObject target, UIPanel defaultPanel, UIPanel selectedPanel)
	{
		m_target = target;
		m_entity = target.GetComponent<EntityController>();
		m_defaultPanel = defaultPanel;
		m_selectedPanel = selectedPanel;
		UIEventListener.Get(gameObject).onClick = delegate(GameObject go)
		{
			if (m_entity != null)
			{
				DBG.AddEventHistory("off_screen_notif_click");
				System.Action onCentered = delegate { };
				Util.CenterCameraOnIsoPosition(m_entity.isobody.position, onCentered);
			}
		};
	}

	/// <summary>
	/// Lets go of the target before the marker goes back to the pool.
	/// </summary>
	public void PrepareToDeregister()
	{
		m_target = null;
		m_entity = null;
		marker.SetActive(false);
	}

	void LateUpdate()
	{
		if (m_target == null || Camera.main == null)
		{
			return;
		}
		UIPanel panel = (m_entity != null && m_entity.IsSelected() && m_selectedPanel != null) ? m_selectedPanel : m_defaultPanel;
		float halfWidth = panel.width * 0.5f;
		float halfHeight = panel.height * 0.5f;

		// Screen position measured from the middle of the screen.
		Vector3 screen = Camera.main.WorldToScreenPoint(m_target.transform.position);
		Vector2 offset = new Vector2(screen.x - Screen.width * 0.5f, screen.y - Screen.height * 0.5f);
		bool onScreen = Mathf.Abs(offset.x) <= halfWidth && Mathf.Abs(offset.y) <= halfHeight;
		marker.SetActive(!onScreen);
		if (onScreen)
		{
			return;
		}
		float x = Mathf.Clamp(offset.x, -halfWidth + edgeMargin, halfWidth - edgeMargin);
		float y = Mathf.Clamp(offset.y, -halfHeight + edgeMargin, halfHeight - edgeMargin);
		transform.localPosition = new Vector3(x, y, transform.localPosition.z);
	}
}
