using System;
using UnityEngine;

/// <summary>
/// A shot in flight. Its flight time comes from the distance alone and is counted in the
/// battle's fixed steps (through BattleMgr.WaitSecondsDeterministic), so the hit lands on the
/// same step in a replay; the object only shows the shot on its way.
/// </summary>
public class Projectile : MonoBehaviour
{
	// Game units a shot covers per second.
	private const float SPEED = 12f;
	private const float MIN_FLIGHT_TIME = 0.1f;

	private Vector3 m_from;
	private Vector3 m_to;
	private double m_startTime;
	private float m_flightTime;

	/// <summary>
	/// Fires a shot from one iso position to another; onHit runs when it arrives. Away from a
	/// battle there is nothing to wait on, so the hit comes at once.
	/// </summary>
	public static void Fire(TagEnum animation, Vector3 from, Vector3 to, Action onHit)
	{
		float flightTime = Mathf.Max(MIN_FLIGHT_TIME, Vector3.Distance(Util.V2D(from), Util.V2D(to)) / SPEED);
		Main main = Main.GetInstance();
		if (main.IsAtPeacefulHome() || main.battleMgr == null)
		{
			if (onHit != null)
			{
				onHit();
			}
			return;
		}
		GameObject go = new GameObject(animation == TagEnum.NULL ? "Projectile" : animation.ToString());
		Projectile projectile = go.AddComponent<Projectile>();
		projectile.m_from = from;
		projectile.m_to = to;
		projectile.m_startTime = Main.getTime();
		projectile.m_flightTime = flightTime;
		go.transform.position = IsoTransform.iso2Screen(from);
		main.battleMgr.WaitSecondsDeterministic(flightTime, delegate()
		{
			if (go != null)
			{
				Destroy(go);
			}
			if (onHit != null)
			{
				onHit();
			}
		});
	}

	private void Update()
	{
		float t = Mathf.Clamp01((float)(Main.getTime() - m_startTime) / m_flightTime);
		transform.position = IsoTransform.iso2Screen(Vector3.Lerp(m_from, m_to, t));
	}
}
