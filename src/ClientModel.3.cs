using System;
using System.Collections.Generic;
using FastSerializer;
using UnityEngine;

public partial class ClientModel {

	/// <summary>
	/// Deducts the crowns from the expenditure in ClientModel's summary
	/// </summary>
	/// <returns>int New [GEMS] expenditure total.</returns>
	public int DeductCrowns(TagEnum resourceType, int needAmount, int resourceCrownCost, int timeCrownCost,
		int blueprintNeedAmount, int blueprintCrownCost, Action callback = null) {
		// Only food, gold and oil are converted on the server. Any other resource type is skipped
		// without an error.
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
		if (blueprintNeedAmount > 0)
			Main.GetInstance().GetServer().ConvertedCrownsToWallet(id,
				Tag.GetStringFromTag(TagEnum.ARTIFACT_LEVELUP1), blueprintNeedAmount, callback);

		// Gems are always deducted for all three costs, even if the resource type matched none of
		// FOOD, GOLD or OIL and no server conversion was sent.
		return SimSubtract(TagEnum.GEMS, resourceCrownCost + timeCrownCost + blueprintCrownCost);

	}

	//Update the look-back stat.
	public void UpdateLifetimeQuestResetPoint(TagEnum statName, int delta) {
		// Missing stats start at 0, so the first delta becomes the reset point.
		if (!m_lifetimeQuestStatResetPoints.ContainsKey(statName))
			m_lifetimeQuestStatResetPoints[statName] = 0;

		m_lifetimeQuestStatResetPoints[statName] += delta;
	}

	/// <summary>
	/// Clears the lifetime stats.
	/// </summary>
	public void ClearLifetimeStats() {
		m_lifetimeQuestStats.Reset();
		m_lifetimeQuestStatResetPoints.Clear();
	}

	//Restore the lifetime stat to its look-back reset point.
	public void ResetLifetimeQuestStat(TagEnum statName) {
		// A stat with no reset point is reset to 0.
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
		// The stash maps each type to a count per level. The first add at a level sets its count
		// to 1.
		if (!m_stash.ContainsKey(type))
			m_stash.Add(type, new Dictionary<int, int>());

		Dictionary<int, int> levels = m_stash[type];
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
		if (m_stash.ContainsKey(type)) {
			int sum = 0;
			Dictionary<int, int> levels = m_stash[type];
			// All level counts are summed, including zero counts left behind by RemoveFromStash.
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
		int highestLevel = -1;
		if (m_stash.ContainsKey(type)) {
			Dictionary<int, int> levels = m_stash[type];
			foreach (int level in m_stash[type].Keys) {
				// Levels whose count is 0 are skipped, so a level that has been used up is never
				// returned.
				if (levels[level] > 0 && level > highestLevel)
					highestLevel = level;
			}
		}
		return highestLevel;
	}
	public int RemoveFromStash(string type) {
		// Removal always takes one item at the highest stocked level. If nothing is stocked it
		// returns -1 and does not save.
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

		// The bag is created on first use. An existing bag is checked against the current
		// collectible definition before it is drawn from.
		if (!m_marbleBags.ContainsKey(bagKey)) {
			MarbleBag genBag = Collectible.CreateTradeGoodDropBag(bagKey);
			if (genBag == null) {
				string bagKeyStr = Tag.GetStringFromTag(bagKey);
				DBG.Log($"Unable to find collectible bag {bagKeyStr}.", DBG.LogSeverity.WARN);
				return false;
			}
			m_marbleBags[bagKey] = genBag;
		} else {
			Collectible.ValidateMarbleBag(bagKey, m_marbleBags[bagKey]);
		}

		isFound = m_marbleBags[bagKey].CheckForLuckymarble();

		// An empty bag is refilled at once, so the next draw always has marbles.
		if (m_marbleBags[bagKey].IsBagEmpty()) {
			m_marbleBags[bagKey].RefillBag();
		}

		pm.eventMgr.Dispatch("dirty");

		Main.GetInstance().SavePlayerModel();

		return isFound;
	}

	public void ResetLuckyMarbleBag(TagEnum bagKey) {
		// The bag is re-sized and refilled only if this draw found a lucky marble. The draw itself
		// also uses up a marble.
		if (CheckForLuckyMarble(bagKey)) {
			m_marbleBags[bagKey].SetNumLuckyMarbles(Collectible.GetLuckyMarbles(bagKey));
			m_marbleBags[bagKey].SetBagSize(Collectible.GetTotalMarbles(bagKey));
			m_marbleBags[bagKey].RefillBag();
		}
	}

	public int GetTotalMaxStat(TagEnum statName) {
		int result = 0;
		result += m_stats.Get(statName);
		if (GlobalVars.FtueStats.Contains(statName))
			result += m_ftueStats.GetFtueStat(statName);

		// Max storage comes from live storage buildings only at a peaceful home. Elsewhere the
		// cached home maxima are used, and rubies get no extra capacity.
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

	public int GetSpellLevelAllowed(TagEnum spellType) {
		// The upgrade tag name is built as "LEVEL_" plus the spell tag in upper case.
		TagEnum upgradeType = Tag.GetTagFromString("LEVEL_" + Tag.GetStringFromTag(spellType).ToUpper());
		return GetTotalStat(upgradeType);
	}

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
		int result = 0;
		result += m_stats.Get(statName);
		if (GlobalVars.FtueStats.Contains(statName))
			result += m_ftueStats.GetFtueStat(statName);

		// At a peaceful home, the live storage buildings are the source for gold, food and oil.
		// Anywhere else, the cached home totals plus loot are used instead.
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

			// Away from home, the cost of finding the next match is taken from the shown amount so
			// the player cannot spend it twice.
			if (statName == GlobalVars.nextMatchCostKey) {
				result -= battleConsumptionHistory.findNextMatchCost;
			}
		}

		// Server deals only add to a stat that has fallen below 1, so a stat that is already
		// positive never gets a deal amount.
		if (m_serverDeals.ContainsKey(statName) && result < 1)
			result += m_serverDeals[statName].Get(ref serverStarterCoefficients);

		if (statName == TagEnum.GEMS)
			result += m_serverCrowns.Get(ref serverCrownCoefficients);

		return result;
	}

