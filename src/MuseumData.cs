/*
 * Keeps the player's museum state: a capped artifact inventory, the active artifacts, harvest and
 * daily-purchase times, a daily artifact and the ids of upgraded artifacts not yet seen. Server
 * calls for upgrading, levelling, assigning and buying capacity take callbacks, and those
 * callbacks change local state and currencies. Active artifacts feed modifier amounts into the
 * player model as non-persistent stats. Adds and subtracts are both tied to the peace or world-war
 * mode, so artifacts should enter and leave the active list through the helpers that keep the list
 * and the bonuses in step. LoadData replaces both lists wholesale from server data.
 */
using System;
using System.Collections.Generic;

public partial class MuseumData
{
    /// <summary>
    /// Holds the calendar time at construction, built from the epoch plus unwarped time.
    /// GetDayOfWeekOnLogin reads its weekday.
    /// </summary>
    private DateTime m_dayOnLogin;
    /// <summary>
    /// Stored as a FuzzedInt, so it is only created and read through FuzzedInt calls that pass
    /// museumCoefficients.
    /// </summary>
    private FuzzedInt m_artifactInventoryCap;
    /// <summary>
    /// Holds unassigned artifacts. AddArtifactToInventory uses Contains so the same artifact is not
    /// added twice.
    /// </summary>
    private List<Artifact> m_artifactInventory;
    /// <summary>
    /// Holds assigned artifacts whose modifiers are added to the player model as non-persistent
    /// bonuses.
    /// </summary>
    private List<Artifact> m_artifactsActive;
    private double m_lastMuseumHarvestTime;
    private double m_lastPurchasedDailyArtifactTime;
    private double m_lastPurchasedDailyCurrencyTime;
    private Artifact m_dailyArtifact;
    /// <summary>
    /// Holds ids of upgraded artifacts not yet seen. AddNewlyUpgradedArtifactId keeps each id in it
    /// at most once.
    /// </summary>
    private List<int> m_upgradedArtifactIds;

    private ServerModel m_sm;
    private EntityController m_museum;

    /// <summary>
    /// Passed by ref to every FuzzedInt create, add and get for the inventory cap. The same
    /// instance is used on both the write and the read side.
    /// </summary>
    private static FuzzingCoefficients museumCoefficients = new FuzzingCoefficients
    {
        random = 123456789,
        xor1 = 3051688460U,
        xor2 = 3336351677U
    };

    private const int FAKE_RANDOM = 123456789;
    private const uint SERVER_XOR1 = 3051688460U;
    private const uint SERVER_XOR2 = 3336351677U;

    public const int MUSEUM_CAP_OFFSET = 5;

    /// <summary>
    /// Starts with empty inventory and active lists and a cap of 20 until LoadData supplies the
    /// server's value.
    /// </summary>
    public MuseumData(ServerModel sm)
    {
		m_sm = sm;
        m_artifactInventoryCap = FuzzedInt.Create(ref museumCoefficients, 20);
        m_artifactInventory = new List<Artifact>();
        m_artifactsActive = new List<Artifact>();
        m_dayOnLogin = Main.epochStart.AddSeconds(Main.getUnwarpedTime());
        m_upgradedArtifactIds = new List<int>();
    }

	/// <summary>
	/// Finishes an upgrade locally once less than one second remains, but skips any artifact whose
	/// speed-up is in flight. Only inventory artifacts are checked here.
	/// </summary>
	public void FixedUpdate()
	{
		for (int i = 0; i < m_artifactInventory.Count; i++)
		{
            Artifact artifact = m_artifactInventory[i];

            if (artifact.IsUpgrading() && artifact.GetRemainingUpgradeTimeSeconds() < 1.0 && !artifact.IsSpeedUpInFlight())
			{
                artifact.FinishUpgrade(false);
			}
		}
	}

    public void AddArtifactToInventory(Artifact artifact)
    {
        // A duplicate is logged as severe and dropped instead of being added a second time.
        if (m_artifactInventory.Contains(artifact))
        {
            Util.ForceSplunkLog("[ERROR] Tried to add same artifact into the inventory!", true, DBG.LogSeverity.SEVERE);
            return;
        }

        m_artifactInventory.Add(artifact);
    }
	
