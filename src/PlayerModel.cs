using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerModel {
    public ClientModel cm;
    public ServerModel sm;
    public int lastPurchasedAgeUpDealCost;

    /// <summary>
    /// The client and server models get a back-reference to this model before the event manager
    /// exists, so they must not use eventMgr during construction.
    /// </summary>
    public PlayerModel() {
        cm = new ClientModel();
        sm = new ServerModel();
        cm.pm = this;
        sm.pm = this;
        eventMgr = new EventMgr();
    }

    public const String EVENT_DIRTY = "dirty";  // Has the local data been changed since the last save?
    public EventMgr eventMgr;

    // Moved methods previously contained here to ClientModel, many now redirect to cm.method()

    public class FulfillmentLists {
        public List<TroopRequestFulfillmentModel> troopFulfillments;
        public List<EntitySpeedUpFulfillmentModel> speedFulfillments;
    }

    public void RegisterObject(EntityController ec) {
        ec.pm = this;
    }

    public EntityController GetObjectByUniqueId(int uniqueId) {
        foreach (EntityController ec in Main.GetInstance().GetObjectsInSimulation()) {
            // Checks ownership as well as id, because unique ids come from each player model's own
            // counter and can repeat across players in the same simulation. Returns null when no
            // match is found.
            if (ec.uniqueId == uniqueId && ec.pm == this) return ec;
        }
        return null;
	}

	#region cm:

	// Many methods of PlayerModel send calls to and from the ClientModel.

	//used in initSettingsInScene with playerIdText
	//also used in login, probably to output the player id to gui?
	//also used in saveplayerdata?
	public SimpleAttribs attribs {
		get { return cm.attribs; }
	}

	// Attribute accessors
	public List<IMessage> chatMessages {
		get { return cm.chatMessages; }
	}

	public PlayerID id {
		get { return cm.id; }
		set { cm.id = value; }
	}

	// Convenience accessor.
	public PlayerID GetPlayerID() {
		return cm.GetPlayerID();
	}
	
	//Used in ClanUnit2.instantiate
	//Used in AttackHistoryWinController on line 258
	//Used in ReportManager
	public Clan2 Alliance {
		get { return cm.Alliance; }
		set { cm.Alliance = value; }
	}

	public double GetTotalTimePlayed() {
		return cm.GetTotalTimePlayed();
	}

	public void SetServerStats(int serverCrowns, int[] serverDeals) {
		cm.SetServerStats(serverCrowns, serverDeals);
	}

	public void ResetServerStats() {
		cm.ResetServerStats();
	}

	// inventory methodes
	public void ProcessBattleConsumptionHistory() {
		cm.ProcessBattleConsumptionHistory();
	}

	public bool IsInFTUE() {
		return cm.IsInFTUE();
	}

	public double GetTimeWarpTime() {
		return cm.GetTimeWarpTime();
	}

	public void UpdateTimeWarpTime(double time) {
		cm.UpdateTimeWarpTime(time);
	}

	/// <summary>
	/// YAY time warp! Resets my working time.
	/// </summary>
	public void ResetWarpTime() {
		cm.ResetWarpTime();
	}

	public double GetInitialStartTime() {
		return cm.GetInitialStartTime();
	}
	
	public void SetInitialStartTime(double time) {
		cm.SetInitialStartTime(time);
	}

	public void StartChatUpdates() {
		cm.StartChatUpdates();
	}

	public void EndChatUpdates() {
		cm.EndChatUpdates();
	}

	public Dictionary<string, object> GenerateLeaderboardData() {
		return cm.GenerateLeaderboardData();
	}

	// Handles/Throttles incoming messages.
	// Primarily called by 3 places:
	// worldmap.create - top spot, runs over and over (we may need to moniter this being added due to moving to guilds)
	// worldmapswitcher.OpenMapEditor - for editing an enemy side that is being attacked on another thread
	// TroopTypeTabController.ShowTroopDescriptionWin - odd
	public void ProcessAllMessagesQueues() {
		cm.ProcessAllMessagesQueues();
	}
	
	//called from chat win, forces all new messages to show up
	public void ProcessAllMessagesForChatWin(AllNewMessages allmessages) {
		cm.ProcessAllMessagesForChatWin(allmessages);
	}
	
	public double GetLastMessageSeenTime() {
		return cm.GetLastMessageSeenTime();
	}
	
	public void SetLastMessageSeenTime(double time) {
		cm.SetLastMessageSeenTime(time);
	}

	
	public double GetLastInventorySubTabSeenTime(AttackHistoryWinController.INVENTORY_SUB_TABS subTab) {
		return cm.GetLastInventorySubTabSeenTime(subTab);
	}
	
	public void SetLastInventorySubTabSeenTime(AttackHistoryWinController.INVENTORY_SUB_TABS subTab, double time) {
		cm.SetLastInventorySubTabSeenTime(subTab, time);
	}

	
	//used in autorewards
	public bool ValidTollCollectTime() {
		return cm.ValidTollCollectTime();
	}
	
	public double GetTollCollectTime() {
		return cm.GetTollCollectTime();
	}

	public void ResetTollCollectTime() {
		cm.ResetTollCollectTime();
	}

	public void SetTollCollectTime(double time) {
		cm.SetTollCollectTime(time);
	}


	
	public double GetLeagueBoatLastSpawnTime() {
		return cm.GetLeagueBoatLastSpawnTime();
	}
	
	public void SetLeagueBoatLastSpawnTime(double newTime) {
		cm.SetLeagueBoatLastSpawnTime(newTime);
	}

	public void SetLeagueId(int id) {
		cm.SetLeagueId(id);
	}
	
	public void SetLeagueDivision(int id) {
		cm.SetLeagueDivision(id);
	}

	public void SetLeagueSeason(int id) {
		cm.SetLeagueSeason(id);
	}

	public LeagueObj GetLeague() {
		return cm.GetLeague();
	}

	public string GetLeagueString() {
		return cm.GetLeagueString();
	}
	
	//in RequestTroopsController
	public double GetLastMailSeenTime() {
		return cm.GetLastMailSeenTime();
	}
	
	public void SetLastMailSeenTime(double time) {
		cm.SetLastMailSeenTime(time);
	}

	// Leaving chat
	public void StopChatUpdates() {
		cm.StopChatUpdates();
	}

	public void GatherHomeResourcesForBattle() {
		cm.GatherHomeResourcesForBattle();
	}

	public string GetClanSpriteID() {
		return cm.GetClanSpriteID();
	}

	public void OnResourceLooted(TagEnum statName, int amount, bool isStorage = false) {
		cm.OnResourceLooted(statName, amount, isStorage);
	}

	public void OnFindNextMatch(int amount) {
		cm.OnFindNextMatch(amount);
	}

	public int GetResourceLooted(TagEnum statName) {
		return cm.GetResourceLooted(statName);
	}

	#region unique id:

	/// <summary>Resets the unique ID counter for user's objects.</summary>
	public void ResetUniqueIdCounter() {
		cm.ResetUniqueIdCounter();
	}

	public int GetNewUniqueId() {
		return cm.GetNewUniqueId();
	}

	#endregion

	public void ResetNonPersistentStats() {
		cm.ResetNonPersistentStats();
	}

    // Resets player values of ClientModel -- the phone.
    public void PlayerModelReset() {
		cm.ClientModelReset();
    }

	#region BoostInventory
	public Dictionary<TagEnum, FuzzedInt> GetBoostInventory() { return cm.GetBoostInventory(); }
	public bool HasBoost(TagEnum type) { return cm.HasBoost(type); }
	public void GiveBoost(TagEnum type) { cm.GiveBoost(type); }
	public void RemoveBoost(TagEnum type) { cm.RemoveBoost(type); }
	#endregion

	/// <summary>
	/// adds to resource stat and updates storage subtotals as necessary
	/// </summary>
	/// <param name="statName"></param>
	/// <param name="amount"></param>
	public void AddNonPersistent(TagEnum statName, int amount) {
		cm.AddNonPersistent(statName, amount);
	}

	/// <summary>
	///	subtracts from resource stat and updates storage subtotals as necessary
	/// </summary>
	/// <param name="statName"></param>
	/// <param name="amount"></param>
	public void SubtractNonPersistent(TagEnum statName, int amount) {
		cm.SubtractNonPersistent(statName, amount);
	}

	public void UpdateDefenseCount() {
		cm.UpdateDefenseCount();
	}

	public void ResetDefenseCount() {
		cm.ResetDefenseCount();
	}

	// simulation methods

	// runs during battle simulation for local values
	public int SimSubtract(TagEnum statName, int amount) {
		return cm.SimSubtract(statName, amount);
	}

	// Used for cheats - only modifies the client, does not do safety checks.
	public void DebugSetResource(TagEnum stat, int amount) {
		cm.DebugSetResource(stat, amount);
	}

	/// <summary>
	/// Adds to stat bin, and adjusts soft total stats and storage caps as necessary
	/// </summary>
	/// <param name="statName"></param>
	/// <param name="amount"></param>
	public int SimAdd(TagEnum statName, int amount) {
		return cm.SimAdd(statName, amount);
	}

	/// <summary>
	/// Entry point to deduct crown resource method.  Resource type can be wood, dirt, goo, loot, mana.
	/// </summary>
	/// <param name="resourceType"></param>
	/// <param name="needAmount"></param>
	/// <param name="resourceCrownCost"></param>
	/// <returns>Amount of crowns required</returns>
	public int DeductCrowns(TagEnum resourceType, int needAmount, int resourceCrownCost) {
		//used in buildingmovecontroller, battlehelper, purchaseobjectstrategy
		return DeductCrowns(resourceType, needAmount, resourceCrownCost, 0, 0, 0, null);
	}

	/// <summary>
	/// Entry point to deduct crown time method.  Resource type can be wood, dirt, goo, loot, mana.
	/// </summary>
	/// <param name="resourceType"></param>
	/// <param name="needAmount"></param>
	/// <param name="resourceCrownCost"></param>
	/// <param name="timeCrownCost"></param>
	/// <returns>Amount of crowns required</returns>
	public int DeductCrowns(TagEnum resourceType, int needAmount, int resourceCrownCost, int timeCrownCost) {
		return DeductCrowns(resourceType, needAmount, resourceCrownCost, timeCrownCost, 0, 0, null);
	}

	/// <summary>
	/// Entry point to deduct crown method. Resource type can be wood, dirt, goo, loot, mana. 
	/// </summary>
	/// <param name="resourceType">Resource Type</param>
	/// <param name="needAmount">Amount needed</param>
	/// <param name="resourceCrownCost">Crown cost for the resource</param>
	/// <param name="timeCrownCost">Crown cost for the time</param>
	/// <param name="blueprintNeedAmount">Amount of blueprints needed</param>
	/// <param name="blueprintCrownCost">Crown cost for the blueprints</param>
	/// <param name="callback">Callback (unknown what this is for)</param>
	/// <returns>Amount of crowns required</returns>
	public int DeductCrowns(TagEnum resourceType, int needAmount, int resourceCrownCost, int timeCrownCost, int blueprintNeedAmount, int blueprintCrownCost, Action callback) {
		return cm.DeductCrowns(resourceType, needAmount, resourceCrownCost, timeCrownCost, blueprintNeedAmount, blueprintCrownCost, callback);
	}

	//adds to the quest point for life time stats.  Should be to any thing that counts towards a leaderboard
	public void UpdateLifetimeQuestResetPoint(TagEnum statName, int delta) {
		cm.UpdateLifetimeQuestResetPoint(statName, delta);
	}

	public void ClearLifetimeStats() {
		cm.ClearLifetimeStats();
	}

	/// <summary>
	/// Sets the lifetime quest stat to the quest point of the lifetime stat, reseting the reporting value.
	/// This assumes quest score is set and should not be called in sim.
	/// </summary>
	/// <param name="statName">TagEnum name of stat.</param>
	public void ResetLifetimeQuestStat(TagEnum statName) {
		cm.ResetLifetimeQuestStat(statName);
	}

	/// <summary>
	/// Returns the stat value for the given statName.  Requires there to be a lifetime stat
	/// or will crash with a "Key was not found in dictionary cm.lifetimeStats" exception.
	/// </summary>
	/// <param name="statName">TagEnum name of stat.</param>
	/// <returns>Stat amount.</returns>
	public int GetLifetimeQuestStat(TagEnum statName) {
		return cm.GetLifetimeQuestStat(statName);
	}

	/// <summary>
	/// Updates the quest stat associated with the given resource.  Does nothing if passed a quest stat name.
	/// Note: Give it the correct names. nothing will be done if it's wrong. (had to do this with lifetime stats a lot)
	/// </summary>
	/// <param name="statName">TagEnum name of quest stat.</param>
	/// <param name="amount">Amount to add to the quest.</param>
	public void UpdateLifetimeQuestStat(TagEnum statName, int amount) {
		cm.UpdateLifetimeQuestStat(statName, amount);
	}

	public void SetLifetimeQuestStat(TagEnum statName, int amount) {
		cm.SetLifetimeQuestStat(statName, amount);
	}

	public void AddToStash(string type, int level, bool saveState) {
		cm.AddToStash(type, level, saveState);
	}

	public int GetStashCount(string type) {
		return cm.GetStashCount(type);
	}

	public bool StashContains(string type) {
		return cm.StashContains(type);
	}

	public int HighestLevelFromStash(string type) {
		return cm.HighestLevelFromStash(type);
	}

	public int RemoveFromStash(string type) {
		return cm.RemoveFromStash(type);
	}

	public bool CheckForLuckyMarble(TagEnum bagKey) {
		return cm.CheckForLuckyMarble(bagKey);
	}

	public void ResetLuckyMarbleBag(TagEnum bagKey) {
		cm.ResetLuckyMarbleBag(bagKey);
	}

	public int GetTotalMaxStat(TagEnum statName) {
		return cm.GetTotalMaxStat(statName);
	}

	public int GetSpellLevelAllowed(TagEnum spellType) {
		return cm.GetSpellLevelAllowed(spellType);
	}

	public int GetCoalitionLevelAllowed(TagEnum coalition) {
		return cm.GetCoalitionLevelAllowed(coalition);
	}

	//
	// Used for display, which should show things currently in storage, as well as elixirs/brews
	//
	public int GetTotalStat(TagEnum statName) {
		//client model and input to server model is loaded with cm.attribs
		return cm.GetTotalStat(statName) + sm.GetCurrency(statName);
	}

	#region migrated from ClientModel to cm:

	public int GetXPTowardsNextLevel() {
		return cm.GetXPTowardsNextLevel();
	}

	public int GetXPForNextLevel() {
        return cm.GetXPForNextLevel();
    }

	public bool PlayerIsMaxLevel() {
        return cm.PlayerIsMaxLevel();
    }

	public int GetLevel() {
		return cm.GetLevel();
	}

	/// <summary>
	/// Should be the same as GetLevel
	/// </summary>
	/// <returns></returns>
	public int GetPlayerLevel() {
		return cm.GetPlayerLevel();
	}

	public int GetLevel(double xp) {
		return cm.GetLevel(xp);
	}

	/// <summary>
	/// Sets player level by current XP. SHOULD NOT BE NEEDED! Use the StatSpecificLevel methods to access stat level info.
	/// </summary>
    public void UpdatePlayerLevel() {
        cm.UpdatePlayerLevel();
    }

	//sets the stat0 variable changes result
    public void DoPlayerLevelUpRewards() {
		cm.DoPlayerLevelUpRewards();
    }
	#endregion

	#region player attributes:
	//used extensively
	public int GetClanId2() {
		return cm.GetClanId2();
	}

	public string GetAllianceName() {
		return cm.GetAllianceName();
	}

	public int GetAllianceCrest() {
		return cm.GetAllianceCrest();
	}

	public string GetAllianceCrestSprite() {
		return cm.GetAllianceCrestSprite();
	}

	public string GetAllianceCrestIcon() {
		return cm.GetAllianceCrestIcon();
	}

	public int GetAllianceLevel() {
		return cm.GetAllianceLevel();
	}

	public string GetLeagueIcon() {
		return cm.GetLeagueIcon();
	}

	public void IncrementUnseenDefenseHistories() {
		cm.IncrementUnseenDefenseHistories();
	}

	public void ClearUnseenDefenseHistories() {
		cm.ClearUnseenDefenseHistories();
	}

	public int GetUnseenDefenseHistories() {
		return cm.GetUnseenDefenseHistories();
	}

	public void IncrementUnseenAttackHistories() {
		cm.IncrementUnseenAttackHistories();
	}

	public void ClearUnseenAttackHistories() {
		cm.ClearUnseenAttackHistories();
	}

	public int GetUnseenAttackHistories() {
		return cm.GetUnseenAttackHistories();
	}

	public void IncrementUnseenBattleNotifs() {
		cm.IncrementUnseenBattleNotifs();
	}

	public void ClearUnseenBattleNotifs() {
		cm.ClearUnseenBattleNotifs();
	}

	public int GetUnseenBattleNotifs() {
		return cm.GetUnseenBattleNotifs();
	}

	public void SetAllianceNameAndCrest(string name, int crest) {
		cm.SetAllianceNameAndCrest(name, crest);
	}

	public void SetClanId2(int clanId) {
		cm.SetClanId2(clanId);
	}

	public bool IsInAlliance() {
		return cm.IsInAlliance();
	}

	public AllianceRank GetAllianceRank() {
		return cm.GetAllianceRank();
	}

	public bool AllianceRankAtLeast(AllianceRank rank) {
		return cm.AllianceRankAtLeast(rank);
	}

	public void SetAllianceRank(AllianceRank rank) {
		cm.SetAllianceRank(rank);
	}

	public bool GetWorldWarPreference() {
		return cm.GetWorldWarPreference();
	}

	public void SetWorldWarPreference(bool status) {
		cm.SetWorldWarPreference(status);
	}

	//new methods called in client and server model for joining and leaving alliance:
	public void JoinAlliance(int allianceId, string message, Action<bool> OnComplete) {
		cm.JoinAlliance(allianceId, message, OnComplete);
	}

	// called by BarbarianKingTabController.OnWebResponse (on any error)
	// 		MailMessageUI.Alliance_OnLeave line 1671
	public void LeaveAlliance(Action OnComplete) {
		cm.LeaveAlliance(OnComplete);
	}
	#endregion

	#region level setting functions:
	public int GetActiveBaseLayout() {
		return cm.GetActiveBaseLayout();
	}

	public int GetActiveWarBaseLayout() {
		return cm.GetActiveWarBaseLayout();
	}

	public void SetActiveWarBaseLayout(int layout) {
		cm.SetActiveWarBaseLayout(layout);
	}

	public void SetActiveBaseLayout(int newLayout, bool activate = false) {
		cm.SetActiveBaseLayout(newLayout, activate);
	}

	/// <summary>
	/// Sets active Regular and WarZone layouts based on player's age.
	/// </summary>
	public void SetMapEditorLayouts() {
		cm.SetMapEditorLayouts();
	}

	public void InitStartTime() {
		cm.InitStartTime();
	}
	#endregion

	public object GetReplaySaveData() {
		return cm.GetReplaySaveData();
	}

	public bool HasBeenLoaded() {
        return cm.HasBeenLoaded();
    }

	/// <summary>
	/// Returns a dictionary of all data that is to be saved / sent to server.
	/// </summary>
	/// <returns></returns>
	public Dictionary<string, object> GetSaveData(bool savePlayerId = true, bool isWorldWar = false) {
		return cm.GetSaveData(savePlayerId: savePlayerId, isWorldWar: isWorldWar);
	}
			
	/// <summary>
	/// Loads legacy inventory data as passed from back-end.
	/// </summary>
	/// <param name="obj">Raw data object</param>
	public void LoadLegacyInventory(object obj) {
		cm.LoadLegacyInventory(obj);
	}
	
	/// <summary>
	/// A null data object is ignored, leaving existing mastery state untouched.
	/// </summary>
	public void PrepMasteryDataForReplay(object data) {
		if (data != null) {
			sm.PrepMasteryDataForReplay(data);
		}
	}

	public object GetMasteryData() {
		return sm.GetMasteryData();
	}

	public void ProcessNonPersistentNationDelta(TagEnum nation, bool shouldSubtractNonPersistentDeltas = false) {
		cm.ProcessNonPersistentNationDelta(nation, shouldSubtractNonPersistentDeltas);
	}

	#region nation:
	public void SyncAlliancePerks() {
		cm.SyncAlliancePerks();
	}
	
	public void LoadNonPersistentNationBonuses() {
		cm.LoadNonPersistentNationBonuses();
	}
	
	public bool HasSelectedNation() {
		return cm.HasSelectedNation();
	}

	public bool HasSelectedDesiredNation() {
		return cm.HasSelectedDesiredNation();
	}

	public void SetNation(TagEnum nation, bool clearDesiredNationBonus = true) {
		cm.SetNation(nation, clearDesiredNationBonus);
	}

	public void SetStoreTab(string tab) {
		cm.SetStoreTab(tab);
	}

	public void SetDesiredNation(TagEnum nation, bool clearNationBonus = true) {
		cm.SetDesiredNation(nation, clearNationBonus);
	}

	public void ClearNationBonuses(bool clearNationBonus = true, bool clearDesiredNationBonus = true) {
		cm.ClearNationBonuses(clearNationBonus, clearDesiredNationBonus);
	}

	public TagEnum GetNation() {
		return cm.GetNation();
	}

	public TagEnum GetDesiredNation() {
		return cm.GetDesiredNation();
	}

	public string GetCurrentStoreTab() {
		return cm.GetCurrentStoreTab();
	}
	#endregion

	public double GetTroopRequestTimeRemaining() {
		return cm.GetTroopRequestTimeRemaining();
	}

	//returns true when created (?)
	public bool FulfillEntitySpeedupRequest(SpeedUpRequestMessage message, Action<Dictionary<string, object>> OnComplete) {
		return cm.FulfillEntitySpeedupRequest(message, OnComplete);
	}

	//called in BuildingTouchController.OnTouchUp
	public void BumpMessage(EntityController ec, SpeedUpRequestMessage message) {
		cm.BumpMessage(ec, message);
	}

	//called from momentumgui
    public void SendOutEntitySpeedupRequest(EntityController ec) {
		cm.SendOutEntitySpeedupRequest(ec);
    }

    public int GetExtraDonationCap() {
        return cm.GetExtraDonationCap();
    }

	// Called from RoomViewController.Replay
	// and RequestTroopsController.OnShareButtonClick - share button on alliance chat window
	public void SendOutReplayMessage(string replayMessage, AttackHistoryData ahd, string version) {
		cm.SendOutReplayMessage(replayMessage, ahd, version);
	}

	//called from accountvariables on challenge start
	public void SendOutChallengeMessage(string replayMessage, int baseLayout, bool isWorldWar) {
		cm.SendOutChallengeMessage(replayMessage, baseLayout, isWorldWar);
	}

	//called from dialogwin.
	public void RegisterChallengeAttack(string messageId) {
		cm.RegisterChallengeAttack(messageId);
	}

	public void ClearChallengeAttacked(string messageId) {
		cm.ClearChallengeAttacked(messageId);
	}

	public bool HasAttackedChallenge(string messageId) {
		return cm.HasAttackedChallenge(messageId);
	}

	//MOVED FROM ACCOUNT VARIABLES
	public string GetDonateMessage() {
		return cm.GetDonateMessage();
	}

	public string GetTravelingMerchantHash() {
		return cm.GetTravelingMerchantHash();
	}

	public void SetTravelingMerchantHash() {
		cm.SetTravelingMerchantHash();
	}

	public void SendOutTroopRequest(string donateMessage) {
		cm.SendOutTroopRequest(donateMessage);
	}

	public bool CanTroopRequest() {
		return cm.CanTroopRequest();
	}

	public bool CanTroopRequestWithCrowns() {
		return cm.CanTroopRequestWithCrowns();
	}

	// Called by setatlasvars.
	public void LoadPurchaseData(object objData) {
		cm.LoadPurchaseData(objData);
	}

	// This is used in two places:
	// VisitNeighborClasses.EnterNeighborState (where Clan troops are being dropped)
	// BuildingProducerController.ApplyBenefitsImpl (just calculating something)
	public void LoadSpellData(object data) {
		cm.LoadSpellData(data);
	}

	// data for a user, grover.LoadData when in replay mode, and server model when not in replay mode
	public void LoadData(object objData) {
		cm.LoadData(objData);
	}

	public void LoadAlliance(object obj) {
		cm.LoadAlliance(obj);
	}

	//called from creategame and creategame2 and creategamewithchallenge
	public void OnAllianceCreated() {
		cm.OnAllianceCreated();
	}

	//called from battlemgr.create
	public void WorldWarSetDonatedDefenders(List<TroopModel> donatedDefenders) {
		cm.WorldWarSetDonatedDefenders(donatedDefenders);
	}
	
	public void WorldWarSetDonatedTroopSpells(List<SpellBucket> donatedTroopSpells) {
		cm.WorldWarSetDonatedTroopSpells(donatedTroopSpells);
	}

	//returns m_DonatedTroops2 clone (new list) in outnumbered sim
	public List<TroopModel> GetDonatedTroops2() {
		return cm.GetDonatedTroops2();
	}

	//only resets the troop win with global action. world warfare onswitch. does not change it on the server
	public void ClearDonatedTroops2() {
		cm.ClearDonatedTroops2();
	}

	// Used by RolodexTroopController to add donated troops to the player.
	public void AddDonatedTroop2(TroopModel troopModel) {
		cm.AddDonatedTroop2(troopModel);
	}

	public bool HasDonatedTroops2() {
		//offense.controller.checkTroopsAvail
		return cm.HasDonatedTroops2();
	}

	public void DonateTroop(TroopRequestMessage trm, TagEnum troopType) {
		cm.DonateTroop(trm, troopType);
	}

	//called from battlemgr
	public void OnSpellCast(TagEnum spell) {
		cm.OnSpellCast(spell);
	}

	//called from battlemgr
	public void OnTroopDeployed(TagEnum troop) {
		cm.OnTroopDeployed(troop);
	}

	//battlehelper. in outnumbered this creates new list each time
	public void DropDonatedTroops(Vector3 pos) {
		cm.DropDonatedTroops(pos);
	}
	
	//called from battlehelper
	public void DropMercenaryArmy(Vector3 pos) {
		cm.DropMercenaryArmy(pos);
	}
	
	//called from battlehelper and battlemanager
	public void SetTroopTacticsUsed(List<TagEnum> troopTacticsUsed) {
		cm.SetTroopTacticsUsed(troopTacticsUsed);
	}

	public List<TagEnum> GetTroopTacticsUsed() {
		return cm.GetTroopTacticsUsed();
	}

	public void ClearTroopTacticsUsed() {
		cm.ClearTroopTacticsUsed();
	}

	//used in LoadingArtDepot and Create
	/// <summary>
	/// Returns the player's age.
	/// </summary>
	/// <returns>Player age</returns>
	public int GetAge() {
		return cm.GetAge();
	}

	public int GetMaxResourceQuantity(TagEnum key) {
		return cm.GetMaxResourceQuantity(key);
	}

	public bool CanHoldMoreResource(TagEnum key) {
		return cm.CanHoldMoreResource(key);
	}
	#region level for individual training:
	/// <summary>
	/// Goes from queue and raises a level.  Only called in 1 location, seems to handle if
	/// more than 1 is in the queue and adds those levels too.
	/// </summary>
	public void UpgradeTroopLevel(TagEnum troopType) {
		cm.UpgradeTroopLevel(troopType);
	}

	public void RemoveTroopLevel(TagEnum troopType) {
		cm.RemoveTroopLevel(troopType);
	}

	public int GetTroopLevel(TagEnum troopType) {
		return cm.GetTroopLevel(troopType);
	}
	#endregion

	#region level for multiple training:
	//works off a different set from regular lvl.  no queue, just what the target lvl is
	public void UpgradeCoalitionLevel(TagEnum coalition) {
		cm.UpgradeCoalitionLevel(coalition);
	}

	public int GetCoalitionLevel(TagEnum coalition) {
		return cm.GetCoalitionLevel(coalition);
	}
	#endregion

	//called from entitymgr line 128 get dead reset level on death
	public void ResetEventTroopLevel(TagEnum troopType) {
		cm.ResetEventTroopLevel(troopType);
	}

	//outnumbered references only
	public void UnlockTroop(TagEnum troopType) {
		cm.UnlockTroop(troopType);
	}

	//trainwindowcontroller
	public bool IsTroopUnlocked(TagEnum troopType) {
		return cm.IsTroopUnlocked(troopType);
	}

	//forced to use from statsmgr, mostly checking values
	public string GetStatsDebugString() {
		return cm.GetStatsDebugString();
	}

	public void SaveTreatyTimes() {
		cm.SaveTreatyTimes();
	}

	//utility.setalltreaties, in winmgr
	public void SetTreatyStartTime(TagEnum key, int amount) {
		cm.SetTreatyStartTime(key, amount);
	}

	#region store notification:
	//mostly used in case of a certain website based event
	public void EnableStoreNotification(TagEnum key) {
		cm.EnableStoreNotification(key);
	}

	public void EnableAllStoreNotifications() {
		cm.EnableAllStoreNotifications();
	}

	public void DisableStoreNotification(TagEnum key) {
		cm.DisableStoreNotification(key);
	}

	public void DisableAllStoreNotifications() {
		cm.DisableAllStoreNotifications();
	}

	public bool ShouldShowStoreNotification(TagEnum key) {
		return cm.ShouldShowStoreNotification(key);
	}

	//used forever (quite a few times each frame)
	public bool AnyTabNotificationActive() {
		return cm.AnyTabNotificationActive();
	}
	#endregion

	public List<TagEnum> GetActiveTroopAttackBlessingBuffs() {
		return cm.GetActiveTroopAttackBlessingBuffs();
	}

	#region defense notification:
	public bool AnyDefenseNotificationActive() {
		return cm.AnyDefenseNotificationActive();
	}
	#endregion

	public int GetNextMatchCost() {
		return cm.GetNextMatchCost();
	}

	public void StoreAttackBlessings() {
		cm.StoreAttackBlessings();
	}

	public void StoreSpoilsOfWarTechs() {
		cm.StoreSpoilsOfWarTechs();
	}

	public List<TagEnum> GetAttackBlessings() {
		return cm.GetAttackBlessings();
	}

	public List<string> GetSpoilsOfWarTechs() {
		return cm.GetSpoilsOfWarTechs();
	}

	public void ClearCloudChunk() {
		cm.ClearCloudChunk();
	}
	#region promotional deal properties
	public int GetSpecialDealIndex() {
		return cm.GetSpecialDealIndex();
	}

	public double GetSpecialDealExpireTime() {
		return cm.GetSpecialDealExpireTime();
	}

	public void SetSpecialDealIndex(int index) {
		cm.SetSpecialDealIndex(index);
	}

	public void SetSpecialDealExpireTime(double durationInSeconds) {
		cm.SetSpecialDealExpireTime(durationInSeconds);
	}

	public double GetSpecialDealCooldownTime(int id) {
		return cm.GetSpecialDealCooldownTime(id);
	}

	public void SetSpecialDealCooldownTime(int id, double cooldownTime) {
		cm.SetSpecialDealCooldownTime(id, cooldownTime);
	}
	#endregion

	//called when all the win is dismissed
	public void SetPromoWinLastSeenTime(string hash, bool isSale, bool isSpecialDeal) {
		cm.SetPromoWinLastSeenTime(hash, isSale, isSpecialDeal);
	}

	public void UpdatePromoViewTime(string hash, bool isSale, bool isSpecialDeal, float deltaTime) {
		cm.UpdatePromoViewTime(hash, isSale, isSpecialDeal, deltaTime);
	}

	public string GetLastSeenTravelingMerchantPopup() {
		return cm.GetLastSeenTravelingMerchantPopup();
	}

	public void SetLastPurchasedAgeUpDeal(string hash) {
		cm.SetLastPurchasedAgeUpDeal(hash);
	}

	public string GetLastPurchasedAgeUpDeal() {
		return cm.GetLastPurchasedAgeUpDeal();
	}

	//called on creation
	public void InitConditionals() {
		cm.InitConditionals();
	}
	
	//called on world creation
	public void InitMinCrownThresholdConditionals() {
		cm.InitMinCrownThresholdConditionals();
	}
	
	//called on winmgr show promo win
	public void UpdateConditional(ConditionalID conditional, int amount = 1, string extraData = "") {
		cm.UpdateConditional(conditional, amount, extraData);
	}

	//called on world start battle
	public void UpdateComparisonConditional(ConditionalID conditional, int comparisonValue) {
		// Passes the comparison value as the amount argument of the general conditional update.
		// Extra data is left at its default.
		cm.UpdateConditional(conditional, comparisonValue);
	}

	//called on winmgr show promo win
	public void UpdateCurrentPackageId(string packageId) {
		cm.UpdateCurrentPackageId(packageId);
	}

	public bool CheckConditionalSaleStatus(bool bypassRailsCheck = false) {
		return cm.CheckConditionalSaleStatus(bypassRailsCheck);
	}

	//this is only called once (atlas doc module)
	public ConditionalInfo GetConditionalInfo(string saleHash) {
		return cm.GetConditionalInfo(saleHash);
	}

	//called on world start battle, then laziliy thereafter
	public ConditionalInfo AddConditionalInfo(string saleHash) {
		return cm.AddConditionalInfo(saleHash);
	}

	//called on battle end
	public void UpdateFulfillSessionAmount() {
		cm.UpdateFulfillSessionAmount();
	}

	//lots of places
	public bool HasSeenPromo(string hash, bool isSale, bool isSpecialDeal) {
		return cm.HasSeenPromo(hash, isSale, isSpecialDeal);
	}
	
	//------------------------------------------------------------------------------------------
	// title: CanSeePromo
	// arguments: null
	// return: bool
	// descrip: determines if there are promotions the player hasn't seen yet
	//------------------------------------------------------------------------------------------
	//used by multiple win controllers to decide if next button should show
	public bool CanSeePromo() {
		return cm.CanSeePromo();
	}
	
	//initsalewin, mute, followonwinsequence
	public bool CanSeePromo(string hash, out bool isSale) {
		return cm.CanSeePromo(hash, out isSale);
	}
	
	#region remove popup info:
	public void RemovePopupInfo(string hash) {
		cm.RemovePopupInfo(hash);
	}

	#region deletion
	public void CleanUpPromoInfos() {
		cm.CleanUpPromoInfos();
	}

	public void CleanUpSaleInfos() {
		cm.CleanUpSaleInfos();
	}

	public void CleanUpTreasurePassIds() {
		cm.CleanUpTreasurePassIds();
	}
	#endregion
	#endregion

	public int GetSaleRemainingAmount(string hash) {
		return sm.GetSaleRemainingAmount(hash);
	}

	//called in WorldMapController
	public void SetEventAmount(int amount) {
		cm.SetEventAmount(amount);
	}

	//called in ClanWinController.FillAllianceInfoWithData
	public void AddAllianceBookmark(int id, string name, int crest, string privacy, int memberCount, int rating, int glory, int level) {
		cm.AddAllianceBookmark(id, name, crest, privacy, memberCount, rating, glory, level);
	}

	//called in ClanWinController.FillAllianceInfoWithData
	public void RemoveAllianceBookmark(int id) {
		cm.RemoveAllianceBookmark(id);
	}

	//called in ClanWinController.FillAllianceInfoWithData
	public bool IsAllianceBookmarked(int id) {
		return cm.IsAllianceBookmarked(id);
	}

	//called in ClanWinController.FillAllianceInfoWithData
	public void UpdateBookmark(int id, string name, int crest, string privacy, int memberCount, int rating, int glory, int level) {
		cm.UpdateBookmark(id, name, crest, privacy, memberCount, rating, glory, level);
	}

	//called in ClanBookmarksListController.GetBookmarkData
	public List<AllianceBookmarkData> GetAllianceBookmarks() {
		return cm.GetAllianceBookmarks();
	}

	public void ValidatePersistentXP() {
		cm.ValidatePersistentXP();
	}

	/// <summary>
	/// Records a completed sale purchase. In order: advances any active charge-up deal, forwards
	/// the purchase to the server model, updates purchase conditionals, then may chain a follow-up
	/// promo window. The charge-up step comes first so its progress is updated before the server
	/// model sees the purchase.
	/// </summary>
	public void PurchasedSale(string hash, PromoConfig config) {
		//this one is the purchase hash, extremely different in the case of sales over iaps
		string purchasedHash = PromoConfig.GetPurchasedSaleId(hash);
		PromoConfig chargeUpSale = PromoConfig.GetChargeUpSale();
		// With no active charge-up deal this whole block is skipped and no progress is recorded
		// anywhere.
		if (chargeUpSale != null) {
			// Regular sale configs are checked before conditional sale configs. If a hash is in
			// both, only the regular config's cost is counted, so charge-up progress is never
			// added twice for one purchase.
			if (Main.gameConfig.saleConfigs.ContainsKey(hash)) {
				PromoConfig bonusSale = Main.gameConfig.saleConfigs[hash];
				// Buying the charge-up deal itself never advances its own progress. Only sales
				// priced in CASH count. For example, a CASH sale with cost amount 5 adds 5 to the
				// charge-up progress.
				if (bonusSale != chargeUpSale && bonusSale.GetResourceType() == TagEnum.CASH) {
					chargeUpSale.IncrementChargeUpProgress(bonusSale.GetCostAmount());
				}
			} else if (Main.gameConfig.conditionalSaleConfigs.ContainsKey(hash)) {
				PromoConfig conditionalSale = Main.gameConfig.conditionalSaleConfigs[hash];
				if (conditionalSale != chargeUpSale && conditionalSale.GetResourceType() == TagEnum.CASH) {
					chargeUpSale.IncrementChargeUpProgress(conditionalSale.GetCostAmount());
				}
			} else if (hash == Main.GetInstance().pm.GetLastPurchasedAgeUpDeal()) { //must check for ageUpDeal purchase
				chargeUpSale.IncrementChargeUpProgress(lastPurchasedAgeUpDealCost);
			}
		}

		sm.PurchasedSale(hash);

		// An explicit config from the caller wins; otherwise the config is looked up from the
		// hash. If both are null, no conditionals are updated and no follow-up window is shown,
		// although the server model was already told about the purchase above.
		var purchasedConfig = config != null ? config : PromoConfig.GetPurchasedSaleConfig(hash);
		if (purchasedConfig != null) {
			// A sale with more than one package takes the package-based conditional ids. A sale
			// with one or zero packages takes the amount and dollar ids instead.
			var multiPackagePurchased = purchasedConfig.NumSalePackages() > 1;
			//single package sales have multi id as 0, control accordingly
			ConditionalID conPurchasedId = multiPackagePurchased ? ConditionalID.PackagePurchased : ConditionalID.AmountPurchased;
			ConditionalID multiPurchasedId = multiPackagePurchased ? ConditionalID.AmountMultiPackagePurchased : ConditionalID.DollarsMultiPackagePurchased;

			// Both conditionals are tagged with purchasedHash as extra data. The second one is
			// updated with an amount of 2, not 1.
			UpdateConditional(conPurchasedId, 1, purchasedHash);
			UpdateConditional(multiPurchasedId, 2, purchasedHash);

			// The current package id is only recorded for multi-package purchases.
			if (conPurchasedId == ConditionalID.PackagePurchased) {
				string purchasedPackageId = purchasedConfig.GetPackageId();
				UpdateCurrentPackageId(purchasedPackageId);
			}

			// Deal pops not available in rails right now
			bool isRailsEnabled = RailsMgr.Instance.IsEnabled();
			// Despite its name, this flag is true when RailId is null or empty, which means no
			// rail is active. The follow-up window is only considered when rails are disabled and
			// no rail is running.
			bool isInRailsMission = String.IsNullOrEmpty(RailsMgr.Instance.RailId);
			if (!isRailsEnabled && isInRailsMission) {
				//Conditionals handling
				//--------------------------------------------------------------------------
				bool shouldContinue = CheckConditionalSaleStatus();
				
				bool editorWinActive = WinMgr.GetInstance().IsMapEditorWinActive();
				
				//stop chaining if below minimum amount remaining
				bool shouldChainConditional = !(GetSaleRemainingAmount(hash) == 0);
			
				//start of comparison
				if (!shouldContinue && multiPackagePurchased && !editorWinActive && shouldChainConditional) {
					//create the win
					WinMgr.GetInstance().ShowPromoWin(false, -1, false, null, false, hash, false, false, null, null, true);
				}
			}
		}
	}

	public void AddPurchasedSale(int Id) {
		cm.AddPurchasedSale(Id);
	}

	public bool HasPurchasedSale(int Id) {
		return cm.HasPurchasedSale(Id);
	}

	/// <summary>
	/// Checks to see if a rails ftue should be played. 
	/// </summary>
	/// <param name="ftueName">Name of the RailsStep to go to.</param>
	public void DoGloryFtue(string ftueName) {
        // Runs the glory tutorial once. It is skipped while another rail is running, in world-war
        // debug mode, and while a retrain army window is open or pending. This check tests RailId
        // against null only, unlike PurchasedSale, which also treats an empty string as no rail.
        if (GetTotalStat(TagEnum.STAT_FTUE_GLORY) < 1 && RailsMgr.Instance.RailId == null 
			&& !Main.gameConfig.worldWarConfig.debugMode && !WinMgr.GetInstance().IsRetrainArmyWinActive() 
			&& !GlobalVars.PendingRetrainWin) {

			// The rail starts first; then the stat is set to 1 so the check above fails from now
			// on, and the player model is saved so the flag lasts across sessions. Skipping the
			// save would let the tutorial run again after a restart.
			RailsMgr.Instance.Go(ftueName, true);
            SimAdd(TagEnum.STAT_FTUE_GLORY, 1);
            Main.GetInstance().SavePlayerModel();
        }
	}

	/// <summary>
	/// Checks to see if the player is trying to purchase an object for an alliance gift for the first time.
	/// </summary>
	/// <param name="ftueName"></param>
	public void TryAllianceGiftPurchaseFtue(string ftueName) {
		// Same run-once pattern as the glory tutorial. It also requires alliance gifting to be
		// enabled and the player to be in an alliance.
		if (GetTotalStat(TagEnum.STAT_FTUE_ALLIANCE_GIFT_PURCHASE) < 1 && RailsMgr.Instance.RailId == null 
			&& GlobalVars.EnableAllianceGifting && Main.GetInstance().pm.IsInAlliance()) {

			RailsMgr.Instance.Go(ftueName, true);
			SimAdd(TagEnum.STAT_FTUE_ALLIANCE_GIFT_PURCHASE, 1);
			Main.GetInstance().SavePlayerModel();
		}
	}

	public void TryPromoWinFtue() {
		// Run-once pattern: starts the tutorial while the stat is below 1 and no rail is active,
		// then sets the stat and saves.
		if (GetTotalStat(TagEnum.STAT_FTUE_PROMO_WIN) < 1 && RailsMgr.Instance.RailId == null) {
			RailsMgr.Instance.Go("promo_win", true);
			SimAdd(TagEnum.STAT_FTUE_PROMO_WIN, 1);
			Main.GetInstance().SavePlayerModel();
		}
	}

	public void TryShowMeWinFtue() {
		// Run-once pattern: starts the tutorial while the stat is below 1 and no rail is active,
		// then sets the stat and saves.
		if (GetTotalStat(TagEnum.STAT_FTUE_SHOW_ME_WIN) < 1 && RailsMgr.Instance.RailId == null) {
			RailsMgr.Instance.Go("show_me", true);
			SimAdd(TagEnum.STAT_FTUE_SHOW_ME_WIN, 1);
			Main.GetInstance().SavePlayerModel();
		}
	}

	#region star bonus daily limit:
	public void SetStarBonusProgress(int stars) {
		cm.SetStarBonusProgress(stars);
	}

	public void SetStarBonusResetTime(double time) {
		cm.SetStarBonusResetTime(time);
	}
	#endregion

	#region star bonus daily limit:
	public int GetStarBonusProgress() {
		return cm.GetStarBonusProgress();
	}

	public int GetStarBonusMax() {
		return cm.GetStarBonusMax();
	}

	public double GetStarBonusResetTime() {
		return cm.GetStarBonusResetTime();
	}

	public bool IsStarBonusOnCooldown() {
		return cm.IsStarBonusOnCooldown();
	}

	public void AddStarBonusProgress(int stars) {
		cm.AddStarBonusProgress(stars);
	}

	public bool CanClaimStarBonus() {
		return cm.CanClaimStarBonus();
	}
	#endregion

	#region daily videos limit:
	//called immediately after getting server response for video stop.
	public void SetVideosWatchedResetTime(long time) {
		cm.SetVideosWatchedResetTime(time);
	}
	
	public long GetLastDailyVideoResetTime() {
		return cm.GetLastDailyVideoResetTime();
	}
	
	public void SetLastDailyVideoResetTime(long timeSeconds) {
		cm.SetLastDailyVideoResetTime(timeSeconds);
	}
	#endregion

	#region traveling merchant login daily limit:
	public int GetTravelingMerchantNumLogins() {
		return cm.GetTravelingMerchantNumLogins();
	}

	public double GetTravelingMerchantLoginResetTime() {
		return cm.GetTravelingMerchantLoginResetTime();
	}

	public void SetTravelingMerchantLoginResetTime(double time) {
		cm.SetTravelingMerchantLoginResetTime(time);
	}

	public void SetTravelingMerchantNumLogins(int num) {
		cm.SetTravelingMerchantNumLogins(num);
	}

	public void AddLogin() {
		cm.AddLogin();
	}

	//called only in winmgr
	public bool ShouldShowTravelingMerchantWin() {
		return cm.ShouldShowTravelingMerchantWin();
	}

	#endregion

	#region daily videos limit:
	public int GetDailyVideosCompleted() {
		return cm.GetDailyVideosCompleted();
	}

	public void SetDailyVideosCompleted(int amount) {
		cm.SetDailyVideosCompleted(amount);
	}

	public void AddDailyVideosCompleted(int amount) {
		cm.AddDailyVideosCompleted(amount);
	}

	public int GetDailyVideosWatched() {
		return cm.GetDailyVideosWatched();
	}

	public void SetDailyVideosWatched(int amount) {
		cm.SetDailyVideosWatched(amount);
	}

	public void AddDailyVideosWatched(int amount) {
		cm.AddDailyVideosWatched(amount);
	}

	//Used for rewarded ads limits
	public long GetDailyVideoResetTime() {
		// This reads the videos-watched reset time, which is a different value from
		// GetLastDailyVideoResetTime.
		return cm.GetVideosWatchedResetTime();
	}

	public bool CanWatchVideos() {
		return cm.CanWatchVideos();
	}

	public bool AreVideosOnCooldown() {
		return cm.AreVideosOnCooldown();
	}
	#endregion

	#region daily videos limit: (RETRAIN ARMY)
	public void SetNumRetrainVideosWatched(int videos) {
		cm.SetNumRetrainVideosWatched(videos);
	}

	public void SetRetrainVideoResetTime(double time) {
		cm.SetRetrainVideosResetTime(time);
	}

	public void SetArtifactVideosResetTime(double time) {
		cm.SetArtifactVideosResetTime(time);
	}

	public int GetNumRetrainVidoesWatched() {
		return cm.GetNumRetrainVideosWatched();
	}

	public double GetRetrainVideoResetTime() {
		return cm.GetRetrainVideoResetTime();
	}

	public double GetSpeedupVideoResetTime() {
		return cm.GetSpeedupVideoResetTime();
	}

	public double GetArtifactVideoResetTime() {
		return cm.GetArtifactVideoResetTime();
	}
	public bool CanWatchRetrainVideo() {
		return cm.CanWatchRetrainVideo();
	}

	public bool CanWatchSpeedupVideo() {
		return cm.CanWatchSpeedupVideo();
	}

	public bool CanWatchArtifactVideo() {
		return cm.CanWatchArtifactVideo();
	}

	//Adds number of videos watched before reset
	public void AddRetrainVideoViews(int view) {
		// Read-modify-write on the client model. Passing a negative view lowers the count.
		cm.SetNumRetrainVideosWatched(cm.GetNumRetrainVideosWatched() + view);
	}

	//Adds number of videos watched before speedup reset
	public void AddSpeedupVideoViews(int view) {
		cm.SetNumSpeedupVideosWatched(cm.GetNumSpeedupVideosWatched() + view);
	}

	public void SetNumArtifactVideosWatched(int videos) {
		cm.SetNumArtifactVideosWatched(videos);
	}

	public void AddArtifactVideoViews(int view) {
		cm.SetNumArtifactVideosWatched(cm.GetNumArtifactVideosWatched() + view);
	}

	//Used for rewarded ads limits
	public bool AreRetrainVideosOnCooldown() {
		return cm.AreRetrainVideosOnCooldown();
	}

    //check to see if ready for retrain army
    public bool EligibleForRetrain() {
		// Inclusive threshold: a player at exactly RetrainAge is eligible.
		return GetAge() >= GlobalVars.RetrainAge;
	}


	public void SetRetrainArmy(Dictionary<TagEnum, FuzzedInt> troops, Dictionary<TagEnum, int> spentTroops) {
		cm.SetRetrainArmy(troops, spentTroops);
	}
	
	public void ValidateRetrainArmy() {
		cm.ValidateRetrainArmy();
	}

	//called from Entity Mgr.SpawnMercs
	public bool CheckRetrainMercArmySize() {
		return cm.CheckRetrainMercArmySize();
	}
	
	public bool CanRetrainTroops() {
		return cm.CanRetrainTroops();
	}

	// Called from TroopTypeTabController.SubButtonClicked (actually adds it to retrain army/resets the win)
	public void AddToRetrainArmy(TroopModel tm) {
		cm.AddToRetrainArmy(tm);
	}

	// See AlbumWinController.OrderGeneralQueue : Called on album close
	// This user configurable. Idea is to optimize offensive power based on fight expectations.
	public void ReorderTrainGenerals(List<TagEnum> generals) {
		cm.ReorderTrainGenerals(generals);
	}
	
	public void TryToRemoveFromRetrainArmy(TagEnum troopType) {
		cm.TryToRemoveFromRetrainArmy(troopType);
	}

	public void InvalidateRetrainArmy() {
		cm.InvalidateRetrainArmy();
	}

	//called in winmgr
	public void InvalidateRetrainMercenaries() {
		cm.InvalidateRetrainMercenaries();
	}

	//called by a single touch controller
	public void TryToRemoveFromRetrainGenerals(TagEnum general, bool invalidateOnAbsence = false) {
		cm.TryToRemoveFromRetrainGenerals(general, invalidateOnAbsence);
	}
	
	public void InvalidateRetrainGenerals() {
		cm.InvalidateRetrainGenerals();
	}

	//Called for opponents spells in battle sim
	public Dictionary<TagEnum, FuzzedInt> GetRetrainArmy() {
		return cm.GetRetrainArmy();
	}

	public List<TagEnum> GetRetrainGenerals() {
		return cm.GetRetrainGenerals();
	}

	//Helper method to return a player's mercenary troops
	public Dictionary<TagEnum, FuzzedInt> GetRetrainMercenaries() {
		return cm.GetRetrainMercenaries();
	}

	public void SetRetrainSpells() {
		cm.SetRetrainSpells();
	}

	public void ValidateRetrainSpells() {
		cm.ValidateRetrainSpells();
	}

	public void TryToRemoveFromRetrainSpells(TagEnum spellType) {
		cm.TryToRemoveFromRetrainSpells(spellType);
	}

	//called in winmgr
	public void InvalidateRetrainSpells() {
		cm.InvalidateRetrainSpells();
	}
	
	public int GetRemainingDailyVideoCount() {
		// The result can go negative if more videos were completed than there are reward configs
		// now.
		return GetMaxDailyVideoCount() - Main.GetInstance().pm.GetDailyVideosCompleted();
	}

	public int GetMaxDailyVideoCount() {
		//NOTE THIS IS NOT A PLAYER MODEL FUNCTION
		return Main.gameConfig.videoRewardConfigs?.Count ?? 0;
	}
	//Returns number of speedup videos remaining
	public int GetSpeedupVideosRemaining() {
		// The result can go negative if more videos were watched than the configured amount.
		return GlobalVars.VideoRewardSpeedUpWatchAmount - cm.GetNumSpeedupVideosWatched();
	}
	#endregion

	public Dictionary<TagEnum, FuzzedInt> GetRetrainSpells() {
		return cm.GetRetrainSpells();
	}

	/// <summary>
	/// Bit flags returned by GetPlayerBoosts. The last four members all share bit 4, so every
	/// power-plant variant sets the same bit and the result cannot tell them apart.
	/// </summary>
	[Flags]
	public enum boostFlags : long {
        wonder_hanging_gardens = (1 << 0),
        boost_unit_training_time = (1 << 1),
        tech_zeal_chapter1 = (1 << 2),
        event_boost_tactics = (1 << 3),
        event_power_plant = (1 << 4),
        event_cold_war_power_plant = (1 << 4),
        global_expiration_event_power_plant = (1 << 4),
        global_expiration_event_cold_war_power_plant = (1 << 4),

    };
    /// <summary>
    /// Builds a boost bitmask from the wonders and blessings currently present, plus the tech
    /// blessing stat. For example, with hanging gardens and a unit training time blessing, the
    /// result is 1 | 2 = 3. Any power-plant blessing adds 16.
    /// </summary>
    public long GetPlayerBoosts() {
        long ret = 0;
        // Only the wonder_hanging_gardens entity sets a flag here; other wonders are ignored.
        var wonders = Main.GetInstance().tagQuery.Get(TagEnum.wonder);
        foreach(EntityController c in wonders) {
            if (c.entityId == TagEnum.wonder_hanging_gardens) {
                ret |= (long)boostFlags.wonder_hanging_gardens;
            }
        }

        var blessings = Main.GetInstance().tagQuery.Get(TagEnum.blessing);
        foreach(EntityController c in blessings) {
            if (c.entityId == TagEnum.boost_unit_training_time) {
                ret |= (long)boostFlags.boost_unit_training_time;
            } else if ( c.entityId == TagEnum.event_boost_tactics) {
                ret |= (long)boostFlags.event_boost_tactics;
            }
            else if (c.entityId == TagEnum.event_power_plant) {
                ret |= (long)boostFlags.event_power_plant;
            }
            else if (c.entityId == TagEnum.event_cold_war_power_plant) {
                ret |= (long)boostFlags.event_cold_war_power_plant;
            }
            else if (c.entityId == TagEnum.global_expiration_event_power_plant) {
                ret |= (long)boostFlags.global_expiration_event_power_plant;
            }
            else if (c.entityId == TagEnum.global_expiration_event_cold_war_power_plant) {
                ret |= (long)boostFlags.global_expiration_event_cold_war_power_plant;
            }
        }

        // The zeal flag comes from the combined client and server total of the stat, not from any
        // entity.
        if (GetTotalStat(TagEnum.TECH_BLESSING_AMOUNT) > 0) {
            ret |= (long)boostFlags.tech_zeal_chapter1;
        }

        return ret;
    }

    public Dictionary<TagEnum, FuzzedInt> GetSpellInventory() { return cm.GetSpellInventory(); }
	public Dictionary<TagEnum, FuzzedInt> GetSpellLevels() { return cm.GetSpellLevels(); }
	public bool HasSpells { get { return cm.HasSpells; } }
	public int GetSpellCount(TagEnum key) { return cm.GetSpellCount(key); }
	public int GetTotalSpellCount() { return cm.GetTotalSpellCount(); }
	public void AddToSpellInventory(TagEnum name) { cm.AddToSpellInventory(name); }
	public void RemoveSpell(TagEnum name) { cm.RemoveSpell(name); }
	public void MarkSpellUsed(TagEnum name) { cm.MarkSpellUsed(name); }
	public void ClearSpellsUsed() { cm.ClearSpellsUsed(); }
	public void ClearSpellInventory() { cm.ClearSpellInventory(); }
	public void ClearSpellLevels() { cm.ClearSpellLevels(); }
	public void ResetSpells() { cm.ResetSpells(); }
	
	#region level for spell convenience:
	public void UpgradeSpell(TagEnum spell) { cm.UpgradeSpell(spell); }
	public void SetSpellLevel(TagEnum spell, int level) { cm.SetSpellLevel(spell, level); }
	public int GetSpellLevel(TagEnum spell) { return cm.GetSpellLevel(spell); }
	#endregion

	public void StoreCommandPostLoot(object statsHelper) {
		cm.StoreCommandPostLoot(statsHelper);
	}

	//called in resource controller start, fairly often actually
	public void TryLoadCommandPostLoot() {
		cm.TryLoadCommandPostLoot();
	}

	public void SetReplayShareTime() {
		cm.SetReplayShareTime();
	}

	//called all the time
	public bool CanShareReplay() {
		return cm.CanShareReplay();
	}

	public double ReplayShareCooldownRemaining() {
		return cm.ReplayShareCooldownRemaining();
	}

	/// <summary>
	/// Sets the amount of time in secs that must pass between challenge requests.
	/// </summary>
	public void SetChallengeRequestTime() {
		cm.SetChallengeRequestTime();
	}

	//included only in chat win
	public bool CanChallengeRequest() {
		return cm.CanChallengeRequest();
	}

	public double ChallengeRequestCooldownRemaining() {
		return cm.ChallengeRequestCooldownRemaining();
	}

	public void SetMapEditTime(int layout) {
		cm.SetMapEditTime(layout);
	}

	/// <summary>
	/// Determines if enough time has passed since the last time the map layout was edited.
	/// </summary>
	//called only in chat initialize
	public bool CanChallengeLayout(int layout) {
		return cm.CanChallengeLayout(layout);
	}

	public double MapEditCooldownRemaining(int layout) {
		return cm.MapEditCooldownRemaining(layout);
	}
	#region defensive coalitions:
	public Dictionary<TagEnum, int> GetDefensiveCoalitionTypeAndLevels() {
		return cm.GetDefensiveCoalitionTypeAndLevels();
	}
	#endregion

	// Facebook / Push notifications
	public bool GetNotificationPreference() { return cm.GetNotificationPreference(); }
	public void AddNotificationSetting(TagEnum key) { cm.AddNotificationSetting(key); }
	public void RemoveNotificationSetting(TagEnum key) { cm.RemoveNotificationSetting(key); }
	public bool HasNotificationSetting(TagEnum key) { return cm.HasNotificationSetting(key); }

	#region challenging:
	public void SetChallengeMessage(string id) {
		cm.SetChallengeMessage(id);
	}

	public void ResetChallengeMessage() {
		cm.ResetChallengeMessage();
	}

	//called in multiple challenge requests
	public string GetChallengeMessage() {
		return cm.GetChallengeMessage();
	}

	public void SetChallengeString(string message) {
		cm.SetChallengeString(message);
	}

	//accountvariables
	public string GetChallengeString() {
		return cm.GetChallengeString();
	}
	#endregion

	// Used primarily by the chatwin controller to remove a message. Added to support a UI action w/ the defense win.
	public void RemoveChatMessage(IMessage message) {
		cm.RemoveChatMessage(message);
	}

	public int GetObjectBlobVersion() {
		return cm.GetObjectBlobVersion();
	}

    public void SetObjectBlobVersion(int version) {
		cm.SetObjectBlobVersion(version);
    }

    #region alliance:
    public void ClearAlliancePerks() {
		cm.ClearAlliancePerks();
	}

	public void ClearAllianceLevel() {
		cm.ClearAllianceLevel();
	}
    #endregion

    #region troop level for donations:
    public int GetDonateLevel(TagEnum troopType) {
		return cm.GetDonateLevel(troopType);
	}
	#endregion

	/// <summary>
	/// Scales entity level from player age with a floor of 1. Age 7 gives 3, and any age of 5 or
	/// below gives 1.
	/// </summary>
	public int GetScaledEntityLevel() {
		return Math.Max(1, this.GetAge() - 4);
	}

	/// <summary>
	/// Returns true if the player has seen all of the treasure pass sales. Used by the notification scheduler.
	/// </summary>
	public bool HasSeenAllTreasurePassSales {
		get {
			Dictionary<string, TreasurePassEventConfig> configs = Main.gameConfig.treasurePassEventConfigs;
			// When there is no client model or no treasure pass config, this reports "seen", so
			// the notification scheduler does nothing.
			if (this.cm == null || configs == null || configs.Count <= 0) {
				return true;
			}
			foreach (var config in configs) {
				// A pass counts as handled if it has been seen or if the server model reports a
				// daily login bonus for it. One pass that is neither makes the whole result false.
				if (!this.cm.HasSeenTreasurePassId(config.Key)
					&& !this.sm.HasDailyLoginBonus(config.Key)) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Returns true if the player has seen the current traveling merchant.
	/// </summary>
	public bool HasSeenCurrentTravelingMerchant {
		get {
			// With no client model, or when no traveling merchant is active, this reports "seen".
			if (this.cm == null || !GlobalVars.TravelingMerchantIsActive) {
				return true;
			}
			return cm.LastTravelingMerchantHashSeen == GlobalVars.TravelingMerchantHash;
		}
	}
	/// <summary>
	/// Loads nation bonuses first, then mastery and museum bonuses, then syncs alliance perks last.
	/// </summary>
	public void LoadNonPersistentBonuses(bool isWorldWar) {
		LoadNonPersistentNationBonuses();
		sm.LoadNonPersistentMasteryBonuses();
		sm.LoadNonPersistentMuseumBonuses(isWorldWar);
		SyncAlliancePerks();
	}

	public double GetTimedQuestTimestamp() {
		return cm.GetTimedQuestTimestamp();
	}

	/// <summary>
	/// Sets the timestamp for the weekend/timed quest start (to enforce resetting this weekend for example on the client)
	/// </summary>
	public void SetTimedQuestTimestamp(double time) {
		cm.SetTimedQuestTimestamp(time);
	}

	public object GetMuseumData() {
		return sm.GetMuseumData();
	}

	public void PrepMuseumDataForReplay(object data) {
		// A null data object is ignored, leaving existing museum state untouched.
		if (data != null) {
			sm.PrepMuseumDataForReplay(data);
		}
	}
	#endregion
}
