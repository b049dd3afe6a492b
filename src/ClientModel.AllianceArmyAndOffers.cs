/*
 * Keeps the player's client-side alliance, army and offer state. Nation and alliance-perk bonuses
 * are added as non-persistent stats and recorded, so that a later clear subtracts exactly what was
 * added. Troop, speed-up, replay and challenge requests go to chat through the server, with
 * cooldowns measured as a stored timestamp plus a constant against Main.getTime. Troop levels,
 * spell counts and levels, retrain amounts and bought sale ids are held as FuzzedInt, each created
 * and read with one static coefficient set per kind of value. Promotion, sale and video state is
 * kept in memory, and only some setters save the player model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ClientModel {

	/// <summary>
	/// Returns the level a donated troop gets: the researched level, raised to the level that the
	/// game config's troopAges table gives for the alliance donation-upgrade perk tier. A tier that
	/// is a key uses that entry, and a tier above every key uses the highest key's entry. A tier
	/// between keys, a zero tier, or a troop without a table keeps the researched level. Example:
	/// table {1:3, 2:5}, tier 4, researched level 2: there is no key 4 and the highest key is 2, so
	/// the result is 5.
	/// </summary>
	public int GetDonateLevel(TagEnum troopType) {
		int donateUpgrade = GetTotalStat(TagEnum.alliance_perk_donation_upgrade);
		int normalLevel = GetTroopLevel(troopType);
		if (donateUpgrade > 0 && Main.gameConfig.troopAges.ContainsKey(troopType)) {
			Dictionary<int, int> upgrades = Main.gameConfig.troopAges[troopType];
			if (upgrades.ContainsKey(donateUpgrade)) {
				int donateLevel = upgrades[donateUpgrade];
				// A granted level only ever raises the result, and an entry of 0 or less grants
				// nothing. Example: entry 2 with researched level 4 keeps 4.
				if (donateLevel > 0 && donateLevel > normalLevel) {
					normalLevel = donateLevel;
				}
			}
			else {
				// Find the max provided level.
				int maxProvidedLevel = 0;
				foreach (int upgradeLevel in upgrades.Keys) {
					if (upgradeLevel > maxProvidedLevel) {
						maxProvidedLevel = upgradeLevel;
					}
				}
				// A missing tier below the highest key falls through with no grant; only a tier
				// past the top uses the top entry.
				if (donateUpgrade > maxProvidedLevel) {
					// We have exceeded the max level given, so grant max level ignoring donation upgrades.
					int donateLevel = upgrades[maxProvidedLevel];
					if (donateLevel > 0 && donateLevel > normalLevel) {
						normalLevel = donateLevel;
					}
				}

			}
		}
		return normalLevel;
	}

	private static FuzzingCoefficients serverCrownCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 4197233315,
		xor2 = 600678164
	};

	private static FuzzingCoefficients serverStarterCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 4197233315,
		xor2 = 600678164
	};

	/// <summary>
	/// Used here for troop levels, for retrain troop, spell and mercenary amounts, and for
	/// purchased sale ids.
	/// </summary>
	public static FuzzingCoefficients amountCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 882503663,
		xor2 = 3544255921
	};

	/// <summary>
	/// Used for spell inventory counts and for the counts of spells used, so ResetSpells reads and
	/// writes both with the same set.
	/// </summary>
	public static FuzzingCoefficients spellCountCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 3096770492,
		xor2 = 2610937087
	};

	/// <summary>
	/// Used only for spell levels.
	/// </summary>
	public static FuzzingCoefficients spellLevelCoefficients = new FuzzingCoefficients () {
		random = 123456789,
		xor1 = 842641608,
		xor2 = 1201871419
	};

	public static FuzzingCoefficients cmCoef = new FuzzingCoefficients () {
        random = 123456789,
		xor1 = 2714890842,
		xor2 = 2267776551
	};

	// ======================================================================
	// Cooldowns that the game data does not set (seconds)
	private const double TROOP_REQUEST_COOLDOWN = 1200.0;
	/// <summary>
	/// Replay sharing and challenge posting each keep their own timer; posting a challenge also
	/// needs the layout unedited for MAP_EDIT_COOLDOWN.
	/// </summary>
	private const double REPLAY_SHARE_COOLDOWN = 300.0;
	private const double CHALLENGE_REQUEST_COOLDOWN = 300.0;
	private const double MAP_EDIT_COOLDOWN = 600.0;
	/// <summary>
	/// AddStarBonusProgress clamps progress to this cap, and CanClaimStarBonus needs the cap
	/// reached.
	/// </summary>
	private const int STAR_BONUS_MAX = 5;
	private const int RETRAIN_VIDEO_WATCH_AMOUNT = 1;
	private const int NEXT_MATCH_COST_PER_AGE = 50;

	/// <summary>
	/// Troops donated to this player, merged per type, level and nation by AddDonatedTroop2.
	/// </summary>
	private List<TroopModel> m_donatedTroops2 = new List<TroopModel>();
	/// <summary>
	/// Nation whose non-persistent deltas are currently added, or DEFAULT when none are.
	/// ClearNationBonuses subtracts by this tag, not by m_nation, so it takes back what was really
	/// added even after m_nation changed.
	/// </summary>
	private TagEnum m_nationBonusApplied = TagEnum.DEFAULT;
	/// <summary>
	/// Same record for the desired nation's deltas.
	/// </summary>
	private TagEnum m_desiredNationBonusApplied = TagEnum.DEFAULT;
	/// <summary>
	/// Total added per perk effect key by SyncAlliancePerks, kept so ClearAlliancePerks subtracts
	/// exactly those totals.
	/// </summary>
	private Dictionary<TagEnum, int> m_alliancePerksApplied = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
	/// <summary>
	/// Per-key store notifications; while m_allStoreNotifications is set, every key counts as on
	/// regardless of this set.
	/// </summary>
	private HashSet<TagEnum> m_storeNotifications = new HashSet<TagEnum>();
	private bool m_allStoreNotifications;

	// ======================================================================
	// Nation
	public TagEnum GetNation() {
		return m_nation;
	}

	public TagEnum GetDesiredNation() {
		return m_desiredNation;
	}

	public bool HasSelectedNation() {
		// DEFAULT means no nation is chosen.
		return m_nation != TagEnum.DEFAULT;
	}

	public bool HasSelectedDesiredNation() {
		return m_desiredNation != TagEnum.DEFAULT;
	}

	/// <summary>
	/// Takes back the current nation's bonus before switching, then applies the new one. With a
	/// nation other than DEFAULT, LoadNonPersistentNationBonuses clears the desired nation's bonus
	/// anyway, so clearDesiredNationBonus = false only keeps it when the nation is set to DEFAULT.
	/// </summary>
	public void SetNation(TagEnum nation, bool clearDesiredNationBonus = true) {
		ClearNationBonuses(true, clearDesiredNationBonus);
		m_nation = nation;
		attribs.attribs[ATTRIB_NATION] = nation.ToString();
		LoadNonPersistentNationBonuses();
	}

	/// <summary>
	/// With clearNationBonus = false and a nation already chosen, the nation's bonus stays applied
	/// and nothing is added for the desired nation, because a chosen nation takes precedence. With
	/// true, the nation's bonus is taken back and then added again by the load.
	/// </summary>
	public void SetDesiredNation(TagEnum nation, bool clearNationBonus = true) {
		ClearNationBonuses(clearNationBonus, true);
		m_desiredNation = nation;
		attribs.attribs[ATTRIB_DESIRED_NATION] = nation.ToString();
		LoadNonPersistentNationBonuses();
	}

	/// <summary>
	/// Takes back the non-persistent bonuses of the nation and/or the desired nation that were applied.
	/// </summary>
	public void ClearNationBonuses(bool clearNationBonus = true, bool clearDesiredNationBonus = true) {
		// Each flag acts only when that bonus is currently applied, so a second call subtracts
		// nothing.
		if (clearNationBonus && m_nationBonusApplied != TagEnum.DEFAULT) {
			ProcessNonPersistentNationDelta(m_nationBonusApplied, true);
			m_nationBonusApplied = TagEnum.DEFAULT;
		}
		if (clearDesiredNationBonus && m_desiredNationBonusApplied != TagEnum.DEFAULT) {
			ProcessNonPersistentNationDelta(m_desiredNationBonusApplied, true);
			m_desiredNationBonusApplied = TagEnum.DEFAULT;
		}
	}

	/// <summary>
	/// Applies the chosen nation's bonuses once; before a nation is chosen, the desired nation's.
	/// </summary>
	public void LoadNonPersistentNationBonuses() {
		if (HasSelectedNation()) {
			// Skipped when the bonus is already applied, so repeated loads never add the deltas
			// twice. Clearing both first removes a desired-nation bonus that was applied before
			// the nation was chosen.
			if (m_nationBonusApplied != m_nation) {
				ClearNationBonuses(true, true);
				ProcessNonPersistentNationDelta(m_nation);
				m_nationBonusApplied = m_nation;
			}
		} else if (HasSelectedDesiredNation() && m_desiredNationBonusApplied != m_desiredNation) {
			// Only the desired nation's bonus is replaced here.
			ClearNationBonuses(false, true);
			ProcessNonPersistentNationDelta(m_desiredNation);
			m_desiredNationBonusApplied = m_desiredNation;
		}
	}

	/// <summary>
	/// Adds each non-persistent player delta of the nation's config, or subtracts it with
	/// shouldSubtractNonPersistentDeltas. A nation with no config or no deltas changes nothing. A
	/// clear undoes the earlier add by running the same deltas through the subtract pass.
	/// </summary>
	public void ProcessNonPersistentNationDelta(TagEnum nation, bool shouldSubtractNonPersistentDeltas = false) {
		NationConfig config = NationConfig.Get(nation);
		if (config == null || config.nonPersistentPlayerDeltas == null)
			return;
		foreach (DeltaConfig delta in config.nonPersistentPlayerDeltas) {
			if (shouldSubtractNonPersistentDeltas)
				SubtractNonPersistent(delta.tag, delta.GetAmount());
			else
				AddNonPersistent(delta.tag, delta.GetAmount());
		}
	}

	public string GetCurrentStoreTab() {
		string tab;
		// Returns an empty string when no tab was ever stored.
		return attribs.attribs.TryGetValue(ATTRIB_CURRENT_STORE_TAB, out tab) ? tab : string.Empty;
	}

	public void SetStoreTab(string tab) {
		attribs.attribs[ATTRIB_CURRENT_STORE_TAB] = tab;
	}

	public int GetAge() {
		string age;
		int result = 1;
		// Missing AGE gives 1. A stored value that does not parse gives 0, because int.TryParse
		// sets its out argument to 0 on failure.
		if (attribs.attribs.TryGetValue("AGE", out age))
			int.TryParse(age, out result);
		return result;
	}

	public int GetMaxResourceQuantity(TagEnum key) {
		return GetTotalMaxStat(key);
	}

	public bool CanHoldMoreResource(TagEnum key) {
		// Returns true while the total is below the max; a total equal to the max counts as full.
		return GetTotalStat(key) < GetTotalMaxStat(key);
	}

	public int GetNextMatchCost() {
		// Example: age 4 gives 4 * 50 = 200.
		return GetAge() * NEXT_MATCH_COST_PER_AGE;
	}

	public string GetStatsDebugString() {
		return Util.JsonSerialize(m_stats.GetFullSaveObject());
	}

	/// <summary>
	/// Level 0, or a level with no threshold entry, leaves XP alone. Example: at level 5 with
	/// threshold 1000, XP 800 is set to 1000, and XP 1200 is kept.
	/// </summary>
	public void ValidatePersistentXP() {
		// XP below the threshold of the level already reached is raised back to it.
		if (m_playerLevel > 0 && m_totalXPForLevel.ContainsKey(m_playerLevel) && m_stats.Get(TagEnum.XP) < m_totalXPForLevel[m_playerLevel])
			m_stats.Set(TagEnum.XP, m_totalXPForLevel[m_playerLevel]);
	}

	public void SetTreatyStartTime(TagEnum key, int amount) {
		m_stats.Set(key, amount);
	}

	/// <summary>
	/// SetTreatyStartTime only changes the in-memory stat; the times reach storage through this
	/// save.
	/// </summary>
	public void SaveTreatyTimes() {
		Main.GetInstance().SavePlayerModel();
	}

	public void SetEventAmount(int amount) {
		attribs.attribs["event_amount"] = amount.ToString();
	}

	public int GetObjectBlobVersion() {
		return m_objectBlobVersion;
	}

	public void SetObjectBlobVersion(int version) {
		m_objectBlobVersion = version;
	}

	public void ClearCloudChunk() {
		// Turns off all four sky layers and zeroes all three chunk indices of each.
		cloudActive = birdActive = skyActive = sunActive = false;
		currentCloudChunk = cloudChunk = newCloudChunk = 0;
		currentBirdChunk = birdChunk = newBirdChunk = 0;
		currentSkyChunk = skyChunk = newSkyChunk = 0;
		currentSunChunk = sunChunk = newSunChunk = 0;
	}

	public void StoreCommandPostLoot(object statsHelper) {
		// Kept untyped. TryLoadCommandPostLoot only credits it when it is a Dictionary<string,
		// object> mapping stat name to amount.
		m_commandPostStatsHelper = statsHelper;
	}

	/// <summary>
	/// Credits the stored command post loot (stat name to amount) once.
	/// </summary>
	public void TryLoadCommandPostLoot() {
		Dictionary<string, object> loot = m_commandPostStatsHelper as Dictionary<string, object>;
		// Cleared before crediting, so the loot is credited at most once.
		m_commandPostStatsHelper = null;
		if (loot == null)
			return;
		foreach (KeyValuePair<string, object> kvp in loot)
			SimAdd(Tag.GetTagFromString(kvp.Key), Convert.ToInt32(kvp.Value));
	}

	// ======================================================================
	// Alliance
	public void LoadAlliance(object obj) {
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		// Anything other than a dictionary leaves the current alliance untouched.
		if (data == null)
			return;
		Clan2 alliance = new Clan2();
		alliance.LoadData(data);
		Alliance = alliance;
		attribs.attribs[ATTRIB_ALLIANCE_ID] = alliance.clanId.ToString();
		SetAllianceNameAndCrest(alliance.clanName, alliance.crest);
		// The level is set before SyncAlliancePerks, which applies perks up to
		// m_currentAllianceLevel.
		m_currentAllianceLevel = alliance.level;
		attribs.attribs[ATTRIB_ALLIANCE_DISPLAY_LEVEL] = alliance.level.ToString();
		SyncAlliancePerks();
	}

	public void OnAllianceCreated() {
		GlobalVars.createdAlliance = 1;
		// A new alliance starts at level 1, so only perks of level 1 or lower are applied.
		m_currentAllianceLevel = 1;
		attribs.attribs[ATTRIB_ALLIANCE_DISPLAY_LEVEL] = "1";
		SyncAlliancePerks();
		Main.GetInstance().RestartChat();
	}

	/// <summary>
	/// Applies the perks of every alliance level reached as non-persistent stats, after taking back
	/// those applied before.
	/// </summary>
	public void SyncAlliancePerks() {
		// Clearing first keeps repeated syncs from stacking the same perks.
		ClearAlliancePerks();
		AlliancePerksConfig config = Main.gameConfig != null ? Main.gameConfig.alliancePerksConfig : null;
		// Outside an alliance or without perk config, the call ends with all perks taken back.
		if (!IsInAlliance() || config == null || config.perks == null)
			return;
		foreach (AlliancePerkConfig perk in config.perks) {
			// Example: with perks at levels 1 and 3 and an alliance at level 2, only the level-1
			// perk is applied.
			if (perk.level > m_currentAllianceLevel)
				continue;
			AddNonPersistent(perk.effectKey, perk.effectAmount);
			int applied;
			m_alliancePerksApplied.TryGetValue(perk.effectKey, out applied);
			// Accumulated, so two perks sharing an effect key, say +2 and +3, are recorded as 5
			// and later subtracted as 5.
			m_alliancePerksApplied[perk.effectKey] = applied + perk.effectAmount;
		}
	}

	/// <summary>
	/// Subtracts every recorded total before emptying the record.
	/// </summary>
	public void ClearAlliancePerks() {
		foreach (KeyValuePair<TagEnum, int> kvp in m_alliancePerksApplied)
			SubtractNonPersistent(kvp.Key, kvp.Value);
		m_alliancePerksApplied.Clear();
	}

	public void ClearAllianceLevel() {
		// Perks already added stay until the next SyncAlliancePerks or ClearAlliancePerks.
		m_currentAllianceLevel = 0;
	}

	public void AddAllianceBookmark(int id, string name, int crest, string privacy, int memberCount, int rating, int glory, int level) {
		// A duplicate id, or a list already at GlobalVars.AllianceBookmarkCap, is ignored without
		// saving.
		if (IsAllianceBookmarked(id) || allianceBookmarks.Count >= GlobalVars.AllianceBookmarkCap)
			return;
		allianceBookmarks.Add(new AllianceBookmarkData(id, name, crest, privacy, memberCount, rating, glory, level));
		Main.GetInstance().SavePlayerModel();
	}

	public void RemoveAllianceBookmark(int id) {
		// Removes every bookmark with that id, and saves only if at least one was removed.
		if (allianceBookmarks.RemoveAll(b => b.allianceId == id) > 0)
			Main.GetInstance().SavePlayerModel();
	}

	public bool IsAllianceBookmarked(int id) {
		return allianceBookmarks.Exists(b => b.allianceId == id);
	}

	public void UpdateBookmark(int id, string name, int crest, string privacy, int memberCount, int rating, int glory, int level) {
		// Unknown ids are ignored; the change is made in place and is not saved here.
		AllianceBookmarkData bookmark = allianceBookmarks.Find(b => b.allianceId == id);
		if (bookmark == null)
			return;
		bookmark.allianceName = name;
		bookmark.allianceCrest = crest;
		bookmark.alliancePrivacy = privacy;
		bookmark.allianceMemberCount = memberCount;
		bookmark.rating = rating;
		bookmark.glory = glory;
		bookmark.level = level;
	}

	public List<AllianceBookmarkData> GetAllianceBookmarks() {
		// Returns the live list, not a copy, so callers that change it change the stored
		// bookmarks.
		return allianceBookmarks;
	}

	// ======================================================================
	// Troop requests, donations and speed-up requests
	private CoreMessage NewCoreMessage(CoreMessage.Type type) {
		// Common header for outgoing chat messages: the room is the player's clan id, the sender
		// is the player, and the time is now.
		CoreMessage core = new CoreMessage();
		core.type = type;
		core.roomId = GetClanId2();
		core.messangerId = id.id;
		core.time = Main.getTime();
		return core;
	}

	public double GetTroopRequestTimeRemaining() {
		// Example: last request at 1000 and now 1500 gives 1000 + 1200 - 1500 = 700 seconds left;
		// at 2300 or later, Math.Max gives 0.
		return Math.Max(0.0, m_lastTroopRequestTime + TROOP_REQUEST_COOLDOWN - Main.getTime());
	}

	public bool CanTroopRequest() {
		// Needs both alliance membership and an elapsed cooldown; CanTroopRequestWithCrowns drops
		// the cooldown check.
		return IsInAlliance() && GetTroopRequestTimeRemaining() <= 0.0;
	}

	/// <summary>
	/// A request can always be had for crowns: what is left of the free request's cooldown is paid,
	/// nothing once it is over (the gate's donate icon is enabled by this, and asks for free first).
	/// </summary>
	public bool CanTroopRequestWithCrowns() {
		return IsInAlliance();
	}

	public string GetDonateMessage() {
		string message;
		return attribs.attribs.TryGetValue(ATTRIB_DONATE_TROOP_MESSAGE, out message) ? message : string.Empty;
	}

	public void SendOutTroopRequest(string donateMessage) {
		TroopRequestMessage request = new TroopRequestMessage();
		request.message = NewCoreMessage(CoreMessage.Type.TROOP_REQUEST);
		request.messangerName = id.name;
		request.messageString = donateMessage;
		request.userID = id.id;
		// The cooldown starts and the model is saved before the server answers, so a request that
		// fails to send still uses up the cooldown; the failure is only logged.
		m_lastTroopRequestTime = Main.getTime();
		attribs.attribs[ATTRIB_LAST_TROOP_REQUEST_TIME] = m_lastTroopRequestTime.ToString();
		// The text is stored so that GetDonateMessage returns it later.
		attribs.attribs[ATTRIB_DONATE_TROOP_MESSAGE] = donateMessage;
		Main.GetInstance().SavePlayerModel();
		Main.GetInstance().GetServer().SaveMessage(request, (success) => {
			if (!success)
				DBG.Log("Troop request was not sent", DBG.LogSeverity.WARN, DBG.Category.Player);
		});
	}

	/// <summary>
	/// A leader's or co-leader's message to the whole alliance, posted in its chat room.
	/// </summary>
	public void SendOutAllianceMessage(string text) {
		// Uses no cooldown and stores no local state; a failed send is only logged.
		AllianceMessage message = new AllianceMessage();
		message.message = NewCoreMessage(CoreMessage.Type.ALLIANCE_MESSAGE);
		message.messangerName = id.name;
		message.messageString = text;
		Main.GetInstance().GetServer().SaveMessage(message, (success) => {
			if (!success)
				DBG.Log("Alliance message was not sent", DBG.LogSeverity.WARN, DBG.Category.Player);
		});
	}

	public void DonateTroop(TroopRequestMessage trm, TagEnum troopType) {
		TroopRequestFulfillmentModel model = new TroopRequestFulfillmentModel();
		// Donates one troop at a time, at the donor's GetDonateLevel and with the donor's nation.
		model.troopModel = new TroopModel(troopType, GetDonateLevel(troopType), GetNation(), 1);
		// The request's id, author and time identify which request is fulfilled.
		model.troopRequestId = trm.message.id;
		model.requesterId = trm.userID;
		model.requesterTime = trm.message.time;
		model.donaterId = id.id;
		model.donaterName = id.name;
		model.time = Main.getTime();
		// The server's reply is ignored.
		Main.GetInstance().GetServer().TroopRequestFulfillmentSave(model, pm, (data) => { });
	}

	public int GetExtraDonationCap() {
		// Example: a perk stat of 2 and a French bonus of 3 give 5 extra donation room.
		return GetTotalStat(TagEnum.alliance_perk_donate_cap) + GetFrenchExtraDonation();
	}

	/// <summary>
	/// The nation's bonus troops count as extra donation room for French players only.
	/// </summary>
	public int GetFrenchExtraDonation() {
		if (GetNation() != TagEnum.FRANCE)
			return 0;
		NationConfig config = NationConfig.Get(TagEnum.FRANCE);
		// A missing config or bonus gives 0.
		return (config != null && config.bonusTroops != null) ? config.bonusTroops.GetAmount() : 0;
	}

	public List<TroopModel> GetDonatedTroops2() {
		// Returns a new list, so adding to it or removing from it leaves the stored donations
		// unchanged; the TroopModel objects themselves are shared.
		return new List<TroopModel>(m_donatedTroops2);
	}

	public bool HasDonatedTroops2() {
		return m_donatedTroops2.Count > 0;
	}

	public void ClearDonatedTroops2() {
		m_donatedTroops2.Clear();
	}

	/// <summary>
	/// Donations of the same troop, level and nation are merged into one entry.
	/// </summary>
	public void AddDonatedTroop2(TroopModel troopModel) {
		// Example: holding 2 of a troop at level 3 of one nation and receiving 1 more of the same
		// gives one entry of 3; the same troop at level 4 gets its own entry.
		foreach (TroopModel troop in m_donatedTroops2) {
			if (troop.troopType == troopModel.troopType && troop.level == troopModel.level && troop.nation == troopModel.nation) {
				troop.numTroops += troopModel.numTroops;
				// The model is saved on both paths, after a merge or after an append.
				Main.GetInstance().SavePlayerModel();
				return;
			}
		}
		m_donatedTroops2.Add(troopModel);
		Main.GetInstance().SavePlayerModel();
	}

	public void WorldWarSetDonatedDefenders(List<TroopModel> donatedDefenders) {
		// Stores the given list itself, not a copy.
		m_donatedWorldWarDefenders = donatedDefenders;
	}

	public void WorldWarSetDonatedTroopSpells(List<SpellBucket> donatedTroopSpells) {
		m_donatedWorldWarTroopSpells = donatedTroopSpells;
	}

	public void DropDonatedTroops(Vector3 pos) {
		DropDonatedTroopsReplayCommand command = new DropDonatedTroopsReplayCommand(pos);
		command.SetPlayerModel(pm);
		// Recorded in the battle's replay before being executed.
		Main.GetInstance().battleMgr.RecordReplayCommand(command);
		command.Execute();
		// The consumption flag is set only when the battle is being saved.
		if (Main.GetInstance().ShouldSaveInBattle())
			battleConsumptionHistory.donatedTroopsConsumed = true;
	}

	public void DropMercenaryArmy(Vector3 pos) {
		DropMercenariesReplayCommand command = new DropMercenariesReplayCommand(pos);
		command.SetPlayerModel(pm);
		Main.GetInstance().battleMgr.RecordReplayCommand(command);
		command.Execute();
		if (Main.GetInstance().ShouldSaveInBattle())
			battleConsumptionHistory.mercsConsumed = true;
	}

	public void SendOutEntitySpeedupRequest(EntityController ec) {
		SpeedUpRequestMessage request = new SpeedUpRequestMessage();
		request.message = NewCoreMessage(CoreMessage.Type.SPEED_UP_REQUEST);
		request.messangerName = id.name;
		request.messageString = ec.GetDisplayName();
		// The entity's unique id travels as text; FulfillEntitySpeedupRequest parses it back.
		request.entity = ec.uniqueId.ToString();
		Main.GetInstance().GetServer().SaveMessage(request, (success) => {
			if (!success)
				DBG.Log("Speed-up request was not sent", DBG.LogSeverity.WARN, DBG.Category.Player);
		});
	}

	/// <summary>
	/// Helps another member's building; refused within MESSAGE_COOLDOWN seconds of the last help.
	/// </summary>
	public bool FulfillEntitySpeedupRequest(SpeedUpRequestMessage message, Action<Dictionary<string, object>> OnComplete) {
		double now = Main.getTime();
		// MESSAGE_COOLDOWN seconds must pass between two fulfilments by this player; a false
		// return means nothing was sent.
		if (now - m_lastSpeedupRequestFulfilledTime < MESSAGE_COOLDOWN)
			return false;
		int entity;
		// A request whose entity text is not an integer is refused.
		if (!int.TryParse(message.entity, out entity))
			return false;
		EntitySpeedUpFulfillmentModel model = new EntitySpeedUpFulfillmentModel();
		model.requestModelId = message.message.id;
		model.requesterId = message.message.messangerId;
		model.requesterTime = message.message.time;
		model.entity = entity;
		model.fulfillerId = id.id;
		model.time = now;
		// The cooldown starts when the fulfilment is sent, before the server answers.
		m_lastSpeedupRequestFulfilledTime = now;
		Main.GetInstance().GetServer().EntitySpeedUpFulfillmentSave(model, pm, OnComplete);
		return true;
	}

	/// <summary>
	/// Moves the player's own request to the top of the chat with the current time.
	/// </summary>
	public void BumpMessage(EntityController ec, SpeedUpRequestMessage message) {
		CoreMessage core = message.GetMessage();
		double now = Main.getTime();
		// The room id is the clan id as text; the old time identifies the message, and now becomes
		// its new time.
		Main.GetInstance().GetServer().BumpMessage(GetClanId2().ToString(), core.type.ToString(), core.time, now, message.GetMessageString(), (success) => {
			if (success)
				core.time = now;
		});
	}

	// ======================================================================
	// Replays and challenges shared in chat
	public void SendOutReplayMessage(string replayMessage, AttackHistoryData ahd, string version) {
		// Chat has no replay message class; the entry travels as a challenge message of type REPLAY
		// that names the attack history entry.
		ChallengeMessage message = new ChallengeMessage();
		message.message = NewCoreMessage(CoreMessage.Type.REPLAY);
		message.messangerName = id.name;
		message.messageString = replayMessage;
		message.allianceId = GetClanId2();
		message.userID = id.id;
		message.version = version;
		message.attackSummariesKey = ahd.uniqueId.ToString();
		// The share cooldown starts whether or not the send succeeds, because the result is
		// ignored.
		SetReplayShareTime();
		Main.GetInstance().GetServer().SaveMessage(message, (success) => { });
	}

	public void SendOutChallengeMessage(string replayMessage, int baseLayout, bool isWorldWar) {
		ChallengeMessage message = new ChallengeMessage();
		message.message = NewCoreMessage(CoreMessage.Type.CHALLENGE_BASE_ENTRY);
		message.messangerName = id.name;
		message.messageString = replayMessage;
		message.allianceId = GetClanId2();
		message.baseLayout = baseLayout;
		message.isWorldWar = isWorldWar;
		message.userID = id.id;
		message.version = GlobalVars.ReplayDataVersion.ToString();
		// Carries the id of this player's previous challenge post, which is empty after
		// ResetChallengeMessage.
		message.existingChallengeMessageId = GetChallengeMessage();
		SetChallengeString(replayMessage);
		// The text and the cooldown are stored at once; the new message id is kept, and saved,
		// only once the server accepts it.
		SetChallengeRequestTime();
		Main.GetInstance().GetServer().SaveMessage(message, (success) => {
			if (success) {
				SetChallengeMessage(message.message.id);
				Main.GetInstance().SavePlayerModel();
			}
		});
	}

	public void RegisterChallengeAttack(string messageId) {
		// A message id is recorded once, however many attacks are made.
		if (!m_challengesAttacked.Contains(messageId))
			m_challengesAttacked.Add(messageId);
	}

	public void ClearChallengeAttacked(string messageId) {
		m_challengesAttacked.Remove(messageId);
	}

	public bool HasAttackedChallenge(string messageId) {
		return m_challengesAttacked.Contains(messageId);
	}

	public void SetChallengeMessage(string id) {
		challengeMessage = id;
	}

	public void ResetChallengeMessage() {
		challengeMessage = string.Empty;
	}

	public string GetChallengeMessage() {
		return challengeMessage;
	}

	public void SetChallengeString(string message) {
		challengeString = message;
	}

	public string GetChallengeString() {
		return challengeString;
	}

	public void SetReplayShareTime() {
		m_replayShareTime = Main.getTime();
	}

	public bool CanShareReplay() {
		return ReplayShareCooldownRemaining() <= 0.0;
	}

	public double ReplayShareCooldownRemaining() {
		return Math.Max(0.0, m_replayShareTime + REPLAY_SHARE_COOLDOWN - Main.getTime());
	}

	public void SetChallengeRequestTime() {
		m_challengeRequestTime = Main.getTime();
	}

	public bool CanChallengeRequest() {
		return ChallengeRequestCooldownRemaining() <= 0.0;
	}

	public double ChallengeRequestCooldownRemaining() {
		return Math.Max(0.0, m_challengeRequestTime + CHALLENGE_REQUEST_COOLDOWN - Main.getTime());
	}

	public void SetMapEditTime(int layout) {
		// Layouts outside m_mapEditTimes are ignored, and MapEditCooldownRemaining reports no
		// cooldown for them.
		if (layout >= 0 && layout < m_mapEditTimes.Length)
			m_mapEditTimes[layout] = Main.getTime();
	}

	/// <summary>
	/// A layout edited within MAP_EDIT_COOLDOWN seconds cannot be posted as a challenge.
	/// </summary>
	public bool CanChallengeLayout(int layout) {
		return MapEditCooldownRemaining(layout) <= 0.0;
	}

	public double MapEditCooldownRemaining(int layout) {
		if (layout < 0 || layout >= m_mapEditTimes.Length)
			return 0.0;
		// Example: edited at 2000 and now 2300 gives 2000 + 600 - 2300 = 300 seconds left.
		return Math.Max(0.0, m_mapEditTimes[layout] + MAP_EDIT_COOLDOWN - Main.getTime());
	}

	public void TryCullDuplicateChallengeMessages(int userID) {
		// Removes every challenge base entry posted by that user; that user's REPLAY posts, which
		// are also ChallengeMessage objects, stay.
		chatMessages.RemoveAll(m => m is ChallengeMessage && ((ChallengeMessage)m).userID == userID && m.GetMessage().type == CoreMessage.Type.CHALLENGE_BASE_ENTRY);
	}

	public void TryCullDuplicateTroopRequestMessages(int userID) {
		// Removes all troop requests from that user.
		chatMessages.RemoveAll(m => m is TroopRequestMessage && ((TroopRequestMessage)m).userID == userID);
	}

	public void TryRemoveChallenges(List<int> users) {
		chatMessages.RemoveAll(m => m is ChallengeMessage && m.GetMessage().type == CoreMessage.Type.CHALLENGE_BASE_ENTRY && users.Contains(((ChallengeMessage)m).userID));
	}

	public void RemoveMessageIds(List<string> ids) {
		// Matches on the core message id of each chat entry.
		chatMessages.RemoveAll(m => ids.Contains(m.GetMessage().id));
	}

	public void RemoveChatMessage(IMessage message) {
		chatMessages.Remove(message);
	}

	// ======================================================================
	// Troop, coalition and spell levels
	// Researched troop levels; a troop without an entry is locked.
	private Dictionary<TagEnum, FuzzedInt> m_troopLevels = new Dictionary<TagEnum, FuzzedInt>(TagEnumComparer.Instance);

	private int StoredTroopLevel(TagEnum troopType) {
		FuzzedInt level;
		// A troop with no entry reads as 0.
		return m_troopLevels.TryGetValue(troopType, out level) ? level.Get(ref amountCoefficients) : 0;
	}

	private void StoreTroopLevel(TagEnum troopType, int level) {
		// Drops the cached plain value so that the next GetTroopLevel reads the new one; every
		// write in this code goes through here or through RemoveTroopLevel.
		m_cachedTroopLevels.Remove(troopType);
		m_troopLevels[troopType] = FuzzedInt.Create(ref amountCoefficients, level);
	}

	public void UpgradeTroopLevel(TagEnum troopType) {
		// A locked troop (0) and a level-1 troop both go to 2; level 4 goes to 5.
		StoreTroopLevel(troopType, Math.Max(1, StoredTroopLevel(troopType)) + 1);
	}

	public void RemoveTroopLevel(TagEnum troopType) {
		m_cachedTroopLevels.Remove(troopType);
		m_troopLevels.Remove(troopType);
	}

	public int GetTroopLevel(TagEnum troopType) {
		int level;
		if (!m_cachedTroopLevels.TryGetValue(troopType, out level)) {
			// A locked troop also reports level 1, and IsTroopUnlocked tells the two apart. The
			// value stays cached until the next store or remove.
			level = Math.Max(1, StoredTroopLevel(troopType));
			m_cachedTroopLevels[troopType] = level;
		}
		return level;
	}

	public void ResetEventTroopLevel(TagEnum troopType) {
		// Sets level 1 even for a locked troop, which unlocks it.
		StoreTroopLevel(troopType, 1);
	}

	public void UnlockTroop(TagEnum troopType) {
		// An existing level is never lowered.
		if (StoredTroopLevel(troopType) < 1)
			StoreTroopLevel(troopType, 1);
	}

	public bool IsTroopUnlocked(TagEnum troopType) {
		return StoredTroopLevel(troopType) > 0;
	}

	public void UpgradeCoalitionLevel(TagEnum coalition) {
		// Coalition levels live only in this cache dictionary and start from 0 when absent.
		m_cachedCoalitionLevels[coalition] = GetCoalitionLevel(coalition) + 1;
	}

	public int GetCoalitionLevel(TagEnum coalition) {
		int level;
		return m_cachedCoalitionLevels.TryGetValue(coalition, out level) ? level : 0;
	}

	public Dictionary<TagEnum, int> GetOffensiveCoalitionTypeAndLevels() {
		return m_offensiveCoalitionData;
	}

	public Dictionary<TagEnum, int> GetDefensiveCoalitionTypeAndLevels() {
		return m_defensiveCoalitionData;
	}

	public Dictionary<TagEnum, FuzzedInt> GetSpellInventory() {
		return m_spellInventory;
	}

	public Dictionary<TagEnum, FuzzedInt> GetSpellLevels() {
		return m_spellLevels;
	}

	public bool HasSpells {
		// Counts only spells that are held, because RemoveSpell drops entries that reach 0.
		get { return m_spellInventory.Count > 0; }
	}

	public int GetSpellCount(TagEnum key) {
		FuzzedInt count;
		return m_spellInventory.TryGetValue(key, out count) ? count.Get(ref spellCountCoefficients) : 0;
	}

	/// <summary>
	/// Spells held, counted in the room they take (their pop value).
	/// </summary>
	public int GetTotalSpellCount() {
		int total = 0;
		foreach (KeyValuePair<TagEnum, FuzzedInt> kvp in m_spellInventory) {
			SpellConfig config = SpellConfig.Get(kvp.Key);
			// Example: 2 of a spell with popValue 2 plus 1 of a spell without config gives 2*2 +
			// 1*1 = 5.
			total += kvp.Value.Get(ref spellCountCoefficients) * (config != null ? config.popValue : 1);
		}
		return total;
	}

	public void AddToSpellInventory(TagEnum name) {
		// Adds one; a spell not yet held starts from 0.
		m_spellInventory[name] = FuzzedInt.Create(ref spellCountCoefficients, GetSpellCount(name) + 1);
		pm.eventMgr.Dispatch("dirty");
	}

	public void RemoveSpell(TagEnum name) {
		int count = GetSpellCount(name) - 1;
		// A spell not held would become -1 and is simply removed, so an entry never stays at 0 or
		// below.
		if (count > 0)
			m_spellInventory[name] = FuzzedInt.Create(ref spellCountCoefficients, count);
		else
			m_spellInventory.Remove(name);
		pm.eventMgr.Dispatch("dirty");
	}

	public void MarkSpellUsed(TagEnum name) {
		FuzzedInt used;
		int count = m_spellsUsed.TryGetValue(name, out used) ? used.Get(ref spellCountCoefficients) : 0;
		// Counted apart from the inventory, so that ResetSpells can give these back.
		m_spellsUsed[name] = FuzzedInt.Create(ref spellCountCoefficients, count + 1);
	}

	public void OnSpellCast(TagEnum spell) {
		// A cast both takes the spell out of the inventory and records it as used.
		RemoveSpell(spell);
		MarkSpellUsed(spell);
		if (Main.GetInstance().ShouldSaveInBattle())
			battleConsumptionHistory.UpdateSpellConsumption(spell);
	}

	public void OnTroopDeployed(TagEnum troop) {
		if (Main.GetInstance().ShouldSaveInBattle())
			battleConsumptionHistory.UpdateTroopConsumption(troop);
	}

	public void ClearSpellsUsed() {
		m_spellsUsed.Clear();
	}

	public void ClearSpellInventory() {
		m_spellInventory.Clear();
	}

	public void ClearSpellLevels() {
		m_spellLevels.Clear();
	}

	/// <summary>
	/// Gives back the spells used since the last clear (a battle that did not count).
	/// </summary>
	public void ResetSpells() {
		foreach (KeyValuePair<TagEnum, FuzzedInt> kvp in m_spellsUsed) {
			// Example: 1 held and 2 used gives 3 held.
			m_spellInventory[kvp.Key] = FuzzedInt.Create(ref spellCountCoefficients, GetSpellCount(kvp.Key) + kvp.Value.Get(ref spellCountCoefficients));
		}
		// Cleared so the same spells are not returned twice.
		m_spellsUsed.Clear();
	}

	public void UpgradeSpell(TagEnum spell) {
		SetSpellLevel(spell, GetSpellLevel(spell) + 1);
	}

	public void SetSpellLevel(TagEnum spell, int level) {
		m_spellLevels[spell] = FuzzedInt.Create(ref spellLevelCoefficients, level);
	}

	public int GetSpellLevel(TagEnum spell) {
		FuzzedInt level;
		// An absent level, or one below 1, reads as 1, so UpgradeSpell on a new spell stores 2.
		return m_spellLevels.TryGetValue(spell, out level) ? Math.Max(1, level.Get(ref spellLevelCoefficients)) : 1;
	}

	public void SetTroopTacticsUsed(List<TagEnum> troopTacticsUsed) {
		// Null becomes an empty list, so later calls such as ClearTroopTacticsUsed always have a
		// list to work on.
		m_troopTacticsUsed = troopTacticsUsed ?? new List<TagEnum>();
	}

	public List<TagEnum> GetTroopTacticsUsed() {
		return m_troopTacticsUsed;
	}

	public void ClearTroopTacticsUsed() {
		m_troopTacticsUsed.Clear();
	}

	// ======================================================================
	// Attack blessings and spoils of war kept for the next battle
	public void StoreAttackBlessings() {
		// Takes a snapshot of the entity ids tagged attack_blessing at the time of the call,
		// replacing any earlier snapshot.
		m_attackBlessings = new List<TagEnum>();
		foreach (EntityController ec in Main.GetInstance().tagQuery.Get(TagEnum.attack_blessing))
			m_attackBlessings.Add(ec.entityId);
	}

	public List<TagEnum> GetAttackBlessings() {
		// Returns a new empty list before the first store.
		return m_attackBlessings ?? new List<TagEnum>();
	}

	public List<TagEnum> GetActiveTroopAttackBlessingBuffs() {
		return GetAttackBlessings();
	}

	public void StoreSpoilsOfWarTechs() {
		m_spoilsOfWarTechs = new List<string>();
		// Keeps every researched tech whose id contains "spoils" anywhere.
		foreach (string tech in m_researchedTechs) {
			if (tech.Contains("spoils"))
				m_spoilsOfWarTechs.Add(tech);
		}
	}

	public List<string> GetSpoilsOfWarTechs() {
		return m_spoilsOfWarTechs ?? new List<string>();
	}

	// ======================================================================
	// Store and defense notifications, push notification settings
	public void EnableStoreNotification(TagEnum key) {
		m_storeNotifications.Add(key);
	}

	public void EnableAllStoreNotifications() {
		m_allStoreNotifications = true;
	}

	public void DisableStoreNotification(TagEnum key) {
		// Removes one key; while all notifications are on, that key still shows.
		m_storeNotifications.Remove(key);
	}

	public void DisableAllStoreNotifications() {
		// Clears both the all flag and every single key.
		m_allStoreNotifications = false;
		m_storeNotifications.Clear();
	}

	public bool ShouldShowStoreNotification(TagEnum key) {
		return m_allStoreNotifications || m_storeNotifications.Contains(key);
	}

	public bool AnyTabNotificationActive() {
		return m_allStoreNotifications || m_storeNotifications.Count > 0;
	}

	public bool AnyDefenseNotificationActive() {
		return m_unseenDefenseHistories > 0 || m_unseenBattleNotifs > 0;
	}

	public bool GetNotificationPreference() {
		return m_notification_preference;
	}

	public void AddNotificationSetting(TagEnum key) {
		if (!m_notification_settings.Contains(key))
			m_notification_settings.Add(key);
		// Adding any setting also turns the preference on; removing one leaves it as it is.
		m_notification_preference = true;
	}

	public void RemoveNotificationSetting(TagEnum key) {
		m_notification_settings.Remove(key);
	}

	public bool HasNotificationSetting(TagEnum key) {
		return m_notification_settings.Contains(key);
	}

	// ======================================================================
	// Promotions, sales, special deals and conditional sales
	private Dictionary<string, PopupInfo> PopupInfos(bool isSale) {
		// Sales and other promotions keep their seen and view data in separate dictionaries,
		// chosen by isSale.
		return isSale ? m_saleInfos : m_promoInfos;
	}

	private static bool IsKnownSale(string hash) {
		// A hash counts as a sale when either the sale config or the conditional-sale config has
		// it.
		return Main.gameConfig.saleConfigs.ContainsKey(hash) || Main.gameConfig.conditionalSaleConfigs.ContainsKey(hash);
	}

	/// <summary>
	/// Seen means shown for at least MultipopViewLengthSec seconds.
	/// </summary>
	public bool HasSeenPromo(string hash, bool isSale, bool isSpecialDeal) {
		// Special deals track only the last deal seen, with one view length. Example: with
		// MultipopViewLengthSec at 3, a popup viewed for 2.5 seconds is not yet seen.
		if (isSpecialDeal)
			return m_lastSeenSpecialDeal == hash && m_seenSpecialDealLength >= GlobalVars.MultipopViewLengthSec;
		PopupInfo info;
		return PopupInfos(isSale).TryGetValue(hash, out info) && info.viewLength >= GlobalVars.MultipopViewLengthSec;
	}

	public void SetPromoWinLastSeenTime(string hash, bool isSale, bool isSpecialDeal) {
		if (isSpecialDeal) {
			m_lastSeenSpecialDeal = hash;
			return;
		}
		PopupInfo info;
		if (!PopupInfos(isSale).TryGetValue(hash, out info)) {
			// The entry is created on first sight.
			info = new PopupInfo();
			PopupInfos(isSale)[hash] = info;
		}
		info.UpdateSeenStats();
	}

	public void UpdatePromoViewTime(string hash, bool isSale, bool isSpecialDeal, float deltaTime) {
		if (isSpecialDeal) {
			// Switching to another special deal restarts the view length from 0.
			if (m_lastSeenSpecialDeal != hash) {
				m_lastSeenSpecialDeal = hash;
				m_seenSpecialDealLength = 0.0;
			}
			m_seenSpecialDealLength += deltaTime;
			return;
		}
		PopupInfo info;
		if (!PopupInfos(isSale).TryGetValue(hash, out info)) {
			info = new PopupInfo();
			PopupInfos(isSale)[hash] = info;
		}
		info.UpdateViewLength(deltaTime);
	}

	/// <summary>
	/// True while some sale of the config has not been seen yet.
	/// </summary>
	public bool CanSeePromo() {
		// Only plain sale configs are checked; conditional sales go through
		// CheckConditionalSaleStatus.
		foreach (string hash in Main.gameConfig.saleConfigs.Keys) {
			if (!HasSeenPromo(hash, true, false))
				return true;
		}
		return false;
	}

	public bool CanSeePromo(string hash, out bool isSale) {
		// A hash in neither sale config is looked up among the promo infos.
		isSale = IsKnownSale(hash);
		return !HasSeenPromo(hash, isSale, false);
	}

	public void RemovePopupInfo(string hash) {
		m_promoInfos.Remove(hash);
		m_saleInfos.Remove(hash);
	}

	public void CleanUpPromoInfos() {
		// Keys are copied first because removing from a Dictionary while enumerating it throws.
		// Promo entries are kept only when their hash is in one of the sale configs.
		foreach (string hash in new List<string>(m_promoInfos.Keys)) {
			if (!IsKnownSale(hash))
				m_promoInfos.Remove(hash);
		}
	}

	public void CleanUpSaleInfos() {
		foreach (string hash in new List<string>(m_saleInfos.Keys)) {
			if (!IsKnownSale(hash))
				m_saleInfos.Remove(hash);
		}
	}

	public void CleanUpTreasurePassIds() {
		// Drops seen ids whose pass is no longer in the config.
		m_treasurePassIdsSeen.RemoveAll(passId => !Main.gameConfig.treasurePassEventConfigs.ContainsKey(passId));
	}

	public void AddTreasurePassIdSeen(string passId) {
		// Saves only when the id is new.
		if (!m_treasurePassIdsSeen.Contains(passId)) {
			m_treasurePassIdsSeen.Add(passId);
			Main.GetInstance().SavePlayerModel();
		}
	}

	public bool HasSeenTreasurePassId(string passId) {
		return m_treasurePassIdsSeen.Contains(passId);
	}

	public int GetSpecialDealIndex() {
		return m_currentSpecialDealIndex;
	}

	public void SetSpecialDealIndex(int index) {
		m_currentSpecialDealIndex = index;
	}

	public double GetSpecialDealExpireTime() {
		return m_currentSpecialDealExpireTime;
	}

	public void SetSpecialDealExpireTime(double durationInSeconds) {
		// Stored as an absolute time on the unwarped clock. Example: now 5000 and a duration of
		// 3600 give 8600.
		m_currentSpecialDealExpireTime = Main.getUnwarpedTime() + durationInSeconds;
	}

	public double GetSpecialDealCooldownTime(int id) {
		double time;
		// Returns 0 when the deal has no cooldown stored.
		return m_specialDealCooldownTimes.TryGetValue(id, out time) ? time : 0.0;
	}

	public void SetSpecialDealCooldownTime(int id, double cooldownTime) {
		m_specialDealCooldownTimes[id] = cooldownTime;
	}

	public string GetLastSeenTravelingMerchantPopup() {
		return m_lastSeenTravelingMerchantPopup;
	}

	public void SetLastPurchasedAgeUpDeal(string hash) {
		m_lastPurchasedAgeUpDeal = hash;
	}

	public string GetLastPurchasedAgeUpDeal() {
		return m_lastPurchasedAgeUpDeal;
	}

	public void AddPurchasedSale(int Id) {
		// Each id is stored once, fuzzed with amountCoefficients; the check decodes every stored
		// id in turn.
		if (!HasPurchasedSale(Id))
			saleIds.Add(FuzzedInt.Create(ref amountCoefficients, Id));
	}

	public bool HasPurchasedSale(int Id) {
		return saleIds.Exists(sale => sale.Get(ref amountCoefficients) == Id);
	}

	public void InitConditionals() {
		foreach (ConditionalInfo info in m_conditionalInfos.Values)
			info.InitAdditionalData();
	}

	public void InitMinCrownThresholdConditionals() {
		foreach (ConditionalInfo info in m_conditionalInfos.Values)
			info.InitMinCrownThreshold();
	}

	public void UpdateConditional(ConditionalID conditional, int amount = 1, string extraData = "") {
		// The update is passed to every ConditionalInfo.
		foreach (ConditionalInfo info in m_conditionalInfos.Values)
			info.Update(conditional, amount, extraData);
	}

	public void UpdateCurrentPackageId(string packageId) {
		foreach (ConditionalInfo info in m_conditionalInfos.Values) {
			foreach (ConditionalData target in info.GetTargets()) {
				// Only package-expired and package-purchased targets take the package id.
				if (target.target == ConditionalID.PackageExpired || target.target == ConditionalID.PackagePurchased)
					target.currentPackageId = packageId;
			}
		}
	}

	/// <summary>
	/// Shows the first conditional sale whose conditions are met and that was not seen yet; true
	/// when one was shown. While a rail runs nothing is shown unless bypassRailsCheck.
	/// </summary>
	public bool CheckConditionalSaleStatus(bool bypassRailsCheck = false) {
		// While a rail is running, nothing is checked unless bypassRailsCheck is set.
		if (!bypassRailsCheck && !string.IsNullOrEmpty(RailsMgr.Instance.RailId))
			return false;
		foreach (KeyValuePair<string, ConditionalInfo> kvp in m_conditionalInfos) {
			// Only hashes that are current conditional-sale configs count, and the seen state is
			// read from the sale infos. The first match in dictionary order is shown, so at most
			// one is shown per call.
			if (Main.gameConfig.conditionalSaleConfigs.ContainsKey(kvp.Key) && kvp.Value.HasMetConditionals() && !HasSeenPromo(kvp.Key, true, false)) {
				WinMgr.GetInstance().ShowPromoWin(false, -1, false, null, false, null, false, false, null, kvp.Key, true);
				return true;
			}
		}
		return false;
	}

	public ConditionalInfo GetConditionalInfo(string saleHash) {
		ConditionalInfo info;
		return m_conditionalInfos.TryGetValue(saleHash, out info) ? info : null;
	}

	public ConditionalInfo AddConditionalInfo(string saleHash) {
		// Returns the existing entry when there is one, so a hash never gets two entries.
		ConditionalInfo info = GetConditionalInfo(saleHash);
		if (info == null) {
			info = new ConditionalInfo();
			m_conditionalInfos[saleHash] = info;
		}
		return info;
	}

	public void UpdateFulfillSessionAmount() {
		foreach (ConditionalInfo info in m_conditionalInfos.Values)
			info.UpdateFulfillSessionAmount();
	}

	// ======================================================================
	// Star bonus (victory chest)
	public int GetStarBonusProgress() {
		return starProgress;
	}

	public void SetStarBonusProgress(int stars) {
		starProgress = stars;
	}

	public int GetStarBonusMax() {
		return STAR_BONUS_MAX;
	}

	public double GetStarBonusResetTime() {
		return starBonusResetTime;
	}

	public void SetStarBonusResetTime(double time) {
		starBonusResetTime = time;
	}

	public bool IsStarBonusOnCooldown() {
		// Progress additions are dropped while Main.getTime is before the reset time.
		return Main.getTime() < starBonusResetTime;
	}

	public void AddStarBonusProgress(int stars) {
		if (IsStarBonusOnCooldown())
			return;
		// Example: 4 stars plus 3 gives 5, the cap.
		starProgress = Math.Min(GetStarBonusMax(), starProgress + stars);
	}

	public bool CanClaimStarBonus() {
		return !IsStarBonusOnCooldown() && starProgress >= GetStarBonusMax();
	}

	// ======================================================================
	// Rewarded videos
	public int GetDailyVideosCompleted() {
		return m_dailyVideosCompleted;
	}

	public void SetDailyVideosCompleted(int amount) {
		m_dailyVideosCompleted = amount;
	}

	public void AddDailyVideosCompleted(int amount) {
		m_dailyVideosCompleted = m_dailyVideosCompleted + amount;
	}

	public int GetDailyVideosWatched() {
		return m_dailyVideosWatched;
	}

	public void SetDailyVideosWatched(int amount) {
		m_dailyVideosWatched = amount;
	}

	public void AddDailyVideosWatched(int amount) {
		m_dailyVideosWatched = m_dailyVideosWatched + amount;
	}

	public void SetVideosWatchedResetTime(long time) {
		m_dailyVideosWatchedResetTime = time;
	}

	public long GetVideosWatchedResetTime() {
		return m_dailyVideosWatchedResetTime;
	}

	public long GetLastDailyVideoResetTime() {
		return m_lastDailyVideosWatchedResetTime;
	}

	public void SetLastDailyVideoResetTime(long timeSeconds) {
		m_lastDailyVideosWatchedResetTime = timeSeconds;
	}

	public bool AreVideosOnCooldown() {
		// Compared on the unwarped clock, unlike the chat request cooldowns.
		return Main.getUnwarpedTime() < m_dailyVideosWatchedResetTime;
	}

	public bool CanWatchVideos() {
		// All conditions must hold: ads and daily rewards enabled, age at least videoAdStartAge,
		// no cooldown running, and fewer videos completed than pm.GetMaxDailyVideoCount().
		return GlobalVars.videoAdsEnabled && GlobalVars.EnableVideoRewardsDaily && GetAge() >= GlobalVars.videoAdStartAge
			&& !AreVideosOnCooldown() && GetDailyVideosCompleted() < pm.GetMaxDailyVideoCount();
	}

	public void SetNumRetrainVideosWatched(int videos) {
		// The window restarts only when the old one has passed; a set inside a running window
		// keeps its end. Example: reset time 1000 and a set at 1200 give a new reset time of 1200
		// + Main.SECONDS_IN_A_DAY.
		if (Main.getUnwarpedTime() >= m_retrainVideoResetTime)
			m_retrainVideoResetTime = Main.getUnwarpedTime() + Main.SECONDS_IN_A_DAY;
		m_retrainVideosWatched = videos;
	}

	public int GetNumRetrainVideosWatched() {
		// The count is zeroed lazily on read once the window has passed; the reset time itself
		// moves only on the next set.
		if (Main.getUnwarpedTime() >= m_retrainVideoResetTime)
			m_retrainVideosWatched = 0;
		return m_retrainVideosWatched;
	}

	public void SetRetrainVideosResetTime(double time) {
		m_retrainVideoResetTime = time;
	}

	public double GetRetrainVideoResetTime() {
		return m_retrainVideoResetTime;
	}

	public bool CanWatchRetrainVideo() {
		// RETRAIN_VIDEO_WATCH_AMOUNT is 1, so one retrain video is allowed per window.
		return GlobalVars.videoAdsEnabled && GetNumRetrainVideosWatched() < RETRAIN_VIDEO_WATCH_AMOUNT;
	}

	public bool AreRetrainVideosOnCooldown() {
		// Checks only the count part of CanWatchRetrainVideo; the ad settings are not checked
		// here.
		return GetNumRetrainVideosWatched() >= RETRAIN_VIDEO_WATCH_AMOUNT;
	}

	public void SetNumSpeedupVideosWatched(int videos) {
		// Follows the same window rule as the retrain videos.
		if (Main.getUnwarpedTime() >= m_speedupVideoResetTime)
			m_speedupVideoResetTime = Main.getUnwarpedTime() + Main.SECONDS_IN_A_DAY;
		m_speedupVideosWatched = videos;
	}

	public int GetNumSpeedupVideosWatched() {
		if (Main.getUnwarpedTime() >= m_speedupVideoResetTime)
			m_speedupVideosWatched = 0;
		return m_speedupVideosWatched;
	}

	public double GetSpeedupVideoResetTime() {
		return m_speedupVideoResetTime;
	}

	public bool CanWatchSpeedupVideo() {
		return GlobalVars.videoAdsEnabled && GlobalVars.EnableVideoRewardsSpeedUp && GetNumSpeedupVideosWatched() < GlobalVars.VideoRewardSpeedUpWatchAmount;
	}

	public void SetArtifactVideosResetTime(double time) {
		m_artifactVideoResetTime = time;
	}

	public void SetNumArtifactVideosWatched(int videos) {
		// Follows the same window rule as the retrain videos.
		if (Main.getUnwarpedTime() >= m_artifactVideoResetTime)
			m_artifactVideoResetTime = Main.getUnwarpedTime() + Main.SECONDS_IN_A_DAY;
		m_artifactVideosWatched = videos;
	}

	public int GetNumArtifactVideosWatched() {
		if (Main.getUnwarpedTime() >= m_artifactVideoResetTime)
			m_artifactVideosWatched = 0;
		return m_artifactVideosWatched;
	}

	public double GetArtifactVideoResetTime() {
		return m_artifactVideoResetTime;
	}

	public bool CanWatchArtifactVideo() {
		return GlobalVars.videoAdsEnabled && GlobalVars.EnableVideoRewardsMuseum && GetNumArtifactVideosWatched() < GlobalVars.VideoRewardArtifactWatchAmount;
	}

	// ======================================================================
	// Traveling merchant and timed quests
	public string GetTravelingMerchantHash() {
		string hash;
		return attribs.attribs.TryGetValue(ATTRIB_TRAVELING_MERCHANT_HASH, out hash) ? hash : string.Empty;
	}

	public void SetTravelingMerchantHash() {
		attribs.attribs[ATTRIB_TRAVELING_MERCHANT_HASH] = GlobalVars.TravelingMerchantHash;
	}

	public int GetTravelingMerchantNumLogins() {
		return travelingMerchantNumLogins;
	}

	public void SetTravelingMerchantNumLogins(int num) {
		travelingMerchantNumLogins = num;
	}

	public double GetTravelingMerchantLoginResetTime() {
		return travelingMerchantLoginResetTime;
	}

	public void SetTravelingMerchantLoginResetTime(double time) {
		travelingMerchantLoginResetTime = time;
	}

	/// <summary>
	/// Counts at most one login per TravelingMerchantLoginReset period.
	/// </summary>
	public void AddLogin() {
		double now = Main.getUnwarpedTime();
		// Example: with a reset period of 3600 and a counted login at 1000, a login at 2000 is not
		// counted, and one at 4600 or later is.
		if (now >= travelingMerchantLoginResetTime) {
			travelingMerchantNumLogins++;
			travelingMerchantLoginResetTime = now + GlobalVars.TravelingMerchantLoginReset;
		}
	}

	public bool ShouldShowTravelingMerchantWin() {
		// Shown while the merchant is active and the last hash seen differs from the current
		// merchant hash.
		return GlobalVars.TravelingMerchantIsActive && LastTravelingMerchantHashSeen != GlobalVars.TravelingMerchantHash;
	}

	public double GetTimedQuestTimestamp() {
		return m_timedQuestTimestamp;
	}

	public void SetTimedQuestTimestamp(double time) {
		m_timedQuestTimestamp = time;
	}

	// ======================================================================
	// Retrain army
	private void ResetRetrain() {
		m_retrainArmy.Clear();
		m_retrainSpells.Clear();
		m_retrainMercenaries.Clear();
		m_retrainGenerals.Clear();
	}

	/// <summary>
	/// Adds amount to the entry and removes the entry when the total is 0 or less, so the
	/// dictionaries hold only positive counts. Example: 1 plus -1 removes the entry, and an absent
	/// type plus -1 stays absent.
	/// </summary>
	private static void AddRetrainAmount(Dictionary<TagEnum, FuzzedInt> retrain, TagEnum type, int amount) {
		FuzzedInt current;
		int total = (retrain.TryGetValue(type, out current) ? current.Get(ref amountCoefficients) : 0) + amount;
		if (total > 0)
			retrain[type] = FuzzedInt.Create(ref amountCoefficients, total);
		else
			retrain.Remove(type);
	}

	/// <summary>
	/// The troops spent in the last battle become the army to retrain.
	/// </summary>
	public void SetRetrainArmy(Dictionary<TagEnum, FuzzedInt> troops, Dictionary<TagEnum, int> spentTroops) {
		// Only types present in troops and spent in the battle count; spent amounts are added to
		// what is already queued rather than replacing it.
		foreach (TagEnum type in troops.Keys) {
			int spent;
			if (spentTroops.TryGetValue(type, out spent) && spent > 0) {
				// Generals are queued once each, without a count.
				if (Util.IsGeneral(type)) {
					if (!m_retrainGenerals.Contains(type))
						m_retrainGenerals.Add(type);
				} else {
					AddRetrainAmount(m_retrainArmy, type, spent);
				}
			}
		}
	}

	public void ValidateRetrainArmy() {
		foreach (TagEnum type in new List<TagEnum>(m_retrainArmy.Keys)) {
			// Drops non-positive amounts and troops that are now locked; the keys are copied so
			// entries can be removed during the loop.
			if (m_retrainArmy[type].Get(ref amountCoefficients) <= 0 || !IsTroopUnlocked(type))
				m_retrainArmy.Remove(type);
		}
	}

	public bool CheckRetrainMercArmySize() {
		// Returns true when the queued mercenaries add up to more than 0.
		int total = 0;
		foreach (FuzzedInt amount in m_retrainMercenaries.Values)
			total += amount.Get(ref amountCoefficients);
		return total > 0;
	}

	public bool CanRetrainTroops() {
		// Needs the retrain age, an available retrain building, and at least one queued troop,
		// spell, mercenary or general.
		return GetAge() >= GlobalVars.RetrainAge && Util.RetrainBuildingAvailable()
			&& (m_retrainArmy.Count > 0 || m_retrainSpells.Count > 0 || m_retrainMercenaries.Count > 0 || m_retrainGenerals.Count > 0);
	}

	public void AddToRetrainArmy(TroopModel tm) {
		AddRetrainAmount(m_retrainArmy, tm.troopType, tm.numTroops);
	}

	/// <summary>
	/// Generals are retrained in the given order; those not named keep their place after them.
	/// </summary>
	public void ReorderTrainGenerals(List<TagEnum> generals) {
		// Example: queued [A, B, C] and given [C, X, A] give [C, A], because X is not queued; B is
		// then appended, giving [C, A, B].
		List<TagEnum> ordered = generals.FindAll(g => m_retrainGenerals.Contains(g));
		ordered.AddRange(m_retrainGenerals.FindAll(g => !ordered.Contains(g)));
		m_retrainGenerals = ordered;
	}

	public void TryToRemoveFromRetrainArmy(TagEnum troopType) {
		// Takes one unit, from the regular army first and otherwise from the mercenaries; a type
		// in neither is ignored.
		if (m_retrainArmy.ContainsKey(troopType))
			AddRetrainAmount(m_retrainArmy, troopType, -1);
		else if (m_retrainMercenaries.ContainsKey(troopType))
			AddRetrainAmount(m_retrainMercenaries, troopType, -1);
	}

	public void InvalidateRetrainArmy() {
		m_retrainArmy.Clear();
	}

	public void InvalidateRetrainMercenaries() {
		m_retrainMercenaries.Clear();
	}

	public void TryToRemoveFromRetrainGenerals(TagEnum general, bool invalidateOnAbsence = false) {
		// With invalidateOnAbsence, asking to remove a general that is not queued clears every
		// queued general.
		if (!m_retrainGenerals.Remove(general) && invalidateOnAbsence)
			InvalidateRetrainGenerals();
	}

	public void InvalidateRetrainGenerals() {
		m_retrainGenerals.Clear();
	}

	public Dictionary<TagEnum, FuzzedInt> GetRetrainArmy() {
		return m_retrainArmy;
	}

	public List<TagEnum> GetRetrainGenerals() {
		return m_retrainGenerals;
	}

	public Dictionary<TagEnum, FuzzedInt> GetRetrainMercenaries() {
		return m_retrainMercenaries;
	}

	public Dictionary<TagEnum, FuzzedInt> GetRetrainSpells() {
		return m_retrainSpells;
	}

	/// <summary>
	/// The spells consumed in the last battle become the spells to retrain.
	/// </summary>
	public void SetRetrainSpells() {
		// Consumed spell counts from the battle are added to any spells already queued.
		foreach (KeyValuePair<TagEnum, int> kvp in battleConsumptionHistory.GetSpellsConsumed())
			AddRetrainAmount(m_retrainSpells, kvp.Key, kvp.Value);
	}

	public void ValidateRetrainSpells() {
		foreach (TagEnum type in new List<TagEnum>(m_retrainSpells.Keys)) {
			// Drops non-positive amounts and spells with no config.
			if (m_retrainSpells[type].Get(ref amountCoefficients) <= 0 || SpellConfig.Get(type) == null)
				m_retrainSpells.Remove(type);
		}
	}

	public void TryToRemoveFromRetrainSpells(TagEnum spellType) {
		// Takes one unit.
		if (m_retrainSpells.ContainsKey(spellType))
			AddRetrainAmount(m_retrainSpells, spellType, -1);
	}

	public void InvalidateRetrainSpells() {
		m_retrainSpells.Clear();
	}
}
