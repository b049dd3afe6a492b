/*
 * Time left is worked out on demand from a slot's start time and its tech's time, so nothing
 * ticks, and SpeedUp only moves the start back. OnAddedToSimulation and OnRemovedFromSimulation
 * add and remove the bonuses of every learned tech. The m_bonusesApplied flag guards both, so
 * repeating either call does nothing, and LearnTech adds a new tech's bonuses only while they are
 * applied. Starting, cancelling, claiming, instant research and buying the slot each update the
 * entity and save the player state.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The library researches techs, in one slot or, once bought, two. A research takes its tech's
/// time and cost; when the time is up the slot waits for the player to claim it, and a claimed
/// tech adds its non-persistent deltas to the player while the library stands. Cancelling gives
/// the whole cost back within the first FREE_CANCEL_BUFFER seconds and half after.
/// </summary>
public class LibraryHelper
{
	private EntityController ec;

	private List<string> m_researchedTechs = new List<string>();

	/// <summary>
	/// Index 0 is the first slot and 1 the second. Null marks an empty slot; GetSaveObject writes
	/// it as an empty string and LoadObject turns that back into null.
	/// </summary>
	private string[] m_slotTech = new string[2];

	/// <summary>
	/// This holds the Main.getTime() value when the slot's research started. It is only read while
	/// the slot holds a tech.
	/// </summary>
	private double[] m_slotStart = new double[2];

	private bool m_secondSlotUnlocked;

	/// <summary>
	/// This is true while the bonuses of m_researchedTechs are counted in the player's
	/// non-persistent stats.
	/// </summary>
	private bool m_bonusesApplied;

	public LibraryHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public LibraryHelperConfig Config()
	{
		return ec.c.libraryHelperConfig;
	}

	public void Reset()
	{
		m_researchedTechs.Clear();
		m_slotTech[0] = m_slotTech[1] = null;
		m_slotStart[0] = m_slotStart[1] = 0;
		m_secondSlotUnlocked = false;
		m_bonusesApplied = false;
	}

	private static int Slot(bool firstSlot)
	{
		return firstSlot ? 0 : 1;
	}

	public bool HasResearchedTech(string tech)
	{
		return m_researchedTechs.Contains(tech);
	}

	public List<string> GetResearchedTechs()
	{
		return m_researchedTechs;
	}

	public bool IsLibraryResearching(bool firstSlot)
	{
		return m_slotTech[Slot(firstSlot)] != null;
	}

	public bool IsResearching()
	{
		return IsLibraryResearching(true) || IsLibraryResearching(false);
	}

	public bool HasSecondLibrarySlotUnlocked()
	{
		return m_secondSlotUnlocked;
	}

	public bool HasOpenResearchSlot()
	{
		// Slot 1 counts only once it has been bought. If slot 1 is running and slot 0 is empty,
		// slot 0 is still open.
		return !IsLibraryResearching(true) || (m_secondSlotUnlocked && !IsLibraryResearching(false));
	}

	public string GetTechIdBeingResearched(bool firstSlot)
	{
		return m_slotTech[Slot(firstSlot)];
	}

	public double GetResearchTime(bool firstSlot)
	{
		string tech = m_slotTech[Slot(firstSlot)];
		return tech != null ? TechConfig.Get(tech).GetTime() : 0;
	}

	public double GetLibraryResearchTimeLeft(bool firstSlot)
	{
		if (!IsLibraryResearching(firstSlot))
		{
			return 0;
		}
		// Example: a 600 s tech started at 1000 has 600 - (1300 - 1000) = 300 s left at time 1300,
		// and 0 from 1600 on; Math.Max keeps it from going negative.
		return Math.Max(0.0, GetResearchTime(firstSlot) - (Main.getTime() - m_slotStart[Slot(firstSlot)]));
	}

	public bool CanStartLibraryResearch(string tech)
	{
		TechConfig config = TechConfig.TryGet(tech);
		// A tech cannot run in both slots at once, and a learned tech cannot be researched again.
		if (config == null || HasResearchedTech(tech) || !HasOpenResearchSlot() || m_slotTech[0] == tech || m_slotTech[1] == tech)
		{
			return false;
		}
		KeyValuePair<TagEnum, int> cost = config.GetCostWithBonus();
		return ec.pm.GetTotalStat(cost.Key) >= cost.Value;
	}

	/// <summary>
	/// Pays the tech's cost and starts it in the first free slot.
	/// </summary>
	public void StartLibraryResearch(string tech)
	{
		if (!CanStartLibraryResearch(tech))
		{
			return;
		}
		// Slot 1 is taken only when slot 0 is busy. In that case CanStartLibraryResearch has
		// already found slot 1 unlocked and free.
		int slot = !IsLibraryResearching(true) ? 0 : 1;
		KeyValuePair<TagEnum, int> cost = TechConfig.Get(tech).GetCostWithBonus();
		// The spend event is sent before the subtraction, so it records the balance before the
		// cost is taken.
		Analytics.Platform.SpendEvent("start", "library", string.Empty, cost.Key, cost.Value, tech, ec.GetLevel(), 1, ec.pm.GetTotalStat(cost.Key), ec.pm.GetTotalMaxStat(cost.Key));
		ec.pm.SimSubtract(cost.Key, cost.Value);
		m_slotTech[slot] = tech;
		m_slotStart[slot] = Main.getTime();
		Main.GetInstance().citizenManager.StartCitizenJob(ec);
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void SpeedUp(bool firstSlot, double seconds)
	{
		// The start moves back by the given seconds, so the time left shrinks by the same amount.
		// A speed-up past the end simply leaves the slot done.
		m_slotStart[Slot(firstSlot)] -= seconds;
	}

	public void CancelResearch(bool firstSlot)
	{
		int slot = Slot(firstSlot);
		string tech = m_slotTech[slot];
		if (tech == null)
		{
			return;
		}
		KeyValuePair<TagEnum, int> cost = TechConfig.Get(tech).GetCostWithBonus();
		// Elapsed time is the research time less the time left. At or under the buffer the full
		// cost comes back; above it half does, rounded down by integer division, so a cost of 101
		// refunds 50.
		int refund = GetResearchTime(firstSlot) - GetLibraryResearchTimeLeft(firstSlot) > GlobalVars.FREE_CANCEL_BUFFER ? cost.Value / 2 : cost.Value;
		ec.pm.SimAdd(cost.Key, refund);
		m_slotTech[slot] = null;
		// The citizen job stops only when neither slot is busy any more.
		if (!IsResearching())
		{
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
		}
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	private bool IsSlotDone(int slot)
	{
		// slot == 0 turns the index back into the bool the public methods take.
		return m_slotTech[slot] != null && GetLibraryResearchTimeLeft(slot == 0) <= 0;
	}

	public bool CanHarvest()
	{
		return IsSlotDone(0) || IsSlotDone(1);
	}

	public bool ShouldHarvestOnTap()
	{
		return CanHarvest();
	}

	private void LearnTech(string tech)
	{
		m_researchedTechs.Add(tech);
		TechConfig config = TechConfig.Get(tech);
		// XP is given for every learned tech, whether it came from a slot or from InstantResearch.
		ec.pm.SimAdd(TagEnum.XP, config.GetXP());
		// While bonuses are not applied, this tech's deltas are left for OnAddedToSimulation to
		// add with the rest, so they are not counted twice.
		if (m_bonusesApplied)
		{
			foreach (DeltaConfig delta in config.nonPersistentDeltas)
			{
				ec.pm.AddNonPersistent(delta.tag, delta.GetAmount());
			}
		}
	}

	/// <summary>
	/// Learns the tech at once, without a slot; the caller has already paid for it.
	/// </summary>
	public void InstantResearch(string tech)
	{
		if (HasResearchedTech(tech))
		{
			return;
		}
		LearnTech(tech);
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	/// <summary>
	/// Claims every finished slot: the tech is learned, its xp is given, its bonuses start and the
	/// claim window shows it.
	/// </summary>
	public void FinishResearch()
	{
		bool finished = false;
		// Both slots are checked, so two finished techs are claimed in one call and the claim
		// window is set up once for each.
		for (int slot = 0; slot < 2; slot++)
		{
			if (!IsSlotDone(slot))
			{
				continue;
			}
			string tech = m_slotTech[slot];
			// The slot is cleared first, so the IsResearching check below sees the claimed slots
			// as free.
			m_slotTech[slot] = null;
			LearnTech(tech);
			finished = true;
			WinMgr.GetInstance().researchClaimWin.SetupLibraryTech(TechConfig.Get(tech), null);
			WinMgr.GetInstance().SetActiveAnimated(WinMgr.GetInstance().researchClaimWin.gameObject, true);
		}
		if (!finished)
		{
			return;
		}
		if (!IsResearching())
		{
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
		}
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public int GetSecondLibrarySlotCost()
	{
		return Config().secondSlotCost;
	}

	public TagEnum GetSecondLibrarySlotCostType()
	{
		return Config().secondSlotCostType;
	}

	public bool CanBuySecondLibrarySlot()
	{
		// The slot can only be bought once.
		return !m_secondSlotUnlocked && ec.pm.GetTotalStat(Config().secondSlotCostType) >= Config().secondSlotCost;
	}

	public void DoBuySecondLibrarySlot()
	{
		if (!CanBuySecondLibrarySlot())
		{
			return;
		}
		ec.pm.SimSubtract(Config().secondSlotCostType, Config().secondSlotCost);
		m_secondSlotUnlocked = true;
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	private void ApplyBonuses(bool add)
	{
		foreach (string tech in m_researchedTechs)
		{
			// Ids with no config are skipped here, whereas LearnTech uses Get.
			TechConfig config = TechConfig.TryGet(tech);
			if (config == null)
			{
				continue;
			}
			foreach (DeltaConfig delta in config.nonPersistentDeltas)
			{
				if (add)
				{
					ec.pm.AddNonPersistent(delta.tag, delta.GetAmount());
				}
				else
				{
					// Removal subtracts the same GetAmount values that adding used. The pair
					// cancels out only if those amounts have not changed in between.
					ec.pm.SubtractNonPersistent(delta.tag, delta.GetAmount());
				}
			}
		}
	}

	public void OnAddedToSimulation()
	{
		if (!m_bonusesApplied)
		{
			ApplyBonuses(true);
			m_bonusesApplied = true;
		}
	}

	public void OnRemovedFromSimulation()
	{
		if (m_bonusesApplied)
		{
			ApplyBonuses(false);
			m_bonusesApplied = false;
		}
		if (IsResearching())
		{
			Main.GetInstance().citizenManager.StopCitizenJob(ec);
		}
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["techs"] = m_researchedTechs.ToArray();
		data["slot0"] = m_slotTech[0] ?? string.Empty;
		data["slot1"] = m_slotTech[1] ?? string.Empty;
		// Invariant culture keeps the decimal separator the same in every locale, and LoadObject
		// parses with the same culture.
		data["start0"] = m_slotStart[0].ToString(System.Globalization.CultureInfo.InvariantCulture);
		data["start1"] = m_slotStart[1].ToString(System.Globalization.CultureInfo.InvariantCulture);
		// bool.ToString gives "True" or "False", which bool.Parse reads back.
		data["secondSlot"] = m_secondSlotUnlocked.ToString();
		return data;
	}

	public void LoadObject(object obj)
	{
		// The keys GetSaveObject writes are expected; a missing key throws. The learned techs are
		// replaced, not merged.
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		m_researchedTechs.Clear();
		foreach (object tech in data["techs"] as System.Collections.IEnumerable)
		{
			m_researchedTechs.Add(Convert.ToString(tech));
		}
		for (int slot = 0; slot < 2; slot++)
		{
			string tech = Convert.ToString(data["slot" + slot]);
			m_slotTech[slot] = string.IsNullOrEmpty(tech) ? null : tech;
			m_slotStart[slot] = double.Parse(Convert.ToString(data["start" + slot], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
		}
		m_secondSlotUnlocked = bool.Parse(Convert.ToString(data["secondSlot"]));
	}
}
