/*
 * Pulses the alpha of the first child tk2dSprite in a triangle wave between a minimum and a
 * maximum. Alpha is restored to fully opaque when the component is destroyed.
 */
using UnityEngine;

public class AlphaBlinker : MonoBehaviour
{
	public const float RESOLUTION = 512.0f;

	private float m_speed = 1.25f;
	private float m_minRange = 0.4f;
	private float m_maxRange = 0.7f;

	private tk2dSprite m_sprite;

	public void SetRange( float min, float max )
	{
		m_minRange = min;
		m_maxRange = max;
	}

	public void SetSpeed( float speed )
	{
		m_speed = speed;
	}

	private void Awake()
	{
		m_sprite = GetComponentInChildren<tk2dSprite>();
	}

	private void Update()
	{
		if ( m_sprite != null )
		{
			// Time.time * RESOLUTION * speed % RESOLUTION maps to [0, 2), and folding values above
			// 1 gives 0 to 1 to 0, with a period of 1/speed seconds. Example: with speed 1.25 at t
			// = 0.2, the value is 128/512 * 2 = 0.5, so alpha is 0.4 + 0.3 * 0.5 = 0.55.
			float step = (2.0f * (Time.time * RESOLUTION * m_speed % RESOLUTION)) / RESOLUTION;
			if ( step > 1.0f )
			{
				step = 2.0f - step;
			}

			step = m_minRange + (m_maxRange - m_minRange) * step;
			m_sprite.color = new Color( m_sprite.color.r, m_sprite.color.g, m_sprite.color.b, step );
		}
	}

	private void OnDestroy()
	{
		if ( m_sprite )
		{
			m_sprite.color = new Color( m_sprite.color.r, m_sprite.color.g, m_sprite.color.b, 1.0f );
			m_sprite = null;
		}
	}
}