	public int GetXPTowardsNextLevel() {
		return GetTotalStat(TagEnum.XP) - m_totalXPForLevel[GetLevel()];
	}

	public int GetXPForNextLevel() {
		int level = GetLevel();
		if (PlayerIsMaxLevel())
			return 0;
		return m_totalXPForLevel[level + 1] - m_totalXPForLevel[level];
	}

	public bool PlayerIsMaxLevel() {
		// The level counts as max once level+1 reaches MAX_LEVEL, which also keeps the level+1
		// index in GetXPForNextLevel in range.
		return GetLevel() + 1 >= MAX_LEVEL;
	}

	public int GetLevel() {
		return GetLevel(GetTotalStat(TagEnum.XP));
	}

	public int GetPlayerLevel () {
		return m_playerLevel;
	}

	// takes in an xp number and returns the user level
	public int GetLevel(double xp) {
		int level = 1;
		// The first level whose XP threshold is above xp ends the scan, which assumes
		// m_totalXPForLevel rises with level. With xp below m_totalXPForLevel[1], the level is
		// still 1.
		for (int i = 1; i < MAX_LEVEL; ++i) {
			if (m_totalXPForLevel[i] <= xp) {
				level = i;
			} else
				break;
		}
		return level;
	}

	public void UpdatePlayerLevel() {
		// Rewards are scheduled only for the active player model at a peaceful home, so models of
		// opponents or replays never trigger a level-up.
		if (pm != Main.GetInstance().pm || !Main.GetInstance().IsAtPeacefulHome()) {
			return;
		}
		int level = GetLevel((double)GetTotalStat(TagEnum.XP));
		// A level-up is only scheduled here. m_playerLevel changes later in
		// DoPlayerLevelUpRewards, so until then GetPlayerLevel stays behind the XP-derived level.
		if (level > GetPlayerLevel()) {
			Main.GetInstance().SchedulePlayerLevelUpRewards();
		}
	}

	public void DoPlayerLevelUpRewards() {
		int level = GetLevel((double)GetTotalStat(TagEnum.XP));
		// Rewards need a running simulation. Without one, m_playerLevel stays unchanged and no
		// save is made.
		if (!Main.GetInstance().IsSimulationRunning()) {
			DBG.Log("Trying to process player level up rewards while simulation is not running", DBG.LogSeverity.SEVERE);
			return;
		}
		m_playerLevel = level;
		Main.GetInstance().SavePlayerState();

		Analytics.Platform.UserEvent(TagEnum.event_levelup);
	}