	/// <summary>
	/// Expects LoadDailyData to have set the daily artifact. The artifact moves into the inventory
	/// and the field is cleared, so GetDailyArtifact returns null afterwards.
	/// </summary>
	public void AddDailyArtifactToInventory()
	{
        m_artifactInventory.Add(m_dailyArtifact);
        m_dailyArtifact = null;
	}

    public void RemoveArtifactFromInventory(Artifact artifact)
    {
        m_artifactInventory.Remove(artifact);
    }

    public void AddArtifactToActive(Artifact artifact)
    {
        // Bonuses apply only if the artifact's peace flag matches the current battle mode, but the
        // artifact is listed as active either way.
        AddNonPersistentBonuses(artifact, !Main.GetInstance().battleMgr.IsWorldWar());

        m_artifactsActive.Add(artifact);
    }

    public void RemoveArtifactFromActive(Artifact artifact)
    {
        // Bonuses are subtracted before removal, using the current battle mode just as the add
        // did.
        RemoveNonPersistentBonuses(artifact);
        m_artifactsActive.Remove(artifact);
    }

	public void StartUpgradeArtifactQuality(Artifact artifact, Action onComplete)
	{
		// Captured before the server call. The conditional key below is this value plus one; for
		// example, an (int) quality of 2 reports "3".
		ArtifactQuality artifactQualityBeforeUpgrade = artifact.quality;
        Main.GetInstance().GetServer().UpgradeArtifactQuality(artifact, delegate(double endTime)
		{
            // The end time comes from the server. All costs are deducted only in this callback.
            artifact.upgradeEndTimeSeconds = endTime;
			int shardCost = artifact.GetUpgradeShardCost();
			int rareCost = artifact.GetUpgradeRareCost();
			TagEnum rareCurrencyType = artifact.GetUpgradeRareType();
            int rare2Cost = artifact.GetUpgradeRareCost2();
            TagEnum rare2CurrencyType = artifact.GetUpgradeRareType2();
            
        	Main.GetInstance().pm.sm.SimSub(TagEnum.ARTIFACT_SUPPLIES, shardCost);
			// INVALID marks an unused rare-currency slot, so nothing is charged for it.
			if (rareCurrencyType != TagEnum.INVALID)
			{
				Main.GetInstance().pm.sm.SimSub(rareCurrencyType, rareCost);
			}
			if (rare2CurrencyType != TagEnum.INVALID)
			{
				Main.GetInstance().pm.sm.SimSub(rare2CurrencyType, rare2Cost);
			}
			
            if (onComplete != null)
            {
                onComplete();
            }
	            
            Analytics.GetEvent<MuseumActionEvent>(null).UpgradeQuality(artifact, artifactQualityBeforeUpgrade);
            
            Main.GetInstance().pm.UpdateConditional(ConditionalID.ArtifactQuality, 1, ((int)artifactQualityBeforeUpgrade + 1).ToString());
        });
    }
    
