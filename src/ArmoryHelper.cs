/*
 * Runs up to two timed coalition researches for one armory entity. Each slot holds the coalition
 * it researches (TagEnum.NULL when idle) and the game time it started. Time left is worked out
 * from that start on every call, so nothing ticks. StartResearch takes the cost from the player's
 * stats and fills a free slot. Once a slot's time runs out, FinishResearch, called directly or
 * through ShowResearchComplete, clears the slot and raises the coalition level. Starting,
 * cancelling and claiming refresh the entity and save the player state, and GetSaveObject and
 * LoadObject carry the slots across sessions.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The armory researches the next level of the coalitions in its config, in one slot or, once
/// unlocked, two. A research costs and takes what the coalition's config gives for that level;
/// once done it waits for the player, and claiming it raises the player's level with the
/// coalition. Cancelling refunds all within FREE_CANCEL_BUFFER seconds, half after.
/// </summary>
public class ArmoryHelper
{
	private EntityController ec;

	/// <summary>
	/// Index 0 is the first slot and 1 the second; TagEnum.NULL marks an idle slot, and a coalition
	/// sits in at most one slot because CanStartResearch refuses one already present.
	/// </summary>
	private TagEnum[] m_slotCoalition = new TagEnum[] { TagEnum.NULL, TagEnum.NULL };

	/// <summary>
	/// Game time (Main.getTime) at which each slot's research began; SpeedUp moves it earlier
	/// rather than shortening the research.
	/// </summary>
	private double[] m_slotStart = new double[2];

	private bool m_secondSlotUnlocked;

	public ArmoryHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public ArmoryHelperConfig Config()
	{
		return ec.c.armoryHelperConfig;
	}

	public void Reset()
	{
		m_slotCoalition[0] = m_slotCoalition[1] = TagEnum.NULL;
		m_slotStart[0] = m_slotStart[1] = 0;
		m_secondSlotUnlocked = false;
	}

	private static int Slot(bool firstSlot)
	{
		return firstSlot ? 0 : 1;
	}

	private static CoalitionHelperConfig CoalitionConfig(TagEnum coalition)
	{
		return EntityConfig.Get(coalition).coalitionHelperConfig;
	}

	/// <summary>
	/// The level the research in the slot leads to.
	/// </summary>
	private int NextLevel(TagEnum coalition)
	{
		// Read from the player's current coalition level on each call, so a running research's
		// cost and duration follow that level; a coalition at level 2 is researching toward level
		// 3.
		return ec.pm.GetCoalitionLevel(coalition) + 1;
	}

	public bool IsArmoryResearching(bool firstSlot)
	{
		return m_slotCoalition[Slot(firstSlot)] != TagEnum.NULL;
	}

	public bool HasSecondArmorySlotUnlocked()
	{
		return m_secondSlotUnlocked;
	}

	public void UnlockSecondArmorySlot()
	{
		m_secondSlotUnlocked = true;
		Main.GetInstance().UpdateEntity(ec);
	}

	public TagEnum GetItemBeingResearched(bool firstSlot)
	{
		return m_slotCoalition[Slot(firstSlot)];
	}

	public double GetResearchTime(bool firstSlot)
	{
		TagEnum coalition = m_slotCoalition[Slot(firstSlot)];
		return coalition == TagEnum.NULL ? 0 : CoalitionConfig(coalition).GetResearchTime(NextLevel(coalition));
	}

	public double GetArmoryResearchTimeLeft(bool firstSlot)
	{
		if (!IsArmoryResearching(firstSlot))
		{
			return 0;
		}
		// Elapsed time is now minus start: a 3600 s research started at 1000 has 1800 left at
		// 2800, and the clamp holds it at 0 once overdue, which IsSlotDone treats as finished.
		return Math.Max(0.0, GetResearchTime(firstSlot) - (Main.getTime() - m_slotStart[Slot(firstSlot)]));
	}

	public bool CanStartResearch(TagEnum coalition)
	{
		// The coalition must be listed in this armory's config and must not already be running in
		// either slot.
		if (!Config().coalitionTypes.Contains(coalition) || m_slotCoalition[0] == coalition || m_slotCoalition[1] == coalition)
		{
			return false;
		}
		// A slot is free when the first is idle, or when the second is unlocked and idle.
		if (IsArmoryResearching(true) && (!m_secondSlotUnlocked || IsArmoryResearching(false)))
		{
			return false;
		}
		CoalitionHelperConfig config = CoalitionConfig(coalition);
		int level = NextLevel(coalition);
		// Levels run from 1 to levelCosts.Length, so a coalition already at the top level cannot
		// be researched again; the player must also hold at least the level's cost in its
		// resource.
		return level <= config.levelCosts.Length && ec.pm.GetTotalStat(config.GetResearchResourceKey(level)) >= config.GetResearchResourceAmount(level);
	}

	public void StartResearch(TagEnum coalition)
	{
		if (!CanStartResearch(coalition))
		{
			return;
		}
		// The second slot is used only when the first is busy, and CanStartResearch has already
		// checked that it is unlocked in that case.
		int slot = IsArmoryResearching(true) ? 1 : 0;
		CoalitionHelperConfig config = CoalitionConfig(coalition);
		int level = NextLevel(coalition);
		TagEnum key = config.GetResearchResourceKey(level);
		int amount = config.GetResearchResourceAmount(level);
		// Logged before SimSubtract, so the totals reported are the ones before paying.
		Analytics.Platform.SpendEvent("start", "armory", string.Empty, key, amount, Tag.GetStringFromTag(coalition), level, 1, ec.pm.GetTotalStat(key), ec.pm.GetTotalMaxStat(key));
		ec.pm.SimSubtract(key, amount);
		m_slotCoalition[slot] = coalition;
		m_slotStart[slot] = Main.getTime();
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void SpeedUp(bool firstSlot, double seconds)
	{
		// Moving the start back cuts time left by the same amount; a value larger than what
		// remains just clamps time left to 0.
		m_slotStart[Slot(firstSlot)] -= seconds;
	}

	public void CancelResearch(bool firstSlot)
	{
		int slot = Slot(firstSlot);
		TagEnum coalition = m_slotCoalition[slot];
		if (coalition == TagEnum.NULL)
		{
			return;
		}
		CoalitionHelperConfig config = CoalitionConfig(coalition);
		int level = NextLevel(coalition);
		int amount = config.GetResearchResourceAmount(level);
		// Elapsed time decides the refund, and integer halving rounds down: a cost of 75 refunds
		// 37 once the buffer has passed.
		int refund = GetResearchTime(firstSlot) - GetArmoryResearchTimeLeft(firstSlot) > GlobalVars.FREE_CANCEL_BUFFER ? amount / 2 : amount;
		ec.pm.SimAdd(config.GetResearchResourceKey(level), refund);
		m_slotCoalition[slot] = TagEnum.NULL;
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	private bool IsSlotDone(int slot)
	{
		// slot == 0 turns the index back into the firstSlot flag that the public methods take.
		return m_slotCoalition[slot] != TagEnum.NULL && GetArmoryResearchTimeLeft(slot == 0) <= 0;
	}

	public bool CanHarvest()
	{
		return IsSlotDone(0) || IsSlotDone(1);
	}

	public bool ShouldHarvestOnTap()
	{
		return CanHarvest();
	}

	/// <summary>
	/// Claims every finished research, naming each raised coalition in a message.
	/// </summary>
	public void ShowResearchComplete()
	{
		for (int slot = 0; slot < 2; slot++)
		{
			if (IsSlotDone(slot))
			{
				TagEnum coalition = m_slotCoalition[slot];
				// Runs before FinishResearch, because NextLevel still gives the level being
				// reached here; after the upgrade it would report one level higher.
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_coalition"), EntityConfig.Get(coalition).GetDisplayName(), NextLevel(coalition)));
			}
		}
		FinishResearch();
	}

	public void FinishResearch()
	{
		bool finished = false;
		for (int slot = 0; slot < 2; slot++)
		{
			if (!IsSlotDone(slot))
			{
				continue;
			}
			TagEnum coalition = m_slotCoalition[slot];
			// The slot is cleared before the upgrade, and the upgrade raises the level that
			// NextLevel reads.
			m_slotCoalition[slot] = TagEnum.NULL;
			ec.pm.UpgradeCoalitionLevel(coalition);
			finished = true;
		}
		// With no finished slot nothing changed, so nothing is refreshed or saved.
		if (finished)
		{
			Main.GetInstance().UpdateEntity(ec);
			Main.GetInstance().SavePlayerState();
		}
	}

	public void OnRemovedFromSimulation()
	{
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		for (int slot = 0; slot < 2; slot++)
		{
			// Keys are slot0, start0, slot1, start1 and secondSlot; start times use the invariant
			// culture so they parse back identically on any locale.
			data["slot" + slot] = Tag.GetStringFromTag(m_slotCoalition[slot]);
			data["start" + slot] = m_slotStart[slot].ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
		data["secondSlot"] = m_secondSlotUnlocked.ToString();
		return data;
	}

	public void LoadObject(object obj)
	{
		// Every key that GetSaveObject writes must be present, since the dictionary indexer throws
		// on a missing one; secondSlot holds bool.ToString's True or False, which bool.Parse reads
		// back.
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		for (int slot = 0; slot < 2; slot++)
		{
			m_slotCoalition[slot] = Tag.GetTagFromString(Convert.ToString(data["slot" + slot]));
			m_slotStart[slot] = double.Parse(Convert.ToString(data["start" + slot], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
		}
		m_secondSlotUnlocked = bool.Parse(Convert.ToString(data["secondSlot"]));
	}
}
