using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks an entity along a list of waypoints: each Update moves it speed * fixed step toward the
/// next point and faces it that way. A helicopter (usesHeliAi) turns toward the next point at most
/// turningSpeed degrees a second, so it flies in arcs, and counts a point reached within its attack
/// radius.
/// </summary>
public class WaypointHelper
{
	private const float REACHED_DISTANCE = 0.05f;

	private EntityController m_ec;

	private List<Vector3> m_waypoints = new List<Vector3>();

	private int m_nextIndex;

	private bool m_running;

	private float m_distanceTravelled;

	private float m_turningSpeed;

	private float m_attackRadius;

	private Vector3 m_heading;

	public bool usesHeliAi;

	public WaypointHelper(EntityController ec)
	{
		m_ec = ec;
	}

	public void Reset()
	{
		ClearWaypoints();
		m_running = false;
	}

	public void ResetHeliState()
	{
		m_heading = Vector3.zero;
	}

	public void InitHeliParams(float turningSpeed, float attackRadius)
	{
		m_turningSpeed = turningSpeed;
		m_attackRadius = attackRadius;
	}

	public void ClearWaypoints()
	{
		m_waypoints.Clear();
		m_nextIndex = 0;
		m_distanceTravelled = 0f;
	}

	public void SetAllWaypointsForPath(IEnumerable<Vector3> path)
	{
		ClearWaypoints();
		m_waypoints.AddRange(path);
		m_running = true;
	}

	public void SetAllWaypointsForPath(Vector3 destination)
	{
		SetAllWaypointsForPath(new List<Vector3> { destination });
	}

	public void SetAllWaypointsForPath(Vector3 from, Vector3 to)
	{
		SetAllWaypointsForPath(new List<Vector3> { from, to });
	}

	public bool IsRunning()
	{
		return m_running;
	}

	public void SetRunning(bool running)
	{
		m_running = running;
	}

	/// <summary>
	/// True once every waypoint is behind the entity, and also when it has none.
	/// </summary>
	public bool IsFinalDestinationReached()
	{
		return m_nextIndex >= m_waypoints.Count;
	}

	public float GetDistanceTravelled()
	{
		return m_distanceTravelled;
	}

	public void Update(EntityController ec, float speed)
	{
		if (IsFinalDestinationReached())
		{
			return;
		}
		float step = speed * Time.fixedDeltaTime;
		Vector3 position = ec.isobody.position;
		while (step > 0f && !IsFinalDestinationReached())
		{
			Vector3 target = m_waypoints[m_nextIndex];
			Vector3 toTarget = target - position;
			toTarget.z = 0f;
			float distance = toTarget.magnitude;
			bool last = m_nextIndex == m_waypoints.Count - 1;
			if (distance <= REACHED_DISTANCE || (usesHeliAi && last && m_attackRadius > 0f && distance <= m_attackRadius))
			{
				m_nextIndex++;
				continue;
			}
			Vector3 direction = toTarget / distance;
			if (usesHeliAi && m_turningSpeed > 0f)
			{
				if (m_heading == Vector3.zero)
				{
					m_heading = direction;
				}
				float maxDegrees = m_turningSpeed * Time.fixedDeltaTime;
				float current = Mathf.Atan2(m_heading.y, m_heading.x) * Mathf.Rad2Deg;
				float wanted = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
				float turned = current + Mathf.Clamp(Mathf.DeltaAngle(current, wanted), -maxDegrees, maxDegrees);
				m_heading = new Vector3(Mathf.Cos(turned * Mathf.Deg2Rad), Mathf.Sin(turned * Mathf.Deg2Rad), 0f);
				direction = m_heading;
				float move = Mathf.Min(step, distance);
				position += direction * move;
				m_distanceTravelled += move;
				step = 0f;
			}
			else
			{
				float move = Mathf.Min(step, distance);
				position += direction * move;
				m_distanceTravelled += move;
				step -= move;
				if (move >= distance)
				{
					m_nextIndex++;
				}
			}
			ec.isobody.direction = direction;
		}
		ec.isobody.position = position;
	}
}