	public void CancelUpgradeArtifactQuality(Artifact artifact, Action onComplete)
	{
        Main.GetInstance().GetServer().CancelUpgradeArtifactQuality(artifact, delegate()
		{
			int shardCost = artifact.GetUpgradeShardCost();
			int rareCost = artifact.GetUpgradeRareCost();
			TagEnum rareCurrencyType = artifact.GetUpgradeRareType();
            int rare2Cost = artifact.GetUpgradeRareCost2();
            TagEnum rare2CurrencyType = artifact.GetUpgradeRareType2();
			
			// Elapsed time is the total upgrade time minus the time remaining. At or past
			// FREE_CANCEL_BUFFER, each refund is halved by integer division (7 becomes 3); before
			// that, the full cost comes back.
			if (artifact.GetUpgradeTimeSeconds() - artifact.GetRemainingUpgradeTimeSeconds() >= GlobalVars.FREE_CANCEL_BUFFER)
			{
				shardCost = shardCost / 2;
				rareCost = rareCost / 2;
                rare2Cost = rare2Cost / 2;
			}
			
			Main.GetInstance().pm.sm.SimAdd(TagEnum.ARTIFACT_SUPPLIES, shardCost);
			if (rareCurrencyType != TagEnum.INVALID)
			{
				Main.GetInstance().pm.sm.SimAdd(rareCurrencyType, rareCost);
			}
			if (rare2CurrencyType != TagEnum.INVALID)
			{
				Main.GetInstance().pm.sm.SimAdd(rare2CurrencyType, rare2Cost);
			}

            // Clears the end time that was set when the upgrade started.
            artifact.upgradeEndTimeSeconds = 0;

            if (onComplete != null)
            {
                onComplete();
            }
            
            Analytics.GetEvent<MuseumActionEvent>(null).CancelUpgrade(artifact);
        });
    }

    public void FinishArtifactUpgrade(Artifact artifact)
    {
        // Raises quality by one enum step. Bonus helpers count modifiers only below the quality
        // index, so one more modifier becomes eligible.
        int q = (int)artifact.quality;
        q++;

        artifact.quality = (ArtifactQuality)q;
    }

