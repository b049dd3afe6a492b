/*
 * Builds and sends the player's server-side changes and reads for expeditions, coalitions,
 * stronghold troop and spell trays, consumable speed-ups and manuals, loot and reward claims, and
 * museum artifacts. A change is wrapped as a dictionary holding a "subType" and a payload under
 * the same name, put into a BlobEntry, and handed to AddBatchedBlobAction with a completion
 * delegate, often followed by FlushAllBatches. Reads and claims instead fill a ServerCallbacks and
 * call the matching m_dataTransfer method. Completion delegates usually refetch state, so a change
 * is followed by a read such as GetCoalitionData or GetActiveTroopSpellsInStronghold. Static
 * in-flight flags are raised before some changes and lowered when the reply or refetch lands.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ServerNXMREST
{
	/// <summary>
	/// Queues a "start" expedition update for one slot and flushes the batches right away. The
	/// completion clears the slot's requestInFlight flag, which this method never sets. When
	/// isInstantComplete is true, the completion also refetches expedition data for the player.
	/// </summary>
	public void StartExpedition(PlayerID playerId, int slotId, int portLevel, List<string> techResearched, bool isInstantComplete) 
	{
		// Runs when the batched update completes, and looks the slot up by slotId at that time.
		Action blobCompleteAction = delegate 
		{
			Main.GetInstance().pm.sm.GetExpeditionInfo(slotId).requestInFlight = false;
			if(isInstantComplete)
			{
				GetExpeditionData(playerId.id);
			}
		};

		Dictionary<string, object> slotData = new Dictionary<string, object>();
		// The start time is the unwarped clock in milliseconds, converted to an unsigned 64-bit
		// value.
		slotData.Add("startTimeMS", Convert.ToUInt64(Main.GetUnwarpedTimeMilliseconds()));

		Dictionary<string, object> slotsData = new Dictionary<string, object>();
		// Slots are keyed by the slot number as text, so slot 2 becomes "2" and the object holds
		// one entry for this slot.
		slotsData.Add(slotId.ToString(), slotData);

		Dictionary<string, object> dataObject = new Dictionary<string, object>();
		dataObject.Add("action", "start");
		dataObject.Add("isInstantPurchase", isInstantComplete);
		dataObject.Add("portAge", portLevel);
		dataObject.Add("techResearched", techResearched);
		dataObject.Add("slots", slotsData);

		Dictionary<string, object> dataObjectWrapper = new Dictionary<string, object>();
		dataObjectWrapper.Add("expedition", dataObject);
		dataObjectWrapper.Add("subType", "expeditions");

		// Every update in this file uses the same BlobEntry shape: the player id, 0, a blob type,
		// the "update" verb and the wrapper dictionary.
		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.ServerDataModel, "update", dataObjectWrapper);
		AddBatchedBlobAction(entry, blobCompleteAction, BatchType.CHANGE, playerId.id);

		FlushAllBatches();		
	}

	/// <summary>
	/// Adds a flag only when it is true, so a false check leaves the key absent instead of writing
	/// false. Dictionary.Add throws ArgumentException if the key already exists, so each key can be
	/// appended once per dictionary.
	/// </summary>
	void AppendExpeditionChecks(bool hasEmbassy, bool hasOil, bool hasTemple, ref Dictionary<string, object> jsonObject)
	{
        if(hasEmbassy)
            jsonObject.Add("embassy", hasEmbassy);
        if(hasOil)
			jsonObject.Add("oilRefinery", hasOil);	
		if(hasTemple)
			jsonObject.Add("temple", hasTemple);
	}

	// COALITION DATA
	// -------------------------------------------------------------

	public void GetCoalitionData(int userId, Action syncCallback)
	{
		// Fetches coalition data for userId and loads it into pm.sm, then calls syncCallback.
		// Pending batches are flushed before the read is handed to m_dataTransfer.
		ServerCallbacks callbacks;
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			if (data.StringData != null)
			{
				// Nothing happens when StringData is null or "data" is missing. In that case
				// syncCallback never runs and the in-flight flag stays set.
				Dictionary<string, object> responseObj = Util.JsonDeserialize<Dictionary<string,object>>(data.StringData);

				if(responseObj.ContainsKey("data"))
				{
					// Clearing the flag here, before loading, ends the in-flight window that
					// AddCoalitionDataUpdate and RemoveCoalitionDataUpdate raise.
					CoalitionData.deviceOwnerRequestInFlight = false;
					// The "data" value is turned back into text and parsed a second time, so its
					// ToString must yield JSON.
					Dictionary<string, object> dataObj = Util.JsonDeserialize<Dictionary<string,object>>(responseObj["data"].ToString());
					Main.GetInstance().pm.sm.LoadCoalitionData(dataObj);
					// Called without a null check, so syncCallback must not be null;
					// RemoveCoalitionDataUpdate passes an empty delegate.
					syncCallback();
				}
			}
		}; 
		callbacks.serverNotificationCallback = null;
		
        FlushAllBatches();
        
		m_dataTransfer.GetCoalitionData(userId, callbacks);
	}

	public void AddCoalitionDataUpdate(PlayerID playerId, TagEnum coalitionName, int coalitionLevel, int embassyLevel)
	{
		// Queues an "add" coalition change and flushes. On completion, coalition data is
		// refetched. Only after that load finishes is world war data reloaded, and only if a world
		// war is active, so the reload runs after the new coalition data is in pm.sm.
		Action blobCompleteAction = delegate 
		{
			GetCoalitionData(playerId.id, delegate 
			{
				if(WinMgr.GetInstance().IsWorldWarActive())
				{
					Main.GetInstance().worldWarMgr.ServerLoadData(null);
				}
			}); 
		};

		// Raised before queuing; GetCoalitionData clears it once the refetch returns with data.
		CoalitionData.deviceOwnerRequestInFlight = true;

		Dictionary<string, object> coalitionData = new Dictionary<string, object>();
		coalitionData.Add("action", "add");
		coalitionData.Add("coalitionName", coalitionName);
		coalitionData.Add("coalitionLevel", coalitionLevel);
		// "level" carries the embassy level, kept apart from the coalition's own level.
		coalitionData.Add("level", embassyLevel);

		Dictionary<string, object> coaliationDataWrapper = new Dictionary<string, object>();
		coaliationDataWrapper.Add("coalitions", coalitionData);
		coaliationDataWrapper.Add("subType", "coalitions");

		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.ServerDataModel, "update", coaliationDataWrapper);
		AddBatchedBlobAction(entry, blobCompleteAction, BatchType.CHANGE, playerId.id);

		FlushAllBatches();
	}

	public void RemoveCoalitionDataUpdate(PlayerID playerId, TagEnum coalitionName, int coalitionLevel, int embassyLevel, EmbassyHelper embassySyncAfter = null)
	{		
		// Mirror of the add path with action "remove"; its completion only refetches coalition
		// data. The embassySyncAfter parameter is not read in this method.
		Action blobCompleteAction = delegate 
		{
			GetCoalitionData(playerId.id, delegate { }); 
		};

		// Same flag handshake as AddCoalitionDataUpdate.
		CoalitionData.deviceOwnerRequestInFlight = true;

		Dictionary<string, object> coalitionData = new Dictionary<string, object>();
		coalitionData.Add("action", "remove");
		coalitionData.Add("coalitionName", coalitionName);
		coalitionData.Add("coalitionLevel", coalitionLevel);
		coalitionData.Add("level", embassyLevel);

		Dictionary<string, object> coaliationDataWrapper = new Dictionary<string, object>();
		coaliationDataWrapper.Add("coalitions", coalitionData);
		coaliationDataWrapper.Add("subType", "coalitions");

		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.ServerDataModel, "update", coaliationDataWrapper);
		AddBatchedBlobAction(entry, blobCompleteAction, BatchType.CHANGE, playerId.id);

		FlushAllBatches();
	}

	// TROOPS & TROOP SPELLS
	// -------------------------------------------------------------

	public void AddTroopSpellToTroopTray(PlayerID playerId, int strongholdLevel, TagEnum spell, int spellLevel, bool isTroop, Action OnComplete)
	{
		// Raised before queuing, so any stronghold fetch answered meanwhile skips loading, as
		// GetActiveTroopSpellsInStronghold checks this flag.
		TroopSpellContainerHelper.requestInFlight = true;
		Action blobCompleteAction = delegate 
		{
			// Lowered before the refetch is issued, so the refetch's own reply is loaded.
			TroopSpellContainerHelper.requestInFlight = false;
			GetActiveTroopSpellsInStronghold(playerId, null);
			if(OnComplete != null)
				OnComplete();
		};

		Dictionary<string, object> strongholdData = new Dictionary<string, object>();
		strongholdData.Add("action", "add");
		// The name is the tag string, then "!", then the level, so level 3 gives "<tag>!3". The
		// same "!" join builds the campaign, speed-up and manual keys below.
		strongholdData.Add("requestedName", Tag.GetStringFromTag(spell) + "!" + spellLevel.ToString());
		strongholdData.Add("requestedLevel", spellLevel);
		strongholdData.Add("level", strongholdLevel);
		strongholdData.Add("isTroop", isTroop);

		Dictionary<string, object> strongholdWrapper = new Dictionary<string, object>();
		strongholdWrapper.Add("stronghold", strongholdData);
		strongholdWrapper.Add("subType", "stronghold");

		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.ServerDataModel, "update", strongholdWrapper);
		AddBatchedBlobAction(entry, blobCompleteAction, BatchType.CHANGE, playerId.id);

		FlushAllBatches();
	}

	public void RemoveTroopSpellFromTroopTray(PlayerID playerId, int strongholdLevel, TagEnum spell, int spellLevel, bool isTroop, Action OnComplete)
	{
		// Same flag, completion and refetch flow as AddTroopSpellToTroopTray, with action
		// "remove".
		TroopSpellContainerHelper.requestInFlight = true;
		Action blobCompleteAction = delegate 
		{
			TroopSpellContainerHelper.requestInFlight = false;
			GetActiveTroopSpellsInStronghold(playerId, null);
			if(OnComplete != null)
				OnComplete();
		};

		Dictionary<string, object> strongholdData = new Dictionary<string, object>();
		strongholdData.Add("action", "remove");
		strongholdData.Add("requestedName", Tag.GetStringFromTag(spell) + "!" + spellLevel.ToString());
		strongholdData.Add("requestedLevel", spellLevel.ToString());
		strongholdData.Add("level", strongholdLevel);
		strongholdData.Add("isTroop", isTroop);

		Dictionary<string, object> strongholdWrapper = new Dictionary<string, object>();
		strongholdWrapper.Add("stronghold", strongholdData);
		strongholdWrapper.Add("subType", "stronghold");

		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.ServerDataModel, "update", strongholdWrapper);
		AddBatchedBlobAction(entry, blobCompleteAction, BatchType.CHANGE, playerId.id);
		FlushAllBatches();
	}

	public void CompleteSingleCampaign(PlayerID playerId, List<Dictionary<TagEnum, int>> troopTacticsUsed)
	{
		// Queues a "campaignRemove" that lists every troop and tactic used, and refetches the
		// stronghold tray on completion. No FlushAllBatches call follows, unlike the tray add and
		// remove methods.
		Action blobCompleteAction = delegate 
		{
			GetActiveTroopSpellsInStronghold(playerId, null);
		};

		// Entries are flattened from all dictionaries in order. For example, [{A:2},{B:1,A:1}]
		// gives ["<A>!2","<B>!1","<A>!1"], so a tag repeated across dictionaries stays as separate
		// entries. An empty list still sends an empty "keys" list.
		List<string> tacticValues = new List<string>();

		// Loop through the list of dictionaries of what tactics have been used
		foreach(Dictionary<TagEnum, int> tacticRemovals in troopTacticsUsed) 
		{
			// loop through each individual dictionary and append its Tag and quantity
			foreach(KeyValuePair<TagEnum, int> removal in tacticRemovals) 
			{
				tacticValues.Add(Tag.GetStringFromTag(removal.Key) + "!" + removal.Value.ToString());
			}
		}
		
		Dictionary<string, object> strongholdData = new Dictionary<string, object>();
		strongholdData.Add("action", "campaignRemove");
		strongholdData.Add("keys", tacticValues);

		Dictionary<string, object> strongholdWrapper = new Dictionary<string, object>();
		strongholdWrapper.Add("stronghold", strongholdData);
		strongholdWrapper.Add("subType", "stronghold");

		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.ServerDataModel, "update", strongholdWrapper);
		AddBatchedBlobAction(entry, blobCompleteAction, BatchType.CHANGE, playerId.id);
	}

	public void UpdateStrongholdObject(PlayerID playerId, int strongholdLevel, int worldWarLayout)
	{
		// Sends the stronghold level and world war layout as an "update" and refetches the tray on
		// completion. It is left queued with no flush here.
		Dictionary<string, object> strongholdData = new Dictionary<string, object>();
		strongholdData.Add("action", "update");
		strongholdData.Add("level", strongholdLevel);
		strongholdData.Add("worldWarLayout", worldWarLayout);

		Dictionary<string, object> strongholdWrapper = new Dictionary<string, object>();
		strongholdWrapper.Add("stronghold", strongholdData);
		strongholdWrapper.Add("subType", "stronghold");

		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.ServerDataModel, "update", strongholdWrapper);
		AddBatchedBlobAction(entry, delegate () 
		{ 
			GetActiveTroopSpellsInStronghold(playerId, null);
		}, BatchType.CHANGE, playerId.id);
	}

	public void GetActiveTroopSpellsInStronghold(PlayerID playerId, Action callback = null)
	{
		// Reads the troops and spells in the player's stronghold. While
		// TroopSpellContainerHelper.requestInFlight is set, the reply is not loaded into pm.sm,
		// though callback still runs. This drops a read that overlaps a pending tray add or
		// remove.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			Dictionary<string, object> returnData;
			int status = GetStatusAndGetData(data, out returnData);
		
			// Both status 200 and non-null data are needed; any other reply is ignored and
			// callback does not run.
			if(status == 200 && returnData != null)
			{
				if(!TroopSpellContainerHelper.requestInFlight)
					Main.GetInstance().pm.sm.LoadStrongholdTroopSpells(returnData);
				
				if(callback != null)
					callback();
			}
		};

		callbacks.serverNotificationCallback = null;

		m_dataTransfer.GetActiveTroopSpellsInStronghold(playerId.id, callbacks);

		// The flush comes after the read has been handed to m_dataTransfer.
		FlushAllBatches();
	}

	public void ApplySpeedUp(PlayerID playerId, string targetType, string targetId, Dictionary<Consumable, int> consumables, Action<double> OnComplete)
	{
		// Applies consumables to one target as a "speed_up" Consumable update. The total is
		// tallied up front for a lifetime stat. The reply's archiveMessages entry keyed
		// "targetType!targetId" gives the value passed to OnComplete.
		Dictionary<string, object> speedUpData = new Dictionary<string, object>();
		speedUpData["action"] = "speed_up";
		speedUpData["targetType"] = targetType;
		speedUpData["targetId"] = targetId;
		speedUpData["consumables"] = Consumable.GetSaveObject(consumables);

		GlobalVars.SpeedUpInFlight++;

		int totalSpeedUpMinutes = 0;

		foreach(KeyValuePair<Consumable, int> consumable in consumables)
		{
			// Each consumable adds its GetAmount() times its count. For example, two of amount 60
			// and four of amount 15 give 120 + 60 = 180.
			totalSpeedUpMinutes += (consumable.Key.GetAmount() * consumable.Value);
		}

		// The total is divided by 60 and floored: 180 gives 3, while 90 gives 1 because 1.5 rounds
		// down.
		int speedUpLifetimeStat = Mathf.FloorToInt(totalSpeedUpMinutes * (1f/60f));

		PlayerID id = playerId;
		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.Consumable, "update", speedUpData);
		AddBatchedBlobAction(entry, delegate (Dictionary<string, object> data) 
		{
			// The stat is recorded on every completion, before the reply is checked.
			QuestMgr.AddLifetimeStat(TagEnum.event_speed_up_time, speedUpLifetimeStat);
			if(data.ContainsKey("archiveMessages"))
			{
				Dictionary<string, object> messages = data["archiveMessages"] as Dictionary<string, object>;
				if(messages != null)
				{
					string speedUpKey = targetType + "!" + targetId;
					if(messages.ContainsKey(speedUpKey))
					{
						// Parsed from its string form, so a non-numeric value makes double.Parse
						// throw inside this completion.
						double speedUpTime = double.Parse(messages[speedUpKey].ToString());
						OnComplete(speedUpTime);
						// The show-me window is refreshed only when it is open and its speed-up
						// panel is active.
						if(WinMgr.GetInstance().IsShowMeActive() && WinMgr.GetInstance().showMeWin.speedUpActive.activeSelf)
						{
							WinMgr.GetInstance().showMeWin.UpdateUI(false);
						}
					}
					else
					{
						DBG.Log("[ERROR] Failed to successfully apply speed up to target: type=" + targetType + " id=" + targetId);
					}
					// Mail inventory is refetched only when archiveMessages was a dictionary and
					// no inventory request is already flagged.
					if(!GlobalVars.requestingInventoryUpdate)
					{
						GetPlayerMailInventory(id);
					}
				}
			}
			// Runs whether or not archiveMessages was present.
			if (WinMgr.GetInstance().IsAttackHistoryOpen())
			{
				WinMgr.GetInstance().attackHistoryWin.UpdateClaimButtons();
			}
		}, BatchType.CHANGE, playerId.id);
	}

	public void ApplyUpgradeManual(PlayerID playerId, string targetType, string targetId, Dictionary<string, int> consumables, Action<int> OnComplete, Action OnFailure)
	{
		// Sends a "manual" Consumable update for one target, with consumables passed as given and
		// keyed by string. OnComplete gets the amount from archiveMessages["targetType!targetId"].
		// OnFailure runs only when archiveMessages exists but lacks that key. When archiveMessages
		// is missing, neither callback runs.
		Dictionary<string, object> manualData = new Dictionary<string, object>();
		manualData["action"] = "manual";
		manualData["targetType"] = targetType;
		manualData["targetId"] = targetId;
		manualData["consumables"] = consumables;

		GlobalVars.ManualsInFlight++;

		PlayerID id = playerId;
		BlobEntry entry = new BlobEntry(playerId.id, 0, Player.PlayerBlobType.Consumable, "update", manualData);
		AddBatchedBlobAction(entry, delegate (Dictionary<string, object> data)
		{  
			if(data.ContainsKey("archiveMessages"))
			{
				Dictionary<string, object> messages = data["archiveMessages"] as Dictionary<string, object>;
				if(messages != null)
				{
					string upgradeKey = targetType + "!" + targetId;
					if(messages.ContainsKey(upgradeKey))
					{
						// Parsed with int.Parse from the stored value's string form, so a stored
						// 250 gives 250.
						int amountUpgraded = int.Parse(messages[upgradeKey].ToString());
						OnComplete(amountUpgraded);
					}
					else
					{
						DBG.Log("[ERROR] Failed to successfully apply manuals to target: type=" + targetType + " id=" + targetId);
						OnFailure();
					}
					if(!GlobalVars.requestingInventoryUpdate)
					{
						GetPlayerMailInventory(id);
					}
				}
			}
		}, BatchType.CHANGE, playerId.id);
	}

	public void GetLootTable(string lootTable, Action<Dictionary<string, object>> OnComplete)
	{
		// Fetches the named loot table. On failure, a localized "error_loot_table" message is
		// posted and OnComplete gets null, so OnComplete must handle null.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			Dictionary<string, object> lootTableData = new Dictionary<string, object>();
			if(CheckStatusAndGetData(data, out lootTableData))
			{
				OnComplete(lootTableData);
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_loot_table"));
				OnComplete(null);
			}
		};
		callbacks.serverNotificationCallback = null;
		m_dataTransfer.GetLootTable(lootTable, callbacks);
	}

	public void ClaimSupplyDrop(string supplyDropEventHash, string supplyDropid, Action<bool> OnComplete)
	{
		// Claims a supply drop. OnComplete gets true on a good status, or false plus a localized
		// error otherwise.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			if(CheckStatus(data))
			{
				OnComplete(true);
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_supply_drop"));
				OnComplete(false);
			}
		};
		callbacks.serverNotificationCallback = null;
		// The transport takes the drop id before the event hash, the reverse of this method's
		// parameter order.
		m_dataTransfer.ClaimSupplyDrop(supplyDropid, supplyDropEventHash, callbacks);
	}

	public void ClaimAgeUpRewards(string supplyDropid, Action<bool> OnComplete)
	{
		// Same pattern as ClaimSupplyDrop for age-up rewards, reusing its "error_supply_drop"
		// message.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			if(CheckStatus(data))
			{
				OnComplete(true);
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_supply_drop"));
				OnComplete(false);
			}
		};
		callbacks.serverNotificationCallback = null;
		m_dataTransfer.ClaimAgeUpRewards(supplyDropid, callbacks);
	}	

	public void ClaimPresent(int workshopId, Action<Dictionary<string, object>> OnComplete)
	{
		// Claims the present from one workshop. When OnComplete is null, the reply is dropped
		// before the status check, so no error message is posted either.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
            Dictionary<string, object> presentData = new Dictionary<string, object>();
			if(OnComplete == null)
			{
				return;
			}
			if(CheckStatusAndGetData(data, out presentData))
			{
				OnComplete(presentData);
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_loot_table"));
				OnComplete(null);
			}
		};
		callbacks.serverNotificationCallback = null;
		m_dataTransfer.ClaimPresent(workshopId, callbacks);
	}

	public void BuyMuseumCurrencyChest(Action OnComplete = null)
	{
		// Queues the museum "currencyBox" command for the device's own player (pm.id) and flushes.
		// OnComplete runs with no data once the batch completes.
		PlayerID playerID = Main.GetInstance().pm.id;

		Dictionary<string, object> dataObject = new Dictionary<string, object>();
		dataObject.Add("command", "currencyBox");

		Dictionary<string, object> dataObjectWrapper = new Dictionary<string, object>();
		dataObjectWrapper.Add("museum", dataObject);
		dataObjectWrapper.Add("subType", "museum");

		BlobEntry entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ServerDataModel, "update", dataObjectWrapper);
		AddBatchedBlobAction(entry, delegate () 
		{
            if(OnComplete != null)
            {
                OnComplete();
            }
            }, BatchType.CHANGE, playerID.id);

		FlushAllBatches();
	}

    public void RerollArtifactMod(int artId, int mod, Action<int> OnComplete = null)
    {
        // Asks the server to reroll modifier index mod on artifact artId. OnComplete receives
        // museumData["newMod"] only when both keys are present; otherwise it is not called.
        PlayerID playerID = Main.GetInstance().pm.id;

        Dictionary<string, object> dataObject = new Dictionary<string, object>();
        dataObject.Add("command", "rerollMod");
        dataObject.Add("artId", artId);
        dataObject.Add("modIdx", mod);

        Dictionary<string, object> dataObjectWrapper = new Dictionary<string, object>();
        dataObjectWrapper.Add("museum", dataObject);
        dataObjectWrapper.Add("subType", "museum");

        BlobEntry entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ServerDataModel, "update", dataObjectWrapper);
        AddBatchedBlobAction(entry, delegate (Dictionary<string, object> data)
        {
            if (OnComplete != null)
            {
                if (data.ContainsKey("museumData"))
                {
                    Dictionary<string, object> museumData = data["museumData"] as Dictionary<string, object>;
                    if (museumData.ContainsKey("newMod"))
                    {
                        // This is a direct unboxing cast, so the stored value must be a boxed int;
                        // a boxed long or double would throw InvalidCastException.
                        int newMod = (int)museumData["newMod"];
                        OnComplete(newMod);
                    }
                }
            }
        }, BatchType.CHANGE, playerID.id);

        FlushAllBatches();
    }

	public void ClaimMuseumCurrencyChest(Action<Dictionary<string, object>> OnComplete)
	{
		// Claims the museum currency chest. Unlike ClaimPresent, a failure only posts the message
		// and OnComplete is not called.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			if(OnComplete == null)
			{
				return;
			}
			Dictionary<string, object> currencyData = new Dictionary<string, object>();
			if(CheckStatusAndGetData(data, out currencyData))
			{
				OnComplete(currencyData);
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_loot_table"));
			}
		};
		callbacks.serverNotificationCallback = null;
		m_dataTransfer.ClaimMuseumCurrencyChest(callbacks);
	}	

	public void UnequipWing(MuseumWing wing, Action OnComplete)
	{
		// OnComplete runs on any returned reply, with no status check.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			if(OnComplete == null)
			{
				return;
			}

			OnComplete();
		};
		callbacks.serverNotificationCallback = null;
		m_dataTransfer.UnequipWing(wing, callbacks);
	}		

	public void ClaimMysteryBox(MysteryBox box, Action<Dictionary<string, object>> OnComplete)
	{
		// Claims a mystery box by its key. A failure posts the message and passes null to
		// OnComplete.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.failedCallback = null;
		callbacks.serverNotificationCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
            Dictionary<string, object> chestData = new Dictionary<string, object>();
			if(CheckStatusAndGetData(data, out chestData))
			{
				OnComplete(chestData);
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_loot_table"));
				OnComplete(null);
			}
		};
		m_dataTransfer.ClaimMysteryBox(box.key, callbacks);
	}

	public void GetServerModelData(PlayerID playerID, Action<Dictionary<string, object>> OnComplete)
	{
		// Reads the player's server model. OnComplete runs only for status 200 with data; other
		// replies are dropped without a call or message.
		ServerCallbacks callbacks = new ServerCallbacks();
		callbacks.serverNotificationCallback = null;
		callbacks.failedCallback = null;
		callbacks.dataReturnedCallback = delegate (ServerTransportData data)
		{
			Dictionary<string, object> serverModelData;

			int status = GetStatusAndGetData(data, out serverModelData);
			if(status == 200 && serverModelData != null && OnComplete != null)
			{
				OnComplete(serverModelData);
			}
		};
		m_dataTransfer.GetServerModelData(playerID.id, callbacks);
	}

	// MUSEUM
    // -------------------------------------------------------------

    public void GetMuseumData(PlayerID playerID, Action<Dictionary<string, object>> OnComplete)
    {
        // Same reply handling as GetServerModelData, but for museum data, and no player id is
        // sent.
        ServerCallbacks callbacks = new ServerCallbacks();
        callbacks.serverNotificationCallback = null;
        callbacks.failedCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data)
        {
            Dictionary<string, object> museumData;

            int status = GetStatusAndGetData(data, out museumData);
            if(status == 200 && museumData != null && OnComplete != null)
            {
                OnComplete(museumData);
            }
        };
        m_dataTransfer.GetMuseumData(callbacks);
    }

    public void CraftArtifactWithGems(int quantity, Action OnComplete)
    {
        // Queues "artCraft" with a quantity as a batched update and flushes. Unlike the
        // CraftArtifact overloads, its completion gets no artifact results.
        PlayerID playerID = Main.GetInstance().pm.id;

        Dictionary<string, object> dataObject = new Dictionary<string, object>();
        dataObject.Add("command", "artCraft");
        dataObject.Add("quant", quantity);

        Dictionary<string, object> dataObjectWrapper = new Dictionary<string, object>();
        dataObjectWrapper.Add("museum", dataObject);
        dataObjectWrapper.Add("subType", "museum");

        BlobEntry entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ServerDataModel, "update", dataObjectWrapper);
        AddBatchedBlobAction(entry, delegate () 
        {
            if(OnComplete != null)
            {
                OnComplete();
            }
            }, BatchType.CHANGE, playerID.id);

        FlushAllBatches();
    }

    public void CraftArtifact(int quantity, Action<int[]> OnComplete)
    {
        // Crafts quantity artifacts through m_dataTransfer. The "artifact" field is a JSON array
        // string parsed to int[], so "[4,7]" gives {4, 7}. On a non-200 status or null data, the
        // error is logged and OnComplete gets null.
        ServerCallbacks callbacks = new ServerCallbacks();
        callbacks.serverNotificationCallback = null;
        callbacks.failedCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data)
        {
            Dictionary<string, object> serverModelData;

            int status = GetStatusAndGetData(data, out serverModelData);
            if(status == 200 && serverModelData != null)
            {
                if(OnComplete != null)
                {
                    int[] results = Util.JsonDeserialize<int[]>(serverModelData["artifact"] as string);
                    OnComplete(results);
                }
            }
            else
            {
                DBG.Log("CRAFT ARTIFACT: artifact data was null, server code was " + status.ToString(), DBG.LogSeverity.ERROR);
                OnComplete(null);
            }
        };
        m_dataTransfer.CraftArtifact(quantity, callbacks);
    }

    public void CraftVideoArtifact(Action<int[]> OnComplete)
    {
        // Same reply handling as CraftArtifact(quantity), calling the transport's
        // CraftVideoArtifact with no arguments.
        ServerCallbacks callbacks = new ServerCallbacks();
        callbacks.serverNotificationCallback = null;
        callbacks.failedCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data)
        {
            Dictionary<string, object> serverModelData;

            int status = GetStatusAndGetData(data, out serverModelData);
            if(status == 200 && serverModelData != null)
            {
                if(OnComplete != null)
                {
                    int[] results = Util.JsonDeserialize<int[]>(serverModelData["artifact"] as string);
                    OnComplete(results);
                }
            }
            else
            {
                DBG.Log("CRAFT ARTIFACT: artifact data was null, server code was " + status.ToString(), DBG.LogSeverity.ERROR);
                OnComplete(null);
            }
        };
        m_dataTransfer.CraftVideoArtifact(callbacks);
    }

    public void CraftArtifact(ArtifactCategory category, int level, ArtifactQuality quality, int quantity, MuseumWing museumWing, Action<int[]> OnComplete)
    {
        // This overload fixes category, level, quality, quantity and wing; its reply handling
        // matches the quantity-only CraftArtifact.
        ServerCallbacks callbacks = new ServerCallbacks();
        callbacks.serverNotificationCallback = null;
        callbacks.failedCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data)
        {
            Dictionary<string, object> serverModelData;

            int status = GetStatusAndGetData(data, out serverModelData);
            if(status == 200 && serverModelData != null)
            {
                if(OnComplete != null)
                {
                    int[] results = Util.JsonDeserialize<int[]>(serverModelData["artifact"] as string);
                    OnComplete(results);
                }
            }
            else
            {
                DBG.Log("CRAFT ARTIFACT: artifact data was null, server code was " + status.ToString(), DBG.LogSeverity.ERROR);
                OnComplete(null);
            }
        };
        m_dataTransfer.CraftArtifact(category, level, quality, quantity, museumWing, callbacks);
    }

    public void CraftDailyArtifact(Action OnComplete = null)
    {
        // Queues "dailyArt" with the current unwarped time in milliseconds as a signed 64-bit
        // "date", then flushes.
        long timestamp = System.Convert.ToInt64(Main.GetUnwarpedTimeMilliseconds());
        PlayerID playerID = Main.GetInstance().pm.id;

        Dictionary<string, object> dataObject = new Dictionary<string, object>();
        dataObject.Add("command", "dailyArt");
        dataObject.Add("date", timestamp);

        Dictionary<string, object> dataObjectWrapper = new Dictionary<string, object>();
        dataObjectWrapper.Add("museum", dataObject);
        dataObjectWrapper.Add("subType", "museum");

        BlobEntry entry = new BlobEntry(playerID.id, 0, Player.PlayerBlobType.ServerDataModel, "update", dataObjectWrapper);
        AddBatchedBlobAction(entry, delegate () 
        {
            if(OnComplete != null)
            {
                OnComplete();
            }
            }, BatchType.CHANGE, playerID.id);

        FlushAllBatches();
    }

    public void AssignArtifact(Artifact artifact, Artifact oldArtifact, Action<bool> OnComplete)
    {
        // Sends the new artifact together with oldArtifact in one request.
        ServerCallbacks callbacks = new ServerCallbacks();
        callbacks.serverNotificationCallback = null;
        callbacks.failedCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data)
        {
            // OnComplete is told whether the status equaled OK, and the error is logged after the
            // callback runs.
            int status = GetStatus(data);

            if(OnComplete != null)
                OnComplete(status == OK);

            if(status != OK)
            {
                DBG.Log("ASSIGN ARTIFACT: server code was " + status.ToString(), DBG.LogSeverity.ERROR);
            }
        };
        m_dataTransfer.AssignArtifact(artifact, oldArtifact, callbacks);
    }

    public void UnassignArtifact(Artifact artifact, Action<bool> OnComplete)
    {
        // Same status handling as AssignArtifact, for a single artifact.
        ServerCallbacks callbacks = new ServerCallbacks();
        callbacks.serverNotificationCallback = null;
        callbacks.failedCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data)
        {
            int status = GetStatus(data);

            if(OnComplete != null)
                OnComplete(status == OK);

            if(status != OK)
            {
                DBG.Log("UNASSIGN ARTIFACT: server code was " + status.ToString(), DBG.LogSeverity.ERROR);
            }
        };
        m_dataTransfer.UnassignArtifact(artifact, callbacks);
    }

    public void BreakDownArtifact(List<Artifact> artifacts, Action<bool> OnComplete)
    {
        // The whole list goes in one request, and OnComplete gets one result for all of it.
        ServerCallbacks callbacks = new ServerCallbacks();
        callbacks.serverNotificationCallback = null;
        callbacks.failedCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data)
        {
            int status = GetStatus(data);

            if(OnComplete != null)
                OnComplete(status == OK);

            if(status != OK)
            {
                DBG.Log("BREAK ARTIFACT: server code was " + status.ToString(), DBG.LogSeverity.ERROR);
            }

        };
        m_dataTransfer.BreakDownArtifact(artifacts, callbacks);
    }

    public void UpgradeArtifactQuality(Artifact artifact, Action<double> OnComplete)
    {
        ServerCallbacks callbacks = new ServerCallbacks();
        callbacks.serverNotificationCallback = null;
        callbacks.failedCallback = null;
        callbacks.dataReturnedCallback = delegate (ServerTransportData data)
        {
            Dictionary<string, object> serverModelData;

            int status = GetStatusAndGetData(data, out serverModelData);
            if(status == 200 && serverModelData != null)
            {
                double endTime = Convert.ToDouble(serverModelData["endTime"]);
                if(OnComplete != null)
                    OnComplete(endTime);
            }
        };
        m_dataTransfer.UpgradeArtifactQuality(artifact, callbacks);
    }
}