	public int GetClanId2() {
		if (!string.IsNullOrEmpty(attribs.attribs[ATTRIB_ALLIANCE_ID])) {
			int id = -1;
			// A value that does not parse sets id to 0, not -1, so IsInAlliance reports true for
			// it.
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
		if (IsInAlliance()) {
			// The base64 name is preferred. The escaped plain name is used only when no base64
			// entry exists.
			if (attribs.attribs.TryGetValue(ATTRIB_ALLIANCE_NAME64, out name)) {
				return Util.Base64Decode(name);
			}
			attribs.attribs.TryGetValue(ATTRIB_ALLIANCE_NAME, out name);
		}
		// When the player is not in an alliance, name stays string.Empty and is passed through
		// unescape.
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
		if (attribs.attribs.TryGetValue(ATTRIB_ALLIANCE_CREST, out data)) {
			// A crest that does not parse is logged and read as 0, so the default alliance_crest_0
			// sprite is used.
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
		return "alliance_crest_" + GetAllianceCrest();
	}

	/// <summary>
	/// Get the alliance crest icon for displaying in UICenterText
	/// </summary>
	public string GetAllianceCrestIcon() {
		string result = string.Empty;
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
		if (attribs.attribs.ContainsKey(ATTRIB_ALLIANCE_DISPLAY_LEVEL)) {
			// Convert.ToInt32 throws on a value that is not numeric. There is no TryParse fallback
			// here.
			return Convert.ToInt32(attribs.attribs[ATTRIB_ALLIANCE_DISPLAY_LEVEL]);
		}
		return 0;
	}

	/// <summary>
	/// Gets League Icon for player
	/// </summary>
	/// <returns>The league icon.</returns>
	public string GetLeagueIcon() {
		// Both the league id and the division must be non-negative, or else the empty-league icon
		// is used.
		if (GetLeague().id > -1 && GetLeague().division > -1) {
			int id = GetLeague().id;
			int div = GetLeague().division;
			return $"[L{id}_{div}]";
		} else {
			return "[LE_E]";
		}
	}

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
		// The comparison relies on the underlying values of AllianceRank rising with rank.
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
		Main.GetInstance().GetServer().AddAllianceMember(allianceId, message, (success) => {
			if (success) {
				OnComplete(true);
			} else {
				OnComplete(false);
			}
		});
	}


	public void LeaveAlliance(Action OnComplete) {
		int clanId = GetClanId2();
		int playerId = GetPlayerID().id;

		PlayerID chatPlayer = new PlayerID();
		chatPlayer.id = playerId;
		chatPlayer.name = string.Empty;

		// The analytics event uses the loaded alliance's id when one exists, and falls back to the
		// id from the attributes otherwise.
		if (Alliance != null) {
			Analytics.GetEvent<AllianceUserEvent>().Leave(Alliance.clanId);
		} else {
			Analytics.GetEvent<AllianceUserEvent>().Leave(clanId);
		}

		// The local state is cleared and saved before the server call, so the model already shows
		// the player outside the alliance while the request is pending.
		SetClanId2(-1);
		SetAllianceNameAndCrest(string.Empty, 0);
		ClearAlliancePerks();
		attribs.attribs[ATTRIB_ALLIANCE_DISPLAY_LEVEL] = m_currentAllianceLevel.ToString();
		GlobalVars.createdAlliance = 0;
		Alliance = null;
		SetAllianceRank(AllianceRank.ALLY);
		ResetChallengeMessage();
		Main.GetInstance().SavePlayerModel();
		// The chat is restarted and OnComplete is called inside the callback, whatever the value
		// of success.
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
		// In map editor mode, the editor's layout index is read from GlobalVars, not from the
		// player's active layout.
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
		if (GlobalVars.useWorldWarLayout) {
			// A layout index outside the range for the current mode is ignored without any
			// message.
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
		GlobalVars.currentLayout = m_currentBaseLayout;
		GlobalVars.currentWorldWarLayout = m_currentWorldWarLayout;
	}

	public void InitStartTime() {
		SetInitialStartTime(Main.getTime());
		m_stats.Set(TagEnum.time_warp_time, (int)0);
	}

	public object GetReplaySaveData() {
		Dictionary<string, object> replayData = new Dictionary<string, object>();
		replayData["name64"] = Util.Base64Encode(id.name);
		replayData["stats"] = m_stats.GetFullSaveObject();
		replayData["lifetimeQuestStats"] = m_lifetimeQuestStats.GetSaveObject();
		replayData["attribs"] = attribs.GetSaveData();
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
			// Coefficient-protected values are stored as plain ints in the replay.
			boostInventoryData.Add(kvp.Key.ToString(), kvp.Value.Get(ref BoostHelper.boostInventoryCoefficients));
		}
		replayData["m_boostInventory"] = boostInventoryData;

		Dictionary<string, int> spellLevelsData = new Dictionary<string, int>();
		foreach (var kvp in m_spellLevels) {
			spellLevelsData.Add(kvp.Key.ToString(), kvp.Value.Get(ref spellLevelCoefficients));
		}
		replayData["m_spellLevels"] = spellLevelsData;

		// Offensive coalition levels are written only for world war attacks that are neither
		// friendly battles nor friendly challenge replays.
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
	/// Has the player model been fully loaded?
	/// </summary>
	public bool HasBeenLoaded() {
		return m_loadComplete;
	}

	private object TestSerializeAndReturn(object value) {
		string result = null;
		List<string> badKeys = new List<string>();
		Dictionary<string, object> dict = value as Dictionary<string, object>;
		// Anything that is not a string-keyed dictionary is returned unchanged.
		if (dict == null) {
			return value;
		}

		foreach (var kvp in dict) {
			result = null;
			string val = kvp.Value as string;
			// Values that are not strings, and empty strings, are skipped.
			if (String.IsNullOrEmpty(val)) {
				continue;
			}

			// Walks every UTF-16 index. A low surrogate on its own makes ConvertToUtf32 throw
			// ArgumentException, so a bad pair leaves the last error message in result for this
			// key.
			for (int i = 0, length = val.Length; i < length; ++i) {
				try {
					Char.ConvertToUtf32(val, i).ToString("X4");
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

		// Bad keys are blanked after the loop because assigning to a dictionary while enumerating
		// it throws InvalidOperationException.
		foreach (var badKey in badKeys) {
			dict[badKey] = String.Empty;
		}

		return value;
	}
}
