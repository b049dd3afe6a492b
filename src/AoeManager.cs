using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Tracks the area effects of a battle (defences, traps, spell markers): each source covers the
/// world cells within its range, and the units standing in those cells that it may hit are its
/// receivers. The world grid tells it as units enter and leave covered cells.
/// </summary>
public class AoeManager
{
	[System.Flags]
	public enum PossibleTargets
	{
		None = 0,
		PlayerGround = 1,
		PlayerAir = 2,
		DefenderGround = 4,
		DefenderAir = 8,
		Player = PlayerGround | PlayerAir,
		Defender = DefenderGround | DefenderAir
	}

	private class Source
	{
		public PossibleTargets targets;
		public float minRange;
		public float range;
		public List<Vector2> cells = new List<Vector2>();
		public List<EntityController> receivers = new List<EntityController>();
		public ReadOnlyCollection<EntityController> readOnlyReceivers;
	}

	private Dictionary<EntityController, Source> m_sources = new Dictionary<EntityController, Source>();

	// Handed out for sources that are not registered.
	private static readonly ReadOnlyCollection<EntityController> s_none = new List<EntityController>().AsReadOnly();

	/// <summary>
	/// The units a defence that aims at the given kind of unit may hit; a defence hits the
	/// attacking player's units. Anything but air or ground units means both.
	/// </summary>
	public static PossibleTargets GetPossibleTargetFlags(TagEnum targetType)
	{
		if (targetType == TagEnum.air_unit)
		{
			return PossibleTargets.PlayerAir;
		}
		if (targetType == TagEnum.ground_unit)
		{
			return PossibleTargets.PlayerGround;
		}
		return PossibleTargets.Player;
	}

	public void RegisterAoeSource(EntityController source, PossibleTargets targets, float minRange, float range)
	{
		UnregisterAoeSource(source);
		Source s = new Source();
		s.targets = targets;
		s.minRange = minRange;
		s.range = range;
		s.readOnlyReceivers = s.receivers.AsReadOnly();
		m_sources[source] = s;

		World world = Main.GetInstance().GetWorld();
		Vector3 center = source.isobody.position;
		int cx = world.GamePosToWorldPosX(center);
		int cy = world.GamePosToWorldPosY(center);
		int reach = Mathf.CeilToInt(range) + 1;
		// A cell is covered when any part of it may be in range: its centre within range plus
		// half a diagonal.
		float limit = range + 0.75f;
		for (int x = cx - reach; x <= cx + reach; x++)
		{
			for (int y = cy - reach; y <= cy + reach; y++)
			{
				if (!world.IsValid(x, y))
				{
					continue;
				}
				float dx = x - cx;
				float dy = y - cy;
				if (dx * dx + dy * dy > limit * limit)
				{
					continue;
				}
				s.cells.Add(new Vector2(x, y));
				world.AddAoe(x, y, source);
			}
		}
	}

	public void UnregisterAoeSource(EntityController source)
	{
		Source s;
		if (source == null || !m_sources.TryGetValue(source, out s))
		{
			return;
		}
		World world = Main.GetInstance().GetWorld();
		foreach (Vector2 cell in s.cells)
		{
			world.RemoveAoe((int)cell.x, (int)cell.y, source);
		}
		m_sources.Remove(source);
	}

	/// <summary>
	/// A unit came into a cell the source covers; it becomes a receiver if the source may hit it.
	/// </summary>
	public void RegisterAoeReceiver(EntityController source, EntityController receiver)
	{
		Source s;
		if (!m_sources.TryGetValue(source, out s) || !CanTarget(s.targets, receiver) || s.receivers.Contains(receiver))
		{
			return;
		}
		s.receivers.Add(receiver);
	}

	public void UnregisterAoeReceiver(EntityController source, EntityController receiver)
	{
		Source s;
		if (m_sources.TryGetValue(source, out s))
		{
			s.receivers.Remove(receiver);
		}
	}

	/// <summary>
	/// The live receivers of a source, in the order they came in; with checkRange only those
	/// between its minimum and maximum range.
	/// </summary>
	public ReadOnlyCollection<EntityController> GetReceiversInRange(EntityController source, bool checkRange)
	{
		Source s;
		if (source == null || !m_sources.TryGetValue(source, out s))
		{
			return s_none;
		}
		s.receivers.RemoveAll(delegate(EntityController r) { return r == null || r.IsDead(); });
		if (!checkRange)
		{
			return s.readOnlyReceivers;
		}
		List<EntityController> inRange = new List<EntityController>();
		foreach (EntityController receiver in s.receivers)
		{
			if (InRange(source, s, receiver))
			{
				inRange.Add(receiver);
			}
		}
		return inRange.AsReadOnly();
	}

	/// <summary>
	/// The nearest live receiver (the first one on a tie), or null.
	/// </summary>
	public EntityController GetClosestReceiver(EntityController source, bool checkRange)
	{
		EntityController closest = null;
		float best = float.MaxValue;
		foreach (EntityController receiver in GetReceiversInRange(source, checkRange))
		{
			float distance = (receiver.isobody.position - source.isobody.position).sqrMagnitude;
			if (distance < best)
			{
				best = distance;
				closest = receiver;
			}
		}
		return closest;
	}

	private static bool InRange(EntityController source, Source s, EntityController receiver)
	{
		Vector3 delta = receiver.isobody.position - source.isobody.position;
		delta.z = 0f;
		float distance = delta.magnitude;
		return distance >= s.minRange && distance <= s.range;
	}

	private static bool CanTarget(PossibleTargets targets, EntityController unit)
	{
		bool air = unit.HasTag(TagEnum.air_unit);
		if (unit.HasTag(TagEnum.player_troop))
		{
			return (targets & (air ? PossibleTargets.PlayerAir : PossibleTargets.PlayerGround)) != 0;
		}
		if (unit.HasTag(TagEnum.defender))
		{
			return (targets & (air ? PossibleTargets.DefenderAir : PossibleTargets.DefenderGround)) != 0;
		}
		return false;
	}
}
