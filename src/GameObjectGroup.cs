using UnityEngine;

/// <summary>
/// A group of display objects scaled together; the scale is relative to the group's original
/// local scale, so 1 is its normal size.
/// </summary>
public class GameObjectGroup : MonoBehaviour
{
	private float m_scale = 1f;
	private Vector3 m_baseScale = Vector3.one;
	private bool m_baseScaleRead = false;

	public float scale
	{
		get { return m_scale; }
		set
		{
			if (!m_baseScaleRead)
			{
				m_baseScale = transform.localScale;
				m_baseScaleRead = true;
			}
			m_scale = value;
			transform.localScale = m_baseScale * value;
		}
	}
}
