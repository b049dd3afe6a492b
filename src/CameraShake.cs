using UnityEngine;

/// <summary>
/// Shakes the camera it sits on for a short while, then puts it back where it was.
/// </summary>
public class CameraShake : MonoBehaviour
{
	public float duration = 0.4f;
	public float magnitude = 8f;

	private float m_timeLeft = 0f;
	private Vector3 m_restPosition;

	public void Shake()
	{
		if (m_timeLeft <= 0f)
		{
			m_restPosition = transform.localPosition;
		}
		m_timeLeft = duration;
	}

	private void Update()
	{
		if (m_timeLeft <= 0f)
		{
			return;
		}
		m_timeLeft -= Time.deltaTime;
		if (m_timeLeft <= 0f)
		{
			transform.localPosition = m_restPosition;
			return;
		}
		// The offset fades out over the shake; display only, so it uses the non-battle random.
		float strength = magnitude * (m_timeLeft / duration);
		transform.localPosition = m_restPosition + new Vector3(Util.RandomFloatBetween(-strength, strength), Util.RandomFloatBetween(-strength, strength), 0f);
	}
}
