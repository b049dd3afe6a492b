/*
 * Keeps the player-side bookkeeping of ClientModel: resource totals and capacities, lifetime quest
 * stats with their reset points, a stash of leveled items, lucky-marble bags, the XP level ladder,
 * alliance attributes and base layouts. Totals combine persistent stats with live storage
 * buildings when the player is at peaceful home, and with cached home storage figures plus loot
 * otherwise. GetSaveData and LoadData are a matched pair: LoadData reads the same key names, also
 * accepts GetReplaySaveData output, and leaves any field whose key is absent untouched. Several
 * mutators call Main's SavePlayerModel themselves, so their changes persist at once rather than
 * waiting for a caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ClientModel {

	/// <summary>
	/// Deducts the crowns from the expenditure in ClientModel's summary
	/// </summary>
	/// <returns>int New [GEMS] expenditure total.</returns>
	public int DeductCrowns(TagEnum resourceType, int needAmount, int resourceCrownCost, int timeCrownCost,
		int blueprintNeedAmount, int blueprintCrownCost, Action callback = null) {
		// The server is told about each conversion before the local GEMS subtraction. Only FOOD,
		// GOLD and OIL get a resource report, so any other resourceType still pays its crowns but
		// sends nothing to the server.
		if (resourceCrownCost > 0)
		{
			string typeStr = null;
			if (resourceType == TagEnum.FOOD)
				typeStr = "FOOD";
			else if (resourceType == TagEnum.GOLD)
				typeStr = "GOLD";
			else if (resourceType == TagEnum.OIL)
				typeStr = "OIL";

			if(typeStr != null)
				Main.GetInstance().GetServer().ConvertedCrownsToResources(id, typeStr, needAmount);
		}
		// The callback goes only to the blueprint wallet call, so when blueprintNeedAmount is 0 or
		// less this method never passes it on.
		if (blueprintNeedAmount > 0)
			Main.GetInstance().GetServer().ConvertedCrownsToWallet(id,
				Tag.GetStringFromTag(TagEnum.ARTIFACT_LEVELUP1), blueprintNeedAmount, callback);

		// All three crown costs come out of GEMS in one subtraction; for example, costs of 10, 5
		// and 3 subtract 18, and the return is whatever SimSubtract reports.
		return SimSubtract(TagEnum.GEMS, resourceCrownCost + timeCrownCost + blueprintCrownCost);

	}

	//Update the look-back stat.
	public void UpdateLifetimeQuestResetPoint(TagEnum statName, int delta) {
		// A missing stat starts at 0 so the += below never reads an absent key; two calls with 5
		// and -2 leave a reset point of 3.
		if (!m_lifetimeQuestStatResetPoints.ContainsKey(statName))
			m_lifetimeQuestStatResetPoints[statName] = 0;

		m_lifetimeQuestStatResetPoints[statName] += delta;
	}

	/// <summary>
	/// Clears the lifetime stats.
	/// </summary>
	public void ClearLifetimeStats() {
		// Both the stats and their reset points are dropped, so a later ResetLifetimeQuestStat
		// restores a stat to 0.
		m_lifetimeQuestStats.Reset();
		m_lifetimeQuestStatResetPoints.Clear();
	}

	//Restore the lifetime stat to its look-back reset point.
	public void ResetLifetimeQuestStat(TagEnum statName) {
		// With no recorded reset point the stat is restored to 0, and a 0 entry is left in the map
		// as a side effect.
		if (!m_lifetimeQuestStatResetPoints.ContainsKey(statName))
			m_lifetimeQuestStatResetPoints[statName] = 0;

		SetLifetimeQuestStat(statName, m_lifetimeQuestStatResetPoints[statName]);
	}


	/// <summary>
	/// Gets the lifetime quest stat.
	/// </summary>
	/// <param name="statName">Stat name.</param>
	public int GetLifetimeQuestStat(TagEnum statName) {
		return m_lifetimeQuestStats.Get(statName);
	}

	/// <summary>
	/// Updates the lifetime quest stat by adding the delta amount
	/// </summary>
	/// <param name="statName">Stat name.</param>
	/// <param name="amount">Amount.</param>
	public void UpdateLifetimeQuestStat(TagEnum statName, int amount) {
		m_lifetimeQuestStats.Add(statName, amount);
	}

	/// <summary>
	/// Sets the lifetime quest stat.
	/// </summary>
	/// <param name="statName">Stat name.</param>
	/// <param name="amount">Amount.</param>
	public void SetLifetimeQuestStat(TagEnum statName, int amount) {
		m_lifetimeQuestStats.Set(statName, amount);
	}

	/// <summary>
	/// Adds to stash.
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="saveState">If set to <c>true</c> save the player model after adding.</param>
	public void AddToStash(string type, int level, bool saveState) {
		// m_stash maps an item type to a map from level to count; the inner map is created on
		// first use.
		if (!m_stash.ContainsKey(type))
			m_stash.Add(type, new Dictionary<int, int>());

		Dictionary<int, int> levels = m_stash[type];
		// Two adds at level 3 and one at level 1 give {3: 2, 1: 1}.
		if (!levels.ContainsKey(level)) {
			levels[level] = 1;
		} else {
			++levels[level];
		}

		if (saveState)
			Main.GetInstance().SavePlayerModel();
	}

	/// <summary>
	/// Gets the stash count.
	/// </summary>
	/// <returns>The stash count.</returns>
	/// <param name="type">Type.</param>
	public int GetStashCount(string type) {
		// Sums the counts over all levels of the type; {3: 2, 1: 1} gives 3, and an unknown type
		// gives 0.
		if (m_stash.ContainsKey(type)) {
			int sum = 0;
			Dictionary<int, int> levels = m_stash[type];
			foreach (int level in m_stash[type].Keys)
				sum += levels[level];
			return sum;
		} else
			return 0;
	}

	/// <summary>
	/// Checks if the type is stashed.
	/// </summary>
	/// <param name="type">Type.</param>
	public bool StashContains(string type) {
		// Counts can fall to 0 after RemoveFromStash while their level entry stays, so presence is
		// decided by a positive count, not by the key.
		if (m_stash.ContainsKey(type)) {
			Dictionary<int, int> levels = m_stash[type];
			foreach (int level in m_stash[type].Keys)
				if (levels[level] > 0)
					return true;
		}
		return false;
	}

	/// <summary>
	/// Gets level of the highest level avail
	/// </summary>
	/// <returns>The highest stashed level, or -1 if none.</returns>
	/// <param name="type">Type.</param>
	public int HighestLevelFromStash(string type) {
		// -1 is the "nothing stashed" value, and levels whose count is 0 are skipped, so {1: 2, 3:
		// 0, 2: 1} yields 2.
		int highestLevel = -1;
		if (m_stash.ContainsKey(type)) {
			Dictionary<int, int> levels = m_stash[type];
			foreach (int level in m_stash[type].Keys) {
				if (levels[level] > 0 && level > highestLevel)
					highestLevel = level;
			}
		}
		return highestLevel;
	}
	/// <summary>
	/// Takes one item at the highest level that still has a positive count and saves at once;
	/// returns that level, or -1 with no change and no save. With {1: 2, 2: 1} the first call
	/// returns 2 and leaves {1: 2, 2: 0}, and the next call returns 1.
	/// </summary>
	public int RemoveFromStash(string type) {
		int highestLevel = HighestLevelFromStash(type);
		if (highestLevel >= 0) {
			m_stash[type][highestLevel]--;
			Main.GetInstance().SavePlayerModel();
		}
		return highestLevel;
	}

	/// <summary>
	/// Checks for collecting LuckyMarble MarbleBag
	/// </summary>
	/// <returns><c>true</c>, if Luckymarble was collected, <c>false</c> otherwise.</returns>
	/// <param name="bagKey">Bag key.</param>
	public bool CheckForLuckyMarble(TagEnum bagKey) {
		bool isFound = false;

		// A bag is built on first use for a key. If Collectible cannot make one, the method logs a
		// warning and returns false without drawing, dispatching or saving.
		if (!m_marbleBags.ContainsKey(bagKey)) {
			MarbleBag genBag = Collectible.CreateTradeGoodDropBag(bagKey);
			if (genBag == null) {
				string bagKeyStr = Tag.GetStringFromTag(bagKey);
				DBG.Log($"Unable to find collectible bag {bagKeyStr}.", DBG.LogSeverity.WARN);
				return false;
			}
			m_marbleBags[bagKey] = genBag;
		} else {
			// An existing bag is checked against Collectible's current setup before each draw.
			Collectible.ValidateMarbleBag(bagKey, m_marbleBags[bagKey]);
		}

		// Each call that reaches this point draws once, so asking whether a lucky marble turns up
		// also changes the bag's state.
		isFound = m_marbleBags[bagKey].CheckForLuckymarble();

		// An emptied bag is refilled at once, so it is not left empty for the next draw.
		if (m_marbleBags[bagKey].IsBagEmpty()) {
			m_marbleBags[bagKey].RefillBag();
		}

		// Listeners get "dirty" and the model is saved after each draw, so the drawn state
		// survives a restart.
		pm.eventMgr.Dispatch("dirty");

		Main.GetInstance().SavePlayerModel();

		return isFound;
	}

	/// <summary>
	/// Draws through CheckForLuckyMarble, which consumes a marble and saves. Only when that draw is
	/// lucky are the lucky count and the bag size reloaded from Collectible and the bag refilled.
	/// </summary>
	public void ResetLuckyMarbleBag(TagEnum bagKey) {
		if (CheckForLuckyMarble(bagKey)) {
			m_marbleBags[bagKey].SetNumLuckyMarbles(Collectible.GetLuckyMarbles(bagKey));
			m_marbleBags[bagKey].SetBagSize(Collectible.GetTotalMarbles(bagKey));
			m_marbleBags[bagKey].RefillBag();
		}
	}

	/// <summary>
	/// Capacity for a stat is the persistent stat, plus its FTUE part when the stat is listed in
	/// GlobalVars.FtueStats, plus storage capacity. At peaceful home that capacity comes from the
	/// live storage entities found by tag; elsewhere it comes from the cached m_max*StorageAtHome
	/// figures. RUBIES capacity comes only from the single alliance_gate at home, and away from
	/// home no storage term is added for RUBIES.
	/// </summary>
	public int GetTotalMaxStat(TagEnum statName) {
		int result = 0;
		result += m_stats.Get(statName);
		if (GlobalVars.FtueStats.Contains(statName))
			result += m_ftueStats.GetFtueStat(statName);

		if (Main.GetInstance().IsAtPeacefulHome()) {
			if (statName == TagEnum.GOLD) {
				foreach (EntityController eController in Main.GetInstance().tagQuery.Get(TagEnum.gold_store)) {
					result += eController.GetMaxResource(statName);
				}
			} else if (statName == TagEnum.FOOD) {
				foreach (EntityController eController in Main.GetInstance().tagQuery.Get(TagEnum.food_store)) {
					result += eController.GetMaxResource(statName);
				}
			} else if (statName == TagEnum.OIL) {
				foreach (EntityController eController in Main.GetInstance().tagQuery.Get(TagEnum.oil_store)) {
					result += eController.GetMaxResource(statName);
				}
			} else if (statName == TagEnum.RUBIES) {
				// GetOne may find no gate, in which case RUBIES capacity is just the stat parts.
				EntityController eController = Main.GetInstance().tagQuery.GetOne(TagEnum.alliance_gate);
				if (eController != null) {
					result += eController.GetMaxResource(statName);
				}
			}
		} else {
			if (statName == TagEnum.GOLD) {
				result += m_maxGoldStorageAtHome;
			} else if (statName == TagEnum.FOOD) {
				result += m_maxFoodStorageAtHome;
			} else if (statName == TagEnum.OIL) {
				result += m_maxOilStorageAtHome;
			}
		}
		return result;
	}

	/// <summary>
	/// Maps a spell tag to its level stat by name: a tag whose string is "heal" is read as
	/// LEVEL_HEAL, and that stat's total is the allowed level.
	/// </summary>
	public int GetSpellLevelAllowed(TagEnum spellType) {
		TagEnum upgradeType = Tag.GetTagFromString("LEVEL_" + Tag.GetStringFromTag(spellType).ToUpper());
		return GetTotalStat(upgradeType);
	}

	/// <summary>
	/// Uses the same name-based lookup as GetSpellLevelAllowed, applied to a coalition tag.
	/// </summary>
	public int GetCoalitionLevelAllowed(TagEnum coalition) {
		TagEnum upgradeType = Tag.GetTagFromString("LEVEL_" + Tag.GetStringFromTag(coalition).ToUpper());
		return GetTotalStat(upgradeType);
	}

	/// <summary>
	/// Gets a total stat, including the current simulated amount from an active run.
	/// </summary>
	/// <returns>The stat amount.</returns>
	/// <param name="statName">The stat name.</param>
	public int GetTotalStat(TagEnum statName) {
		// The persistent stat and the FTUE part form the base both at home and away.
		int result = 0;
		result += m_stats.Get(statName);
		if (GlobalVars.FtueStats.Contains(statName))
			result += m_ftueStats.GetFtueStat(statName);

		// At peaceful home the live storage buildings hold the amount. Away from home, the amounts
		// cached from home plus what the current battle has looted take their place.
		if (Main.GetInstance().IsAtPeacefulHome()) {
			if (statName == TagEnum.GOLD) {
				foreach (EntityController eController in Main.GetInstance().tagQuery.Get(TagEnum.gold_store)) {
					result += eController.GetResourceAvailable(statName);
				}
			} else if (statName == TagEnum.FOOD) {
				foreach (EntityController eController in Main.GetInstance().tagQuery.Get(TagEnum.food_store)) {
					result += eController.GetResourceAvailable(statName);
				}
			} else if (statName == TagEnum.OIL) {
				foreach (EntityController eController in Main.GetInstance().tagQuery.Get(TagEnum.oil_store)) {
					result += eController.GetResourceAvailable(statName);
				}
			}
		} else {
			if (statName == TagEnum.GOLD) {
				result += m_goldInStoragesAtHome + GetGoldLooted();
			} else if (statName == TagEnum.FOOD) {
				result += m_foodInStoragesAtHome + GetFoodLooted();
			} else if (statName == TagEnum.OIL) {
				result += m_oilInStoragesAtHome + GetOilLooted();
			}

			// Away from home, the cost of the next match search recorded in
			// battleConsumptionHistory is subtracted from whichever stat
			// GlobalVars.nextMatchCostKey names.
			if (statName == GlobalVars.nextMatchCostKey) {
				result -= battleConsumptionHistory.findNextMatchCost;
			}
		}

		// A server deal for the stat is added only when the total so far is below 1, so it tops up
		// an empty stat: with a total of 0 and a deal worth 50 the result is 50, and with a total
		// of 7 it stays 7.
		if (m_serverDeals.ContainsKey(statName) && result < 1)
			result += m_serverDeals[statName].Get(ref serverStarterCoefficients);

		// GEMS also include the server-granted crowns, read with their own coefficients.
		if (statName == TagEnum.GEMS)
			result += m_serverCrowns.Get(ref serverCrownCoefficients);

		return result;
	}

	/// <summary>
	/// Gives the XP past the threshold of the current level; with a level 2 threshold of 100 and
	/// 150 XP, this returns 50.
	/// </summary>
	public int GetXPTowardsNextLevel() {
		return GetTotalStat(TagEnum.XP) - m_totalXPForLevel[GetLevel()];
	}

	public int GetXPForNextLevel() {
		int level = GetLevel();
		// At the top level there is no next threshold, so 0 is returned before level + 1 would be
		// read. With thresholds of 100 and 300 for levels 2 and 3, a level 2 player needs 200.
		if (PlayerIsMaxLevel())
			return 0;
		return m_totalXPForLevel[level + 1] - m_totalXPForLevel[level];
	}

	public bool PlayerIsMaxLevel() {
		// GetLevel's loop stops below MAX_LEVEL, so this is true once the player reaches the last
		// level that loop can return.
		return GetLevel() + 1 >= MAX_LEVEL;
	}

	public int GetLevel() {
		// This level is computed from XP on each call, while GetPlayerLevel returns the level last
		// stored by DoPlayerLevelUpRewards; UpdatePlayerLevel looks for the gap between the two.
		return GetLevel(GetTotalStat(TagEnum.XP));
	}

	public int GetPlayerLevel () {
		return m_playerLevel;
	}

	// takes in an xp number and returns the user level
	public int GetLevel(double xp) {
		// Walks the thresholds upward from level 1 and stops at the first one above xp, which
		// relies on m_totalXPForLevel rising with level. With thresholds 0, 100 and 300 at levels
		// 1 to 3, 150 XP gives 2 and 99 XP gives 1; the result is never below 1.
		int level = 1;
		for (int i = 1; i < MAX_LEVEL; ++i) {
			if (m_totalXPForLevel[i] <= xp) {
				level = i;
			} else
				break;
		}
		return level;
	}

	public void UpdatePlayerLevel() {
		// Only the model that Main currently holds as pm, and only at peaceful home, can trigger
		// rewards; any other ClientModel instance returns here.
		if (pm != Main.GetInstance().pm || !Main.GetInstance().IsAtPeacefulHome()) {
			return;
		}
		int level = GetLevel((double)GetTotalStat(TagEnum.XP));
		// Rewards are only scheduled here. Until DoPlayerLevelUpRewards stores the new level, each
		// call finds the same gap and schedules again.
		if (level > GetPlayerLevel()) {
			Main.GetInstance().SchedulePlayerLevelUpRewards();
		}
	}

	public void DoPlayerLevelUpRewards() {
		int level = GetLevel((double)GetTotalStat(TagEnum.XP));
		// The level is computed first but stored only while the simulation runs. Otherwise
		// m_playerLevel keeps its old value and the gap remains for the next UpdatePlayerLevel.
		if (!Main.GetInstance().IsSimulationRunning()) {
			DBG.Log("Trying to process player level up rewards while simulation is not running", DBG.LogSeverity.SEVERE);
			return;
		}
		m_playerLevel = level;
		Main.GetInstance().SavePlayerState();

		Analytics.Platform.UserEvent(TagEnum.event_levelup);
	}

	public int GetClanId2() {
		// The alliance id is kept as a string attribute. An empty value means -1, and text that
		// TryParse rejects leaves id at 0, which IsInAlliance then counts as membership.
		if (!string.IsNullOrEmpty(attribs.attribs[ATTRIB_ALLIANCE_ID])) {
			int id = -1;
			int.TryParse(attribs.attribs[ATTRIB_ALLIANCE_ID], out id);
			return id;
		} else {
			return -1;
		}
	}

	/// <summary>
	/// Return the user's alliance name
	/// This will work entirely off the attributes on the Client model
	/// Before calling this function, check if the user is in an alliance;
	/// If the user isn't in an alliance, the function will always return an empty string.
	/// </summary>
	public string GetAllianceName() {
		string name = string.Empty;
		// Outside an alliance, name stays empty and passes through TotallyUnEscape. Inside one,
		// the Base64 attribute written by SetAllianceNameAndCrest wins when present; otherwise the
		// plain name attribute is unescaped.
		if (IsInAlliance()) {
			if (attribs.attribs.TryGetValue(ATTRIB_ALLIANCE_NAME64, out name)) {
				return Util.Base64Decode(name);
			}
			attribs.attribs.TryGetValue(ATTRIB_ALLIANCE_NAME, out name);
		}
		return Util.TotallyUnEscape(name);
	}

	/// <summary>
	/// Return the user's alliance crest
	/// This will work entirely off the attributes on the Client model
	/// If the user isn't in an alliance, the function will always return 0.
	/// </summary>
	public int GetAllianceCrest() {
		int crest = 0;
		string data;
		// A crest that does not parse is logged with the alliance id and treated as 0.
		if (attribs.attribs.TryGetValue(ATTRIB_ALLIANCE_CREST, out data)) {
			try {
				crest = int.Parse(data);
			} catch (Exception) {
				Util.ForceSplunkLog($"[AllianceCrest] Alliance ID {GetClanId2()} failed to parse {data} as int.", true, DBG.LogSeverity.SEVERE);
			}
		}

		return crest;
	}

	/// <summary>
	/// Return the user's alliance crest sprite
	/// This will work entirely off the attributes on the Client model
	/// If the user isn't in an alliance, the function will always return alliance_crest_0
	/// </summary>
	public string GetAllianceCrestSprite() {
		// Crest 4 gives "alliance_crest_4"; unlike GetAllianceCrestIcon, this does not check
		// membership.
		return "alliance_crest_" + GetAllianceCrest();
	}

	/// <summary>
	/// Get the alliance crest icon for displaying in UICenterText
	/// </summary>
	public string GetAllianceCrestIcon() {
		string result = string.Empty;
		// Outside an alliance the icon text is empty rather than crest 0.
		if (IsInAlliance()) {
			result = $"[alliance_crest_{GetAllianceCrest()}]";
		}
		return result;
	}

	/// <summary>
	/// Gets the alliance level.
	/// </summary>
	/// <returns>The alliance level.</returns>
	public int GetAllianceLevel() {
		// Convert.ToInt32 throws on text that is not a number, so the attribute must hold digits
		// when present.
		if (attribs.attribs.ContainsKey(ATTRIB_ALLIANCE_DISPLAY_LEVEL)) {
			return Convert.ToInt32(attribs.attribs[ATTRIB_ALLIANCE_DISPLAY_LEVEL]);
		}
		return 0;
	}

	/// <summary>
	/// Gets League Icon for player
	/// </summary>
	/// <returns>The league icon.</returns>
	public string GetLeagueIcon() {
		// Both the league id and the division must be above -1; id 3 and division 2 give "[L3_2]",
		// and anything else gives "[LE_E]".
		if (GetLeague().id > -1 && GetLeague().division > -1) {
			int id = GetLeague().id;
			int div = GetLeague().division;
			return $"[L{id}_{div}]";
		} else {
			return "[LE_E]";
		}
	}

	/// <summary>
	/// The unseen counters below only count up or reset to 0, and GetSaveData does not write them.
	/// </summary>
	public void IncrementUnseenDefenseHistories() {
		m_unseenDefenseHistories += 1;
	}

	public void ClearUnseenDefenseHistories() {
		m_unseenDefenseHistories = 0;
	}

	public int GetUnseenDefenseHistories() {
		return m_unseenDefenseHistories;
	}

	public void IncrementUnseenAttackHistories() {
		m_unseenAttackHistories += 1;
	}

	public void ClearUnseenAttackHistories() {
		m_unseenAttackHistories = 0;
	}

	public int GetUnseenAttackHistories() {
		return m_unseenAttackHistories;
	}
	public void IncrementUnseenBattleNotifs() {
		m_unseenBattleNotifs += 1;
	}

	public void ClearUnseenBattleNotifs() {
		m_unseenBattleNotifs = 0;
	}

	public int GetUnseenBattleNotifs() {
		return m_unseenBattleNotifs;
	}

	/// <summary>
	/// Sets the alliance name and crest to the attributes on the PM side.
	/// You must also complete the transaction on the server side if you wish to permanently change this.
	/// Until that occurs, the alliance name and crest will always revert to the crest set on the server side.
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="crest">Crest.</param>
	public void SetAllianceNameAndCrest(string name, int crest) {
		attribs.attribs[ATTRIB_ALLIANCE_NAME64] = Util.Base64Encode(name);
		attribs.attribs[ATTRIB_ALLIANCE_CREST] = crest.ToString();
	}

	/// <summary>
	/// Sets the alliance id to the attributes on the PM side.
	/// </summary>
	/// <param name="clanId">Alliance ID.</param>
	public void SetClanId2(int clanId) {
		attribs.attribs[ATTRIB_ALLIANCE_ID] = clanId.ToString();
		if (Main.GetInstance().IsAtPeacefulHome()) {
			Main.GetInstance().SavePlayerModel();
		}
	}

	/// <summary>
	/// Return whether this player has an alliance id
	/// </summary>
	public bool IsInAlliance() {
		return !(GetClanId2() == -1);
	}

	public AllianceRank GetAllianceRank() {
		return m_allianceRank;
	}

	public bool AllianceRankAtLeast(AllianceRank rank) {
		// Compares the enum's underlying values, so a rank counts as at least another when its
		// declared number is equal or larger.
		return (int)m_allianceRank >= (int)rank;
	}

	public void SetAllianceRank(AllianceRank rank) {
		m_allianceRank = rank;
	}

	public bool GetWorldWarPreference() {
		return m_warPreference;
	}

	public void SetWorldWarPreference(bool status) {
		m_warPreference = status;
	}

	public void JoinAlliance(int allianceId, string message, Action<bool> OnComplete) {
		// The success flag of the server call is passed straight to OnComplete.
		Main.GetInstance().GetServer().AddAllianceMember(allianceId, message, (success) => {
			if (success) {
				OnComplete(true);
			} else {
				OnComplete(false);
			}
		});
	}


	public void LeaveAlliance(Action OnComplete) {
		// The id is captured before SetClanId2(-1) below, because after that GetClanId2 returns -1
		// and both the server call and the analytics fallback need the old id.
		int clanId = GetClanId2();
		int playerId = GetPlayerID().id;

		PlayerID chatPlayer = new PlayerID();
		chatPlayer.id = playerId;
		chatPlayer.name = string.Empty;

		// Analytics prefers the loaded Alliance object's id and falls back to the attribute id.
		if (Alliance != null) {
			Analytics.GetEvent<AllianceUserEvent>().Leave(Alliance.clanId);
		} else {
			Analytics.GetEvent<AllianceUserEvent>().Leave(clanId);
		}

		// Local alliance state is cleared and saved before the server answers, so the player
		// appears outside the alliance while the request is still in flight.
		SetClanId2(-1);
		SetAllianceNameAndCrest(string.Empty, 0);
		ClearAlliancePerks();
		attribs.attribs[ATTRIB_ALLIANCE_DISPLAY_LEVEL] = m_currentAllianceLevel.ToString();
		GlobalVars.createdAlliance = 0;
		Alliance = null;
		SetAllianceRank(AllianceRank.ALLY);
		ResetChallengeMessage();
		Main.GetInstance().SavePlayerModel();
		// OnComplete runs from the server callback whatever success is, after chat updates stop
		// and chat restarts.
		Main.GetInstance().GetServer().LeaveAlliance(clanId, chatPlayer, (success) => {
			EndChatUpdates();
			WinMgr.GetInstance().HideAndResetUnseenClanChatNotifcation();
			Main.GetInstance().RestartChat();
			OnComplete();
		});
	}

	/// <summary>
	/// Query to get the active layout.
	/// This function will always return the active layout;
	/// However, if the user switches the base layout while in the MAP EDITOR, this will return the map editor layout.
	/// </summary>
	public int GetActiveBaseLayout() {
		// There are two independent layout slots, one for world war and one for the home base. In
		// map editor mode the editor's working copy in GlobalVars is returned instead of the
		// stored one.
		if (GlobalVars.useWorldWarLayout) {
			if (GlobalVars.inMapEditorMode)
				return GlobalVars.currentWorldWarLayout;
			else
				return m_currentWorldWarLayout;
		} else {
			if (GlobalVars.inMapEditorMode)
				return GlobalVars.currentLayout;
			else
				return m_currentBaseLayout;
		}
	}

	/// <summary>
	/// Returns the current active layout!
	/// </summary>
	/// <returns>The active war base layout.</returns>
	public int GetActiveWarBaseLayout() {
		return m_currentWorldWarLayout;
	}

	public void SetActiveWarBaseLayout(int layout) {
		m_currentWorldWarLayout = layout;
	}


	/// <summary>
	/// Sets the active base layout!
	/// If we're in the MAP EDITOR, this will set the layout in the map editor, but will not change the active layout unless specified.
	/// </summary>
	/// <param name="newLayout">New layout.</param>
	/// <param name="activate">If set to <c>true</c> activate.</param>
	public void SetActiveBaseLayout(int newLayout, bool activate = false) {
		// A layout outside the range for the mode (numWorldWarLayouts or numLayouts) is ignored
		// without notice. In the map editor only the editor's working slot changes unless activate
		// is true; outside the editor the stored slot changes directly.
		if (GlobalVars.useWorldWarLayout) {
			if (newLayout >= 0 && newLayout < GlobalVars.numWorldWarLayouts) {
				if (GlobalVars.inMapEditorMode) {
					GlobalVars.currentWorldWarLayout = newLayout;
					if (activate)
						m_currentWorldWarLayout = newLayout;
				} else
					m_currentWorldWarLayout = newLayout;
			}
		} else {
			if (newLayout >= 0 && newLayout < GlobalVars.numLayouts) {
				if (GlobalVars.inMapEditorMode) {
					GlobalVars.currentLayout = newLayout;
					if (activate)
						m_currentBaseLayout = newLayout;
				} else
					m_currentBaseLayout = newLayout;
			}
		}
	}

	/// <summary>
	/// Sets the current map editor layout to the layout the user was last using to play.
	/// </summary>
	public void SetMapEditorLayouts() {
		// Copies both stored layouts into the editor slots, so in editor mode GetActiveBaseLayout
		// starts out returning the same layout as outside it.
		GlobalVars.currentLayout = m_currentBaseLayout;
		GlobalVars.currentWorldWarLayout = m_currentWorldWarLayout;
	}

	public void InitStartTime() {
		// The start time comes from Main.getTime, and the time-warp stat starts again from 0.
		SetInitialStartTime(Main.getTime());
		m_stats.Set(TagEnum.time_warp_time, (int)0);
	}

	/// <summary>
	/// Writes a smaller set than GetSaveData: the full stats object, no m_nation key, and coalition
	/// levels of the attacker. LoadData reads it with the same key names.
	/// </summary>
	public object GetReplaySaveData() {
		Dictionary<string, object> replayData = new Dictionary<string, object>();
		replayData["name64"] = Util.Base64Encode(id.name);
		replayData["stats"] = m_stats.GetFullSaveObject();
		replayData["lifetimeQuestStats"] = m_lifetimeQuestStats.GetSaveObject();
		replayData["attribs"] = attribs.GetSaveData();
		// m_stash itself is stored here, not a copy, so stash changes made before serialization
		// show up in the result.
		replayData["stash"] = m_stash;
		replayData["battleConsumptionHistory"] = battleConsumptionHistory.GetSaveObject();
		replayData["m_league"] = m_league.GetSaveObject();
		replayData["m_attackBlessings"] = Util.Convert2FastSerializableList(m_attackBlessings);
		replayData["m_currentBaseLayout"] = m_currentBaseLayout;
		replayData["m_currentWorldWarLayout"] = m_currentWorldWarLayout;
		Dictionary<string, object> marbleBagsData = new Dictionary<string, object>();
		foreach (TagEnum bagKey in m_marbleBags.Keys) {
			marbleBagsData[bagKey.ToString()] = m_marbleBags[bagKey].GetSaveData();
		}
		replayData["m_marbleBags"] = marbleBagsData;

		replayData["m_playerLevel"] = m_playerLevel;

		Dictionary<string, int> boostInventoryData = new Dictionary<string, int>();
		foreach (var kvp in m_boostInventory) {
			// Each fuzzed value is read out with the coefficients it was stored with, the same way
			// FuzzedToSave does it.
			boostInventoryData.Add(kvp.Key.ToString(), kvp.Value.Get(ref BoostHelper.boostInventoryCoefficients));
		}
		replayData["m_boostInventory"] = boostInventoryData;

		Dictionary<string, int> spellLevelsData = new Dictionary<string, int>();
		foreach (var kvp in m_spellLevels) {
			spellLevelsData.Add(kvp.Key.ToString(), kvp.Value.Get(ref spellLevelCoefficients));
		}
		replayData["m_spellLevels"] = spellLevelsData;

		// Offensive coalition levels are recorded only for a world war battle that has an attacker
		// model and is neither a friendly battle nor a friendly challenge replay, and only when
		// the world war manager has a dot for that attacker.
		if (Main.GetInstance().battleMgr.IsWorldWar() && Main.GetInstance().battleMgr.GetAttackerModel() != null && !Main.GetInstance().IsInFriendlyBattle() && !Main.GetInstance().IsInFriendlyChallengeReplay()) {
			WorldWarDotData attackerDotData = Main.GetInstance().worldWarMgr.GetDot(Main.GetInstance().battleMgr.GetAttackerModel().id.id);
			if (attackerDotData != null) {
				var offensiveCoalitionLevels = new Dictionary<TagEnum, int>();
				foreach (KeyValuePair<TagEnum, int> kvp in attackerDotData.GetActiveCoalitionLevels()) {
					if (Util.IsOffensiveCoalition(kvp.Key)) {
						offensiveCoalitionLevels[kvp.Key] = kvp.Value;
					}
				}
				replayData["m_offensiveCoalitionData"] = Util.Convert2FastSerializableDictionaryInt(offensiveCoalitionLevels);
			}
		}

		return replayData;
	}

	/// <summary>
	/// Unwraps each FuzzedInt into a plain int keyed by the tag's name. LoadFuzzed reverses this,
	/// and each map must get the same coefficients on both sides for the loaded numbers to match.
	/// </summary>
	private static Dictionary<string, int> FuzzedToSave(Dictionary<TagEnum, FuzzedInt> values, ref FuzzingCoefficients coefficients) {
		Dictionary<string, int> data = new Dictionary<string, int>();
		foreach (KeyValuePair<TagEnum, FuzzedInt> kvp in values)
			data[kvp.Key.ToString()] = kvp.Value.Get(ref coefficients);
		return data;
	}

	private static void LoadFuzzed(Dictionary<TagEnum, FuzzedInt> values, object obj, ref FuzzingCoefficients coefficients) {
		// Anything other than a dictionary leaves the current values in place. A dictionary
		// replaces them completely, with each key turned back into a tag and each value rewrapped
		// with the coefficients.
		System.Collections.IDictionary data = obj as System.Collections.IDictionary;
		if (data == null)
			return;
		values.Clear();
		foreach (System.Collections.DictionaryEntry entry in data)
			values[Tag.GetTagFromString(Convert.ToString(entry.Key))] = FuzzedInt.Create(ref coefficients, Convert.ToInt32(entry.Value));
	}

	private static List<TagEnum> LoadTagList(object obj) {
		List<TagEnum> list = new List<TagEnum>();
		System.Collections.IEnumerable items = obj as System.Collections.IEnumerable;
		// A string is itself enumerable over its characters, so it is excluded. Null, a string or
		// a non-list gives an empty list, which then replaces the field in LoadData.
		if (items != null && !(obj is string)) {
			foreach (object item in items)
				list.Add(Tag.GetTagFromString(Convert.ToString(item)));
		}
		return list;
	}

	private static List<string> LoadStringList(object obj) {
		List<string> list = new List<string>();
		System.Collections.IEnumerable items = obj as System.Collections.IEnumerable;
		// Follows the same rule as LoadTagList but keeps each item as a string.
		if (items != null && !(obj is string)) {
			foreach (object item in items)
				list.Add(Convert.ToString(item));
		}
		return list;
	}

	private static List<string> TagsToSave(List<TagEnum> tags) {
		// A null list is saved as an empty one, so the key is always written.
		return tags == null ? new List<string>() : tags.ConvertAll(t => t.ToString());
	}

	/// <summary>
	/// The achievements' tiers as loaded with the model; Main hands them to AchievementMgr once it is made.
	/// </summary>
	public object achievementsData;

	/// <summary>
	/// The campaign's progress as loaded with the model; Main hands it to the CampaignMgr it makes.
	/// </summary>
	public object campaignData;

	/// <summary>
	/// The player's client data as the server keeps it; keys shared with GetReplaySaveData have the
	/// same names, so LoadData reads both.
	/// </summary>
	public Dictionary<string, object> GetSaveData(bool savePlayerId = true, bool isWorldWar = false) {
		// When savePlayerId is false, id and name are left out, so loading that data keeps the
		// model's own identity.
		Dictionary<string, object> data = new Dictionary<string, object>();
		if (savePlayerId) {
			data["id"] = id.id;
			data["name64"] = Util.Base64Encode(id.name ?? string.Empty);
		}
		data["stats"] = m_stats.GetSaveObject();
		data["lifetimeQuestStats"] = m_lifetimeQuestStats.GetSaveObject();
		// Dictionary keys are written as strings: tag names for tag keys and decimal text for int
		// keys. LoadData turns them back with Tag.GetTagFromString and int.Parse.
		Dictionary<string, int> resetPoints = new Dictionary<string, int>();
		foreach (KeyValuePair<TagEnum, int> kvp in m_lifetimeQuestStatResetPoints)
			resetPoints[kvp.Key.ToString()] = kvp.Value;
		data["lifetimeQuestStatResetPoints"] = resetPoints;
		// Achievements and campaign are read from their managers here, while LoadData only holds
		// them in achievementsData and campaignData.
		data["achievements"] = AchievementMgr.instance.GetSaveObject();
		data["campaign"] = Main.GetInstance().campaignMgr.GetSaveObject();
		data["ftueStats"] = m_ftueStats.GetSaveObject();
		data["attribs"] = attribs.GetSaveData();
		Dictionary<string, object> stash = new Dictionary<string, object>();
		foreach (KeyValuePair<string, Dictionary<int, int>> kvp in m_stash) {
			Dictionary<string, int> levels = new Dictionary<string, int>();
			foreach (KeyValuePair<int, int> level in kvp.Value)
				levels[level.Key.ToString()] = level.Value;
			stash[kvp.Key] = levels;
		}
		data["stash"] = stash;
		data["m_league"] = m_league.GetSaveObject();
		data["m_attackBlessings"] = TagsToSave(m_attackBlessings);
		data["m_spoilsOfWarTechs"] = m_spoilsOfWarTechs ?? new List<string>();
		data["m_currentBaseLayout"] = m_currentBaseLayout;
		data["m_currentWorldWarLayout"] = m_currentWorldWarLayout;
		data["m_playerLevel"] = m_playerLevel;
		data["m_boostInventory"] = FuzzedToSave(m_boostInventory, ref BoostHelper.boostInventoryCoefficients);
		data["m_spellLevels"] = FuzzedToSave(m_spellLevels, ref spellLevelCoefficients);
		data["m_spellInventory"] = FuzzedToSave(m_spellInventory, ref spellCountCoefficients);
		data["m_nation"] = m_nation.ToString();
		data["m_desiredNation"] = m_desiredNation.ToString();
		data["m_allianceRank"] = (int)m_allianceRank;
		data["m_warPreference"] = m_warPreference;
		data["m_currentAllianceLevel"] = m_currentAllianceLevel;
		// The toll time is written only when it is set, so a load without the key keeps whatever
		// the model already had.
		if (m_tollCollectTime != null)
			data["m_tollCollectTime"] = GetTollCollectTime();
		data["m_leagueBoatLastSpawnTime"] = m_leagueBoatLastSpawnTime;
		data["m_lastTroopRequestTime"] = m_lastTroopRequestTime;
		data["m_lastMessageSeenTime"] = m_lastMessageSeenTime;
		data["m_lastMailSeenTime"] = m_lastMailSeenTime;
		data["m_objectBlobVersion"] = m_objectBlobVersion;
		List<object> bookmarks = new List<object>();
		foreach (AllianceBookmarkData bookmark in allianceBookmarks)
			bookmarks.Add(bookmark.GetSaveData());
		data["allianceBookmarks"] = bookmarks;
		data["m_promoInfos"] = PopupInfo.GetSaveObject(m_promoInfos);
		data["m_saleInfos"] = PopupInfo.GetSaveObject(m_saleInfos);
		data["m_conditionalInfos"] = ConditionalInfo.GetSaveObject(m_conditionalInfos);
		data["saleIds"] = saleIds.ConvertAll(sale => sale.Get(ref amountCoefficients));
		data["m_treasurePassIdsSeen"] = m_treasurePassIdsSeen;
		data["m_currentSpecialDealIndex"] = m_currentSpecialDealIndex;
		data["m_currentSpecialDealExpireTime"] = m_currentSpecialDealExpireTime;
		Dictionary<string, double> dealCooldowns = new Dictionary<string, double>();
		foreach (KeyValuePair<int, double> kvp in m_specialDealCooldownTimes)
			dealCooldowns[kvp.Key.ToString()] = kvp.Value;
		data["m_specialDealCooldownTimes"] = dealCooldowns;
		data["m_lastSeenSpecialDeal"] = m_lastSeenSpecialDeal ?? string.Empty;
		data["m_seenSpecialDealLength"] = m_seenSpecialDealLength;
		data["m_lastPurchasedAgeUpDeal"] = m_lastPurchasedAgeUpDeal ?? string.Empty;
		data["m_seenAgeUpDealLength"] = m_seenAgeUpDealLength;
		data["m_lastSeenTravelingMerchantPopup"] = m_lastSeenTravelingMerchantPopup ?? string.Empty;
		data["m_lastTravelingMerchantHashSeen"] = m_lastTravelingMerchantHashSeen ?? string.Empty;
		data["starBonusResetTime"] = starBonusResetTime;
		data["starProgress"] = starProgress;
		data["m_lastDailyVideosWatchedResetTime"] = m_lastDailyVideosWatchedResetTime;
		data["m_dailyVideosWatchedResetTime"] = m_dailyVideosWatchedResetTime;
		data["m_dailyVideosCompleted"] = m_dailyVideosCompleted;
		data["m_dailyVideosWatched"] = m_dailyVideosWatched;
		data["m_retrainVideoResetTime"] = m_retrainVideoResetTime;
		data["m_retrainVideosWatched"] = m_retrainVideosWatched;
		data["m_speedupVideoResetTime"] = m_speedupVideoResetTime;
		data["m_speedupVideosWatched"] = m_speedupVideosWatched;
		data["m_artifactVideoResetTime"] = m_artifactVideoResetTime;
		data["m_artifactVideosWatched"] = m_artifactVideosWatched;
		data["travelingMerchantLoginResetTime"] = travelingMerchantLoginResetTime;
		data["travelingMerchantNumLogins"] = travelingMerchantNumLogins;
		data["m_timedQuestTimestamp"] = m_timedQuestTimestamp;
		data["m_retrainArmy"] = FuzzedToSave(m_retrainArmy, ref amountCoefficients);
		data["m_retrainSpells"] = FuzzedToSave(m_retrainSpells, ref amountCoefficients);
		data["m_retrainMercenaries"] = FuzzedToSave(m_retrainMercenaries, ref amountCoefficients);
		data["m_retrainGenerals"] = TagsToSave(m_retrainGenerals);
		data["m_notification_preference"] = m_notification_preference;
		data["m_notification_settings"] = TagsToSave(m_notification_settings);
		data["m_replayShareTime"] = m_replayShareTime;
		data["m_challengeRequestTime"] = m_challengeRequestTime;
		data["m_mapEditTimes"] = m_mapEditTimes;
		data["m_challengesAttacked"] = m_challengesAttacked;
		data["challengeMessage"] = challengeMessage;
		data["challengeString"] = challengeString;
		List<object> donated = new List<object>();
		// For a world war save, the donated world war defenders are written under the regular
		// m_donatedTroops2 key when that list exists; otherwise the regular donated troops are
		// written.
		foreach (TroopModel troop in (isWorldWar && m_donatedWorldWarDefenders != null) ? m_donatedWorldWarDefenders : m_donatedTroops2)
			donated.Add(troop.GetSaveObject());
		data["m_donatedTroops2"] = donated;
		if (isWorldWar && m_donatedWorldWarTroopSpells != null)
			data["m_donatedWorldWarTroopSpells"] = SpellBucket.GetSaveObject(m_donatedWorldWarTroopSpells);
		data["m_troopLevels"] = FuzzedToSave(m_troopLevels, ref amountCoefficients);
		Dictionary<string, int> coalitionLevels = new Dictionary<string, int>();
		foreach (KeyValuePair<TagEnum, int> kvp in m_cachedCoalitionLevels)
			coalitionLevels[kvp.Key.ToString()] = kvp.Value;
		data["m_coalitionLevels"] = coalitionLevels;
		data["m_troopTacticsUsed"] = TagsToSave(m_troopTacticsUsed);
		// The set of researched techs is written as a list and read back into a HashSet.
		data["m_researchedTechs"] = new List<string>(m_researchedTechs);
		data["battleConsumptionHistory"] = battleConsumptionHistory.GetSaveObject();
		return data;
	}

	/// <summary>
	/// Loads what GetSaveData (or GetReplaySaveData) wrote; keys that are absent keep their values.
	/// </summary>
	public void LoadData(object objData) {
		// Anything but a Dictionary<string, object> is ignored, and m_loadComplete stays unset.
		// Conversions are unguarded, so a value that Convert or int.Parse rejects throws out of
		// the method, leaving fields already read updated and the rest untouched.
		Dictionary<string, object> data = objData as Dictionary<string, object>;
		if (data == null)
			return;
		object value;
		// An id already set on the model is kept; only a model whose id is 0 takes the saved one.
		if (data.TryGetValue("id", out value) && id.id == 0)
			id.id = Convert.ToInt32(value);
		if (data.TryGetValue("name64", out value))
			id.name = Util.Base64Decode(Convert.ToString(value));
		if (data.TryGetValue("stats", out value))
			m_stats.LoadObject(value);
		if (data.TryGetValue("lifetimeQuestStats", out value))
			m_lifetimeQuestStats.LoadObject(value);
		// Reset points are replaced only when a dictionary is present; another value type leaves
		// the current ones.
		if (data.TryGetValue("lifetimeQuestStatResetPoints", out value) && value is Dictionary<string, object>) {
			m_lifetimeQuestStatResetPoints.Clear();
			foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)value)
				m_lifetimeQuestStatResetPoints[Tag.GetTagFromString(kvp.Key)] = Convert.ToInt32(kvp.Value);
		}
		if (data.TryGetValue("achievements", out value))
			achievementsData = value;
		if (data.TryGetValue("campaign", out value))
			campaignData = value;
		if (data.TryGetValue("ftueStats", out value))
			m_ftueStats.LoadObject(value);
		// Attributes are merged into the existing set rather than replacing it, so attributes
		// missing from the data survive, and null values stay null.
		if (data.TryGetValue("attribs", out value) && value is Dictionary<string, object>) {
			foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)value)
				attribs.attribs[kvp.Key] = kvp.Value == null ? null : Convert.ToString(kvp.Value);
			// A replay's model carries the nation among its attribs only (see GetReplaySaveData).
			if (((Dictionary<string, object>)value).TryGetValue(ATTRIB_NATION, out value) && value != null)
				m_nation = Tag.GetTagFromString(Convert.ToString(value));
		}
		if (data.TryGetValue("stash", out value) && value is Dictionary<string, object>) {
			m_stash.Clear();
			foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)value) {
				Dictionary<int, int> levels = new Dictionary<int, int>();
				Dictionary<string, object> levelData = kvp.Value as Dictionary<string, object>;
				if (levelData != null) {
					foreach (KeyValuePair<string, object> level in levelData)
						levels[int.Parse(level.Key)] = Convert.ToInt32(level.Value);
				}
				m_stash[kvp.Key] = levels;
			}
		}
		// The league is updated field by field, so any part missing from the data keeps its value.
		Dictionary<string, object> league = data.TryGetValue("m_league", out value) ? value as Dictionary<string, object> : null;
		if (league != null) {
			if (league.TryGetValue("id", out value))
				m_league.id = Convert.ToInt32(value);
			if (league.TryGetValue("division", out value))
				m_league.division = Convert.ToInt32(value);
			if (league.TryGetValue("season", out value))
				m_league.season = Convert.ToInt32(value);
		}
		if (data.TryGetValue("m_attackBlessings", out value))
			m_attackBlessings = LoadTagList(value);
		if (data.TryGetValue("m_spoilsOfWarTechs", out value))
			m_spoilsOfWarTechs = LoadStringList(value);
		if (data.TryGetValue("m_currentBaseLayout", out value))
			m_currentBaseLayout = Convert.ToInt32(value);
		if (data.TryGetValue("m_currentWorldWarLayout", out value))
			m_currentWorldWarLayout = Convert.ToInt32(value);
		if (data.TryGetValue("m_playerLevel", out value))
			m_playerLevel = Convert.ToInt32(value);
		if (data.TryGetValue("m_boostInventory", out value))
			LoadFuzzed(m_boostInventory, value, ref BoostHelper.boostInventoryCoefficients);
		if (data.TryGetValue("m_spellLevels", out value))
			LoadFuzzed(m_spellLevels, value, ref spellLevelCoefficients);
		if (data.TryGetValue("m_spellInventory", out value))
			LoadFuzzed(m_spellInventory, value, ref spellCountCoefficients);
		if (data.TryGetValue("m_offensiveCoalitionData", out value) && value is System.Collections.IDictionary) {
			m_offensiveCoalitionData.Clear();
			foreach (System.Collections.DictionaryEntry entry in (System.Collections.IDictionary)value)
				m_offensiveCoalitionData[Tag.GetTagFromString(Convert.ToString(entry.Key))] = Convert.ToInt32(entry.Value);
		}
		// This is read after the attribs, so a saved m_nation overrides the nation taken from
		// them.
		if (data.TryGetValue("m_nation", out value))
			m_nation = Tag.GetTagFromString(Convert.ToString(value));
		if (data.TryGetValue("m_desiredNation", out value))
			m_desiredNation = Tag.GetTagFromString(Convert.ToString(value));
		if (data.TryGetValue("m_allianceRank", out value))
			m_allianceRank = (AllianceRank)Convert.ToInt32(value);
		if (data.TryGetValue("m_warPreference", out value))
			m_warPreference = Convert.ToBoolean(value);
		if (data.TryGetValue("m_currentAllianceLevel", out value))
			m_currentAllianceLevel = Convert.ToInt32(value);
		if (data.TryGetValue("m_tollCollectTime", out value))
			SetTollCollectTime(Convert.ToDouble(value));
		if (data.TryGetValue("m_leagueBoatLastSpawnTime", out value))
			m_leagueBoatLastSpawnTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_lastTroopRequestTime", out value))
			m_lastTroopRequestTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_lastMessageSeenTime", out value))
			m_lastMessageSeenTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_lastMailSeenTime", out value))
			m_lastMailSeenTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_objectBlobVersion", out value))
			m_objectBlobVersion = Convert.ToInt32(value);
		// This list and the ones below that test for object[] are loaded only from an object[];
		// any other list type skips the key and the current contents stay.
		if (data.TryGetValue("allianceBookmarks", out value) && value is object[]) {
			allianceBookmarks.Clear();
			foreach (object item in (object[])value) {
				if (item is Dictionary<string, object>) {
					AllianceBookmarkData bookmark = new AllianceBookmarkData();
					bookmark.LoadData((Dictionary<string, object>)item);
					allianceBookmarks.Add(bookmark);
				}
			}
		}
		if (data.TryGetValue("m_promoInfos", out value) && value is object[])
			PopupInfo.LoadObject(m_promoInfos, (object[])value);
		if (data.TryGetValue("m_saleInfos", out value) && value is object[])
			PopupInfo.LoadObject(m_saleInfos, (object[])value);
		if (data.TryGetValue("m_conditionalInfos", out value) && value is object[])
			ConditionalInfo.LoadObject(m_conditionalInfos, (object[])value);
		if (data.TryGetValue("saleIds", out value) && value is object[]) {
			saleIds.Clear();
			foreach (object item in (object[])value)
				saleIds.Add(FuzzedInt.Create(ref amountCoefficients, Convert.ToInt32(item)));
		}
		if (data.TryGetValue("m_treasurePassIdsSeen", out value))
			m_treasurePassIdsSeen = LoadStringList(value);
		if (data.TryGetValue("m_currentSpecialDealIndex", out value))
			m_currentSpecialDealIndex = Convert.ToInt32(value);
		if (data.TryGetValue("m_currentSpecialDealExpireTime", out value))
			m_currentSpecialDealExpireTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_specialDealCooldownTimes", out value) && value is Dictionary<string, object>) {
			m_specialDealCooldownTimes.Clear();
			foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)value)
				m_specialDealCooldownTimes[int.Parse(kvp.Key)] = Convert.ToDouble(kvp.Value);
		}
		if (data.TryGetValue("m_lastSeenSpecialDeal", out value))
			m_lastSeenSpecialDeal = Convert.ToString(value);
		if (data.TryGetValue("m_seenSpecialDealLength", out value))
			m_seenSpecialDealLength = Convert.ToDouble(value);
		if (data.TryGetValue("m_lastPurchasedAgeUpDeal", out value))
			m_lastPurchasedAgeUpDeal = Convert.ToString(value);
		if (data.TryGetValue("m_seenAgeUpDealLength", out value))
			m_seenAgeUpDealLength = Convert.ToDouble(value);
		if (data.TryGetValue("m_lastSeenTravelingMerchantPopup", out value))
			m_lastSeenTravelingMerchantPopup = Convert.ToString(value);
		if (data.TryGetValue("m_lastTravelingMerchantHashSeen", out value))
			m_lastTravelingMerchantHashSeen = Convert.ToString(value);
		if (data.TryGetValue("starBonusResetTime", out value))
			starBonusResetTime = Convert.ToDouble(value);
		if (data.TryGetValue("starProgress", out value))
			starProgress = Convert.ToInt32(value);
		if (data.TryGetValue("m_lastDailyVideosWatchedResetTime", out value))
			m_lastDailyVideosWatchedResetTime = Convert.ToInt64(value);
		if (data.TryGetValue("m_dailyVideosWatchedResetTime", out value))
			m_dailyVideosWatchedResetTime = Convert.ToInt64(value);
		if (data.TryGetValue("m_dailyVideosCompleted", out value))
			m_dailyVideosCompleted = Convert.ToInt32(value);
		if (data.TryGetValue("m_dailyVideosWatched", out value))
			m_dailyVideosWatched = Convert.ToInt32(value);
		if (data.TryGetValue("m_retrainVideoResetTime", out value))
			m_retrainVideoResetTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_retrainVideosWatched", out value))
			m_retrainVideosWatched = Convert.ToInt32(value);
		if (data.TryGetValue("m_speedupVideoResetTime", out value))
			m_speedupVideoResetTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_speedupVideosWatched", out value))
			m_speedupVideosWatched = Convert.ToInt32(value);
		if (data.TryGetValue("m_artifactVideoResetTime", out value))
			m_artifactVideoResetTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_artifactVideosWatched", out value))
			m_artifactVideosWatched = Convert.ToInt32(value);
		if (data.TryGetValue("travelingMerchantLoginResetTime", out value))
			travelingMerchantLoginResetTime = Convert.ToDouble(value);
		if (data.TryGetValue("travelingMerchantNumLogins", out value))
			travelingMerchantNumLogins = Convert.ToInt32(value);
		if (data.TryGetValue("m_timedQuestTimestamp", out value))
			m_timedQuestTimestamp = Convert.ToDouble(value);
		if (data.TryGetValue("m_retrainArmy", out value))
			LoadFuzzed(m_retrainArmy, value, ref amountCoefficients);
		if (data.TryGetValue("m_retrainSpells", out value))
			LoadFuzzed(m_retrainSpells, value, ref amountCoefficients);
		if (data.TryGetValue("m_retrainMercenaries", out value))
			LoadFuzzed(m_retrainMercenaries, value, ref amountCoefficients);
		if (data.TryGetValue("m_retrainGenerals", out value))
			m_retrainGenerals = LoadTagList(value);
		if (data.TryGetValue("m_notification_preference", out value))
			m_notification_preference = Convert.ToBoolean(value);
		if (data.TryGetValue("m_notification_settings", out value))
			m_notification_settings = LoadTagList(value);
		if (data.TryGetValue("m_replayShareTime", out value))
			m_replayShareTime = Convert.ToDouble(value);
		if (data.TryGetValue("m_challengeRequestTime", out value))
			m_challengeRequestTime = Convert.ToDouble(value);
		// Copies as many times as both arrays can hold; extra saved entries are dropped and
		// missing ones keep their values.
		if (data.TryGetValue("m_mapEditTimes", out value) && value is object[]) {
			object[] times = (object[])value;
			for (int i = 0; i < times.Length && i < m_mapEditTimes.Length; ++i)
				m_mapEditTimes[i] = Convert.ToDouble(times[i]);
		}
		if (data.TryGetValue("m_challengesAttacked", out value))
			m_challengesAttacked = LoadStringList(value);
		if (data.TryGetValue("challengeMessage", out value))
			challengeMessage = Convert.ToString(value);
		if (data.TryGetValue("challengeString", out value))
			challengeString = Convert.ToString(value);
		if (data.TryGetValue("m_donatedTroops2", out value) && value is object[]) {
			m_donatedTroops2.Clear();
			foreach (object item in (object[])value) {
				if (item is Dictionary<string, object>) {
					TroopModel troop = new TroopModel();
					troop.LoadObject((Dictionary<string, object>)item);
					m_donatedTroops2.Add(troop);
				}
			}
		}
		// A new list is created whenever the key is present, replacing the previous one.
		if (data.TryGetValue("m_donatedWorldWarTroopSpells", out value)) {
			m_donatedWorldWarTroopSpells = new List<SpellBucket>();
			SpellBucket.LoadObject(m_donatedWorldWarTroopSpells, value);
		}
		if (data.TryGetValue("m_troopLevels", out value))
			LoadFuzzed(m_troopLevels, value, ref amountCoefficients);
		if (data.TryGetValue("m_coalitionLevels", out value) && value is System.Collections.IDictionary) {
			m_cachedCoalitionLevels.Clear();
			foreach (System.Collections.DictionaryEntry entry in (System.Collections.IDictionary)value)
				m_cachedCoalitionLevels[Tag.GetTagFromString(Convert.ToString(entry.Key))] = Convert.ToInt32(entry.Value);
		}
		if (data.TryGetValue("m_troopTacticsUsed", out value))
			m_troopTacticsUsed = LoadTagList(value);
		if (data.TryGetValue("m_researchedTechs", out value))
			m_researchedTechs = new HashSet<string>(LoadStringList(value));
		if (data.TryGetValue("battleConsumptionHistory", out value) && value != null)
			battleConsumptionHistory.LoadObject(value);
		// Cached troop levels are dropped so they are not read from the data that was just
		// replaced.
		m_cachedTroopLevels.Clear();
		// Spell data counts as loaded if either spell key came with the data; otherwise
		// LoadSpellData can set it later.
		m_spellDataLoaded = data.ContainsKey("m_spellInventory") || data.ContainsKey("m_spellLevels");
		m_loadComplete = true;
	}

	/// <summary>
	/// Spell counts and levels, keyed by spell name, as GetSaveData writes them.
	/// </summary>
	public void LoadSpellData(object data) {
		// Input that is not a dictionary returns without marking spell data loaded; a dictionary
		// marks it loaded even when neither key is present.
		Dictionary<string, object> dict = data as Dictionary<string, object>;
		if (dict == null)
			return;
		object value;
		if (dict.TryGetValue("m_spellInventory", out value))
			LoadFuzzed(m_spellInventory, value, ref spellCountCoefficients);
		if (dict.TryGetValue("m_spellLevels", out value))
			LoadFuzzed(m_spellLevels, value, ref spellLevelCoefficients);
		m_spellDataLoaded = true;
	}

	/// <summary>
	/// The ids of the sales bought, as a list or under "saleIds".
	/// </summary>
	public void LoadPurchaseData(object objData) {
		Dictionary<string, object> dict = objData as Dictionary<string, object>;
		// Accepts either a bare object[] of ids or a dictionary holding them under "saleIds"; a
		// dictionary without that key stops here. Unlike LoadData, this does not clear saleIds
		// first.
		object value = objData;
		if (dict != null && !dict.TryGetValue("saleIds", out value))
			return;
		object[] ids = value as object[];
		if (ids == null)
			return;
		foreach (object saleId in ids)
			AddPurchasedSale(Convert.ToInt32(saleId));
	}

	/// <summary>
	/// Inventory of the old format: item name to count, all at level 1, goes to the stash.
	/// </summary>
	public void LoadLegacyInventory(object obj) {
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		if (dict == null)
			return;
		foreach (KeyValuePair<string, object> kvp in dict) {
			// Each unit is added separately at level 1 without saving, so "x": 3 raises the
			// level-1 count of x by 3, and a count of 0 or less adds nothing.
			int count = Convert.ToInt32(kvp.Value);
			for (int i = 0; i < count; ++i)
				AddToStash(kvp.Key, 1, false);
		}
	}

	/// <summary>
	/// Has the player model been fully loaded?
	/// </summary>
	public bool HasBeenLoaded() {
		return m_loadComplete;
	}

	/// <summary>
	/// Returns the same object it received. For a Dictionary&lt;string, object&gt;, each string
	/// value holding a malformed UTF-16 sequence is logged and replaced by an empty string; other
	/// values and other input types are left as they are.
	/// </summary>
	private object TestSerializeAndReturn(object value) {
		string result = null;
		List<string> badKeys = new List<string>();
		Dictionary<string, object> dict = value as Dictionary<string, object>;
		if (dict == null) {
			return value;
		}

		foreach (var kvp in dict) {
			// result is cleared for each key, so an error in one value does not mark the next.
			result = null;
			string val = kvp.Value as string;
			if (String.IsNullOrEmpty(val)) {
				continue;
			}

			// Walks every code point, stepping over the low half of a valid surrogate pair. A low
			// surrogate on its own makes ConvertToUtf32 throw
			// ArgumentException, so a bad pair leaves the last error message in result for this
			// key.
			for (int i = 0, length = val.Length; i < length; ++i) {
				try {
					// The formatted text is discarded; the call is there only so that a bad
					// sequence throws.
					Char.ConvertToUtf32(val, i).ToString("X4");
					if (Char.IsSurrogatePair(val, i))
						++i;
				} catch (ArgumentNullException e) {
					result = "[TestSerializeAndReturn] failed to convert value " + val +
						" to Utf32; value was null.";
					result += "\n" + e.ToString();
				} catch (ArgumentOutOfRangeException e) {
					result = "[TestSerializeAndReturn] failed to convert value " + val +
						" to Utf32; index out of range.";
					result += "\n" + e.ToString();
				} catch (ArgumentException e) {
					result = "[TestSerializeAndReturn] failed to convert value " + val +
						" to Utf32; invalid surrogate pair.";
					result += "\n" + e.ToString();
				} catch (Exception e) {
					result = "[TestSerializeAndReturn] failed to convert value " + val +
						" to Utf32; unknown exception.";
					result += "\n" + e.ToString();
				}
			}

			if (result != null) {
				DBG.Log(result, DBG.LogSeverity.ERROR);
				badKeys.Add(kvp.Key);
			}
		}

		// Bad values are blanked after the loop because changing a Dictionary while enumerating it
		// throws InvalidOperationException.
		foreach (var badKey in badKeys) {
			dict[badKey] = String.Empty;
		}

		return value;
	}
}