    public void LevelUpArtifactModifier(Artifact artifact, int amount, int modIdx, Action onComplete)
    {
        // The level cost is charged locally before the server request.
        var cost_t = artifact.GetLevelCostType();
        var cost_n = artifact.modifiers[modIdx].GetLevelCost(cost_t);

        // Rubies are subtracted through pm.sm directly. Every other cost type goes through
        // pm.SimSubtract.
        if (cost_t != TagEnum.RUBIES)
            Main.GetInstance().pm.SimSubtract(cost_t, cost_n);
        else
            Main.GetInstance().pm.sm.SimSub(cost_t, cost_n);

        // Both saves and the batch flush finish before the request, so the deduction is stored and
        // sent first.
        Main.GetInstance().SavePlayerState();
        Main.GetInstance().SavePlayerModelImmediate();
        Main.GetInstance().GetServer().FlushAllBatches(ServerNXMREST.BatchType.NONE);
        Main.GetInstance().GetServer().LevelUpArtifactModifier(artifact, amount, modIdx, delegate(Dictionary<string, object> json)
        {
            // SUCCESS on the server would be assumed if we got a response back with mapdata
            if (json != null)
            {
                // A non-null reply counts as success. The amount is then also subtracted from the
                // level-up currency.
                Main.GetInstance().pm.sm.SimSub(TagEnum.ARTIFACT_LEVELUP1, amount);

                Analytics.GetEvent<MuseumModifierEvent>(null).LevelModifier(artifact,
                                                                        artifact.modifiers[modIdx].modifierId,
                                                                        artifact.modifiers[modIdx].level);

                // An active artifact's bonuses are removed before LoadData and re-added after it.
                // This way the player model drops the old modifier amounts and gains the new ones;
                // skipping either step leaves stale totals.
                bool isArtifactActive = m_artifactsActive.Contains(artifact);
                if (isArtifactActive)
                {
                    RemoveNonPersistentBonuses(artifact);
                }

                // Overwrites the artifact from the int array stored under the "artifact" key of
                // the reply.
                artifact.LoadData(json["artifact"] as int[]);

                Main.GetInstance().pm.UpdateConditional(ConditionalID.ArtifactModifierLevel,
                                                        1,
                                                        artifact.modifiers[modIdx].level.ToString());

                if (isArtifactActive)
                {
                    AddNonPersistentBonuses(artifact, !Main.GetInstance().battleMgr.IsWorldWar());

                    // Built fresh for the single levelled modifier, so it holds at most one entry
                    // and the ContainsKey test always passes.
                    var artifactModsAtCap = new Dictionary<TagEnum, string>();
                    var modifier = artifact.modifiers[modIdx];
                    var x = Main.gameConfig.artifactModifierConfigs[modifier.modifierId];
                    // A message is queued only for the listed resource-refund tags whose discount
                    // is over the cap. It names the modifier and shows the negated
                    // MAX_COST_DISCOUNT.
                    if (x != null && !artifactModsAtCap.ContainsKey(modifier.tag)
                        && (modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryGold
                            || modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryFood
                            || modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryOil
                            || modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryAll
                            || modifier.tag == TagEnum.artifactMod_ResourceRefund_DefensiveLoot)
                        && artifact.IsDiscountOverCap(modifier.tag))
                    {
                        artifactModsAtCap.Add(modifier.tag, x.GetDisplayName());
                    }

                    foreach (var resourceName in artifactModsAtCap)
                        GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("discount_at_cap"), resourceName.Value, -GlobalVars.MAX_COST_DISCOUNT));
                }
            }

            // Runs whether or not the server returned data.
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// On success, the new artifact moves from inventory to active, and any originalArtifact it
    /// replaces moves back to inventory. onComplete receives the result in both cases and is called
    /// without a null check.
    /// </summary>
    public void AssignArtifact(Artifact artifact, Artifact originalArtifact, Action<bool> onComplete, bool showGlobal = true)
    {
        Main.GetInstance().GetServer().AssignArtifact(artifact, originalArtifact, delegate(bool success)
        {
            if (success)
            {
                if (originalArtifact != null)
                {
                    // The original is removed from the active list, with its bonuses subtracted,
                    // before the new one is added.
                    AddArtifactToInventory(originalArtifact);
                    RemoveArtifactFromActive(originalArtifact);
                }

                RemoveArtifactFromInventory(artifact);
                AddArtifactToActive(artifact);

                if (showGlobal)
                {
                    artifact.ShowEquipMessage();
                }
            }

            onComplete(success);
        });
    }

    public void UnassignArtifact(Artifact artifact, Action<bool> onComplete)
    {
        // The artifact returns to the inventory only on success. onComplete is called without a
        // null check.
        Main.GetInstance().GetServer().UnassignArtifact(artifact, delegate(bool success)
        {
            if (success)
            {
                AddArtifactToInventory(artifact);
                RemoveArtifactFromActive(artifact);
            }

            onComplete(success);
        });
    }

    public double GetLastHarvestedTime()
    {
        return m_lastMuseumHarvestTime;
    }
    
    public double GetLastPurchasedDailyArtifactTime()
	{
		return m_lastPurchasedDailyArtifactTime;
	}
	
	public double GetLastPurchasedDailyCurrencyTime()
	{
		return m_lastPurchasedDailyCurrencyTime;
	}
	
	public DateTime GetDayOnLogin()
	{
        return m_dayOnLogin;
	}

    public int GetDayOfWeekOnLogin()
    {
        // Uses DayOfWeek numbering, from Sunday as 0 to Saturday as 6.
        return (int)m_dayOnLogin.DayOfWeek;
    }
	
	public List<int> GetUpgradedArtifactIds()
    {
		return m_upgradedArtifactIds;
	}

    public void ResetUpgradedArtifactIds()
    {
        m_upgradedArtifactIds.Clear();
        // TrimExcess also releases the list's spare capacity.
        m_upgradedArtifactIds.TrimExcess();
    }

    public void RemoveSeenUpgradedArtifacts(List<Artifact> artifacts)
    {
        // Removes the ids of the given artifacts. Since ids are kept unique, each matching id is
        // removed completely.
        foreach (Artifact _artifact in artifacts._foreach())
        {
            if (m_upgradedArtifactIds.Contains(_artifact.id))
            {
                m_upgradedArtifactIds.Remove(_artifact.id);
            }
        }
    }

    public void RemoveSeenUpgradedArtifact(int id)
    {
        if (m_upgradedArtifactIds.Contains(id))
        {
            m_upgradedArtifactIds.Remove(id);
        }
    }

    public void AddNewlyUpgradedArtifactId(int id)
    {
        if (!m_upgradedArtifactIds.Contains(id))
        {
            m_upgradedArtifactIds.Add(id);
        }
    }

    /// <summary>
    /// Replaces the museum state from server data. invCap, lastHarvest, artInv and artAct are read
    /// unconditionally. The daily purchase times keep their previous values when their keys are
    /// absent.
    /// </summary>
    public void LoadData(Dictionary<string, object> data)
    {
        m_artifactInventory.Clear();
        m_artifactsActive.Clear();

        m_artifactInventoryCap = FuzzedInt.Create(ref museumCoefficients, Convert.ToInt32(data["invCap"]));
        m_lastMuseumHarvestTime = Convert.ToDouble(data["lastHarvest"]);

        if (data.ContainsKey("lastDailyArt"))
        {
			m_lastPurchasedDailyArtifactTime = Convert.ToDouble(data["lastDailyArt"]);
		}
		
		if (data.ContainsKey("lastDailyCurr"))
        {
			m_lastPurchasedDailyCurrencyTime = Convert.ToDouble(data["lastDailyCurr"]);
		}
		
        // The upgraded-id list is cleared even when "upgradedArt" is missing or is not an int
        // array.
        m_upgradedArtifactIds.Clear();
        if (data.ContainsKey("upgradedArt"))
        {
            int[] upgradedArtifactArray = data["upgradedArt"] as int[];

            if (upgradedArtifactArray != null)
            {
                foreach (int _id in upgradedArtifactArray)
                {
                    m_upgradedArtifactIds.Add(Convert.ToInt32(_id));
                }
            }
        }

        // Each inventory and active entry is a JSON string, decoded to an int array before
        // Artifact.LoadData.
        object[] inventoryArray = data["artInv"] as object[];

        foreach (object artifactObject in inventoryArray)
        {
            int[] artifactArray = Util.JsonDeserialize<object>((string)artifactObject) as int[];

            Artifact artifact = new Artifact();
            artifact.LoadData(artifactArray);

            m_artifactInventory.Add(artifact);
        }

        object[] activeArray = data["artAct"] as object[];

        foreach (object artifactObject in activeArray)
        {
            int[] artifactArray = Util.JsonDeserialize<object>((string)artifactObject) as int[];

            Artifact artifact = new Artifact();
            artifact.LoadData(artifactArray);

            m_artifactsActive.Add(artifact);
        }

        // Refreshes the inventory window only if it is open.
        if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
        {
            WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
            WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
        }
    }

    public void LoadDailyData(Dictionary<string, object> data)
    {
		// Sets the daily artifact only when "dArtifact" is present; otherwise any earlier one
		// stays.
		if (data.ContainsKey("dArtifact"))
        {
	        int[] artifactArray = Util.JsonDeserialize<int[]>(data["dArtifact"] as string);

			m_dailyArtifact = new Artifact();
		    m_dailyArtifact.LoadData(artifactArray);

            m_dailyArtifact.isDaily = true;
        }
    }

	public Artifact GetDailyArtifact()
	{
		return m_dailyArtifact;
	}
		
    public void ResetLastHarvestTime()
    {
        // Harvest and purchase timestamps use unwarped time, the same clock used for m_dayOnLogin.
        m_lastMuseumHarvestTime = Main.getUnwarpedTime();
    }

    public void OnPurchaseDailyArtifactSuccess()
    {
        m_lastPurchasedDailyArtifactTime = Main.getUnwarpedTime();
    }

    public void OnPurchaseDailyCurrencySuccess()
    {
        m_lastPurchasedDailyCurrencyTime = Main.getUnwarpedTime();
    }

    public bool IsArtifactInventoryFull()
    {
        // GetArtifactCount counts inventory plus active artifacts. For example, 15 in inventory
        // and 5 active against a cap of 20 counts as full.
        return GetArtifactCount() >= m_artifactInventoryCap.Get(ref museumCoefficients);
    }

    public int GetArtifactInventoryCap()
    {
        return m_artifactInventoryCap.Get(ref museumCoefficients);
    }

    public int GetArtifactCount()
    {
        return m_artifactInventory.Count + GetActiveArtifacts(MuseumWing.ALL, ArtifactCategory.ALL, ArtifactRegion.ALL).Count;
    }

    public void IncreaseArtifactCap(Action onComplete)
    {
        // Gems are charged and the model saved before the server call. In the callback the cap
        // grows by inventoryUpgradeAmount only while it is below the maximum, and onComplete runs
        // only then.
        int cost = Main.gameConfig.artifactCraftingConfig.inventoryUpgradeCost;
        int gemCount = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);
		// The spend event records the cap before the increase and the gem total from before the
		// charge.
		Analytics.Platform.SpendEvent(
		    "increase",
		    "artifact_inventory",
		    "museum",
		    TagEnum.GEMS,
		    cost, "museum",
		    m_artifactInventoryCap.Get(ref museumCoefficients),
		    Main.gameConfig.artifactCraftingConfig.inventoryUpgradeAmount,
		    gemCount,
		    1
		    , null);

        Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, cost);
        Main.GetInstance().SavePlayerModelImmediate();

