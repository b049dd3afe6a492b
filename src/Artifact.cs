/*
 * Holds one artifact's quality, region, category, modifier slots and upgrade timing, and derives
 * its level, renown, worth, legendary sale payout and display colors from those fields and the
 * global game config. Display name, description and sprite data come from a display config keyed
 * by the private locId. An upgrade finishes through one of two paths. ApplySpeedUp's server
 * callback may complete it and chooses which window to show. FinishUpgrade marks it done locally
 * before calling the server. GetSaveData packs the fields into an int array and LoadData unpacks
 * it; GetFromInventory and GetFromPayload turn JSON text, optionally base64 and gzipped, into that
 * array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Artifact
{
	public const int ARTIFACT_DATA_ARRAY_LENGTH = 8;
	public int id;
	public ArtifactQuality quality;
	public ArtifactRegion region;
	public ArtifactCategory category;
	public int createTimeSeconds;
	public bool isDaily;
	/// <summary>
	/// Ordered modifier slots. LoadData always rebuilds exactly five, and GetSaveData reads indexes
	/// 0 through 4, so the list needs at least five entries before saving.
	/// </summary>
	public List<ArtifactModifier> modifiers;
	public bool isPeace;
	/// <summary>
	/// One-based index of the slot that has been rerolled, or 0 when none has; only its low three
	/// bits are saved.
	/// </summary>
	public int rerolledModNum;
	/// <summary>
	/// Compared against unwarped time. Any positive value counts as upgrading, and both finish
	/// paths store -1.
	/// </summary>
	public double upgradeEndTimeSeconds;
	/// <summary>
	/// Set while a speed-up server request is pending and cleared in its callback;
	/// IsSpeedUpInFlight reports it.
	/// </summary>
	private bool m_speedUpInFlight;
	public int quantity;

	/// <summary>
	/// Key into the display config and the legendary level cost table; saved in the low 16 bits of
	/// save slot 2.
	/// </summary>
	private int locId;
	/// <summary>
	/// Saved in 4 bits, so only values 0 to 15 survive a save and load.
	/// </summary>
	public int shaderNum;
	

	public Artifact()
	{
		// Default is zero created
		this.modifiers = new List<ArtifactModifier>();
		createTimeSeconds = 0;
	}

	public int level
	{
		get
		{
			// Sums the levels of unlocked slots only, because the quality enum's integer value is
			// the count of unlocked slots; quality 3 with slot levels 2, 4, 1, 5, 5 gives 7.
			int currentLevel = 0;
			for (int i = 0; i < (int)quality; i++)
			{
				currentLevel += modifiers[i].level;
			}
			return currentLevel;
		}
	}

	public int maxLevel
	{
		get
		{
			int maxModLevel = Main.gameConfig.artifactLevelingConfig.GetMaxLevel();
			int numModifiers = modifiers.Count;
			// Counts every slot, locked or not, unlike level; five slots with a per-modifier max
			// of 10 give 50.
			return maxModLevel * numModifiers;
		}
	}

	public int renown
	{
		get
		{
			double levelMod = Main.gameConfig.artifactLevelingConfig.levelMod;
			double qualityMod = Main.gameConfig.artifactLevelingConfig.GetQualityMod(this.quality);

			// Truncates toward zero after scaling; level 7 with levelMod 1.5 and qualityMod 2
			// gives 21.
			return (int)(this.level * levelMod * qualityMod);
		}
	}

	public int worth
	{
		get
		{
			double levelMod = Main.gameConfig.artifactLevelingConfig.levelWorthMod;
			double qualityMod = Main.gameConfig.artifactLevelingConfig.GetQualityWorthMod(this.quality);

			// Same shape as renown but with the worth multipliers from the leveling config.
			return (int)(this.level * levelMod * qualityMod);
		}
	}

	public string PrintLegendaryPayout(string prefix, string seperator)
	{
		string countTagsLiteral = string.Empty;
		Dictionary<TagEnum, int> legendaryPayoutAmounts = LegendaryBreakdownPayout();
		foreach (KeyValuePair<TagEnum, int> t in legendaryPayoutAmounts)
		{
			// Each entry is the prefix, the delimited amount, the resource icon and then the
			// separator.
			countTagsLiteral += string.Format("{0}{1}{2}{3}", prefix, NumericFormatter.ToDelimitedString(t.Value), UIMarkup.GetResourceTextIcon(t.Key), seperator);
		}

		// Strips the separator left after the last entry, which relies on the payout holding at
		// least one entry when the separator is not empty.
		return countTagsLiteral.Remove(countTagsLiteral.Length - seperator.Length);
	}

	public Dictionary<TagEnum, int> LegendaryBreakdownPayout()
	{
		// Sum up the levels of all the associated mods
		double modSum = 0;
		for (int i = 0; i < modifiers.Count; i++)
		{
			// Uses every slot's current amount, locked slots included.
			modSum += modifiers[i].GetAmount();
		}

		// We approximate the modSum as a percentage of the maximum number it should achieve for the entire modifier group
		// Not config drive since our maximum values are fixed and must stay fixed.
		double modSumPercentAsNumber = (modSum / 100d);

		// Each configured resource gets ceil(level × levelMod × qualityMod + legendaryBonus +
		// tierMod × modSum / 100). For example, level 10, mods 2 and 1.5, bonus 50, tierMod 200
		// and modSum 40 give ceil(30 + 50 + 80) = 160.
		Dictionary<TagEnum, int> legendaryPayoutAmounts = new Dictionary<TagEnum, int>();
		foreach (KeyValuePair<TagEnum, ArtifactLevelingConfig.LegendaryConfigSell> pair in Main.gameConfig.artifactLevelingConfig.legendarySellConfig)
		{
			ArtifactLevelingConfig.LegendaryConfigSell config = pair.Value;
			double levelIncrease = config.levelMod;
			double qualityIncrease = config.qualityMod;
			double bonusFlatBase = config.legendaryBonus;
			double bonusModBase = config.tierMod;

			// Keys come from a dictionary and so appear once each; the guard only seeds the entry
			// at zero before the add.
			if (!legendaryPayoutAmounts.ContainsKey(pair.Key))
			{
				legendaryPayoutAmounts.Add(pair.Key, 0);
			}

			legendaryPayoutAmounts[pair.Key] += (int)Math.Ceiling((this.level * levelIncrease * qualityIncrease) + bonusFlatBase + (bonusModBase * modSumPercentAsNumber));
		}

		return legendaryPayoutAmounts;
	}

	public string GetLocId()
	{
		return locId.ToString();
	}

	public MuseumWing wing
	{
		get
		{
			return isPeace ? MuseumWing.PEACE : MuseumWing.WAR;
		}
	}

	public string displayName
	{
		get
		{
			return Main.gameConfig.artifactDisplayConfig.GetArtifactDisplay(locId).GetDisplayName();
		}
	}

	public string description
	{
		get
		{
			return Main.gameConfig.artifactDisplayConfig.GetArtifactDisplay(locId).GetDescription();
		}
	}

	public string spriteName
	{
		get
		{
			return Main.gameConfig.artifactDisplayConfig.GetArtifactDisplay(locId).spriteName;
		}
	}

	public string atlas
	{
		get
		{
			return Main.gameConfig.artifactDisplayConfig.GetArtifactDisplay(locId).atlas;
		}
	}

	public int cell
	{
		get
		{
			return Main.gameConfig.artifactDisplayConfig.GetArtifactDisplay(locId).cell;
		}
	}

	public int mode
	{
		get
		{
			return Main.gameConfig.artifactDisplayConfig.GetArtifactDisplay(locId).mode;
		}
	}

	public bool IsNew()
	{
		// True while the time since creation is under the badge window converted from minutes to
		// seconds, e.g. 30 minutes gives 1800.
		return Main.getTime() - createTimeSeconds < Main.gameConfig.artifactCraftingConfig.newBadgeTimeMinutes * 60;
	}

	public bool IsArtifactMaxLevel()
	{
		return this.level >= GlobalVars.MaxArtifactLevel;
	}
	
	public bool IsArtifactMaxQuality()
	{
		return (int)this.quality >= 5;
	}

	public bool IsUpgrading()
	{
		// Only positive end times count, so -1 from either finish path and a loaded 0 both read as
		// not upgrading.
		return upgradeEndTimeSeconds > 0;
	}

	public double GetRemainingUpgradeTimeSeconds()
	{
		// Goes negative once the end time has passed; it uses unwarped time, unlike IsNew.
		return upgradeEndTimeSeconds - Main.getUnwarpedTime();
	}

	public static bool AreArtifactsTheSame(Artifact a, Artifact b)
	{
		// Compares only the display key, so two distinct artifacts of the same kind count as the
		// same; a null argument throws.
		return a.GetLocId() == b.GetLocId();
	}

	public void ChangeModifier(int modIndex, int newModId)
	{
		// Records the one-based slot, so CanReroll then allows rerolls only on this slot; the
		// replacement keeps the old slot's level.
		this.rerolledModNum = modIndex + 1;
		int level = this.modifiers[modIndex].level;
		this.modifiers[modIndex] = ArtifactModifier.GetFromData(newModId, level);
	}

	public void ApplySpeedUp(Dictionary<Consumable, int> consumablesUsed, Action onComplete)
	{
		// Claims the consumables locally at once, then sends the request. The callback releases a
		// copy of the dictionary taken here, so it works on the set that was claimed.
		m_speedUpInFlight = true;
		Main.GetInstance().player.ClaimConsumables(consumablesUsed);
		Dictionary<Consumable, int> consumables = new Dictionary<Consumable, int>(consumablesUsed);
		Main.GetInstance().GetServer().ApplySpeedUp(Main.GetInstance().pm.GetPlayerID(), "artifact", id.ToString(), consumablesUsed, delegate(double endTime)
		{
			Main.GetInstance().player.FinishConsumableClaim(consumables);
			// A result of -1 or less is treated as failure and posts a localized message naming
			// the artifact; any other value becomes the new end time.
			if (endTime > -1)
			{
				this.upgradeEndTimeSeconds = endTime;
				
				// If the speed-up covers the remaining time, the upgrade finishes here locally
				// without the server finish call FinishUpgrade makes, and onComplete is skipped.
				// Otherwise onComplete runs.
				if (GetRemainingUpgradeTimeSeconds() <= 0)
				{
					upgradeEndTimeSeconds = -1;
					Main.GetInstance().pm.sm.FinishArtifactUpgrade(this);
					bool artifactWinActive = WinMgr.GetInstance().IsArtifactWinActive();
					bool artifactInventoryWinActive = WinMgr.GetInstance().IsArtifactInventoryWinActive();
					bool artifactSelectWinActive = WinMgr.GetInstance().IsArtifactSelectWinActive();
					bool artifactCraftWinActive = WinMgr.GetInstance().IsCraftArtifactWinActive();
					bool artifactUpgradeAnimWinActive = WinMgr.GetInstance().IsUpgradeArtifactAnimActive();
					bool modifierTunedInAndActive = (WinMgr.GetInstance().IsArtifactModLevelUpWinActive() || ArtifactModifierLevelUpWinController.requestInFlight);
					// During story mode the upgrade artifact anim win is not shown directly
					bool showAnimWin = (!RailsMgr.Instance.IsEnabled() || RailsMgr.Instance.RailId == null)
						&& (artifactWinActive || artifactInventoryWinActive || artifactSelectWinActive)
						&& (!artifactCraftWinActive && !modifierTunedInAndActive && !artifactUpgradeAnimWinActive);
					// The animation shows only outside story rails, while an artifact view,
					// inventory or selection window is open. Crafting, a modifier level-up or an
					// upgrade animation already on screen blocks it.
					if (showAnimWin)
					{
						WinMgr.GetInstance().ShowUpgradeArtifactAnimWin(this);
					}
					else
					{
						// An open upgrade animation gets this artifact's animation chained to its
						// continue action; otherwise the artifact is queued as newly upgraded.
						if (artifactUpgradeAnimWinActive)
						{
							WinMgr.GetInstance().upgradeArtifactAnimWin.ChangeOnContinue(() =>
							{
								WinMgr.GetInstance().ShowUpgradeArtifactAnimWin(this);
							});
						}
						else
						{
							Main.GetInstance().pm.sm.AddNewlyUpgradeArtifact(id);
						}
					}
					if (WinMgr.GetInstance().IsShowMeActive())
					{
						WinMgr.GetInstance().showMeWin.UpdateSpeedUp();
					}
				}
				else if (onComplete != null)
				{
					onComplete();
				}
			}
			else
			{
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_apply_failed"), this.displayName));
			}
			// Runs on success and failure alike. The shared SpeedUpInFlight counter is only
			// decremented in this method, never incremented.
			m_speedUpInFlight = false;
			GlobalVars.SpeedUpInFlight--;
			if (WinMgr.GetInstance().IsArtifactWinActive())
			{
				WinMgr.GetInstance().artifactWin.UpdateUI();
			}
			if (WinMgr.GetInstance().IsArtifactInventoryWinActive())
			{
				WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
				WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
			}
		});
	}

	public bool IsSpeedUpInFlight()
	{
		return m_speedUpInFlight;
	}

	public void FinishUpgrade(bool forceShow = false)
	{
		// Marks the upgrade finished locally before the server call, so the artifact reads as done
		// while the request is pending.
		upgradeEndTimeSeconds = -1;
		Main.GetInstance().pm.sm.FinishArtifactUpgrade(this);

		Main.GetInstance().GetServer().FinishArtifactUpgrade(this, delegate
		{
			// Clears the artifact window's request flag once the server answers.
			ArtifactWinController.requestInFlight = false;
			bool artifactWinActive = WinMgr.GetInstance().IsArtifactWinActive();
			bool artifactInventoryWinActive = WinMgr.GetInstance().IsArtifactInventoryWinActive();
			bool artifactSelectWinActive = WinMgr.GetInstance().IsArtifactSelectWinActive();
			bool artifactCraftWinActive = WinMgr.GetInstance().IsCraftArtifactWinActive();
			bool modifierTunedInAndActive = (WinMgr.GetInstance().IsArtifactModLevelUpWinActive() || ArtifactModifierLevelUpWinController.requestInFlight);
			if (!RailsMgr.Instance.IsEnabled() || RailsMgr.Instance.RailId == null)// During story mode we do not want to show upgrade animation win
			{
				// forceShow lets the animation appear with none of the artifact windows open,
				// though crafting or a modifier level-up still suppresses it. Unlike ApplySpeedUp,
				// an upgrade animation already on screen does not block this one.
				if ((artifactWinActive || artifactInventoryWinActive || artifactSelectWinActive || forceShow)
					&& (!artifactCraftWinActive && !modifierTunedInAndActive))
				{
					WinMgr.GetInstance().ShowUpgradeArtifactAnimWin(this);
					if (artifactWinActive)
					{
						WinMgr.GetInstance().artifactWin.UpdateUI();
					}
					if (artifactInventoryWinActive)
					{
						WinMgr.GetInstance().artifactInventoryWin.UpdateArtifacts();
						WinMgr.GetInstance().artifactInventoryWin.UpdateUI();
					}
				}
				else
				{
					Main.GetInstance().pm.sm.AddNewlyUpgradeArtifact(id);
				}
			}
			else
			{
				// Inside story rails the artifact is only queued as newly upgraded.
				Main.GetInstance().pm.sm.AddNewlyUpgradeArtifact(id);
			}
		});
	}

	public bool IsArtifactAssignLocked(out string reasonAssignmentLocked)
	{
		// Checks run in order and the first match sets the reason. Peace artifacts pass all three,
		// since each check applies only to the war wing.
		if (!GlobalVars.EnableMuseumWarWing && wing == MuseumWing.WAR)
		{
			reasonAssignmentLocked = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_war_wing_disabled"));
			return true;
		}
		// A clan id of -1 blocks war artifacts with the join message.
		if (wing == MuseumWing.WAR && Main.GetInstance().pm.GetClanId2() == -1)
		{
			reasonAssignmentLocked = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_war_wing_join");
			return true;
		}
		if (LockedForWar())
		{
			// While world war data is still loading, the artifact counts as locked, with a
			// separate loading message.
			if (!Main.GetInstance().worldWarMgr.WorldWarDataReadyToBeUsed)
			{
				reasonAssignmentLocked = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_is_locked_war_data_loading");
				return true;
			}

			reasonAssignmentLocked = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_is_locked_war");
			return true;
		}

		reasonAssignmentLocked = string.Empty;
		return false;
	}

	public bool ShowArtifactIsUpgradeLockedMessage()
	{
		// Blocks only war-locked artifacts that IsArtifactActive reports; true tells the caller a
		// message has already been posted.
		if (LockedForWar() && Main.GetInstance().pm.sm.IsArtifactActive(this))
		{
			if (!Main.GetInstance().worldWarMgr.WorldWarDataReadyToBeUsed)
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_is_locked_war_data_loading"));
				return true;
			}
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_is_locked_war"));
			return true;
		}
		return false;
	}

	private bool LockedForWar()
	{
		if(wing != MuseumWing.WAR)
		{
			return false;
		}
		if(!Main.GetInstance().worldWarMgr.WorldWarDataReadyToBeUsed)
		{
			return true;
		}
		// Once war data is loaded, the lock holds only for a non-observer on battle day before
		// that day is over; missing data locks the artifact.
		return !Main.GetInstance().worldWarMgr.IsObserver() && Main.GetInstance().worldWarMgr.GetState() == WorldWarState.BATTLE_DAY && !Main.GetInstance().worldWarMgr.IsWarDayOver();
	}

	public void ShowEquipMessage()
	{
		Dictionary<TagEnum, string> artifactDiscountsDisplayTag = new Dictionary<TagEnum, string>();
		// Posts one line per unlocked slot with its name and current amount, then one cap message
		// per refund tag collected below.
		for (int i = 0; i < (int)this.quality; i++)
		{
			ArtifactModifier modifier = modifiers[i];
			// A null config entry skips the slot entirely, message and cap check alike.
			ArtifactModifierConfig mod = Main.gameConfig.artifactModifierConfigs[modifier.modifierId];
			if (mod != null)
			{
				string prefix = mod.GetPrefix();
				string suffix = mod.GetSuffix();
				
				GlobalMessage.Add(mod.GetDisplayName() + " " + prefix + NumericFormatter.ToDelimitedString(modifiers[i].GetAmount()) + suffix, true);
				
				// The dictionary keeps each refund tag once, so two slots with the same tag
				// produce one cap message.
				if(!artifactDiscountsDisplayTag.ContainsKey(modifier.tag))
				{
					if (modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryGold 
						|| modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryFood
						|| modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryOil
						|| modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryAll
						|| modifier.tag == TagEnum.artifactMod_ResourceRefund_DefensiveLoot) 
					{
						if(IsDiscountOverCap(modifier.tag))
						{						
							// A combined library refund adds the separate gold and food entries
							// that are at cap themselves, named from those modifiers' configs.
							if (modifier.tag == TagEnum.artifactMod_ResourceRefund_LibraryAll)
							{
								if (IsDiscountOverCap(TagEnum.artifactMod_ResourceRefund_LibraryGold))
								{
									artifactDiscountsDisplayTag.Add(TagEnum.artifactMod_ResourceRefund_LibraryGold, Main.gameConfig.artifactModifierConfigs[164].GetDisplayName());
								}
								if (IsDiscountOverCap(TagEnum.artifactMod_ResourceRefund_LibraryFood))
								{
									artifactDiscountsDisplayTag.Add(TagEnum.artifactMod_ResourceRefund_LibraryFood, Main.gameConfig.artifactModifierConfigs[165].GetDisplayName());
								}
							}
							else
							{
								artifactDiscountsDisplayTag.Add(modifier.tag, mod.GetDisplayName());
							}
						}
					}
				}
			}
		}
		
		foreach(KeyValuePair<TagEnum, string> tag in artifactDiscountsDisplayTag)
		{
			// The cap is negated for display.
			GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("discount_at_cap"), tag.Value, -GlobalVars.MAX_COST_DISCOUNT));
		}
		
	}
	
	public bool IsDiscountOverCap(TagEnum artifactModType)
	{
		// Defensive loot refunds sum four sources: defense blessings granting storage refund
		// (peace artifacts only), the tech loot refund stat, the Util refund, and the player's
		// total defensive loot stat. Negative values from the last three are ignored. For example,
		// 10 + 15 + 0 + 20 = 45, which is over the cap when MAX_COST_DISCOUNT is 45 or less.
		if (artifactModType == TagEnum.artifactMod_ResourceRefund_DefensiveLoot)
		{
			int defensiveDiscount = 0;
			
			//1. Check if we have defensive boosts
			if (isPeace)
			{
				IList<EntityController> defenseBlessings = Main.GetInstance().tagQuery.Get(TagEnum.defense_blessing);
				foreach (EntityController defenseBlessing in defenseBlessings)
				{
					if (defenseBlessing.entityId == TagEnum.boost_storage_refund)
					{
						defensiveDiscount += defenseBlessing.GetBoostAmount(TagEnum.boost_storage_refund);
					}
				}
			}
			
			//2. Check if we have defensive tech bonuses
			int techDiscount = Main.GetInstance().pm.GetTotalStat(TagEnum.LOOT_REFUND);
			if (techDiscount > 0)
			{
				defensiveDiscount += techDiscount;
			}
			
			//3. Check if we have korean-team discount bonuses
			int koreanDiscount = Util.GetKoreanResourceRefund(Main.GetInstance().pm);
			if (koreanDiscount > 0)
			{
				defensiveDiscount += koreanDiscount;
			}
			
			//4. Check is we have artifact type bonuses
			int artifactResourceRefundLooDefensiveBonus = Main.GetInstance().pm.GetTotalStat(TagEnum.artifactMod_ResourceRefund_DefensiveLoot);
			if (artifactResourceRefundLooDefensiveBonus > 0)
			{
				defensiveDiscount += artifactResourceRefundLooDefensiveBonus;
			}
			
			return defensiveDiscount >= GlobalVars.MAX_COST_DISCOUNT;
		}
		
		//Defensive Discounts return before reaching here. Remaining are all library types.
		LibraryBranchConfig libraryConfig = Main.gameConfig.libraryTreeConfig.GetById(5);
		foreach(string techId in libraryConfig.techs)
		{
			TechConfig techConfig = TechConfig.Get(techId);
			KeyValuePair<TagEnum, float> value = techConfig.GetDiscount();
			if((value.Key == TagEnum.GOLD && artifactModType == TagEnum.artifactMod_ResourceRefund_LibraryGold) ||
			   (value.Key == TagEnum.FOOD && artifactModType == TagEnum.artifactMod_ResourceRefund_LibraryFood) ||
			   (value.Key == TagEnum.OIL && artifactModType == TagEnum.artifactMod_ResourceRefund_LibraryOil) ||
			   artifactModType == TagEnum.artifactMod_ResourceRefund_LibraryAll)
			{
				return value.Value >= GlobalVars.MAX_COST_DISCOUNT;
			}
		}
		
		return false;
	}

	public int GetUpgradeShardCost()
	{
		// All upgrade costs and times here are looked up by the artifact's current quality.
		return Main.gameConfig.artifactUpgradingConfig[quality].shardCost;
	}

	public int GetUpgradeRareCost()
	{
		return Main.gameConfig.artifactUpgradingConfig[quality].rareCost;
	}
	public TagEnum GetUpgradeRareType()
	{
		return Main.gameConfig.artifactUpgradingConfig[quality].rareType;
	}

	public int GetUpgradeRareCost2()
	{
		return Main.gameConfig.artifactUpgradingConfig[quality].rareCost2;
	}
	public TagEnum GetUpgradeRareType2()
	{
		return Main.gameConfig.artifactUpgradingConfig[quality].rareType2;
	}

	public double GetUpgradeTimeSeconds()
	{
		double timeSeconds = Main.gameConfig.artifactUpgradingConfig[quality].timeSeconds;
		// Subtracts the tech bonus as a percentage: 3600 seconds with a bonus of 25 gives 3600 -
		// 900 = 2700. A bonus of 100 or more gives zero or less.
		double result = timeSeconds - (timeSeconds * Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_ARTIFACT_UPGRADE_TIME_BONUS) / 100);
		return result;
	}

	public TagEnum GetLevelCostType()
	{
		// Legendary artifacts pick their cost type by locId; all others share one type per
		// category.
		if(category == ArtifactCategory.LEGENDARY)
		{
			return Main.gameConfig.artifactLevelingConfig.legendaryLevelCostTypes[locId];
		}
		return Main.gameConfig.artifactLevelingConfig.levelCostTypes[category];
	}
	
	public bool CanReroll(int modIndex)
	{
		// Allowed when no slot has been rerolled or when asking about the rerolled slot; after
		// rerolling index 2 (stored as 3), only index 2 passes.
		if(rerolledModNum <= 0 || rerolledModNum == modIndex + 1)
		{
			return true;
		};
		return false;
	}

	public string GetTitleColor()
	{
		int colorTier = 0;
		int type = 0;

		if(category == ArtifactCategory.LEGENDARY)
		{
			return UIMarkup.legendaryColor;
		}
		
		// The tier comes from the summed base amounts of all slots, locked ones included, compared
		// to pivots that differ between peace and war.
		colorTier = GetTierColorPercentage();
		
		if(isPeace)
		{
			type = GetColorTier(colorTier, GlobalVars.MuseumVisualQualityPivotsNormalLow, GlobalVars.MuseumVisualQualityPivotsNormalHigh);
		}
		else
		{
			type = GetColorTier(colorTier, GlobalVars.MuseumVisualQualityPivotsWarLow, GlobalVars.MuseumVisualQualityPivotsWarHigh);
		}
		
		string color = UIMarkup.commonColor;
		switch(type)
		{
		case 1:
			color = UIMarkup.commonColor;
			break;
		case 2:
			color = UIMarkup.uncommonColor;
			break;
		case 3:
			color = UIMarkup.rareColor;
			break;
		default:
			DBG.Log("No artifact color tier found - defaulting to tier 1", DBG.LogSeverity.WARN);
			break;
		}
		return color;
	}

	public string GetModifierColor(int modifierIndex)
	{
		ArtifactModifier modifier = modifiers[modifierIndex];
		// Matches the absolute base amount, rounded to int, against fixed tier values that are
		// higher for peace artifacts; any other amount keeps the common color.
		int amt = Mathf.Abs(Convert.ToInt32(modifier.baseAmount));
		string color = UIMarkup.commonColor;

		// Locked slots get the dead variant of their tier color.
		bool isUnlocked = IsModifierUnlocked(modifierIndex);

		int common = 1;
		int uncommon = 3;
		int rare = 6;

		if(isPeace)
		{
			common = 1;
			uncommon = 6;
			rare = 11;
		}

		if (amt == common)
		{
			color = isUnlocked ? UIMarkup.commonColor : UIMarkup.commonColorDead;
		}
		else if(amt == uncommon)
		{
			color = isUnlocked ? UIMarkup.uncommonColor : UIMarkup.uncommonColorDead;
		}
		else if(amt == rare)
		{
			color = isUnlocked ? UIMarkup.rareColor : UIMarkup.rareColorDead;
		}
		else
		{
			DBG.Log("No artifact color tier found - defaulting to tier 1");
		}
		return color;
	}

	private bool IsModifierUnlocked(int modifierIndex)
	{
		// Slots below the quality's integer value are unlocked, the same count that level sums
		// over.
		return modifierIndex < Convert.ToInt32(quality);
	}

	private int GetTierColorPercentage()
	{
		int totalAmt = 0;
		foreach(ArtifactModifier modifier in modifiers)
		{
			totalAmt += Convert.ToInt32(modifier.baseAmount);
		}
		// Returns the plain sum of every slot's rounded base amount, which GetColorTier compares
		// to the pivots.
		return totalAmt;
	}

	private int GetColorTier(int percentage, int bottom, int top)
	{
		// Each threshold sits one below its pivot: with bottom 10 and top 20, totals up to 8 give
		// 1, 9 to 18 give 2, and 19 and above give 3.
		if (percentage < (bottom - 1))
		{
			return 1;
		}
		else if (percentage < (top - 1))
		{
			return 2;
		}
		else
		{
			return 3;
		}
	}

	//---------------------
	// Serialisation
	//---------------------
	public int[] GetSaveData()
	{
		// Builds ten ints, filling slots 0 to 7 and leaving 8 and 9 at zero.
		int[] data = new int[10];
		// Packs one byte each for id, category, region and quality, from low to high. For example,
		// id 7, category 2, region 3 and quality 4 give 7 + 512 + 196608 + 67108864 = 67305991.
		// Values above 255 spill into the next field, since nothing masks them.
		data[0]  = id + ((int)category << 8) + ((int)region << 16) + ((int)quality << 24);  // id, Category, Region, Quality
		int mgr = 0;
		// Each slot's level keeps its low 6 bits at offset 6 × index, so levels 0 to 63 survive;
		// levels 3 and 5 give 3 + (5 << 6) = 323.
		for (int i = 0; i < modifiers.Count; ++i)
			mgr += ((0x3F & modifiers[i].level) << (6 * i));

		data[1]  = mgr;  // Per mod 6bits for level

		int peace = (isPeace ? 1 : 0);
		// The low 16 bits hold locId and bit 16 holds the peace flag. shaderNum takes the next 4
		// bits and rerolledModNum the 3 bits after that, matching the layout read on load.
		data[2]  = locId + (peace << 16) + ((shaderNum & 0xF) << 17) + ((rerolledModNum & 0x7) << 21);  // id
		data[3]  = createTimeSeconds;
		// Truncates to whole seconds; -1 round-trips as -1.
		data[4]  = (int)upgradeEndTimeSeconds;

		// Modifier ids take 16 bits each, two per int, with the fifth alone in slot 7.
		data[5]  = modifiers[0].GetSaveData() + (modifiers[1].GetSaveData() << 16);
		data[6]  = modifiers[2].GetSaveData() + (modifiers[3].GetSaveData() << 16);
		data[7]  = modifiers[4].GetSaveData();

		// Reads region and quality back out of slot 0 and logs a severe message if either equals
		// 255.
		int rg = (int)(data[0] & 0x00FF0000) >> 16;
		int qu = (int)((long)(data[0] & 0xFF000000) >> 24);
		if (rg == 255) DBG.Log("Artifact Region saved incorrectly", DBG.LogSeverity.SEVERE);
		if (qu == 255) DBG.Log("Artifact Quality saved incorrectly", DBG.LogSeverity.SEVERE);
		return data;
	}


	public void LoadData(int[] dataArray)
	{
		int dataElement = dataArray[0];

		// Reverses GetSaveData's layout; the id reads back only its low 8 bits.
		id = 0x000000FF & dataElement;
		category = (ArtifactCategory)((0x0000FF00 & dataElement) >> 8);

		region  = (ArtifactRegion) ((0x00FF0000L & dataElement) >> 16);
		// The long masks stop the top byte from sign-extending, so quality reads as 0 to 255.
		quality = (ArtifactQuality)((0xFF000000L & dataElement) >> 24);
		int mgrData = dataArray[1];

		dataElement = dataArray[2];
		locId = 0x0000FFFF & dataElement;
		// The uint cast and long mask take the upper 16 bits unsigned. Bit 0 of those is the peace
		// flag, the next 4 bits are shaderNum and the next 3 are rerolledModNum.
		int flags1 = (int)((0xFFFF0000L & (uint)dataElement) >> 16);
		isPeace = !((flags1 & 0x1) == 0);
		flags1 = flags1 >> 1;
		shaderNum = (flags1 & 0xF);
		flags1 = flags1 >> 4;
		rerolledModNum = (flags1 & 0x7);

		dataElement = dataArray[3];
		createTimeSeconds = dataElement;
		dataElement = dataArray[4];
		upgradeEndTimeSeconds = dataElement;

		// The list is rebuilt with exactly five modifiers, whatever it held before.
		modifiers.Clear();
		dataElement = dataArray[5];
		int modID = 65535 & dataElement;
		// Each level comes from its 6-bit group in slot 1, at shifts 0, 6, 12, 18 and 24 for the
		// five slots in order.
		int level = 63 & mgrData;
		modifiers.Add(ArtifactModifier.GetFromData(modID, level));
		modID = (int)(0xFFFF0000L & dataElement) >> 16;
		level = (0x0FC0 & mgrData) >> 6;
		modifiers.Add(ArtifactModifier.GetFromData(modID, level));
		
		dataElement = dataArray[6];
		modID = 65535 & dataElement;
		level = (0x3F000 & mgrData) >> 12;
		modifiers.Add(ArtifactModifier.GetFromData(modID, level));
		modID = (int)(0xFFFF0000L & dataElement) >> 16;
		level = (0xFC0000 & mgrData) >> 18;
		modifiers.Add(ArtifactModifier.GetFromData(modID, level));
		
		dataElement = dataArray[7];
		modID = 65535 & dataElement;
		level = (0x3F000000 & mgrData) >> 24;
		modifiers.Add(ArtifactModifier.GetFromData(modID, level));

		// A region or quality of 255 is logged and replaced with a fixed enum value.
		if (region == (ArtifactRegion)255)
		{
			DBG.Log("Artifact Region loaded incorrectly", DBG.LogSeverity.SEVERE);
			region = ArtifactRegion.MEDITERRANEAN;
		}
		if (quality == (ArtifactQuality)255)
		{
			DBG.Log("Artifact Quality loaded incorrectly", DBG.LogSeverity.SEVERE);
			quality = ArtifactQuality.TATTERED;
		}
	}

	public static Artifact GetFromInventory(object obj)
	{
		// Always returns an artifact. With an unrecognized format or an early parse failure, it
		// stays as constructed, with no modifiers and zero quantity.
		Artifact artifact = new Artifact();

		string message = null;
		string originalString = (string)obj;

		try
		{
			// Strings with this prefix are base64-decoded and gunzipped, and strings opening a
			// JSON object are used as they are. Anything else leaves message null and skips
			// parsing.
			if (originalString.StartsWith("H4"))
			{
				byte[] bytes = Convert.FromBase64String(originalString);
				bytes = Util.DecompressGZIP(bytes);
				if (bytes.Length > 0)
				{
					message = System.Text.Encoding.UTF8.GetString(bytes);
				}
			}
			else if (originalString.StartsWith("{\""))
			{
				message = originalString;
			}

			if (message != null)
			{
				// The outer object needs payload and quantity keys, and payload's text must parse
				// to an object holding a data int array; a missing key throws into the catch.
				Dictionary<string, object> raw = Util.JsonDeserialize<Dictionary<string, object>>(message);
				Dictionary<string, object> payload = Util.JsonDeserialize<Dictionary<string, object>>(raw["payload"].ToString());
				int[] values = Util.JsonDeserialize<int[]>(payload["data"].ToString());

				artifact.LoadData(values);
				artifact.quantity = Convert.ToInt32(raw["quantity"].ToString());
			}

		}
		catch (Exception e)
		{
			// Failures are logged with both the decoded and the original string, then swallowed.
			Util.ForceSplunkLog("[Deserialize] Caught exception " + e.Message + " trying to deserialize: " + message + " (Original data: " + originalString + ")");
		}

		return artifact;
	}

	public static Artifact GetFromPayload(object obj)
	{
		// Same decoding as GetFromInventory, but the data array is at the top level and there is
		// no quantity; it returns null when the format is unrecognized or parsing fails before the
		// artifact is created.
		Artifact artifact = null;

		string message = null;
		string originalString = (string)obj;

		try
		{
			if (originalString.StartsWith("H4"))
			{
				byte[] bytes = Convert.FromBase64String(originalString);
				bytes = Util.DecompressGZIP(bytes);
				if (bytes.Length > 0)
				{
					message = System.Text.Encoding.UTF8.GetString(bytes);
				}
			}
			else if (originalString.StartsWith("{\""))
			{
				message = originalString;
			}

			if (message != null)
			{
				Dictionary<string, object> raw = Util.JsonDeserialize<Dictionary<string, object>>(message);
				int[] values = Util.JsonDeserialize<int[]>(raw["data"].ToString());

				artifact = new Artifact();
				artifact.LoadData(values);
			}

		}
		catch (Exception e)
		{
			Util.ForceSplunkLog("[Deserialize] Caught exception " + e.Message + " trying to deserialize: " + message + " (Original data: " + originalString + ")");
		}

		return artifact;
	}
}

public class ArtifactModifier
{
	public TagEnum tag;
	public int modifierId;
	public float baseAmount;
	public float growthRate;
	public int level;
	private bool isDiscount;
	private bool isDebuff;

	public ArtifactModifier()
	{
	}



	public int maxLevel
	{
		get
		{
			return Main.gameConfig.artifactLevelingConfig.GetMaxLevel();
		}
	}

	public bool IsDiscount
	{
		get
		{
			return isDiscount;
		}
	}
	
	public bool IsDebuff
	{
		get
		{
			return isDebuff;
		}
	}
	

	/// <summary>
	/// An id missing from config logs an error and returns a modifier with only its level set.
	/// Otherwise the flags come from the tag's enum name: names containing resourcerefund mark a
	/// discount and names containing reduced mark a debuff.
	/// </summary>
	public static ArtifactModifier GetFromData(int data, int modLevel)
	{
		ArtifactModifier modifier = new ArtifactModifier();
		modifier.level = modLevel;

		if (Main.gameConfig.artifactModifierConfigs.ContainsKey(data))
		{
			modifier.modifierId = data;
			modifier.tag = Main.gameConfig.artifactModifierConfigs[modifier.modifierId].tag;
			modifier.baseAmount = Main.gameConfig.artifactModifierConfigs[modifier.modifierId].baseAmount;
			modifier.growthRate = Main.gameConfig.artifactModifierConfigs[modifier.modifierId].growthRate;
			modifier.isDiscount = false;
			modifier.isDebuff = false;
			
			string type = modifier.tag.ToString().ToLower();
			if (type.Contains("resourcerefund"))
			{
				modifier.isDiscount = true;
			}
			
			type = modifier.tag.ToString().ToLower();
			if (type.Contains("reduced"))
			{
				modifier.isDebuff = true;
			}
		}
		else
		{
			Debug.LogError("[ERROR] Failed to retrieve modifier id " + data + " from configs!");
		}

		return modifier;
	}

	public bool IsAtMaxLevel()
	{
		return level >= maxLevel;
	}

	/// <summary>
	/// The amount at level L is baseAmount + growthRate × (L − 1), truncated. With base 5, growth 2
	/// and level 3, the previous, current and next amounts are 7, 9 and 11.
	/// </summary>
	public int GetPreviousLevelAmount()
	{
		int tempLevel = level - 2;
		return (int)(baseAmount + (growthRate * (tempLevel)));
	}

	public int GetAmount()
	{
		int tempLevel = level - 1;
		return (int)(baseAmount + (growthRate * (tempLevel)));
	}

	public int GetNextLevelAmount()
	{
		return (int)(baseAmount + (growthRate * (level)));
	}

	public int GetLevelCost(TagEnum type)
	{
		// Reads the cost to reach level + 1 for the given cost type; a missing type or level
		// yields 0.
		return (Main.gameConfig.artifactLevelingConfig.levelCostAmounts.ContainsKey(type) && Main.gameConfig.artifactLevelingConfig.levelCostAmounts[type].ContainsKey(level + 1)) ? Main.gameConfig.artifactLevelingConfig.levelCostAmounts[type][level + 1] : 0;
	}

	public int GetSaveData()
	{
		// Only the id is saved. The level is packed separately by Artifact.GetSaveData, and the
		// tag, amounts and flags are rebuilt from config on load.
		int data = modifierId;
		return data;
	}
}
