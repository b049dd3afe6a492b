/*
 * Runs one spell upgrade at a time for the owning entity, measured against the game clock.
 * StartResearch pays the cost and records a start time, and GetResearchTimeLeft compares that
 * start with the spell manager's upgrade time. FixedUpdate calls FinishResearch once no time is
 * left, which raises the spell level. The start time and spell are saved and loaded, so research
 * time keeps passing between sessions.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The building that researches spell levels: one research at a time, taking the spell's upgrade
/// time and cost from the spell manager; the level is raised when the time is up.
/// </summary>
public class SpellResearchHelper
{
	private EntityController ec;

	private TagEnum m_researching = TagEnum.NULL;

	private double m_startTime;

	public SpellResearchHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_researching = TagEnum.NULL;
		m_startTime = 0;
	}

	public bool IsResearching()
	{
		return m_researching != TagEnum.NULL;
	}

	public bool HasOpenResearchSlot()
	{
		return !IsResearching();
	}

	public TagEnum GetItemBeingResearched()
	{
		return m_researching;
	}

	public double GetResearchTimeLeft()
	{
		if (!IsResearching())
		{
			return 0;
		}
		// Example: an upgrade time of 3600 with 1000 seconds passed leaves 2600. The result is
		// clamped at zero once the time is overdue.
		return Math.Max(0.0, SpellMgr.instance.GetUpgradeTime(m_researching) - (Main.getTime() - m_startTime));
	}

	/// <summary>
	/// Pays the spell's upgrade cost and starts its research.
	/// </summary>
	public void StartResearch(TagEnum spell)
	{
		if (IsResearching())
		{
			// A busy building, or a player who cannot pay, returns without any signal. Callers
			// must check for themselves if they need to know why.
			return;
		}
		TagEnum costKey = SpellMgr.instance.GetUpgradeCostKey(spell);
		int cost = SpellMgr.instance.GetUpgradeCostAmount(spell);
		if (ec.pm.GetTotalStat(costKey) < cost)
		{
			return;
		}
		// Logged before the cost is taken, so the stats reported are the ones before spending; the
		// level reported is the one being researched toward.
		Analytics.Platform.SpendEvent("start", "spell", string.Empty, costKey, cost, Tag.GetStringFromTag(spell), ec.pm.GetSpellLevel(spell) + 1, 1, ec.pm.GetTotalStat(costKey), ec.pm.GetTotalMaxStat(costKey));
		ec.pm.SimSubtract(costKey, cost);
		m_researching = spell;
		m_startTime = Main.getTime();
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void SpeedUp(double seconds)
	{
		// Moving the start time back shortens what is left. Example: 2600 left, SpeedUp(600)
		// leaves 2000.
		m_startTime -= seconds;
	}

	public void FixedUpdate()
	{
		if (IsResearching() && GetResearchTimeLeft() <= 0)
		{
			FinishResearch();
		}
	}

	public void FinishResearch()
	{
		if (!IsResearching())
		{
			return;
		}
		TagEnum spell = m_researching;
		// Cleared before the upgrade, so the building reads as free from then on and a later tick
		// cannot finish the same research twice.
		m_researching = TagEnum.NULL;
		ec.pm.UpgradeSpell(spell);
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void OnRemovedFromSimulation()
	{
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["researching"] = Tag.GetStringFromTag(m_researching);
		dictionary["startTime"] = m_startTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		return dictionary;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		// A name not in the tag table loads as TagEnum.NULL, which means no research is running.
		m_researching = Tag.GetTagFromString(Convert.ToString(dictionary["researching"]));
		m_startTime = double.Parse(Convert.ToString(dictionary["startTime"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
	}
}