        Main.GetInstance().GetServer().IncreaseArtifactCap(delegate()
        {
            if (GetArtifactInventoryCap() < Util.GetMaxArtifactInventoryCap())
            {
                int add = Main.gameConfig.artifactCraftingConfig.inventoryUpgradeAmount;
                m_artifactInventoryCap = FuzzedInt.CreateAndAdd(ref museumCoefficients, m_artifactInventoryCap, add);
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        });
    }

    /// <summary>
    /// The currency box: its crowns are paid and saved before the server rolls its loot table, as
    /// for the cap; what comes out is given here and handed to onComplete.
    /// </summary>
    public void ClaimCurrencyChest(Action<List<LootItem>> onComplete)
    {
        Main.GetInstance().pm.SimSubtract(TagEnum.GEMS, Main.gameConfig.artifactCraftingConfig.currencyBoxCost);
        Main.GetInstance().SavePlayerModelImmediate();

        Main.GetInstance().GetServer().ClaimMuseumCurrencyChest(delegate(Dictionary<string, object> data)
        {
            List<LootItem> rewards = new List<LootItem>();
            // A missing or non-array "items" value gives no rewards. Each item is paid through
            // RewardBreakdown, so amounts past the overflow limit are clamped. The returned list
            // still holds the server's amounts.
            foreach (Dictionary<string, object> item in (data["items"] as Dictionary<string, object>[]) ?? new Dictionary<string, object>[0])
            {
                LootItem loot = LootItem.GetFromServer(item);
                RewardBreakdown(loot.amount, Tag.GetTagFromString(loot.key));
                rewards.Add(loot);
            }
            onComplete(rewards);
        });
    }

