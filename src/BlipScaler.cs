/*
 * Plays a short pulse on a GameObjectGroup: scale rises to 1.1 over 0.1 s, then returns to 1 over
 * 0.1 s.
 */
using Holoville.HOTween;

public class BlipScaler
{
	private Sequence m_sequence;

	private GameObjectGroup m_target;

	public void Start(GameObjectGroup target)
	{
		// Resets the previous target to scale 1, since killing its sequence may stop it mid-pulse.
		if (m_target != null)
		{
			m_target.scale = 1f;
		}
		m_target = target;
		if (m_sequence != null)
		{
			m_sequence.Kill();
		}
		TweenParms parms = new TweenParms().Prop("scale", 1.1f);
		TweenParms parms2 = new TweenParms().Prop("scale", 1f);
		m_sequence = new Sequence();
		m_sequence.Append(HOTween.To(m_target, 0.1f, parms));
		m_sequence.Append(HOTween.To(m_target, 0.1f, parms2));
		m_sequence.Play();
	}
}
