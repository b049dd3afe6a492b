/*
 * Holds the client's copy of player state that the server owns and gives the rest of the game one
 * place to read and change it. LoadData replaces a section only when the server's reply carries
 * that key, so a partial reply leaves the other sections as they were. Expeditions, the museum and
 * coalitions live in helper objects that receive the calls forwarded here. Currency, university
 * research, login bonuses, sales and stronghold spells sit in this class's own dictionaries.
 * University changes update local state first and then send a request, with
 * MasteryData.requestInFlight set until OnMasteryRequestDone runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core.Enums;

/// <summary>
/// The player's data that the server owns: the museum currencies, expeditions, the museum and its
/// artifacts, coalitions, university (mastery) research, daily login bonuses, sale limits and the
/// stronghold's troop spells. Changes are made here at once and sent through the server calls;
/// LoadData takes the server's copy (the reply of GetServerModelData).
/// </summary>
public class ServerModel
{
	/// <summary>
	/// The player model that mastery bonuses are added to and whose player id goes with every
	/// university request. The constructor does not set it, so it has to be assigned before any
	/// research, bonus or troop-tactic method runs, because those methods dereference it.
	/// </summary>
	public PlayerModel pm;

	/// <summary>
	/// Each helper is built once in the constructor with this model as its owner. Every later
	/// LoadData reuses the same instance, so references held elsewhere stay valid.
	/// </summary>
	private ExpeditionData m_expeditions;
	private MuseumData m_museum;
	private CoalitionData m_coalitions;

	/// <summary>
	/// Currency amounts by tag. A tag missing from the map reads as 0 through GetCurrency.
	/// </summary>
	private Dictionary<TagEnum, int> m_currency = new Dictionary<TagEnum, int>();
	/// <summary>
	/// Running total of what SimAdd has added since the server last sent currency. LoadData clears
	/// it together with m_currency.
	/// </summary>
	private Dictionary<TagEnum, int> m_currencyPending = new Dictionary<TagEnum, int>();

	// University: researched level per skill, and the skills being researched with their start.
	private Dictionary<int, int> m_masteryLevels = new Dictionary<int, int>();
	/// <summary>
	/// Start times in seconds, because LoadMasteryData divides the server's milliseconds by 1000. A
	/// skill counts as being researched exactly while it has a key here.
	/// </summary>
	private Dictionary<int, double> m_researchStartTimes = new Dictionary<int, double>();
	/// <summary>
	/// Skill ids whose ApplyUniversitySpeedUp reply has not arrived yet. FinishMasteryResearch also
	/// drops an id from this set.
	/// </summary>
	private HashSet<int> m_masterySpeedUpsInFlight = new HashSet<int>();
	/// <summary>
	/// How much mastery bonus has been added to each target stat through pm.AddNonPersistent.
	/// LoadNonPersistentMasteryBonuses subtracts exactly these amounts before it adds the new
	/// totals, so bonuses never pile up.
	/// </summary>
	private Dictionary<TagEnum, int> m_masteryBonusesApplied = new Dictionary<TagEnum, int>();

	/// <summary>
	/// Bonuses keyed by their id, filled from the server list in LoadData.
	/// </summary>
	private Dictionary<string, DailyLoginBonusData> m_dailyLoginBonuses = new Dictionary<string, DailyLoginBonusData>();
	/// <summary>
	/// Ids marked finished, in the order they were first added and without duplicates. An id stays
	/// here until ClearDailyLoginBonus removes it.
	/// </summary>
	private List<string> m_finishedDailyLoginBonuses = new List<string>();

	/// <summary>
	/// Remaining purchases per sale hash. A hash that is absent means the sale has no limit.
	/// </summary>
	private Dictionary<string, int> m_saleRemaining = new Dictionary<string, int>();
	/// <summary>
	/// How many of each troop tactic are on the tray. ProcessTroopTacticsRequest keeps every count
	/// at 0 or above.
	/// </summary>
	private Dictionary<TagEnum, int> m_troopTacticsDeployCount = new Dictionary<TagEnum, int>();
	private Dictionary<TagEnum, int> m_strongholdTroopSpells = new Dictionary<TagEnum, int>();

	public ServerModel()
	{
		m_expeditions = new ExpeditionData(this);
		m_museum = new MuseumData(this);
		m_coalitions = new CoalitionData(this);
	}

	/// <summary>
	/// Takes the server's copy: "currency" (tag to amount), "expeditionSlots", "museum",
	/// "coalition", "university" ("levels": skill id to level, "research": skill id to start
	/// milliseconds), "dailyLoginBonuses" (a list), "sales" (hash to remaining count) and the
	/// traveling merchant ("travelingMerchant").
	/// </summary>
	public void LoadData(Dictionary<string, object> data)
	{
		object value;
		// Currency is replaced as a whole. Both maps are cleared first, so a tag the server leaves
		// out reads as 0 and any pending amount is dropped. Keys are turned into TagEnum values,
		// and Convert.ToInt32 accepts a number of any numeric type.
		if (data.TryGetValue("currency", out value) && value is Dictionary<string, object>)
		{
			m_currency.Clear();
			m_currencyPending.Clear();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
			{
				m_currency[Tag.GetTagFromString(pair.Key)] = Convert.ToInt32(pair.Value);
			}
		}
		// The expedition helper reads the whole reply, not a sub-object. The key only decides
		// whether the helper is called at all.
		if (data.ContainsKey("expeditionSlots"))
		{
			m_expeditions.LoadData(data);
		}
		// The museum loads only when its object carries "invCap". A museum object without that key
		// leaves the current museum state untouched.
		if (data.TryGetValue("museum", out value) && value is Dictionary<string, object> && ((Dictionary<string, object>)value).ContainsKey("invCap"))
		{
			m_museum.LoadData((Dictionary<string, object>)value);
		}
		if (data.TryGetValue("coalition", out value) && value is Dictionary<string, object>)
		{
			m_coalitions.LoadData((Dictionary<string, object>)value);
		}
		if (data.TryGetValue("university", out value) && value is Dictionary<string, object>)
		{
			LoadMasteryData((Dictionary<string, object>)value);
		}
		// Entries are keyed by bonus id, so a repeated id keeps the last one, and list entries
		// that are not objects are skipped. The finished list is left as it was.
		if (data.TryGetValue("dailyLoginBonuses", out value) && value is System.Collections.IList)
		{
			m_dailyLoginBonuses.Clear();
			foreach (object entry in (System.Collections.IList)value)
			{
				Dictionary<string, object> dict = entry as Dictionary<string, object>;
				if (dict != null)
				{
					DailyLoginBonusData bonus = DailyLoginBonusData.LoadData(dict);
					m_dailyLoginBonuses[bonus.id] = bonus;
				}
			}
		}
		// Sale counts are replaced as a whole. A hash missing from the new map then reads as -1,
		// meaning no limit, in GetSaleRemainingAmount.
		if (data.TryGetValue("sales", out value) && value is Dictionary<string, object>)
		{
			m_saleRemaining.Clear();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
			{
				m_saleRemaining[pair.Key] = Convert.ToInt32(pair.Value);
			}
		}
		if (data.TryGetValue("travelingMerchant", out value) && value is Dictionary<string, object>)
		{
			// The merchant visiting now: its stock, and the hash that tells one visit from the next.
			Dictionary<string, object> merchant = (Dictionary<string, object>)value;
			Main.gameConfig.travelingMerchantConfig = TravelingMerchantConfig.GetFromServer(merchant);
			GlobalVars.TravelingMerchantHash = Convert.ToString(merchant["hash"]);
			// The flag is only ever set to true here. A reply without "travelingMerchant" leaves
			// the previous merchant state unchanged.
			GlobalVars.TravelingMerchantIsActive = true;
		}
	}

	#region Currency

	public int GetCurrency(TagEnum currency)
	{
		int amount;
		// For an unknown tag, TryGetValue leaves amount at its default of 0.
		m_currency.TryGetValue(currency, out amount);
		return amount;
	}

	/// <summary>
	/// The part of the currency added here that the server has not confirmed yet.
	/// </summary>
	public int GetCurrencyPending(TagEnum currency)
	{
		int amount;
		m_currencyPending.TryGetValue(currency, out amount);
		return amount;
	}

	/// <summary>
	/// Adds the amount locally before the server confirms it. The amount goes into both the shown
	/// total and the pending total. For example, with 100 held, SimAdd(25) shows 125 with 25
	/// pending, until the next currency load resets pending to 0.
	/// </summary>
	public void SimAdd(TagEnum currency, int amount)
	{
		m_currency[currency] = GetCurrency(currency) + amount;
		m_currencyPending[currency] = GetCurrencyPending(currency) + amount;
	}

	/// <summary>
	/// The result is clamped at 0, so holding 10 and subtracting 15 leaves 0, not -5. The pending
	/// total is not changed.
	/// </summary>
	public void SimSub(TagEnum currency, int amount)
	{
		m_currency[currency] = Math.Max(0, GetCurrency(currency) - amount);
	}

	#endregion

	#region Expeditions

	/// <summary>
	/// The expedition methods below forward to the ExpeditionData helper, which keeps the slots,
	/// timers and in-flight flags.
	/// </summary>
	public void UpdateExpeditions(int portLevel, bool instantUpgrade, bool shouldGetUpdatedData)
	{
		m_expeditions.UpdateExpeditions(portLevel, instantUpgrade, shouldGetUpdatedData);
	}

	public void LoadExpeditionData(Dictionary<string, object> data)
	{
		m_expeditions.LoadData(data);
	}

	public void StartExpedition(int idx, int portLevel)
	{
		m_expeditions.StartExpedition(idx, portLevel);
	}

	public void FinishExpedition(int idx, int portLevel)
	{
		m_expeditions.FinishExpedition(idx, portLevel);
	}

	public void ClaimExpedition(int idx, int portLevel, bool instantFinish)
	{
		m_expeditions.ClaimExpedition(idx, portLevel, instantFinish);
	}

	public void CycleExpedition(int idx, int portLevel)
	{
		m_expeditions.CycleExpedition(idx, portLevel);
	}

	public void ActivateUnavailableExpedition(int idx)
	{
		m_expeditions.ActivateUnavailableExpedition(idx);
	}

	public List<ExpeditionInfo> GetCurrentExpeditions()
	{
		return m_expeditions.GetCurrentExpeditions();
	}

	public ExpeditionInfo GetExpeditionInfo(int idx)
	{
		return m_expeditions.GetExpeditionInfo(idx);
	}

	/// <summary>
	/// Does a linear search of the current list. The returned index is the slot position that the
	/// idx-based calls take. It returns -1 when no current expedition has that id, and with
	/// duplicate ids the first slot wins.
	/// </summary>
	public int GetExpeditionIdxById(int id)
	{
		List<ExpeditionInfo> expeditions = m_expeditions.GetCurrentExpeditions();
		for (int i = 0; i < expeditions.Count; i++)
		{
			if (expeditions[i].id == id)
			{
				return i;
			}
		}
		return -1;
	}

	public double GetExpeditionRemainingTime(int idx)
	{
		return m_expeditions.GetExpeditionRemainingTime(idx);
	}

	public double GetExpeditionRemainingTime(ExpeditionInfo exp)
	{
		return m_expeditions.GetExpeditionRemainingTime(exp);
	}

	public double GetExpeditionTimeUntilAutoRefresh(int idx)
	{
		return m_expeditions.GetExpeditionTimeUntilAutoRefresh(idx);
	}

	public double GetUnavailableExpeditionTime()
	{
		return m_expeditions.GetUnavailableExpeditionTime();
	}

	public bool ShouldShowExpeditionRefresh()
	{
		return m_expeditions.ShouldShowRefresh();
	}

	public bool GetExpeditionRequestInFlight(int idx)
	{
		return m_expeditions.GetRequestInFlight(idx);
	}

	public bool IsSpeedUpInFlightExpedition(int idx)
	{
		return m_expeditions.GetSpeedUpInFlight(idx);
	}

	public void AddGeneralToExpedition(int idx, TagEnum general)
	{
		m_expeditions.AddGeneralToExpedition(idx, general);
	}

	public void RemoveGeneralFromExpedition(int idx)
	{
		m_expeditions.RemoveGeneralFromExpedition(idx);
	}

	public void SwapGeneralExpeditionSlot(int fromIndex, int toIndex, TagEnum general)
	{
		m_expeditions.SwapGeneralExpeditionSlot(fromIndex, toIndex, general);
	}

	public List<TagEnum> GetAssignedGenerals()
	{
		return m_expeditions.GetAssignedGenerals();
	}

	public int GetExpeditionWithGeneral(TagEnum general)
	{
		return m_expeditions.GetExpeditionWithGeneral(general);
	}

	public void RemoveInvalidExpeditions(EntityController dock)
	{
		m_expeditions.RemoveInvalidExpeditions(dock);
	}

	public void ResetGeneralAssignments(EntityController dock, bool onLevelUp)
	{
		// The helper takes onLevelUp before the dock, which is the reverse of this method's order.
		m_expeditions.ResetGeneralAssignments(onLevelUp, dock);
	}

	#endregion

	#region Museum and artifacts

	/// <summary>
	/// The museum and artifact methods below forward to the MuseumData helper.
	/// </summary>
	public object GetMuseumData()
	{
		return m_museum.GetSaveData();
	}

	public void PrepMuseumDataForReplay(object data)
	{
		m_museum.LoadDataForReplay(data);
	}

	public void LoadNonPersistentMuseumBonuses(bool isWorldWar)
	{
		m_museum.LoadNonPersistentBonuses(isWorldWar);
	}

	public void MuseumFixedUpdate()
	{
		m_museum.FixedUpdate();
	}

	public double GetLastMuseumHarvestedTime()
	{
		return m_museum.GetLastHarvestedTime();
	}

	public void ResetLastMuseumHarvestTime()
	{
		m_museum.ResetLastHarvestTime();
	}

	public int GetDayOfWeekOnLogin()
	{
		return m_museum.GetDayOfWeekOnLogin();
	}

	public Artifact GetDailyArtifact()
	{
		return m_museum.GetDailyArtifact();
	}

	public void AddDailyArtifactToInventory()
	{
		m_museum.AddDailyArtifactToInventory();
	}

	public void OnPurchaseMuseumDailyArtifactSuccess()
	{
		m_museum.OnPurchaseDailyArtifactSuccess();
	}

	public void AddArtifactToInventory(Artifact artifact)
	{
		m_museum.AddArtifactToInventory(artifact);
	}

	public void AddArtifactToActive(Artifact artifact)
	{
		m_museum.AddArtifactToActive(artifact);
	}

	public void RemoveArtifactFromActive(Artifact artifact)
	{
		m_museum.RemoveArtifactFromActive(artifact);
	}

	/// <summary>
	/// Takes every war-wing artifact off display (the server has already unequipped the wing).
	/// </summary>
	public void RemoveAllWorldWarArtifactsFromActive()
	{
		// Asks for every category and region of the war wing, so each active war-wing artifact is
		// removed one by one.
		foreach (Artifact artifact in m_museum.GetActiveArtifacts(MuseumWing.WAR, ArtifactCategory.ALL, ArtifactRegion.ALL))
		{
			m_museum.RemoveArtifactFromActive(artifact);
		}
	}

	public bool IsArtifactActive(Artifact artifact)
	{
		return m_museum.IsArtifactActive(artifact);
	}

	public bool IsArtifactInventoryFull()
	{
		return m_museum.IsArtifactInventoryFull();
	}

	public int GetArtifactCount()
	{
		return m_museum.GetArtifactCount();
	}

	public int GetArtifactInventoryCap()
	{
		return m_museum.GetArtifactInventoryCap();
	}

	public void IncreaseArtifactCap(Action onComplete)
	{
		m_museum.IncreaseArtifactCap(onComplete);
	}

	public void ClaimCurrencyChest(Action<List<LootItem>> onComplete)
	{
		m_museum.ClaimCurrencyChest(onComplete);
	}

	public List<Artifact> GetArtifactInventory(ArtifactCategory category, ArtifactRegion region, MuseumWing museumWing)
	{
		return m_museum.GetArtifactInventory(category, region, museumWing);
	}

	public List<Artifact> GetActiveArtifacts(MuseumWing museumWing, ArtifactCategory category, ArtifactRegion region)
	{
		return m_museum.GetActiveArtifacts(museumWing, category, region);
	}

	public List<Artifact> GetAssignableArtifacts(ArtifactCategory category, ArtifactRegion region, MuseumWing museumWing)
	{
		// The helper takes the wing first, unlike this method's own parameter order.
		return m_museum.GetAssignableArtifacts(museumWing, category, region);
	}

	public List<Artifact> GetBreakableArtifacts(ArtifactCategory category, ArtifactRegion region)
	{
		return m_museum.GetBreakableArtifacts(category, region);
	}

	public List<Artifact> GetUpgradingArtifacts()
	{
		return m_museum.GetUpgradingArtifacts();
	}

	public List<int> GetUpgradedArtifacts()
	{
		return m_museum.GetUpgradedArtifactIds();
	}

	public void AddNewlyUpgradeArtifact(int id)
	{
		m_museum.AddNewlyUpgradedArtifactId(id);
	}

	public void AssignArtifact(Artifact artifact, Artifact originalArtifact, Action<bool> onComplete, bool showGlobal = true)
	{
		m_museum.AssignArtifact(artifact, originalArtifact, onComplete, showGlobal);
	}

	public void UnassignArtifact(Artifact artifact, Action<bool> onComplete)
	{
		m_museum.UnassignArtifact(artifact, onComplete);
	}

	public void StartUpgradeArtifactQuality(Artifact artifact, Action onComplete)
	{
		m_museum.StartUpgradeArtifactQuality(artifact, onComplete);
	}

	public void CancelUpgradeArtifactQuality(Artifact artifact, Action onComplete)
	{
		m_museum.CancelUpgradeArtifactQuality(artifact, onComplete);
	}

	public void FinishArtifactUpgrade(Artifact artifact)
	{
		m_museum.FinishArtifactUpgrade(artifact);
	}

	public void LevelUpArtifactModifier(Artifact artifact, int amount, int modIdx, Action onComplete)
	{
		m_museum.LevelUpArtifactModifier(artifact, amount, modIdx, onComplete);
	}

	/// <summary>
	/// Breaks the artifacts down on the server; once it agrees they leave the inventory and pay out.
	/// </summary>
	public void BreakdownArtifact(List<Artifact> artifacts, Action onComplete)
	{
		// Passes a copy of the list, so the list the helper holds is never the caller's own.
		m_museum.BreakdownArtifact(new List<Artifact>(artifacts), onComplete);
	}

	#endregion

	#region Coalitions and the embassy

	public void LoadCoalitionData(Dictionary<string, object> data)
	{
		m_coalitions.LoadData(data);
	}

	public Dictionary<TagEnum, int> GetActiveCoalitionsAndLevels()
	{
		return m_coalitions.GetActiveCoalitionsAndLevels();
	}

	public List<TagEnum> GetActiveCoalitions()
	{
		// Returns the keys of the active coalition map as a new list that the caller may change.
		return new List<TagEnum>(m_coalitions.GetActiveCoalitionsAndLevels().Keys);
	}

	public void SyncEmbassy(EmbassyHelper embassy)
	{
		// Pushes this model's active coalitions and levels into the embassy helper.
		embassy.SyncCoalitions(GetActiveCoalitionsAndLevels());
	}

	#endregion

	#region University (mastery)

	/// <summary>
	/// Each part is replaced only when it is present, so a reply with "levels" but no "research"
	/// keeps the current research. Keys are skill ids as strings read with int.Parse. Start times
	/// arrive in milliseconds and are stored in seconds, so 1500000 becomes 1500.0. Bonuses are not
	/// recomputed here.
	/// </summary>
	private void LoadMasteryData(Dictionary<string, object> data)
	{
		object value;
		if (data.TryGetValue("levels", out value) && value is Dictionary<string, object>)
		{
			m_masteryLevels.Clear();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
			{
				m_masteryLevels[int.Parse(pair.Key)] = Convert.ToInt32(pair.Value);
			}
		}
		if (data.TryGetValue("research", out value) && value is Dictionary<string, object>)
		{
			m_researchStartTimes.Clear();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
			{
				m_researchStartTimes[int.Parse(pair.Key)] = Convert.ToDouble(pair.Value) / 1000.0;
			}
		}
	}

	/// <summary>
	/// The levels and the research in progress, as LoadMasteryData reads them (for replays).
	/// </summary>
	public object GetMasteryData()
	{
		// Builds the same shape that LoadMasteryData reads: skill ids as string keys and start
		// times multiplied back by 1000. For example, a start of 1500.0 seconds is written as
		// 1500000.0.
		Dictionary<string, object> levels = new Dictionary<string, object>();
		foreach (KeyValuePair<int, int> pair in m_masteryLevels)
		{
			levels[pair.Key.ToString()] = pair.Value;
		}
		Dictionary<string, object> research = new Dictionary<string, object>();
		foreach (KeyValuePair<int, double> pair in m_researchStartTimes)
		{
			research[pair.Key.ToString()] = pair.Value * 1000.0;
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["levels"] = levels;
		data["research"] = research;
		return data;
	}

	public void PrepMasteryDataForReplay(object data)
	{
		// Anything that is not a string-keyed dictionary is ignored, and the current mastery state
		// stays as it was.
		Dictionary<string, object> dict = data as Dictionary<string, object>;
		if (dict != null)
		{
			LoadMasteryData(dict);
		}
	}

	public int GetMasterySkillLevel(int skillId)
	{
		int level;
		// An unknown skill reads as level 0, which HasResearchedMasterySkill treats as not
		// researched.
		m_masteryLevels.TryGetValue(skillId, out level);
		return level;
	}

	public int GetMasterySkillMaxLevel(int skillId)
	{
		MasterySkillConfig config = MasterySkillConfig.Get(skillId);
		// A skill without a config gets a maximum of 0.
		return (config != null) ? config.maxLevel : 0;
	}

	public bool HasResearchedMasterySkill(int skillId)
	{
		return GetMasterySkillLevel(skillId) > 0;
	}

	public bool HasCompletedMasterySkill(int skillId)
	{
		int max = GetMasterySkillMaxLevel(skillId);
		// A skill whose maximum is 0 is never complete. Otherwise it is complete at or above the
		// maximum, so level 5 of a maximum of 5 counts.
		return max > 0 && GetMasterySkillLevel(skillId) >= max;
	}

	public List<int> GetCurrentSkillsBeingResearched()
	{
		// Returns a copy of the keys, so the caller may finish or cancel research while walking
		// the list.
		return new List<int>(m_researchStartTimes.Keys);
	}

	public int GetNumCurrentResearch()
	{
		return m_researchStartTimes.Count;
	}

	public double GetResearchStartTime(int skillId)
	{
		double start;
		m_researchStartTimes.TryGetValue(skillId, out start);
		// Returns 0 when the skill is not being researched.
		return start;
	}

	/// <summary>
	/// The skill the master is researching, or -1.
	/// </summary>
	public int GetCurrentResearchByMaster(int masterId)
	{
		// Returns the first researching skill, in dictionary order, whose config names this
		// master. Skills without a config are skipped.
		foreach (int skillId in m_researchStartTimes.Keys)
		{
			MasterySkillConfig config = MasterySkillConfig.Get(skillId);
			if (config != null && config.masterId == masterId)
			{
				return skillId;
			}
		}
		return -1;
	}

	public bool IsResearchingUniversityMaster(int masterId)
	{
		return GetCurrentResearchByMaster(masterId) != -1;
	}

	public bool IsSpeedUpInFlightMastery(MasterySkillConfig config)
	{
		// Reads config.id, so config must not be null.
		return m_masterySpeedUpsInFlight.Contains(config.id);
	}

	/// <summary>
	/// Lists each researched skill as "id_level", so skill 12 at level 3 gives "12_3". This list is
	/// sent with the university requests.
	/// </summary>
	private List<string> GetResearchedTechs()
	{
		List<string> techs = new List<string>();
		foreach (KeyValuePair<int, int> pair in m_masteryLevels)
		{
			techs.Add(pair.Key + "_" + pair.Value);
		}
		return techs;
	}

	/// <summary>
	/// Starts research of the skill's next level; instant finishes it at once (paid by the caller).
	/// </summary>
	public void StartMasterySkillResearch(int skillId, int universityId, bool instant)
	{
		// The instant path never records a start time. The server is told the skill finished at
		// the current time, and the local level rises right after the request goes out rather than
		// on the reply. SetMasteryLevel caps the level at the skill's maximum.
		if (instant)
		{
			Dictionary<int, double> skills = new Dictionary<int, double>();
			skills[skillId] = Main.getUnwarpedTime();
			// A single shared flag marks the request as outstanding; every university request here
			// sets it, and OnMasteryRequestDone clears it.
			MasteryData.requestInFlight = true;
			Main.GetInstance().GetServer().FinishUniversitySkillInstant(pm.GetPlayerID(), skills, GetResearchedTechs(), universityId, true, OnMasteryRequestDone);
			SetMasteryLevel(skillId, GetMasterySkillLevel(skillId) + 1);
			return;
		}
		// The start time is recorded locally before the request goes out. The level does not
		// change until FinishMasteryResearch runs.
		m_researchStartTimes[skillId] = Main.getUnwarpedTime();
		MasteryData.requestInFlight = true;
		Main.GetInstance().GetServer().RequestUniversitySkill(pm.GetPlayerID(), skillId, universityId, false, GetResearchedTechs(), OnMasteryRequestDone);
	}

	/// <summary>
	/// The server has answered a university request; another may go out.
	/// </summary>
	private void OnMasteryRequestDone()
	{
		MasteryData.requestInFlight = false;
	}

	public void CancelMasteryResearch(int skillId)
	{
		// Only a skill that is being researched sends a cancel, and an unknown id does nothing.
		// The skill's level is never changed here.
		if (m_researchStartTimes.Remove(skillId))
		{
			MasteryData.requestInFlight = true;
			Main.GetInstance().GetServer().CancelUniversitySkillResearchBatch(pm.GetPlayerID(), skillId, OnMasteryRequestDone);
		}
	}

	/// <summary>
	/// The research is done (its time ran out, or it was rushed or sped up): the level goes up.
	/// </summary>
	public void FinishMasteryResearch(int skillId, EntityController university, bool rushed, bool spedUp)
	{
		// Finishing a skill that is not being researched does nothing, so a second finish for the
		// same skill cannot raise its level twice.
		if (!m_researchStartTimes.Remove(skillId))
		{
			return;
		}
		// Any pending speed-up for the skill is forgotten, so IsSpeedUpInFlightMastery turns false
		// even before that reply arrives.
		m_masterySpeedUpsInFlight.Remove(skillId);
		SetMasteryLevel(skillId, GetMasterySkillLevel(skillId) + 1);
		MasteryData.requestInFlight = true;
		Main.GetInstance().GetServer().FinishUniversitySkill(pm.GetPlayerID(), skillId, OnMasteryRequestDone);
		// UpdateEntity runs after the level and the bonuses have already changed.
		Main.GetInstance().UpdateEntity(university);
	}

	public void FinishMasteryResearchAll(EntityController university)
	{
		FinishMasteryResearchFromList(university, GetCurrentSkillsBeingResearched());
	}

	public void FinishMasteryResearchFromList(EntityController university, List<int> skillIds)
	{
		// Walks a copy because FinishMasteryResearch removes each id from m_researchStartTimes.
		// Every skill finished this way sends its own server call.
		foreach (int skillId in new List<int>(skillIds))
		{
			FinishMasteryResearch(skillId, university, true, false);
		}
	}

	/// <summary>
	/// Speeds the skill's research up with archive consumables; the server gives the new end.
	/// </summary>
	public void ApplyUniversitySpeedUp(Dictionary<Consumable, int> consumables, MasterySkillConfig skill, Action onComplete)
	{
		// The skill is marked in flight and the consumables are claimed before the request is
		// sent. The reply callback then settles the claim and clears the mark.
		m_masterySpeedUpsInFlight.Add(skill.id);
		Main.GetInstance().player.ClaimConsumables(consumables);
		// A copy is kept for FinishConsumableClaim, so changes the caller later makes to its map
		// do not affect which consumables get settled.
		Dictionary<Consumable, int> claimed = new Dictionary<Consumable, int>(consumables);
		Main.GetInstance().GetServer().ApplySpeedUp(pm.GetPlayerID(), "university", skill.id.ToString(), consumables, delegate (double endTime)
		{
			Main.GetInstance().player.FinishConsumableClaim(claimed);
			m_masterySpeedUpsInFlight.Remove(skill.id);
			// Only an endTime above -1 moves the start, and only while the skill is still being
			// researched. The research time is read for the level being worked on, which is the
			// current level plus 1. For example, 3600 s of research and an endTime of 10000 give a
			// start of 6400.
			if (endTime > -1 && m_researchStartTimes.ContainsKey(skill.id))
			{
				// The research now ends at endTime: its start moves back by the time saved.
				double researchTime = skill.GetLevelResearchTimeWithBonus(pm, GetMasterySkillLevel(skill.id) + 1);
				m_researchStartTimes[skill.id] = endTime - researchTime;
			}
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	private void SetMasteryLevel(int skillId, int level)
	{
		// The level is capped at the config's maximum when the skill has a config, so raising
		// level 5 of a maximum of 5 keeps 5. Without a config there is no cap. Every level change
		// recomputes all mastery bonuses.
		MasterySkillConfig config = MasterySkillConfig.Get(skillId);
		if (config != null)
		{
			level = Math.Min(level, config.maxLevel);
		}
		m_masteryLevels[skillId] = level;
		LoadNonPersistentMasteryBonuses();
	}

	/// <summary>
	/// The researched skills' bonuses, as non-persistent stats on their targets.
	/// </summary>
	public void LoadNonPersistentMasteryBonuses()
	{
		// First removes everything added last time, then adds each skill's bonus again, so
		// repeated calls never stack. For example, two skills targeting stat X with bonuses 3 and
		// 4 add 7 to X. The map then records X as 7 for the next undo.
		foreach (KeyValuePair<TagEnum, int> pair in m_masteryBonusesApplied)
		{
			pm.SubtractNonPersistent(pair.Key, pair.Value);
		}
		m_masteryBonusesApplied.Clear();
		foreach (KeyValuePair<int, int> pair in m_masteryLevels)
		{
			MasterySkillConfig config = MasterySkillConfig.Get(pair.Key);
			// Skills at level 0 and skills without a config contribute nothing.
			if (config == null || pair.Value <= 0)
			{
				continue;
			}
			// Any fraction in the bonus is cut off by the cast to int.
			int bonus = (int)config.GetLevelBonus(pair.Value);
			pm.AddNonPersistent(config.target, bonus);
			int applied;
			m_masteryBonusesApplied.TryGetValue(config.target, out applied);
			m_masteryBonusesApplied[config.target] = applied + bonus;
		}
	}

	/// <summary>
	/// Skill bonuses that depend on library techs are worked out again after a tech changes.
	/// </summary>
	public void ApplyLibraryDependentStats()
	{
		// Reruns the full remove-and-add pass over all researched skills.
		LoadNonPersistentMasteryBonuses();
	}

	#endregion

	#region Daily login bonuses

	public bool HasDailyLoginBonus(string id = null)
	{
		// A null id asks whether any bonus exists at all.
		return id == null ? m_dailyLoginBonuses.Count > 0 : m_dailyLoginBonuses.ContainsKey(id);
	}

	public int GetNumDailyLoginBonuses()
	{
		return m_dailyLoginBonuses.Count;
	}

	public List<string> GetDailyLoginBonusIds()
	{
		return new List<string>(m_dailyLoginBonuses.Keys);
	}

	public DailyLoginBonusData GetDailyLoginBonus(string id)
	{
		DailyLoginBonusData bonus;
		// Returns null for an unknown id.
		return m_dailyLoginBonuses.TryGetValue(id, out bonus) ? bonus : null;
	}

	/// <summary>
	/// Highest priority first.
	/// </summary>
	public List<DailyLoginBonusData> GetPrioritizedListOfDailyLoginBonus()
	{
		// Sorted by priority, largest first. Equal priorities keep their dictionary order because
		// OrderByDescending is a stable sort.
		return m_dailyLoginBonuses.Values.OrderByDescending(b => b.priority).ToList();
	}

	public DailyLoginBonusData GetHighestPriorityDailyLoginBonus()
	{
		// Returns null when there are no bonuses.
		return GetPrioritizedListOfDailyLoginBonus().FirstOrDefault();
	}

	/// <summary>
	/// The soonest next claim among the bonuses.
	/// </summary>
	public DateTime GetDailyLoginBonusNextClaimTime()
	{
		// With no bonuses, the result stays DateTime.MaxValue.
		DateTime next = DateTime.MaxValue;
		foreach (DailyLoginBonusData bonus in m_dailyLoginBonuses.Values)
		{
			if (bonus.nextClaimTime < next)
			{
				next = bonus.nextClaimTime;
			}
		}
		return next;
	}

	public void AddFinishedDailyLoginBonus(string id)
	{
		// A repeated id is ignored, so the list keeps the order in which ids first finished.
		if (!m_finishedDailyLoginBonuses.Contains(id))
		{
			m_finishedDailyLoginBonuses.Add(id);
		}
	}

	/// <summary>
	/// Hands out the first finished bonus (false when none); it stays until cleared.
	/// </summary>
	public bool GetNextFinishedDailyLoginBonus(out string id)
	{
		// FirstOrDefault gives null on an empty list, which is the false case.
		id = m_finishedDailyLoginBonuses.FirstOrDefault();
		return id != null;
	}

	public void ClearDailyLoginBonus(string id)
	{
		// Removes the id from both the finished list and the bonus map. An id in neither is
		// ignored.
		m_finishedDailyLoginBonuses.Remove(id);
		m_dailyLoginBonuses.Remove(id);
	}

	#endregion

	#region Sales, troop tactics and the stronghold

	/// <summary>
	/// How many more of the sale the player may buy; -1 when the server sets no limit.
	/// </summary>
	public int GetSaleRemainingAmount(string hash)
	{
		int remaining;
		// A count of 0 means none are left.
		return m_saleRemaining.TryGetValue(hash, out remaining) ? remaining : -1;
	}

	public void PurchasedSale(string hash)
	{
		int remaining;
		// Only counts above 0 go down, so 0 stays 0 and an unlimited sale (no entry) is never
		// given an entry here.
		if (m_saleRemaining.TryGetValue(hash, out remaining) && remaining > 0)
		{
			m_saleRemaining[hash] = remaining - 1;
		}
	}

	/// <summary>
	/// Counts a troop tactic put on (add) or taken off the tray; gives the level it is sent at.
	/// </summary>
	public int ProcessTroopTacticsRequest(TagEnum spellType, bool add)
	{
		int count;
		m_troopTacticsDeployCount.TryGetValue(spellType, out count);
		// Counts never drop below 0, so removing from a count of 0 leaves 0. The returned level
		// comes from pm and is the same whether the tactic is added or removed.
		m_troopTacticsDeployCount[spellType] = Math.Max(0, count + (add ? 1 : -1));
		return pm.GetSpellLevel(spellType);
	}

	public void ResetTroopTacticsDeployCount()
	{
		m_troopTacticsDeployCount.Clear();
	}

	/// <summary>
	/// The stronghold's troop spells from the server: "spells" maps a spell tag to a count; the home's
	/// stronghold shows them.
	/// </summary>
	public void LoadStrongholdTroopSpells(Dictionary<string, object> data)
	{
		object value;
		// A reply without a "spells" object changes nothing, including the stronghold.
		if (!data.TryGetValue("spells", out value) || !(value is Dictionary<string, object>))
		{
			return;
		}
		// The spell counts are replaced as a whole, so a tag the server leaves out disappears.
		m_strongholdTroopSpells.Clear();
		foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
		{
			m_strongholdTroopSpells[Tag.GetTagFromString(pair.Key)] = Convert.ToInt32(pair.Value);
		}
		// The player receives this model's own dictionary object, not a new one.
		Main.GetInstance().player.SetTroopSpellInventory(m_strongholdTroopSpells);
		EntityController stronghold = Main.GetInstance().tagQuery.GetOne(TagEnum.stronghold);
		// The stronghold building refreshes only when one exists and the game is at the peaceful
		// home. In other cases only the player's inventory changes.
		if (stronghold != null && Main.GetInstance().IsAtPeacefulHome())
		{
			stronghold.UpdateTroopSpellsInStronghold();
		}
	}

	#endregion
}