    public int NumArtifactsInInventory()
    {
        return m_artifactInventory.Count;
    }

    /// <summary>
    /// The wing is filtered only when category or region is narrowed; with both ALL, every
    /// inventory artifact is returned. In the filtered branch the wing is compared for equality, so
    /// MuseumWing.ALL matches only artifacts whose wing is ALL.
    /// </summary>
    public List<Artifact> GetArtifactInventory(ArtifactCategory category, ArtifactRegion region, MuseumWing museumWing)
    {
        List<Artifact> displayedArtifacts = new List<Artifact>();

        if (category == ArtifactCategory.ALL && region == ArtifactRegion.ALL)
        {
            displayedArtifacts.AddRange(m_artifactInventory);
        }
        else
        {
            foreach (Artifact artifact in m_artifactInventory)
            {
                bool viewable = true;
                
                viewable = viewable && (artifact.wing == museumWing);
                viewable = viewable && (artifact.category == category || category == ArtifactCategory.ALL);
                viewable = viewable && (artifact.region == region || region == ArtifactRegion.ALL);

                if (viewable)
                {
                    displayedArtifacts.Add(artifact);
                }
            }
        }

        return displayedArtifacts;
    }

	/// <summary>
	/// Applies the same three filters as the narrowed branch of GetArtifactInventory, whatever
	/// category and region are given.
	/// </summary>
	public List<Artifact> GetAssignableArtifacts(MuseumWing museumWing, ArtifactCategory category, ArtifactRegion region)
    {
        List<Artifact> displayedArtifacts = new List<Artifact>();

        foreach (Artifact artifact in m_artifactInventory._foreach())
        {
            bool viewable = true;
            
            viewable = viewable && (artifact.wing == museumWing);
            viewable = viewable && (artifact.category == category || category == ArtifactCategory.ALL);
            viewable = viewable && (artifact.region == region || region == ArtifactRegion.ALL);

            if (viewable)
            {
                displayedArtifacts.Add(artifact);
            }
        }

        return displayedArtifacts;
    }
    
