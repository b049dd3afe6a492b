/*
 * Holds one castle's general state: the active and world war lists, the per-general rest start and
 * length, a defend flag and a timed lockdown. A rest's length is fixed when it starts. The time
 * left is worked out from start, length and the current time, never counted down. Calls that
 * change what the castle shows end with Main.UpdateEntity(ec). GetSaveObject and LoadObject
 * round-trip the active list, the rests as "start;length" strings and the defend flag; the world
 * war list and the lockdown are not in the save object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The castle that keeps the player's generals: which are active (brought to battle, or the world
/// war ones), which are resting after a battle, and whether the active one defends the base. A
/// general used in battle rests for the given percent of its build time before it can go again.
/// </summary>
public class GeneralHelper
{
	private EntityController ec;

	private List<TagEnum> m_activeGenerals = new List<TagEnum>();

	private List<TagEnum> m_worldWarGenerals = new List<TagEnum>();

	/// <summary>
	/// m_cooldownStart and m_cooldownLength hold the same keys. They are written, removed and
	/// cleared together, and GetSaveObject reads the length by each start key.
	/// </summary>
	private Dictionary<TagEnum, double> m_cooldownStart = new Dictionary<TagEnum, double>();

	private Dictionary<TagEnum, double> m_cooldownLength = new Dictionary<TagEnum, double>();

	private bool m_shouldDefend = true;

	private bool m_lockdown;

	private double m_lockdownEnd;

	public GeneralHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public GeneralHelperConfig Config()
	{
		return ec.c.generalHelperConfig;
	}

	public void Reset()
	{
		m_activeGenerals.Clear();
		m_worldWarGenerals.Clear();
		m_cooldownStart.Clear();
		m_cooldownLength.Clear();
		m_shouldDefend = true;
		// m_lockdownEnd is left as it is; while m_lockdown is false, IsLockdown does not read it.
		m_lockdown = false;
	}

	public int GetRange()
	{
		return Config().aggroRange;
	}

	public bool IsLockdown()
	{
		// The flag is cleared lazily, on the first check at or after the end time.
		// SetLockdown(true, 30) at time 100 reads true until time 130.
		if (m_lockdown && Main.getTime() >= m_lockdownEnd)
		{
			m_lockdown = false;
		}
		return m_lockdown;
	}

	public void SetLockdown(bool onoff, double duration)
	{
		m_lockdown = onoff;
		// The end time is set even when switching off; it only matters while the flag is on.
		m_lockdownEnd = Main.getTime() + duration;
	}

	public void SetActiveGeneral(TagEnum general)
	{
		if (!m_activeGenerals.Contains(general))
		{
			m_activeGenerals.Add(general);
		}
		Main.GetInstance().UpdateEntity(ec);
	}

	public void DeactivateGenerals()
	{
		m_activeGenerals.Clear();
		Main.GetInstance().UpdateEntity(ec);
	}

	public List<TagEnum> GetActiveGenerals()
	{
		// This returns the live list, so a caller's changes alter this castle's state without an
		// UpdateEntity call.
		return m_activeGenerals;
	}

	/// <summary>
	/// How many generals are home: active, not resting and not away on an expedition.
	/// </summary>
	public int GetGeneralsInCastle()
	{
		int count = 0;
		foreach (TagEnum general in m_activeGenerals)
		{
			// Only generals that are both rested and home count. Three active generals with one
			// resting give 2.
			if (!IsGeneralOnCooldown(general) && !IsGeneralOnExpedition(general))
			{
				count++;
			}
		}
		return count;
	}

	public List<TagEnum> GetWorldWarGenerals()
	{
		return m_worldWarGenerals;
	}

	public void SetActiveWorldWarGeneral(TagEnum general)
	{
		if (!m_worldWarGenerals.Contains(general))
		{
			m_worldWarGenerals.Add(general);
		}
	}

	public void RemoveActiveWorldWarGeneral(TagEnum general)
	{
		m_worldWarGenerals.Remove(general);
	}

	public bool IsGeneralOnExpedition(TagEnum general)
	{
		return ec.pm.sm.GetAssignedGenerals().Contains(general);
	}

	/// <summary>
	/// On an expedition whose boat is out.
	/// </summary>
	public bool IsGeneralOnActiveExpedition(TagEnum general)
	{
		int index = ec.pm.sm.GetExpeditionWithGeneral(general);
		EntityController port = Main.GetInstance().tagQuery.GetOne(TagEnum.port);
		// A negative index means no expedition holds the general. With no port entity the result
		// is false.
		return index >= 0 && port != null && port.GetExpeditionTimeLeft(index) > 0;
	}

	/// <summary>
	/// Assigned to an expedition whose boat has not left yet.
	/// </summary>
	public bool IsGeneralOnLoadingExpedition(TagEnum general)
	{
		return IsGeneralOnExpedition(general) && !IsGeneralOnActiveExpedition(general);
	}

	/// <summary>
	/// A full rest is the general's build time at its level.
	/// </summary>
	public double GetGeneralMaxCooldown(TagEnum general)
	{
		return TroopConfig.GetBuildTime(general, ec.pm.GetTroopLevel(general));
	}

	public double GetGeneralCooldownStartTime(TagEnum general)
	{
		double start;
		return m_cooldownStart.TryGetValue(general, out start) ? start : 0;
	}

	public double GetGeneralCooldownRemainingTime(TagEnum general)
	{
		double length;
		if (!m_cooldownLength.TryGetValue(general, out length))
		{
			return 0;
		}
		// Start 1000, length 300 and time 1200 give 100. From time 1300 on it gives 0, though the
		// entries stay until FinishGeneralCooldown removes them.
		return Math.Max(0.0, GetGeneralCooldownStartTime(general) + length - Main.getTime());
	}

	public bool IsGeneralOnCooldown(TagEnum general)
	{
		return GetGeneralCooldownRemainingTime(general) > 0;
	}

	public void StartGeneralCooldown(TagEnum general, int percent)
	{
		m_cooldownStart[general] = Main.getTime();
		// Percent is clamped to 0..100 and the division is done in double. Build time 600 with 50
		// gives 300, and with 150 gives 600. The length is stored, so a later level change does
		// not alter a rest already running.
		m_cooldownLength[general] = GetGeneralMaxCooldown(general) * Mathf.Clamp(percent, 0, 100) / 100.0;
		Main.GetInstance().UpdateEntity(ec);
	}

	public void FinishGeneralCooldown(TagEnum general)
	{
		m_cooldownStart.Remove(general);
		m_cooldownLength.Remove(general);
		Main.GetInstance().UpdateEntity(ec);
	}

	public void DeactivateAndRecooldownGeneral(TagEnum general, int percent)
	{
		// Removal from the active list comes before the cooldown call, whose UpdateEntity then
		// shows both changes at once.
		m_activeGenerals.Remove(general);
		StartGeneralCooldown(general, percent);
	}

	public bool ShouldGeneralDefend()
	{
		return m_shouldDefend;
	}

	public void SetGeneralDefend(bool shouldDefend)
	{
		m_shouldDefend = shouldDefend;
		Main.GetInstance().UpdateEntity(ec);
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		foreach (TagEnum general in m_activeGenerals)
		{
			InfoBarData infoBarData = new InfoBarData();
			infoBarData.title = TroopConfig.GetDisplayName(general);
			double rest = GetGeneralCooldownRemainingTime(general);
			infoBarData.subtitle = rest > 0 ? UIMarkup.GetTimeString(rest) : Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_general_ready");
			// The bar fills as the rest runs out, measured against the current build time. Max 600
			// with 200 left shows 400 of 600, and a ready general shows full.
			infoBarData.current = (float)(GetGeneralMaxCooldown(general) - rest);
			infoBarData.max = (float)GetGeneralMaxCooldown(general);
			infoBarData.spriteId = "icon_action_general";
			infoBarData.hideChange = 1;
			infoBarDataList.Add(infoBarData);
		}
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		List<string> active = new List<string>();
		foreach (TagEnum general in m_activeGenerals)
		{
			active.Add(Tag.GetStringFromTag(general));
		}
		data["active"] = active.ToArray();
		Dictionary<string, object> cooldowns = new Dictionary<string, object>();
		foreach (KeyValuePair<TagEnum, double> pair in m_cooldownStart)
		{
			// Invariant culture keeps "." as the decimal point, so LoadObject's double.Parse reads
			// back the same value whatever the device locale.
			cooldowns[Tag.GetStringFromTag(pair.Key)] = pair.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" + m_cooldownLength[pair.Key].ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
		data["cooldowns"] = cooldowns;
		// bool.ToString gives "True" or "False", and bool.Parse in LoadObject accepts either.
		data["shouldDefend"] = m_shouldDefend.ToString();
		return data;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		m_activeGenerals.Clear();
		// The entry is read as any enumerable, not only as the string array that GetSaveObject
		// writes.
		foreach (object general in data["active"] as System.Collections.IEnumerable)
		{
			m_activeGenerals.Add(Tag.GetTagFromString(Convert.ToString(general)));
		}
		m_cooldownStart.Clear();
		m_cooldownLength.Clear();
		foreach (KeyValuePair<string, object> pair in data["cooldowns"] as Dictionary<string, object>)
		{
			// Each value is split at ';' into start and length. Both dictionaries were cleared
			// first, so no rest from before the load survives.
			string[] parts = Convert.ToString(pair.Value).Split(';');
			TagEnum general = Tag.GetTagFromString(pair.Key);
			m_cooldownStart[general] = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
			m_cooldownLength[general] = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
		}
		m_shouldDefend = bool.Parse(Convert.ToString(data["shouldDefend"]));
	}
}
