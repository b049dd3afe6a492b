/*
 * Wraps server features as named action calls on m_dataTransfer, each with a body built from
 * name/value pairs. CallAction reduces every reply to one outcome for its callback: the reply's
 * data, an empty map for a success without data, or null on failure or refusal. Done, Succeeded
 * and Status turn that outcome into the simpler callback shapes callers use, and ReadObjects pulls
 * lists of objects out of a reply. Expedition data and the mail inventory are fetched with their
 * own requests, and the results are written straight into Main's models.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core.Enums;

/// <summary>
/// The feature calls that need no shape of their own: each is an "action/NAME" call whose reply
/// "data" goes back to the caller.
/// </summary>
public partial class ServerNXMREST
{
	/// <summary>
	/// onData gets the reply's "data" object (empty when it has none), or null when the call
	/// failed or the server refused it.
	/// </summary>
	private void CallAction(string action, Dictionary<string, object> body, Action<Dictionary<string, object>> onData)
	{
		// CheckStatusAndGetChangeData decides success, and a null json on success becomes an empty
		// map, so callers tell success from failure only by null. onData runs once on either path,
		// and a null onData just sends the request.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			Dictionary<string, object> json;
			bool ok = CheckStatusAndGetChangeData(data, out json);
			if (onData != null)
			{
				onData(ok ? (json ?? new Dictionary<string, object>()) : null);
			}
		};
		callbacks.failedCallback = delegate
		{
			if (onData != null)
			{
				onData(null);
			}
		};
		// A null body is sent as an empty object.
		m_dataTransfer.Action(action, body ?? new Dictionary<string, object>(), callbacks);
	}

	private static Dictionary<string, object> Values(params object[] nameValuePairs)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		// Pairs are read two at a time, so Values("a", 1, "b", 2) gives a=1 and b=2. An odd
		// trailing name is dropped, a repeated name keeps its last value, and a name that is not a
		// string throws InvalidCastException.
		for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
		{
			body[(string)nameValuePairs[i]] = nameValuePairs[i + 1];
		}
		return body;
	}

	private static Action<Dictionary<string, object>> Done(Action OnComplete)
	{
		// Calls OnComplete only on success. On failure, nothing is called.
		return delegate (Dictionary<string, object> data)
		{
			if (data != null && OnComplete != null)
			{
				OnComplete();
			}
		};
	}

	private static Action<Dictionary<string, object>> Succeeded(Action<bool> OnComplete)
	{
		return delegate (Dictionary<string, object> data)
		{
			// Always reports when a callback is given: true for any non-null data, false
			// otherwise.
			if (OnComplete != null)
			{
				OnComplete(data != null);
			}
		};
	}

	/// <summary>
	/// Status 0 for success, else the failing status; a failed call reports -1.
	/// </summary>
	private static Action<Dictionary<string, object>> Status(Action<int> OnComplete)
	{
		return delegate (Dictionary<string, object> data)
		{
			if (OnComplete != null)
			{
				// With CallAction's outcomes, this gives 0 for any successful reply and -1 for
				// everything else.
				OnComplete(data != null ? 0 : -1);
			}
		};
	}

	private static List<Dictionary<string, object>> ReadObjects(Dictionary<string, object> data, string key)
	{
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		object value;
		// Null data, a missing key or a value that is not a list all give an empty list, and
		// entries that are not objects are skipped. So callers that use this see a failed call as
		// an empty result.
		if (data != null && data.TryGetValue(key, out value) && value is IList)
		{
			foreach (object entry in (IList)value)
			{
				Dictionary<string, object> dict = entry as Dictionary<string, object>;
				if (dict != null)
				{
					list.Add(dict);
				}
			}
		}
		return list;
	}

	// --- session and devices

	public void NetworkLoginPlayer(int playerId, SocialNetwork network, string networkId, bool which = false, string purchaseNewPlayer = "", Action<bool> resultCallback = null)
	{
		// The enum goes as its name string. Only success or failure reaches resultCallback, and a
		// null callback is allowed because Succeeded checks for it.
		CallAction("networkLogin", Values("userId", playerId, "network", network.ToString(), "networkId", networkId, "which", which, "purchaseNewPlayer", purchaseNewPlayer), Succeeded(resultCallback));
	}

	/// <summary>
	/// The player's friends from their linked social networks, with their game data.
	/// </summary>
	public void NetworkGetFriends(int playerId, Action<List<SocialFriend>> callback)
	{
		CallAction("networkFriends", Values("userId", playerId), delegate (Dictionary<string, object> data)
		{
			List<SocialFriend> friends = new List<SocialFriend>();
			// On failure the callback still runs, with an empty list. "userId" and "name" are read
			// with the indexer and must be present. The other fields fall back to 0, 0, -1 and an
			// empty string.
			foreach (Dictionary<string, object> json in ReadObjects(data, "friends"))
			{
				SocialFriend friend = new SocialFriend();
				friend.userId = Convert.ToInt32(json["userId"]);
				friend.name = Convert.ToString(json["name"]);
				friend.level = json.ContainsKey("level") ? Convert.ToDouble(json["level"]) : 0.0;
				friend.rating = json.ContainsKey("rating") ? Convert.ToInt32(json["rating"]) : 0;
				friend.allianceId = json.ContainsKey("allianceId") ? Convert.ToInt32(json["allianceId"]) : -1;
				friend.allianceName = json.ContainsKey("allianceName") ? Convert.ToString(json["allianceName"]) : string.Empty;
				friends.Add(friend);
			}
			callback(friends);
		});
	}

	public void GetDeviceLinkUser(int playerId, SocialNetwork network, string networkId, string alias, string code, Action<bool> OnComplete)
	{
		CallAction("deviceLink", Values("userId", playerId, "network", network.ToString(), "networkId", networkId, "alias", alias, "code", code), Succeeded(OnComplete));
	}

	/// <summary>
	/// The server checks the key; only its own "valid" answer lets it pass.
	/// </summary>
	public void CheckBetaKey(int number, string hash, Action<bool> OnComplete)
	{
		CallAction("betaKey", Values("number", number, "hash", hash), delegate (Dictionary<string, object> data)
		{
			object valid = null;
			if (data != null)
			{
				data.TryGetValue("valid", out valid);
			}
			// A failed call and a missing "valid" both give false. A boolean true passes because
			// its text "True" is lowered to "true"; the string "TRUE" passes too. OnComplete must
			// not be null.
			OnComplete(valid != null && valid.ToString().ToLower() == "true");
		});
	}

	// --- player data held by the server

	private void GetExpeditionData(int userId)
	{
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			Dictionary<string, object> json;
			// Uses CheckStatusAndGetData rather than the change-data check. On success, the whole
			// reply goes to the server model's LoadExpeditionData; on failure, nothing happens.
			if (CheckStatusAndGetData(data, out json))
			{
				Main.GetInstance().pm.sm.LoadExpeditionData(json);
			}
		};
		m_dataTransfer.GetExpeditionData(userId, callbacks);
	}

	/// <summary>
	/// Reads the player's archive (mail) inventory and spells into Main's player.
	/// </summary>
	private void GetPlayerMailInventory(PlayerID id)
	{
		// The flag is set before the request and cleared on both the reply and the failure path,
		// so it is true only while the call is outstanding.
		GlobalVars.requestingInventoryUpdate = true;
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			GlobalVars.requestingInventoryUpdate = false;
			Dictionary<string, object> json;
			if (CheckStatusAndGetData(data, out json))
			{
				Main.GetInstance().player.LoadInventory(json);
			}
		};
		callbacks.failedCallback = delegate
		{
			GlobalVars.requestingInventoryUpdate = false;
		};
		m_dataTransfer.GetPlayerMailInventory(id.id, callbacks);
	}

	public void AHDResourceStolen(PlayerID id, long battleId, TagEnum resource, int amount)
	{
		// No callback is given. The resource tag is sent as its string form.
		CallAction("ahdResourceStolen", Values("userId", id.id, "battleId", battleId, "resource", Tag.GetStringFromTag(resource), "amount", amount), null);
	}

	public void AHDTradeGoodStolen(PlayerID id, long battleId, TagEnum tradeGood, int amount)
	{
		CallAction("ahdTradeGoodStolen", Values("userId", id.id, "battleId", battleId, "tradeGood", Tag.GetStringFromTag(tradeGood), "amount", amount), null);
	}

	public void GetFriendlyBattleResults(int userId, int allianceId, Action<List<AttackHistoryData>> OnComplete)
	{
		CallAction("friendlyBattleResults", Values("challengerId", userId, "allianceId", allianceId), delegate (Dictionary<string, object> data)
		{
			List<AttackHistoryData> attacks = new List<AttackHistoryData>();
			foreach (Dictionary<string, object> json in ReadObjects(data, "attacks"))
			{
				AttackHistoryData ahd = new AttackHistoryData();
				ahd.LoadObject2(json);
				attacks.Add(ahd);
			}
			OnComplete(attacks);
		});
	}

	// --- expeditions

	public void SendExpeditionDataUpdate(PlayerID playerId, bool hasEmbassy, bool showOil, bool hasTemple, int portLevel, List<string> bonuses, bool instantUpgrade, bool shouldGetUpdatedData)
	{
		CallAction("expeditionUpdate", Values("userId", playerId.id, "embassy", hasEmbassy, "oilRefinery", showOil, "temple", hasTemple, "portLevel", portLevel, "bonuses", bonuses, "instantUpgrade", instantUpgrade), delegate (Dictionary<string, object> data)
		{
			// The slots are fetched again only when the update succeeded and the caller asked for
			// fresh data, which costs a second round trip.
			if (data != null && shouldGetUpdatedData)
			{
				GetExpeditionData(playerId.id);
			}
		});
	}

	public void CycleExpeditionRequest(PlayerID playerId, int idx, bool hasEmbassy, bool showOil, bool hasTemple, List<string> bonuses, int portLevel)
	{
		CallAction("expeditionCycle", Values("userId", playerId.id, "slot", idx, "embassy", hasEmbassy, "oilRefinery", showOil, "temple", hasTemple, "bonuses", bonuses, "portLevel", portLevel), delegate (Dictionary<string, object> data)
		{
			// The slot data is fetched again when the cycle call ends, whether it succeeded or
			// failed. The two activate and claim calls below do the same.
			GetExpeditionData(playerId.id);
		});
	}

	public void ActivatePreviousExpedition(PlayerID playerId, int idx)
	{
		CallAction("expeditionActivate", Values("userId", playerId.id, "slot", idx), delegate (Dictionary<string, object> data)
		{
			GetExpeditionData(playerId.id);
		});
	}

	public void ClaimExpedition(PlayerID playerId, int idx, int portLevel)
	{
		CallAction("expeditionClaim", Values("userId", playerId.id, "slot", idx, "portLevel", portLevel), delegate (Dictionary<string, object> data)
		{
			GetExpeditionData(playerId.id);
		});
	}

	public void AssignGeneralToExpedition(PlayerID playerId, int idx, string general, int level, int maxLevel)
	{
		// No callback is given, so the results of these general calls are not read here.
		CallAction("expeditionAssignGeneral", Values("userId", playerId.id, "slot", idx, "general", general, "level", level, "maxLevel", maxLevel), null);
	}

	public void RemoveGeneralFromExpedition(PlayerID playerId, int idx)
	{
		CallAction("expeditionRemoveGeneral", Values("userId", playerId.id, "slot", idx), null);
	}

	public void ClearGeneralsFromExpedition(PlayerID playerId)
	{
		CallAction("expeditionClearGenerals", Values("userId", playerId.id), null);
	}

	public void SwapGeneralExpeditionSlot(PlayerID playerId, int fromIndex, int toIndex)
	{
		CallAction("expeditionSwapGeneral", Values("userId", playerId.id, "from", fromIndex, "to", toIndex), null);
	}

	// --- museum and artifacts

	public void UpgradeMuseum(int level)
	{
		CallAction("museumUpgrade", Values("level", level), null);
	}

	public void HarvestMuseumFragments(Action OnComplete)
	{
		// The null body is sent as an empty object, and OnComplete runs only on success.
		CallAction("museumHarvest", null, Done(OnComplete));
	}

	public void IncreaseArtifactCap(Action OnComplete)
	{
		CallAction("artifactIncreaseCap", null, Done(OnComplete));
	}

	public void FinishArtifactUpgrade(Artifact artifact, Action OnComplete)
	{
		CallAction("artifactFinishUpgrade", Values("artifactId", artifact.id), Done(OnComplete));
	}

	public void CancelUpgradeArtifactQuality(Artifact artifact, Action OnComplete)
	{
		CallAction("artifactCancelUpgrade", Values("artifactId", artifact.id), Done(OnComplete));
	}

	public void LevelUpArtifactModifier(Artifact artifact, int amount, int modIdx, Action<Dictionary<string, object>> OnComplete)
	{
		// The caller gets the raw data map, or null on failure.
		CallAction("artifactLevelModifier", Values("artifactId", artifact.id, "amount", amount, "modIdx", modIdx), OnComplete);
	}

	// --- rewards, leagues and the treasure pass

	public void GetAgeUpRewards(bool claim, Action<Dictionary<string, object>> OnComplete)
	{
		CallAction("ageUpRewards", Values("claim", claim), OnComplete);
	}

	public void GetUnclaimedAgeUpRewards(Action<Dictionary<string, object>> OnComplete)
	{
		CallAction("ageUpRewardsUnclaimed", null, OnComplete);
	}

	public void GetSupplyDrops(string dataHash, Action<Dictionary<string, object>> OnComplete)
	{
		CallAction("supplyDrops", Values("eventHash", dataHash), OnComplete);
	}

	/// <summary>
	/// The rows of a leaderboard ("players" or "alliances"), best first; the player's own
	/// leaderboard row goes with the call.
	/// </summary>
	public void GetLeaderboard(string board, Action<List<Dictionary<string, object>>> OnComplete)
	{
		// The player's own row is built when the call is made and sent in the body. OnComplete
		// runs only on success, so a failed call never reaches it.
		CallAction("leaderboard", Values("board", board, "row", Main.GetInstance().pm.GenerateLeaderboardData()), delegate (Dictionary<string, object> data)
		{
			if (data != null)
			{
				OnComplete(ReadObjects(data, "rows"));
			}
		});
	}

	public void GetLeagueBonusRewards(Dictionary<string, object> extraParams, Action<List<KeyValuePair<string, object>>> OnComplete)
	{
		// extraParams is the whole body, or an empty object when it is null. Each reward object is
		// flattened into its pairs in order, so [{a:1,b:2},{c:3}] gives (a,1),(b,2),(c,3). On
		// failure OnComplete gets an empty list.
		CallAction("leagueBonusRewards", extraParams, delegate (Dictionary<string, object> data)
		{
			List<KeyValuePair<string, object>> rewards = new List<KeyValuePair<string, object>>();
			foreach (Dictionary<string, object> reward in ReadObjects(data, "rewards"))
			{
				foreach (KeyValuePair<string, object> pair in reward)
				{
					rewards.Add(pair);
				}
			}
			OnComplete(rewards);
		});
	}

	public void ClaimLeagueBonusReward(string rewardKey, Action OnComplete)
	{
		CallAction("leagueBonusClaim", Values("reward", rewardKey), Done(OnComplete));
	}

	/// <summary>
	/// The passes on sale ("treasurePasses") become the game's treasure pass configs, by id; then
	/// OnSuccess gets the pass data. OnFailure runs when the call fails.
	/// </summary>
	public void GetTreasurePassInfo(Action<Dictionary<string, object>> OnSuccess, Action OnFailure)
	{
		CallAction("treasurePassInfo", null, delegate (Dictionary<string, object> data)
		{
			if (data == null)
			{
				if (OnFailure != null)
				{
					OnFailure();
				}
				return;
			}
			// The configs are cleared only after a successful reply and then refilled. A pass
			// whose id was already seen replaces the earlier one.
			Main.gameConfig.treasurePassEventConfigs.Clear();
			foreach (Dictionary<string, object> pass in ReadObjects(data, "treasurePasses"))
			{
				TreasurePassEventConfig config = TreasurePassEventConfig.GetByServer(pass);
				Main.gameConfig.treasurePassEventConfigs[config.id] = config;
			}
			if (OnSuccess != null)
			{
				OnSuccess(data);
			}
		});
	}

	public void HarvestTreasurePassTreasures(Action OnComplete)
	{
		CallAction("treasurePassHarvest", null, Done(OnComplete));
	}

	public void TravelingMerchantMakePurchase(int slotId, Action<bool> OnComplete)
	{
		// Only success or failure is reported for the bought slot.
		CallAction("merchantPurchase", Values("slot", slotId), Succeeded(OnComplete));
	}

	// --- alliances

	public void LeaveAlliance(int allianceId, PlayerID playerId, Action<bool> OnComplete)
	{
		// Like the other alliance calls below, this reports only success or failure to OnComplete.
		CallAction("allianceLeave", Values("allianceId", allianceId, "memberId", playerId.id), Succeeded(OnComplete));
	}

	public void KickAllianceMember(int allianceId, int memberId, string message, Action<bool> OnComplete)
	{
		CallAction("allianceKick", Values("allianceId", allianceId, "memberId", memberId, "message", message), Succeeded(OnComplete));
	}

	public void PromoteAllianceMember(int allianceId, int memberId, Action<bool> OnComplete)
	{
		CallAction("alliancePromote", Values("allianceId", allianceId, "memberId", memberId), Succeeded(OnComplete));
	}

	public void DemoteAllianceMember(int allianceId, int memberId, Action<bool> OnComplete)
	{
		CallAction("allianceDemote", Values("allianceId", allianceId, "memberId", memberId), Succeeded(OnComplete));
	}

	// --- world war

	/// <summary>
	/// The alliance's war (see WorldWarMgr.LoadObject); null when the call failed.
	/// </summary>
	public void GetWorldWarData(int allianceId, Action<Dictionary<string, object>> OnComplete)
	{
		// OnComplete gets null on failure and an empty map for a success without data.
		CallAction("worldWarData", Values("allianceId", allianceId), OnComplete);
	}

	public void WorldWarBeginSearch(int allianceId, List<int> participants, Action<bool> OnComplete)
	{
		// The participants list is sent as it is.
		CallAction("worldWarBeginSearch", Values("allianceId", allianceId, "participants", participants), Succeeded(OnComplete));
	}

	public void SetWorldWarStatus(int allianceId, int memberId, bool participating, Action<bool> OnComplete)
	{
		CallAction("worldWarStatus", Values("allianceId", allianceId, "memberId", memberId, "status", participating), Succeeded(OnComplete));
	}

	public void SetWorldWarCombatantPreference(int allianceId, int memberId, bool preference, Action<bool> OnComplete)
	{
		CallAction("worldWarPreference", Values("allianceId", allianceId, "memberId", memberId, "preference", preference), Succeeded(OnComplete));
	}

	public void GetWorldWarHistory(int allianceId, Action<List<WorldWarHistoryData>> OnComplete)
	{
		CallAction("worldWarHistory", Values("allianceId", allianceId), delegate (Dictionary<string, object> data)
		{
			List<WorldWarHistoryData> history = new List<WorldWarHistoryData>();
			// On failure OnComplete still runs, with an empty history.
			foreach (Dictionary<string, object> json in ReadObjects(data, "history"))
			{
				WorldWarHistoryData entry = new WorldWarHistoryData();
				entry.LoadObject(json);
				history.Add(entry);
			}
			OnComplete(history);
		});
	}

	public void GetWorldWarBoxes(List<string> lootTables, Action<Dictionary<string, object>> OnComplete)
	{
		CallAction("worldWarBoxes", Values("lootTables", lootTables), OnComplete);
	}

	public void WorldWarDonateTroop(int warId, string territoryId, TroopModel troop, Action<int> OnComplete)
	{
		// The troop type goes as its tag string, with its level and count. OnComplete gets 0 or -1
		// through Status.
		CallAction("worldWarDonateTroop", Values("warId", warId, "territoryId", territoryId, "troopType", Tag.GetStringFromTag(troop.troopType), "level", troop.level, "numTroops", troop.numTroops), Status(OnComplete));
	}

	public void WorldWarDonateTroopSpell(int warId, string territoryId, SpellBucket spell, Action<int> OnComplete)
	{
		CallAction("worldWarDonateTroopSpell", Values("warId", warId, "territoryId", territoryId, "spellType", Tag.GetStringFromTag(spell.spellType), "count", spell.count), Status(OnComplete));
	}

	public void WorldWarRemoveDonatedTroops(int warId, string territoryId, TroopModel troop, Action<int> OnComplete)
	{
		// Sends the same fields as a donation, and the result is reported through Status in the
		// same way.
		CallAction("worldWarRemoveDonatedTroops", Values("warId", warId, "territoryId", territoryId, "troopType", Tag.GetStringFromTag(troop.troopType), "level", troop.level, "numTroops", troop.numTroops), Status(OnComplete));
	}
}