    /// <summary>
    /// Ignores the wing and leaves out artifacts that are upgrading.
    /// </summary>
    public List<Artifact> GetBreakableArtifacts(ArtifactCategory category, ArtifactRegion region)
    {
        List<Artifact> displayedArtifacts = new List<Artifact>();

        foreach (Artifact artifact in m_artifactInventory._foreach())
        {
            bool viewable = true;
            
            viewable = viewable && (artifact.category == category || category == ArtifactCategory.ALL);
            viewable = viewable && (artifact.region == region || region == ArtifactRegion.ALL);
            viewable = viewable && !artifact.IsUpgrading();

            if (viewable)
            {
                displayedArtifacts.Add(artifact);
            }
        }

        return displayedArtifacts;
    }

    /// <summary>
    /// With all three set to ALL, every active artifact is returned. Otherwise the wing must match
    /// exactly, as in GetArtifactInventory.
    /// </summary>
    public List<Artifact> GetActiveArtifacts(MuseumWing museumWing, ArtifactCategory category, ArtifactRegion region)
    {
        List<Artifact> displayedActiveArtifacts = new List<Artifact>();

        if (museumWing == MuseumWing.ALL && category == ArtifactCategory.ALL && region == ArtifactRegion.ALL)
        {
            displayedActiveArtifacts.AddRange(m_artifactsActive);
        }
        else
        {
            // Active artifacts by the filter
            foreach (Artifact artifact in m_artifactsActive._foreach())
            {
                bool viewable = true;

                viewable = viewable && (artifact.wing == museumWing);
                viewable = viewable && (artifact.category == category || category == ArtifactCategory.ALL);
                viewable = viewable && (artifact.region == region || region == ArtifactRegion.ALL);

                if (viewable)
                {
                    displayedActiveArtifacts.Add(artifact);
                }
            }
        }

        return displayedActiveArtifacts;
    }
	
	/// <summary>
	/// Only the inventory list is searched.
	/// </summary>
	public List<Artifact> GetUpgradingArtifacts()
	{
		 List<Artifact> artifacts = new List<Artifact>();
		 
		foreach (Artifact artifact in m_artifactInventory._foreach())
		{
			if (artifact.IsUpgrading())
			{
				artifacts.Add(artifact);
			}
		}
		
		return artifacts;
	}
    
    public bool IsArtifactActive(Artifact artifact)
    {
        return m_artifactsActive.Contains(artifact);
    }

    /// <summary>
    /// Saves only active artifacts whose peace flag matches the current battle mode, keyed by their
    /// id as a string. LoadDataForReplay reads this shape back.
    /// </summary>
    public object GetSaveData()
    {
        Dictionary<string, object> parentDict = new Dictionary<string, object>();

        bool isPeace = !Main.GetInstance().battleMgr.IsWorldWar();

        Dictionary<string, object> artifactsDictionary = new Dictionary<string, object>();
        foreach (Artifact artifact in m_artifactsActive)
        {
            if (artifact.isPeace == isPeace)
            {
                int[] d = artifact.GetSaveData();
                artifactsDictionary.Add(artifact.id.ToString(), d);
            }
        }
        parentDict.Add("artifacts", artifactsDictionary);

        return parentDict;
    }

