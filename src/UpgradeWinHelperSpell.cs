/*
 * Drives the upgrade window for one spell. It fills the title, icon, description and a grid of
 * stat bars comparing the current level with the next, sets up the cost, time and gem buyout
 * labels, and handles both purchase buttons. Init stores the window controller. SetSpell must run
 * before the other methods because it records the spell type and the building whose player data
 * supplies levels and stats. The normal path runs from UpgradeSpellCallBack, possibly through a
 * resource purchase popup, to StartSpellResearch; the instant path runs from InstantSpellCallBack
 * through a confirmation popup to StartInstantSpellUpgrade, and both paths end by hiding the
 * window.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UpgradeWinHelperSpell
{
	private TagEnum m_type;				// type of the spell this upgrade win is describing
	private EntityController ec;		// the spell building that will be upgraded
	/// <summary>
	/// Window controller whose widgets this helper fills and hides; set by Init and used by
	/// SetSpell, UpdateUI and both purchase paths.
	/// </summary>
	private UpgradeWinController upgradeWin;

	public UpgradeWinHelperSpell()
	{
	}

	/// <summary>
	/// Must be called before SetSpell or UpdateUI, which use the stored controller with no null
	/// check.
	/// </summary>
	public void Init(UpgradeWinController upgradeWin)
	{
		this.upgradeWin = upgradeWin;
	}

	/// <summary>
	/// Final step of the normal upgrade, reached either directly or as the callback of the resource
	/// purchase popup; it starts research on the stored building and closes the window.
	/// </summary>
	private void StartSpellResearch()
	{
		this.ec.StartResearch(m_type);
		NGUITools.SetActive(this.upgradeWin.gameObject, false);
	}

	/// <summary>
	/// Runs after the player confirms the popup opened by InstantSpellCallBack. Costs are
	/// recomputed here rather than reused, so the gem price reflects the player's holdings at the
	/// moment of confirmation.
	/// </summary>
	private void StartInstantSpellUpgrade()
	{
		TagEnum upgradeResource = SpellMgr.instance.GetUpgradeCostKey(m_type);
		// Shortfall is the full cost minus what the player holds: cost 5000 with 3200 held gives
		// 1800. It is zero or negative when the player already has enough.
		int upgradeCostResources = SpellMgr.instance.GetUpgradeCostAmount(m_type) - Main.GetInstance().pm.GetTotalStat(upgradeResource);

		// Gem price is the buyout of the missing resources plus the buyout of the full research
		// time; for example 40 gems for the shortfall and 25 for the time gives 65.
		int instantResourcesCost = BuyoutCalculator.ConvertResourcesToGems(upgradeCostResources, upgradeResource);
		int instantDurationCost = BuyoutCalculator.ConvertTimeToGems(SpellMgr.instance.GetUpgradeTime(m_type));
		int instantCost = instantResourcesCost + instantDurationCost;

		// endAmt is the gem balance before spending and is passed to the spend event; maxAmt stays
		// zero for that event.
		int endAmt = this.ec.pm.GetTotalStat(TagEnum.GEMS);
		int maxAmt = 0;
		// Too few gems shows the not-enough-currency window and leaves the upgrade window open
		// without spending anything.
		if (endAmt < instantCost)
		{
			WinMgr.GetInstance().NotEnoughCrowns();
		}
		else
		{
			// log
			Analytics.Platform.SpendEvent("instant_upgrade",
				"spell",
				string.Empty,
				TagEnum.GEMS,
				instantCost,
				Tag.GetStringFromTag(m_type),
				this.ec.pm.GetSpellLevel(m_type) + 1,
				1,
				endAmt,
				maxAmt
			);

			// The spend event is logged before this deduction, which receives the shortfall and
			// both gem components computed above.
			this.ec.pm.DeductCrowns(upgradeResource, upgradeCostResources, instantResourcesCost, instantDurationCost);

			// The top-up happens only when resources were actually missing. The earn event reads
			// the balance and cap after the deduction but before the missing amount is added.
			if (upgradeCostResources > 0)
			{
				endAmt = Main.GetInstance().pm.GetTotalStat(upgradeResource);
				maxAmt = Main.GetInstance().pm.GetTotalMaxStat(upgradeResource);
				Analytics.Platform.EarnEvent("buy_missing",
					"spell",
					string.Empty,
					upgradeResource,
					upgradeCostResources,
					0,
					0,
					0,
					0,
					Tag.GetStringFromTag(m_type),
					this.ec.pm.GetSpellLevel(m_type) + 1,
					0,
					0,
					endAmt,
					maxAmt
				);

				Main.GetInstance().pm.SimAdd(upgradeResource, upgradeCostResources);	// add the missing amount of resources
			}

			// Research starts only after the gem and resource bookkeeping; the window then closes,
			// as on the normal path.
			this.ec.StartInstantResearch(m_type);
			NGUITools.SetActive(this.upgradeWin.gameObject, false);
		}
	}

	/// <summary>
	/// Records the spell and building that every later method uses, then rebuilds the title, icon,
	/// description and stat bars for the step from the current level to the next. displayOnly
	/// selects the title text and is passed on to the window's UpdateUI.
	/// </summary>
	public void SetSpell(TagEnum spellType, EntityController target, bool displayOnly = false)
	{
		m_type = spellType;
		this.ec = target;

		#region title label
		int currentLevel = this.ec.pm.GetSpellLevel(m_type);
		int nextLevel = currentLevel + 1;

		// The title key changes when the window only shows an upgrade already in progress. The
		// format argument is the next level, e.g. 4 when the spell is at 3.
		string localizedKey = displayOnly == false ? "upgrade_sure_level" : "upgrade_upgrading_sure_level";
		this.upgradeWin.titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(localizedKey), nextLevel);
		#endregion

		#region icon sprite
		this.upgradeWin.iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(spellType), false);
		WinMgr.MakePixelPerfectTimesPercent(this.upgradeWin.iconSprite, 2.0f);
		// The screenshot is hidden and the sprite preview shown, so a spell is always presented by
		// its icon.
		this.upgradeWin.screenShot.gameObject.SetActive(false);
		this.upgradeWin.spritePreview.gameObject.SetActive(true);
		#endregion

		#region body label
		this.upgradeWin.troopBodyLabel.text = SpellConfig.Get(m_type).GetDescription();
		#endregion

		#region tactic bars
		// Both lists come from the spell config; their entries are paired by effect type in the
		// loop below.
		List<SpellEffectConfig> currentLevelEffectList = SpellConfig.Get(m_type).GetSpellLevel(currentLevel).effects;
		List<SpellEffectConfig> nextLevelEffectList = SpellConfig.Get(m_type).GetSpellLevel(nextLevel).effects;

		// These strings are shared by all effect types. The pairing loop fills each of them for
		// every matched pair, and the switch reads only the ones its bars need. A change string
		// stays empty when the increase is below 1, which leaves that bar without a change amount.
		string damageChange = string.Empty;
		string damageDisplay = string.Empty;
		string summonAmountChange = string.Empty;
		string summonAmountDisplay = string.Empty;
		string invulnerableDurationChange = string.Empty;
		string invulnerableDurationDisplay = string.Empty;
		string convertAmountChange = string.Empty;
		string convertAmountDisplay = string.Empty;
		// Set to 1 when the percentage fell, so the bars that read it can mark the change as
		// negative.
		byte debuffChangeNegative = 0;
		byte attackChangeNegative = 0;
		string debuffChange = string.Empty;
		string debuffDisplay = string.Empty;
		string attackChange = string.Empty;
		string attackDisplay = string.Empty;
		string speedChange = string.Empty;
		string speedDisplay = string.Empty;
		string durationChange = string.Empty;
		string durationDisplay = string.Empty;
		string decoyAmountChange = string.Empty;
		string decoyAmountDisplay = string.Empty;
		string decoyHealthChange = string.Empty;
		string decoyHealthDisplay = string.Empty;

		float currentSpellDamageBonus = 0f;

		List<InfoBarData> spellBarDataList = new List<InfoBarData>();

		// If we have a spell that consists of multiple troops that attack at once,
		// there will be multiple speed boosts and durations listed. Turn this on to
		// prevent that.
		bool onlyShowFirstDuration = false;
		int numSpeedBoostsAdded = 0;
		bool onlyShowFirstSpeedBoost = false;
		int numDurationsAdded = 0;

		if (spellType == TagEnum.trade_radial_rally)
		{
			// For UI clarity only keep the first duration and speed boost
			onlyShowFirstDuration = true;
			onlyShowFirstSpeedBoost = true;
		}

		// These closures capture the flags and counters. With the flags on, only the first
		// duration bar and the first speed-boost bar are added and later ones are dropped
		// silently; other bars are added to the list directly.
		Action<InfoBarData> AddSpeedBoostData = (InfoBarData data) =>
		{
			if (!onlyShowFirstSpeedBoost || numSpeedBoostsAdded < 1)
			{
				spellBarDataList.Add(data);
				++numSpeedBoostsAdded;
			}
		};
		Action<InfoBarData> AddDurationData = (InfoBarData data) =>
		{
			if (!onlyShowFirstDuration || numDurationsAdded < 1)
			{
				spellBarDataList.Add(data);
				++numDurationsAdded;
			}
		};

		// xp data
		InfoBarData xpData = new InfoBarData();
		// The XP bar always comes first and shows the XP of the next level with its change hidden.
		xpData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_xp");
		xpData.title = UIMarkup.upgradeColor + NumericFormatter.ToDelimitedString(SpellConfig.Get(m_type).GetSpellLevel(nextLevel).xp);
		xpData.hideChange = 1;
		xpData.changedAmount = string.Empty;
		xpData.spriteId = "icon_action_xp";
		spellBarDataList.Add(xpData);

		// Each next-level effect not flagged skipInInfoWins is paired with current-level effects
		// of the same type, and the last match wins. If nothing matches, the strings keep the
		// values of the previous matched pair, or stay empty.
		foreach (SpellEffectConfig config in nextLevelEffectList)
		{
			if (config.skipInInfoWins)
				continue;

			foreach (SpellEffectConfig currentConfig in currentLevelEffectList)
			{
				if (currentConfig.skipInInfoWins)
					continue;

				if (config.type == currentConfig.type)
				{
					// Damage and heal amounts scale by the percentage bonus: amount 100 with bonus
					// 20 shows 100 * 120 / 100 = 120, and a next amount of 150 shows 180, giving a
					// change of 60.
					currentSpellDamageBonus = SpellConfig.GetDamageBonus(spellType);
					float currentDamageAmount = currentConfig.amount * ((100 + currentSpellDamageBonus) / 100);
					float nextDamageAmount = config.amount * ((100 + currentSpellDamageBonus) / 100);
					float damageComparison = nextDamageAmount - currentDamageAmount;
					damageDisplay = NumericFormatter.ToDelimitedString(currentDamageAmount);
					damageChange = damageComparison < 1f ? string.Empty : NumericFormatter.ToDelimitedString(damageComparison);

					float currentAmount = currentConfig.amount;
					float nextAmount = config.amount;

					// Summon counts are shown unscaled. A difference below 1, including any
					// decrease, leaves the change empty.
					float summonAmountComparison = nextAmount - currentAmount;
					summonAmountDisplay = NumericFormatter.ToDelimitedString(currentAmount);
					summonAmountChange = summonAmountComparison < 1f ? string.Empty : NumericFormatter.ToDelimitedString(summonAmountComparison);

					// The convert bonus is added only to the displayed current amount; the change
					// is the raw difference between the two levels.
					float convertAmountModifier = SpellConfig.GetConvertBonus(spellType);
					float currentConvertAmount = currentConfig.amount + convertAmountModifier;
					float convertAmountComparison = config.amount - currentConfig.amount;
					convertAmountDisplay = NumericFormatter.ToDelimitedString(currentConvertAmount);
					convertAmountChange = convertAmountComparison < 1f ? string.Empty : NumericFormatter.ToDelimitedString(convertAmountComparison);

					// these durations are combined into a singular bonus
					float spellDurationMultiplier = SpellConfig.GetDurationBonus(spellType);
					// fix for invulnerable spell
					float currentInvulnerableDurationAmount = currentConfig.amount * ((100 + spellDurationMultiplier) / 100);
					float nextInvulnerableDurationAmount = config.amount * ((100 + spellDurationMultiplier) / 100);
					// Here the amount is read as a time. Current 10 with a bonus of 50 displays
					// 15, and next 12 displays 18 with a change of 3, all formatted as time
					// strings.
					float invulnerableDurationComparison = nextInvulnerableDurationAmount - currentInvulnerableDurationAmount;
					invulnerableDurationDisplay = UIMarkup.GetTimeString(currentInvulnerableDurationAmount);
					invulnerableDurationChange = invulnerableDurationComparison < 1f ? string.Empty : UIMarkup.GetTimeString(invulnerableDurationComparison);

					// damageBonus is a fraction, so 0.25 displays 25. A drop to 0.20 shows a
					// change of 5% with the negative flag set, because the absolute value is
					// displayed and the sign is stored separately.
					float percentComparison = (config.damageBonus - currentConfig.damageBonus) * 100;
					debuffDisplay = NumericFormatter.ToDelimitedString(currentConfig.damageBonus * 100);
					debuffChange = Mathf.Abs(percentComparison) < 1f ? string.Empty : NumericFormatter.ToDelimitedString(Mathf.Abs(percentComparison)) + "%";
					debuffChangeNegative = percentComparison < 0 ? (byte)1 : (byte)0;

					// spell m1 Boost Bonus
					float assaultRallyBonusMultiplier = SpellConfig.GetAssaultRallyBonusMultiplier(spellType);
					// Only the part above 1 is scaled: speedBonus 1.3 with multiplier 2 gives 1.6,
					// displayed as 60. The change uses unscaled values, so a next bonus of 1.4
					// shows 10; a decrease yields no change text because the value is not made
					// absolute.
					float currentSpeedBonusAmount = ((currentConfig.speedBonus - 1f) * assaultRallyBonusMultiplier) + 1f;
					percentComparison = (config.speedBonus - currentConfig.speedBonus) * 100;
					speedDisplay = NumericFormatter.ToDelimitedString((currentSpeedBonusAmount - 1f) * 100);
					speedChange = percentComparison < 1f ? string.Empty : NumericFormatter.ToDelimitedString(percentComparison);

					// Attack speed follows the same pattern as damageBonus: the absolute change
					// with a percent sign, and the sign kept in attackChangeNegative.
					percentComparison = (config.attackSpeedBonus - currentConfig.attackSpeedBonus) * 100;
					attackDisplay = NumericFormatter.ToDelimitedString(currentConfig.attackSpeedBonus * 100);
					attackChange = Mathf.Abs(percentComparison) < 1f ? string.Empty : NumericFormatter.ToDelimitedString(Mathf.Abs(percentComparison)) + "%";
					attackChangeNegative = percentComparison < 0 ? (byte)1 : (byte)0;

					// these durations are not combined first/duration
					spellDurationMultiplier = SpellConfig.GetDurationBonus(spellType);

					// fix for protection spell
					float currentDurationAmount = currentConfig.duration * ((100 + spellDurationMultiplier) / 100);
					// Uses the effect's duration field, not its amount, with the same bonus
					// scaling; only the spell marker bars read these strings.
					float nextDurationAmount = config.duration * ((100 + spellDurationMultiplier) / 100);
					float durationComparison = nextDurationAmount - currentDurationAmount;
					durationDisplay = UIMarkup.GetTimeString(currentDurationAmount);
					durationChange = durationComparison < 1f ? string.Empty : UIMarkup.GetTimeString(durationComparison);

					// Decoy totals come from a helper keyed by level rather than from the effect.
					// A change is shown only when the value grows.
					if (spellType == TagEnum.trade_decoy)
					{
						int currentHealth = SpellConfig.GetTotalDecoyHealthAmountWithBonus(currentLevel);
						int nextHealth = SpellConfig.GetTotalDecoyHealthAmountWithBonus(nextLevel);
						int decoyAmountComparison = config.amount - currentConfig.amount;
						int decoyHealthComparison = nextHealth - currentHealth;
						decoyAmountDisplay = NumericFormatter.ToDelimitedString(currentConfig.amount);
						decoyHealthDisplay = NumericFormatter.ToDelimitedString(currentHealth);

						if (decoyAmountComparison > 0) decoyAmountChange = NumericFormatter.ToDelimitedString(decoyAmountComparison);
						else decoyAmountChange = string.Empty;

						if (decoyHealthComparison > 0) decoyHealthChange = NumericFormatter.ToDelimitedString(decoyHealthComparison);
						else decoyHealthChange = string.Empty;
					}
				}
			}

			// Each effect type maps to one or more bars, and unlisted types add nothing. Bars
			// enter the list in effect order, after the XP bar.
			switch (config.type)
			{
				#region damage
				// Damage and heal both show the scaled damage strings and differ only in subtitle
				// and icon.
				case "damage":
					{

						InfoBarData data = new InfoBarData();
						data.max = 1f;
						data.current = 0f;
						data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage");
						data.title = damageDisplay;
						data.changedAmount = damageChange;
						data.spriteId = "icon_action_damage";
						spellBarDataList.Add(data);
						break;
					}
				#endregion

				#region heal
				case "heal":
					{
						InfoBarData data = new InfoBarData();
						data.max = 1f;
						data.current = 0f;
						data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_heals");
						data.title = damageDisplay;
						data.changedAmount = damageChange;
						data.spriteId = "icon_action_heals";
						spellBarDataList.Add(data);
						break;
					}
				#endregion

				#region summon
				case "summon":
					{
						InfoBarData data = new InfoBarData();
						data.max = 1f;
						data.current = 0f;
						data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_summons");
						// The title joins the unscaled count with the description of the summoned
						// troop type.
						data.title = summonAmountDisplay + " " + Tag.GetTagDescription(config.troopType);
						data.changedAmount = summonAmountChange;
						data.spriteId = "icon_action_summons";
						spellBarDataList.Add(data);
						break;
					}
				#endregion

				#region invulnerable
				// Stacked labels: these three types share one duration bar built from the
				// amount-based duration strings and passed through the duration limiter.
				case "invulnerable":
				#endregion
				#region lockdown
				case "lockdown":
				#endregion
				#region halt non elite troop production
				case "halt_defender_production":
					{
						InfoBarData data = new InfoBarData();
						data.max = 1f;
						data.current = 0f;
						data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
						data.title = invulnerableDurationDisplay;
						data.changedAmount = invulnerableDurationChange;
						data.spriteId = "icon_action_duration";
						AddDurationData(data);
						break;
					}
				#endregion

				#region empower
				// Empower adds a limited duration bar plus damage and attack-speed bars, which are
				// always added and read the fractional bonus strings.
				case "empower":
					{
						InfoBarData data1 = new InfoBarData();
						data1.max = 1f;
						data1.current = 0f;
						data1.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
						data1.title = invulnerableDurationDisplay;
						data1.changedAmount = invulnerableDurationChange;
						data1.spriteId = "icon_action_duration";
						AddDurationData(data1);

						InfoBarData data2 = new InfoBarData();
						data2.max = 1f;
						data2.current = 0f;
						data2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage");
						data2.title = debuffDisplay + "%";
						data2.changedAmount = debuffChange;
						data2.spriteId = "icon_action_damage";
						spellBarDataList.Add(data2);

						InfoBarData data3 = new InfoBarData();
						data3.max = 1f;
						data3.current = 0f;
						data3.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_speed");
						data3.title = attackDisplay + "%";
						data3.changedAmount = attackChange;
						data3.spriteId = "icon_action_damage";
						spellBarDataList.Add(data3);

						break;
					}
				#endregion

				#region protection
				// Protection shows its damageBonus fraction as a percentage, followed by a limited
				// duration bar.
				case "protection":
					{
						InfoBarData data1 = new InfoBarData();
						data1.max = 1f;
						data1.current = 0f;
						data1.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_protection");
						data1.title = debuffDisplay + "%";
						data1.changedAmount = debuffChange;
						data1.spriteId = "icon_action_protection";
						spellBarDataList.Add(data1);

						InfoBarData data2 = new InfoBarData();
						data2.max = 1f;
						data2.current = 0f;
						data2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
						data2.title = invulnerableDurationDisplay;
						data2.changedAmount = invulnerableDurationChange;
						data2.spriteId = "icon_action_duration";
						AddDurationData(data2);

						break;
					}
				#endregion

				#region speed_boost
				case "speed_boost":
					{
						InfoBarData data1 = new InfoBarData();
						data1.max = 1f;
						data1.current = 0f;
						data1.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
						data1.title = invulnerableDurationDisplay;
						data1.changedAmount = invulnerableDurationChange;
						data1.spriteId = "icon_action_duration";
						AddDurationData(data1);

						InfoBarData data3 = new InfoBarData();
						data3.max = 1f;
						data3.current = 0f;
						data3.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_boost_speed");
						data3.title = speedDisplay + "%";
						data3.changedAmount = speedChange;
						// The percent sign is added to the change only when one exists, so an
						// unchanged boost shows no lone sign.
						if (speedChange != string.Empty) data3.changedAmount += "%";
						data3.spriteId = "icon_action_duration";
						AddSpeedBoostData(data3);
						break;
					}
				#endregion

				#region convert
				// Convert adds three bars; only the two percentage bars carry negative flags, so a
				// reduction can be marked.
				case "convert":
					{
						InfoBarData data = new InfoBarData();
						data.max = 1f;
						data.current = 0f;
						data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_convert");
						data.title = convertAmountDisplay;
						data.changedAmount = convertAmountChange;
						data.spriteId = "icon_action_summons";
						spellBarDataList.Add(data);

						InfoBarData attackSpeedData = new InfoBarData();
						attackSpeedData.max = 1f;
						attackSpeedData.current = 0f;
						attackSpeedData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_speed_reduction");
						attackSpeedData.title = attackDisplay + "%";
						attackSpeedData.changedAmount = attackChange;
						attackSpeedData.negativeChange = attackChangeNegative;
						attackSpeedData.spriteId = "icon_action_damage";
						spellBarDataList.Add(attackSpeedData);

						InfoBarData damageTakenData = new InfoBarData();
						damageTakenData.max = 1f;
						damageTakenData.current = 0f;
						damageTakenData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_takes_damage");
						damageTakenData.title = debuffDisplay + "%";
						damageTakenData.changedAmount = debuffChange;
						damageTakenData.negativeChange = debuffChangeNegative;
						damageTakenData.spriteId = "icon_action_damage";
						spellBarDataList.Add(damageTakenData);
						break;
					}
				#endregion

				#region spell_marker
				// Only heal and decoy markers produce bars. Each also gets a duration bar built
				// from the duration field and passed through the limiter.
				case "spell_marker":
					{
						// The heal marker shows the scaled damage strings as a percentage.
						if (config.markerType == TagEnum.heal)
						{
							InfoBarData data = new InfoBarData();
							data.max = 1f;
							data.current = 0f;
							data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_heals");
							data.title = damageDisplay + "%";
							data.changedAmount = damageChange;
							data.spriteId = "icon_action_heals";
							spellBarDataList.Add(data);
						}

						if (config.markerType == TagEnum.trade_decoy)
						{
							InfoBarData data = new InfoBarData();
							data.max = 1f;
							data.current = 0f;
							data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_decoy_amount");
							data.title = decoyAmountDisplay;
							data.changedAmount = decoyAmountChange;
							data.spriteId = "icon_action_wave_size";
							spellBarDataList.Add(data);

							InfoBarData data2 = new InfoBarData();
							data2.max = 1f;
							data2.current = 0f;
							data2.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_decoy_health");
							data2.title = decoyHealthDisplay;
							data2.changedAmount = decoyHealthChange;
							data2.spriteId = "statHealth";
							spellBarDataList.Add(data2);
						}

						if (config.markerType == TagEnum.heal || config.markerType == TagEnum.trade_decoy)
						{
							InfoBarData markerDurationData = new InfoBarData();
							markerDurationData.max = 1f;
							markerDurationData.current = 0f;
							markerDurationData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
							markerDurationData.title = durationDisplay;
							markerDurationData.changedAmount = durationChange;
							markerDurationData.spriteId = "icon_action_duration";
							AddDurationData(markerDurationData);
						}
						break;
					}
				#endregion
			}
		}

		// Old bars are destroyed before new ones are added, so calling SetSpell again for another
		// spell does not stack bars.
		Util.DestroyChildren(this.upgradeWin.tacticInfoBarGrid.gameObject);

		foreach (InfoBarData data in spellBarDataList)
		{
			// Each bar is a copy of the duoInfoBar object placed under the grid and filled from
			// its data in list order.
			InfoBarController ibc = NGUITools.AddChild(this.upgradeWin.tacticInfoBarGrid.gameObject, this.upgradeWin.duoInfoBar.gameObject).GetComponent<InfoBarController>();
			ibc.SetData(data);
		}
		// The grid lays out the newly added children once repositionNow is set.
		this.upgradeWin.tacticInfoBarGrid.repositionNow = true;
		this.upgradeWin.troopBodyLabel.gameObject.SetActive(true);

		#endregion
		this.upgradeWin.buttonGrid.repositionNow = true;
		this.upgradeWin.UpdateUI(displayOnly);
	}

	/// <summary>
	/// Sets up the cost, time, requirement and buyout display for the spell stored by SetSpell.
	/// When the requirement is met, displayOnly hides the upgrade and instant buttons.
	/// </summary>
	public void UpdateUI(bool displayOnly = false)
	{
		#region costs and costs display
		TagEnum upgradeResource = TagEnum.NULL;
		int upgradeCostResources = 0;
		string upgradeCostDisplay = string.Empty;
		string upgradeTimeDisplay = string.Empty;
		double upgradeTime = 0;

		TagEnum instantResourceType = TagEnum.NULL;
		int instantResourceAmount = 0;
		int instantResourcesCost = 0;
		int instantDurationCost = 0;
		int instantCost = 0;

		bool hasDiscount = false;

		this.upgradeWin.unitStatTopPanel.SetActive(false);
		this.upgradeWin.tacticStatTopPanel.SetActive(true);
		this.upgradeWin.upgradesWin.SetActive(false);
		this.upgradeWin.upgradesBg.SetActive(false);

		// move sprite back for potions and spells (they were moved for troops)
		this.upgradeWin.iconSprite.transform.localPosition = new Vector3(172, -189, 0);
		this.upgradeWin.iconBacking.SetActive(false);

		this.upgradeWin.leagueStrengthTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_strength_title");
		this.upgradeWin.leagueWeaknessTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_weakness_title");
		this.upgradeWin.leagueStrengthDesc.text = SpellConfig.Get(m_type).GetDamageBonusDesc();
		this.upgradeWin.leagueWeaknessDesc.text = SpellConfig.Get(m_type).GetWeaknessDesc();

		// The spell's required building level is compared with the war academy's level. With no
		// war academy found, the level counts as 0, so any requirement above 0 shows the
		// requirement label and hides both buttons, and every cost value keeps its empty or zero
		// default.
		int warAcademyReq = Util.GetTempleRequirement(m_type);

		string warAcademyName = Main.GetInstance().miscMessagesMgr.GetWithLoc("war_academy_postfix");
		EntityController warAcademy = Main.GetInstance().tagQuery.GetOne(TagEnum.war_academy);
		int warAcademyLevel = (warAcademy == null) ? 0 : warAcademy.GetLevel();
		if (warAcademyLevel < warAcademyReq)
		{
			this.upgradeWin.reqLabel.gameObject.SetActive(true);
			this.upgradeWin.upgradeButton.SetActive(false);
			NGUITools.SetActive(this.upgradeWin.instantButton, false);
			this.upgradeWin.reqLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), warAcademyReq, warAcademyName);
		}
		else
		{
			this.upgradeWin.reqLabel.gameObject.SetActive(false);
			this.upgradeWin.upgradeButton.SetActive(!displayOnly);
			NGUITools.SetActive(this.upgradeWin.instantButton, !displayOnly);
			upgradeResource = SpellMgr.instance.GetUpgradeCostKey(m_type);
			upgradeCostResources = SpellMgr.instance.GetUpgradeCostAmount(m_type); // get the full amount, not missing
			upgradeTime = SpellMgr.instance.GetUpgradeTime(m_type);

			// The full cost is drawn in the error colour when the player holds less, e.g. a cost
			// of 5000 with 3200 held.
			if (upgradeCostResources > Main.GetInstance().pm.GetTotalStat(upgradeResource))
				upgradeCostDisplay += UIMarkup.errorColor + NumericFormatter.ToDelimitedString(upgradeCostResources) + UIMarkup.endMarkup;
			else
				upgradeCostDisplay += NumericFormatter.ToDelimitedString(upgradeCostResources);
			upgradeCostDisplay += UIMarkup.GetResourceTextIcon(upgradeResource);

			int originalCost = SpellMgr.instance.GetOriginalUpgradeCostAmount(m_type);
			// costDiscountLabel first gets a colour markup, chosen by whether the current cost
			// differs from the original; the cost text is appended to it below.
			if (originalCost != upgradeCostResources)
			{
				this.upgradeWin.costDiscountLabel.text = UIMarkup.discountColor;
			}
			else
			{
				this.upgradeWin.costDiscountLabel.text = UIMarkup.baseColor;
			}
			this.upgradeWin.costOriginalLabel.text = NumericFormatter.ToDelimitedString(originalCost) + UIMarkup.GetResourceTextIcon(upgradeResource);
			this.upgradeWin.costDiscountLabel.text += upgradeCostDisplay;

			// Any discount above 0 sets hasDiscount, which is passed to the window's button label
			// update.
			int discountAmount = SpellMgr.instance.GetUpgradePercentDiscount(m_type);
			hasDiscount = discountAmount > 0;
			this.upgradeWin.percentOffLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("sale_event_discount_label"), NumericFormatter.ToDelimitedString(discountAmount)) + " " + UIMarkup.GetResourceTextIcon(upgradeResource);

			upgradeTimeDisplay = UIMarkup.GetTimeString(upgradeTime);

			// buyout calculations
			instantResourceType = SpellMgr.instance.GetUpgradeCostKey(m_type);
			// Uses the same buyout arithmetic as StartInstantSpellUpgrade, so the shown gem price
			// equals the one charged while the player's stats stay unchanged.
			instantResourceAmount = SpellMgr.instance.GetUpgradeCostAmount(m_type) - Main.GetInstance().pm.GetTotalStat(instantResourceType);
			instantResourcesCost = BuyoutCalculator.ConvertResourcesToGems(instantResourceAmount, instantResourceType);
			instantDurationCost = BuyoutCalculator.ConvertTimeToGems(SpellMgr.instance.GetUpgradeTime(m_type));
			instantCost = instantResourcesCost + instantDurationCost;
		}
		#endregion

		#region main button and instant button
		this.upgradeWin.upgradeLabel.text = upgradeCostDisplay;
		this.upgradeWin.upgradeTimeLabel.text = "[time]" + upgradeTimeDisplay;
		this.upgradeWin.UpdateButtonLabels(hasDiscount, false, !displayOnly);

		// The instant label shows the full cost when the player has enough, otherwise only what
		// the player holds, e.g. 3200 toward a 5000 cost. In the requirement branch the shortfall
		// stays 0, so the full cost is used.
		int instantDisplayResources = SpellMgr.instance.GetUpgradeCostAmount(m_type);
		if (instantResourceAmount > 0)
			instantDisplayResources = this.ec.pm.GetTotalStat(instantResourceType); // u missing some stuff
		this.upgradeWin.instantLabel.text = Util.GetCostButtonText(instantResourceType, instantDisplayResources, TagEnum.GEMS, instantCost, false);
		this.upgradeWin.instantTimeLabel.text = "[time]" + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_instant_label");

		// a little hacky but so peeps can't use instant button for the tutorial
		if (!this.upgradeWin.reqLabel.gameObject.activeSelf)
		{
			if (ec.pm.GetAge() < 2 || instantDurationCost < 1)
				NGUITools.SetActive(this.upgradeWin.instantButton, false);
			else NGUITools.SetActive(this.upgradeWin.instantButton, !displayOnly);
		}
		#endregion

		// Panels are set again after the buttons are updated, and the unit stat scroll view is
		// reset to its start.
		this.upgradeWin.upgradesWin.SetActive(false);
		this.upgradeWin.upgradesBg.SetActive(false);
		this.upgradeWin.unitStatTopPanel.SetActive(false);
		this.upgradeWin.tacticStatTopPanel.SetActive(true);
		this.upgradeWin.statTopPanel.SetActive(false);
		this.upgradeWin.statTopLargePanel.SetActive(false);
		this.upgradeWin.unitStatTopPanel.transform.Find("TopStatPanel").GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// Handler for the normal upgrade button. The checks run in order and stop at the first that
	/// fails: level cap from the required building, the building busy upgrading, then no open
	/// research slot. If the spell is already at its config maximum, nothing happens.
	/// </summary>
	public void UpgradeSpellCallBack()
	{
		Main main = Main.GetInstance();

		int curLevel = this.ec.pm.GetSpellLevel(m_type);

		// if the user has the max spell level allowed, tell them which building level is required
		if (curLevel >= this.ec.pm.GetSpellLevelAllowed(m_type))
		{
			int warAcademyReq = Util.GetTempleRequirement(m_type);
			string warAcademyName = Util.GetDisplayName(TagEnum.spell_factory);
			GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), warAcademyReq, warAcademyName));
			return;
		}
		else if (this.ec.IsUpgrading())
		{
			GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_finish_upgrading"), this.ec.GetDisplayName(), SpellMgr.instance.GetDisplayName(m_type)));
			return;
		}
		// if no research slot is open, do not allow the user to start a new research
		else if (!this.ec.HasOpenResearchSlot())
		{
			this.upgradeWin.OnNoResearchSlotsAvailable();
			return;
		}
		// otherwise, check the user's storages and begin upgrading the spell
		else if (this.ec.pm.GetSpellLevel(m_type) < SpellConfig.Get(m_type).GetMaxLevel())
		{
			TagEnum costKey = SpellMgr.instance.GetUpgradeCostKey(m_type);
			int costAmount = SpellMgr.instance.GetUpgradeCostAmount(m_type);
			int userResourceAmount = main.pm.GetTotalStat(costKey);

			// A shortfall opens the resource purchase popup for the difference, e.g. a cost of
			// 5000 with 3200 held asks for 1800, with StartSpellResearch passed as its callback;
			// otherwise research starts at once.
			if (userResourceAmount < costAmount)
			{
				int resourceDifference = costAmount - userResourceAmount;
				WinMgr.GetInstance().ShowResourceBuyPopup(resourceDifference, costKey, "spells", "research_" + Tag.GetStringFromTag(m_type), ec.pm.GetSpellLevel(m_type) + 1, this.StartSpellResearch);
			}
			else StartSpellResearch();
		}
	}

	/// <summary>
	/// Handler for the instant button. It applies the same level-cap check as the normal path, then
	/// prices the buyout and asks for confirmation.
	/// </summary>
	public void InstantSpellCallBack()
	{
		int curLevel = this.ec.pm.GetSpellLevel(m_type);

		// if the user has the max spell level allowed, tell them which building level is required
		if (curLevel >= this.ec.pm.GetSpellLevelAllowed(m_type))
		{
			int warAcademyReq = Util.GetTempleRequirement(m_type);
			string warAcademyName = Util.GetDisplayName(TagEnum.spell_factory);
			GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), warAcademyReq, warAcademyName));
		}
		else
		{
			TagEnum instantResourceType = SpellMgr.instance.GetUpgradeCostKey(m_type);
			int instantResourceAmount = SpellMgr.instance.GetUpgradeCostAmount(m_type) - Main.GetInstance().pm.GetTotalStat(instantResourceType);
			int instantResourcesCost = BuyoutCalculator.ConvertResourcesToGems(instantResourceAmount, instantResourceType);
			int instantDurationCost = BuyoutCalculator.ConvertTimeToGems(SpellMgr.instance.GetUpgradeTime(m_type));
			int instantCost = instantResourcesCost + instantDurationCost;

			// check we have enough
			if (!upgradeWin.StorageCheck(instantResourceAmount, instantResourceType))
			{
				return;
			}

			// The confirmation text names the full cost, or the player's holdings when short,
			// matching the instant label built in UpdateUI.
			int resources = SpellMgr.instance.GetUpgradeCostAmount(m_type);
			if (instantResourceAmount > 0)
				resources = ec.pm.GetTotalStat(instantResourceType); // u missing some stuff

			// ask the user to confirm the instant upgrade
			var buyConfirmune = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
			var buyText = Util.GetInstantBuyoutConfirmText(instantResourceType, resources, TagEnum.GEMS, instantCost);

			// Choosing yes runs StartInstantSpellUpgrade, which prices the buyout again before
			// charging; instantCost here only feeds the confirmation text.
			WinMgr.GetInstance().ShowYesNoPopup(buyConfirmune, buyText, false, 0, StartInstantSpellUpgrade);
		}
	}
}