    /// <summary>
    /// Rebuilds the active list from the dictionary GetSaveData produces. The inventory and the
    /// bonuses are left untouched.
    /// </summary>
    public void LoadDataForReplay(object data)
    {
        Dictionary<string, object> parentDict = data as Dictionary<string, object>;

        m_artifactsActive.Clear();
        Dictionary<string, object> artifactsDictionary = parentDict["artifacts"] as Dictionary<string, object>;
        foreach (KeyValuePair<string, object> artifactKeyValuePair in artifactsDictionary)
        {
            Artifact artifact = new Artifact();
            int[] data2 = artifactKeyValuePair.Value as int[];
            artifact.LoadData(data2);
            m_artifactsActive.Add(artifact);
        }
    }

    /// <summary>
    /// For every active artifact, whatever its peace flag, this subtracts the full total
    /// GetTotalStat reports for each counted modifier tag. That takes those tags to zero no matter
    /// how many adds came before.
    /// </summary>
    public void RemoveAllNonPersistentBonuses()
    {
        foreach (Artifact artifact in m_artifactsActive)
        {
            ZeroOutNonPersistentBonuses(artifact);
        }
    }

    /// <summary>
    /// Returns early outside replay when the war wing is disabled and world-war bonuses are asked
    /// for. Otherwise it adds bonuses for active artifacts whose peace flag equals !isWorldWar;
    /// AddNonPersistentBonuses repeats that test with the same value.
    /// </summary>
    public void LoadNonPersistentBonuses(bool isWorldWar)
    {
        // That is: if not in replay and TEMP wing is disabled and this is the world war wing
        if (!Main.GetInstance().IsInReplay() && !GlobalVars.EnableMuseumWarWing && isWorldWar)
        {
            return;
        }

        foreach (Artifact artifact in m_artifactsActive)
        {
            if (isWorldWar != artifact.isPeace)
            {
                AddNonPersistentBonuses(artifact, !isWorldWar);
            }
        }
    }

    public void ReloadNonPersistentBonuses(bool isWorldWar)
    {
        // Zeroing first keeps repeated reloads from stacking the same bonuses.
        RemoveAllNonPersistentBonuses();
        LoadNonPersistentBonuses(isWorldWar);
    }

    /// <summary>
    /// Only modifiers whose index is below (int) quality count. With a quality value of 2,
    /// modifiers 0 and 1 are added and the rest are skipped.
    /// </summary>
    private void AddNonPersistentBonuses(Artifact artifact, bool isPeace)
    {
        if (artifact.isPeace == isPeace)
        {
            for (int i = 0; i < artifact.modifiers.Count; i++)
            {
                if (i >= (int)artifact.quality)
                {
                    continue;
                }

                ArtifactModifier modifier = artifact.modifiers[i];

                m_sm.pm.AddNonPersistent(modifier.tag, modifier.GetAmount());
            }
        }
    }

    /// <summary>
    /// Reads the current battle mode instead of taking a parameter. It undoes an add only when the
    /// mode still matches the one used for the add, and it skips modifiers by quality index the
    /// same way.
    /// </summary>
    private void RemoveNonPersistentBonuses(Artifact artifact)
    {
        bool isPeace = !Main.GetInstance().battleMgr.IsWorldWar();
        if (artifact.isPeace == isPeace)
        {
            for (int i = 0; i < artifact.modifiers.Count; i++)
            {
                if (i >= (int)artifact.quality)
                {
                    continue;
                }

                ArtifactModifier modifier = artifact.modifiers[i];

                m_sm.pm.SubtractNonPersistent(modifier.tag, modifier.GetAmount());
            }
        }
    }

    private void ZeroOutNonPersistentBonuses(Artifact artifact)
    {
        for (int i = 0; i < artifact.modifiers.Count; i++)
        {
            if (i >= (int)artifact.quality)
            {
                continue;
            }

            ArtifactModifier modifier = artifact.modifiers[i];

            m_sm.pm.SubtractNonPersistent(modifier.tag, m_sm.pm.GetTotalStat(modifier.tag));
        }
    }
}
