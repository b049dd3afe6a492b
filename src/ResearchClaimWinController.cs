/*
 * Shows the reward window after a research claim. Troop, spell and coalition upgrades use one
 * animated panel and a library tech uses another, and the stat Setup methods list rows that
 * compare the previous level with the new one. Init must run once first: it seeds the slot list
 * with the template row and wires the close button and the full-screen tap collider. Each Setup
 * method restarts its animation through SetupUI or SetupLibraryUI, takes rows in order from
 * GetSlotController and ends with CleanupRemainingSlotControllers. The onClick continuation, set
 * by a Setup call or later by AddOnContinue, decides whether a tap after the animation continues
 * the flow or the close button appears instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class ResearchClaimWinController : MonoBehaviour 
{
	public GameObject closeButton;
	public UILabel closeButtonLabel;
	
	public UILabel troopLabel;
	public UILabel troopLevelLabel;
	
	public UILabel subtitleLabel;
	/// <summary>
	/// Receives taps on the window; its handler in Init either skips a running animation or calls
	/// onClick.
	/// </summary>
	public GameObject inputCollider;
	
	public GameObject animationContainer;
	
	public UIGrid statGrid;
	/// <summary>
	/// Flagged for repositioning together with statGrid whenever a stat list is finished, so the
	/// visible rows are recentred.
	/// </summary>
	public UICenterChildren statGridCenter;
	/// <summary>
	/// Template row; it doubles as slot 0 in statSlots and is cloned under statGrid for every
	/// further row.
	/// </summary>
	public ResearchClaimSlotController statSlot;

	public UISprite iconSprite;
		
	/// <summary>
	/// Plays for troop, spell and coalition claims; SetupUI restarts it from the first frame and
	/// the close handler rewinds and stops it.
	/// </summary>
	public Animation researchAnim;
	
	// library stuff here
	public GameObject libraryAnimationController;
	public UISprite techSprite;
	public UILabel techLabel;
	public UILabel techLevelLabel;
	public UILabel continueLabel;
	public GameObject descriptionWinContainer;
	public GameObject descriptionWin;
	public UILabel descriptionLabel;
	/// <summary>
	/// Library counterpart of researchAnim, restarted by SetupLibraryUI and rewound by the close
	/// handler.
	/// </summary>
	public Animation libraryClaimAnim;
	
	/// <summary>
	/// Rows reused across claims; entries are never removed, only deactivated, so the list grows to
	/// the longest stat list shown so far.
	/// </summary>
	private List<ResearchClaimSlotController> statSlots;
	/// <summary>
	/// Continuation run by a tap once both animations are idle; while it is null the player leaves
	/// through the close button instead.
	/// </summary>
	private Action onClick;

	private static Dictionary<string,int> valueLookup;

	/// <summary>
	/// Must run before any Setup call, since GetSlotController and CleanupRemainingSlotControllers
	/// index into the statSlots list created here.
	/// </summary>
	public void Init()
	{
		statSlots = new List<ResearchClaimSlotController>();
		statSlots.Add(statSlot);
		
		// Subtitle and close button both start hidden; the Setup methods, AddOnContinue and the
		// tap handler decide which of them appears later.
		closeButton.SetActive(false);
		closeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_gift_button");		
		subtitleLabel.gameObject.SetActive(false);
		subtitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");
		continueLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");

		// Close path: hides the window, then rewinds both animations so that a later claim does
		// not open on a last frame.
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
		    DBG.AddEventHistory("claim_research_win_close_click");		
			WinMgr.GetInstance().HideResearchClaim();
			
			researchAnim.clip.SampleAnimation(researchAnim.gameObject, 0);//Sets the animation to first frame
            researchAnim.Sample();
            // Stopping after sampling frame 0 leaves the pose at the start with isPlaying false,
            // so the tap handler does not treat the hidden window as mid-animation.
            researchAnim.Stop();
			
			libraryClaimAnim.clip.SampleAnimation(libraryClaimAnim.gameObject, 0);//Sets the animation to first frame
            libraryClaimAnim.Sample();
            libraryClaimAnim.Stop();
			closeButton.SetActive(false);
			
		};

		// A tap during an animation skips it to its end; a tap once both are idle continues
		// through onClick.
		UIEventListener.Get(inputCollider).onClick = delegate(GameObject go)
		{
			if (researchAnim.isPlaying)
			{
				foreach(AnimationState state in researchAnim)
				{
					// Setting normalizedTime to 1 on every state jumps the clip to its last frame
					// rather than stopping it, so the final pose stays on screen.
					state.normalizedTime = 1;
				}
				// With no continuation, skipping shows the close button at once instead of waiting
				// for the delayed callback scheduled in SetupUI.
				if (onClick == null)
				{
					subtitleLabel.gameObject.SetActive(false);
					closeButton.SetActive(true);
				}
			}
			// This check is separate from the research one, and only this branch carries the else.
			// The else also checks the research animation, which still counts as playing after a
			// skip, so a skipping tap does not run onClick.
			if (libraryClaimAnim.isPlaying)
			{
				foreach(AnimationState state in libraryClaimAnim)
				{
					state.normalizedTime = 1;
				}
				if (onClick == null)
				{
					subtitleLabel.gameObject.SetActive(false);
					closeButton.SetActive(true);
				}				
			}
			else if (onClick != null && !researchAnim.isPlaying)
			{
				onClick();
			}
		};
	}
	
	/// <summary>
	/// Attaches a continuation after the window was set up without one; if onClick is already set,
	/// the new action is ignored and the existing one kept.
	/// </summary>
	public void AddOnContinue(Action onContinue)
	{
		if (onClick == null)
		{
			onClick = onContinue;

			// When both clips have finished, the delayed callback has already shown the close
			// button, so it is swapped for the tap-to-continue subtitle here; while a clip still
			// runs, that callback sees onClick set and shows the subtitle itself.
			if (!libraryClaimAnim.isPlaying && !researchAnim.isPlaying)
			{
				closeButton.SetActive(false);
				subtitleLabel.gameObject.SetActive(true);
			}
		}
	}

	public void Update()
	{
	}

	/// <summary>
	/// Switches the window to the library layout and replays libraryClaimAnim from its first frame;
	/// unlike AddOnContinue it overwrites onClick, even with null.
	/// </summary>
	private void SetupLibraryUI(Action onContinue)
	{
		onClick = onContinue;
		
		animationContainer.SetActive(false);
		libraryAnimationController.SetActive(true);
		
		libraryClaimAnim.clip.SampleAnimation(libraryClaimAnim.gameObject, 0);//Sets the animation to first frame
        libraryClaimAnim.Sample();
        libraryClaimAnim.Play();

		// the claim window allows you to not hit the close button ever
		// this is the onboarding setup for first wonder research
		if (onContinue == null)
		{
			subtitleLabel.gameObject.SetActive(false);
			// The callback fires after one clip length and re-reads onClick rather than the null
			// argument, so a continuation added meanwhile by AddOnContinue shows the subtitle
			// instead of the close button.
			Util.WaitSeconds(libraryClaimAnim.clip.length, () => 
			{
				if (onClick == null)
				{
					closeButton.SetActive(true);
				}
				else
				{
					// it should handle setting the close button active for the non-onboarding research claim/reward cycle
					subtitleLabel.gameObject.SetActive(true);
				}
			});			
		}		
		else
		{
			// With a continuation the close button stays hidden and only the subtitle appears once
			// the clip has run.
			closeButton.SetActive(false);
			Util.WaitSeconds(libraryClaimAnim.clip.length, () =>
			{			
				subtitleLabel.gameObject.SetActive(true);
			});
		}
	}

	/// <summary>
	/// Same flow as SetupLibraryUI for the research layout: hides the library container, replays
	/// researchAnim from frame 0 and schedules the close button or subtitle for the end of the
	/// clip.
	/// </summary>
	private void SetupUI(Action onContinue)
	{
		onClick = onContinue;
		
		libraryAnimationController.SetActive(false);
		animationContainer.SetActive(true);

		researchAnim.clip.SampleAnimation(researchAnim.gameObject, 0);//Sets the animation to first frame
        researchAnim.Sample();
        researchAnim.Play();

		// the claim window allows you to not hit the close button ever
		// this is the onboarding setup for first wonder research
		if (onContinue == null)
		{
			subtitleLabel.gameObject.SetActive(false);
			// Re-reads onClick when the clip ends, so a continuation attached during the clip
			// leads to the subtitle rather than the close button.
			Util.WaitSeconds(researchAnim.clip.length, () => 
			{
				if (onClick == null)
				{
					closeButton.SetActive(true);
				}
				else
				{
					// it should handle setting the close button active for the non-onboarding research claim/reward cycle
					subtitleLabel.gameObject.SetActive(true);
				}
			});			
		}
		else
		{
			closeButton.SetActive(false);
			Util.WaitSeconds(researchAnim.clip.length, () =>
			{			
				subtitleLabel.gameObject.SetActive(true);
			});
		}
	}

	/// <summary>
	/// Fills the window for a troop, comparing each stat at troopLevel with troopLevel - 1. At
	/// level 1 or below every applicable row is shown with the old value equal to the new, so each
	/// delta is zero; above level 1 a row appears only when the stat improved. Rows are taken in
	/// order through nextStatIndex, so the order of these blocks is the order on screen.
	/// </summary>
	public void SetupTroop(TagEnum type, int troopLevel, Action onContinue)
	{
		SetupUI(onContinue);
		
		string name = TroopConfig.GetDisplayName(type, troopLevel);
		troopLabel.text = name;
		
		// Generals show their level number; other troops show an upgrade line above level 1 and an
		// unlock line at level 1.
		if (TroopConfig.GetType(type) == TagEnum.general)
		{
			troopLevelLabel.text = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_level_label"), troopLevel);
		}
		else if (troopLevel > 1)
		{
			// The bracketed hex prefix is NGUI colour markup that tints this line.
			troopLevelLabel.text = "[83ff97]" + Main.GetInstance().miscMessagesMgr.GetWithLoc("claim_window_upgrade_unlocked");
		}
		else
		{
			troopLevelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("claim_window_troop_unlocked");
		}
		string spriteName = Util.GetUnitSpriteName(type, troopLevel);
		iconSprite.SetUISpriteNameUsingXmlId(spriteName);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 2f);
		int nextStatIndex = 0;
		ResearchClaimSlotController controller;

		TagEnum nation = Main.GetInstance().pm.GetNation();
		TroopLevelConfig troopConfig = TroopConfig.GetLevelConfig(type, troopLevel);
		// At level 1 the old config is the current one, so the strafing, bombing and cost rows
		// below get a zero delta.
		TroopLevelConfig oldTroopConfig = troopLevel > 1 ? TroopConfig.GetLevelConfig(type, troopLevel - 1) : troopConfig;

		float health = TroopConfig.GetMaxHealthWithBonusesAtHome(type, nation, troopLevel);
		float oldHealth = troopLevel > 1 ? TroopConfig.GetMaxHealthWithBonusesAtHome(type, nation, troopLevel - 1) : health;
		// Float stats are compared with Mathf.Epsilon; for example health going from 450 to 500
		// gives a row with old "450" and delta 50, while equal values give no row above level 1.
		if (troopLevel <= 1 || health - oldHealth > Mathf.Epsilon)
		{
			controller = GetSlotController(nextStatIndex);
			controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_hitpoints"), NumericFormatter.ToDelimitedString(oldHealth), health-oldHealth, "icon_action_hitpoints");
			nextStatIndex++;
		}

		if(!TroopConfig.HasTag(type, TagEnum.cannot_attack))
		{
			// The current level's flat bonus is added to both old and new damage, so on its own it
			// never produces a delta.
			int flatDamage = TroopConfig.GetFlatDamageBonus(type, nation, troopLevel);
			float damagePerSecond = TroopConfig.GetDamageWithBonuses(type, nation, troopLevel);
			damagePerSecond += flatDamage;			
			float attackSpeed = TroopConfig.GetAttackSpeedWithBonuses(type, nation, troopLevel);
			int perAttackDamage = 0;
			if (attackSpeed > 0.0f)
			{
				// Per-attack damage is damage per second divided by attack speed, truncated to
				// int; for example 50 plus a flat 10 at attack speed 2 gives 30. A speed of 0
				// leaves the value at 0.
				perAttackDamage = (int)(damagePerSecond/attackSpeed);
			}
			float oldPerSecond = troopLevel > 1 ? TroopConfig.GetDamageWithBonuses(type, nation, troopLevel - 1) + flatDamage : damagePerSecond;
			float oldAttackSpeed = troopLevel > 1 ? TroopConfig.GetAttackSpeedWithBonuses(type, nation, troopLevel - 1) : attackSpeed;
			int oldPerAttack = 0;
			if (oldAttackSpeed > 0.0f)
			{
				oldPerAttack = (int)(oldPerSecond/oldAttackSpeed);
			}

			// Hybrid troops show the per-second figure itself, truncated, in place of the
			// per-attack value.
			if (TroopConfig.IsHybrid(type, nation, troopLevel))
			{
				perAttackDamage = (int)damagePerSecond;
				oldPerAttack = (int) oldPerSecond;
			}
			
			string statText;
			string spriteId;
			// Healers show the same number under a heal label and icon.
			if (TroopConfig.HasTag(type, TagEnum.healer))
			{
				statText = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps_heal");
				spriteId = "icon_action_heals";
			}
			else
			{
				statText = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps");
				spriteId = "icon_action_dps";
			}
			if (troopLevel <= 1 || perAttackDamage - oldPerAttack > 0)
			{
				controller = GetSlotController(nextStatIndex);
				controller.Init(statText, NumericFormatter.ToDelimitedString(oldPerAttack), perAttackDamage-oldPerAttack, spriteId);
				nextStatIndex++;
			}
			// Extra row for damage against the bonus target. It is skipped when no target is
			// configured and for rangedsiege and supplywagon, and it uses the same per-attack
			// formula applied to damage times the bonus modifier plus the flat damage.
			if (troopConfig.damageBonusTarget != TagEnum.unknown && type != TagEnum.rangedsiege && type != TagEnum.supplywagon)
			{
				float damageBonus = TroopConfig.GetDamageWithBonuses(type, nation, troopLevel) *
					TroopConfig.GetDamageBonusModifierWithBonuses(type, troopLevel);
				damageBonus += flatDamage;
				attackSpeed = TroopConfig.GetAttackSpeedWithBonuses(type, nation, troopLevel);
				perAttackDamage = 0;
				if (attackSpeed > 0.0f)
				{
					perAttackDamage = (int)(damageBonus/attackSpeed);
				}
				oldPerSecond = troopLevel > 1 ? TroopConfig.GetDamageWithBonuses(type, nation, troopLevel - 1) * 
					TroopConfig.GetDamageBonusModifierWithBonuses(type, troopLevel - 1) + flatDamage : damageBonus;
				oldAttackSpeed = troopLevel > 1 ? TroopConfig.GetAttackSpeedWithBonuses(type, nation, troopLevel - 1) : attackSpeed;
				oldPerAttack = 0;
				if (oldAttackSpeed > 0.0f)
				{
					oldPerAttack = (int)(oldPerSecond/oldAttackSpeed);
				}

				if (TroopConfig.IsHybrid(type, nation, troopLevel))
				{
					perAttackDamage = (int)damageBonus;
					oldPerAttack = (int) oldPerSecond;
				}

				// Both sides are ints here, so this holds for any gain of at least 1.
				if (troopLevel <= 1 || perAttackDamage - oldPerAttack > Mathf.Epsilon)
				{
					controller = GetSlotController(nextStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc(Util.GetDamageBonusTargetTextId(troopConfig)),
					 NumericFormatter.ToDelimitedString(oldPerAttack), perAttackDamage - oldPerAttack, "icon_action_dps");
					nextStatIndex++;
				}
			}
		}
		// For deploy times lower is better: a row shows when old minus new is positive, and the
		// delta passed is new minus old, so 30s down to 25s passes old "30s" formatting and a
		// delta of -5.
		if(TroopConfig.HasTag(type, TagEnum.deploys_units))
		{
			float firstDeploySeconds = TroopConfig.GetFirstDeployInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel);
			// The first-deployment row exists only when the troop has a first deploy time, and
			// that same time picks the additional-cooldown label below.
			if (firstDeploySeconds > 0f)
			{
				float oldSeconds = troopLevel > 1 ? TroopConfig.GetFirstDeployInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel - 1) : firstDeploySeconds;
				if (troopLevel <= 1 || oldSeconds - firstDeploySeconds > Mathf.Epsilon)
				{
					controller = GetSlotController(nextStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_first_deployment_cooldown"),
					 	UIMarkup.GetTimeString(oldSeconds), firstDeploySeconds - oldSeconds, "icon_action_train_time");
					nextStatIndex++;
				}
			}
			float cooldownSeconds = TroopConfig.GetDeployCooldownInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel);
			float oldCooldownSeconds = troopLevel > 1 ? TroopConfig.GetDeployCooldownInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel - 1) : cooldownSeconds;
			if (troopLevel <= 1 || oldCooldownSeconds - cooldownSeconds > Mathf.Epsilon)
			{
				controller = GetSlotController(nextStatIndex);
				controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc(firstDeploySeconds > 0f ? "action_sub_additional_deployment_cooldown" : "action_sub_deployment_cooldown"),
					 UIMarkup.GetTimeString(oldCooldownSeconds), cooldownSeconds-oldCooldownSeconds, "icon_action_train_time");
				nextStatIndex++;
			}
			TagEnum deployUnitName = TroopConfig.GetDeployedUnitName(type, nation, troopLevel);
			int deployUnitLevel = TroopConfig.GetDeployedUnitLevel(type, nation, troopLevel);
			string deployedTroopName = TroopConfig.GetDisplayName(deployUnitName, deployUnitLevel);
			
			int deploymentSize = TroopConfig.HomeCallOnly_GetNumUnitsDeployedPerUseWithBonuses(type, nation, troopLevel);
			int oldDeploymentSize = TroopConfig.HomeCallOnly_GetNumUnitsDeployedPerUseWithBonuses(type, nation, troopLevel - 1);
			// A row shows when the number of units per use grows; for example 3 to 4 passes old
			// "3" and delta 1.
			if (troopLevel <= 1 || deploymentSize - oldDeploymentSize > 0)
			{
				controller = GetSlotController(nextStatIndex);
				controller.Init(String.Format(
					Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_troop_per_deployment"), deployedTroopName), 
					NumericFormatter.ToDelimitedString(oldDeploymentSize), deploymentSize-oldDeploymentSize, "icon_action_wave_size");
				nextStatIndex++;
			}
			// Above level 1 the old deployed unit is looked up; at level 1 old equals new, so the
			// block below runs only above level 1 and only when the deployed unit type or level
			// changed.
			TagEnum oldDeployUnitName = troopLevel > 1 ? TroopConfig.GetDeployedUnitName(type, nation, troopLevel - 1) : deployUnitName;
			int oldDeployUnitLevel = troopLevel > 1 ? TroopConfig.GetDeployedUnitLevel(type, nation, troopLevel - 1) : deployUnitLevel;
			if (deployUnitName != oldDeployUnitName || deployUnitLevel != oldDeployUnitLevel)
			{
				// The deployed unit's damage uses the overload without nation and the plain
				// GetAttackSpeed, with the same per-attack truncation as the troop itself.
				float damagePerSecond = TroopConfig.GetDamageWithBonuses(deployUnitName, deployUnitLevel);
				float attackSpeed = TroopConfig.GetAttackSpeed(deployUnitName, deployUnitLevel);
				int perAttackDamage = 0;
				if (attackSpeed > 0.0f)
				{
					perAttackDamage = (int)(damagePerSecond/attackSpeed);
				}
				float oldPerSecond = troopLevel > 1 ? TroopConfig.GetDamageWithBonuses(oldDeployUnitName, oldDeployUnitLevel) : damagePerSecond;
				float oldAttackSpeed = TroopConfig.GetAttackSpeed(oldDeployUnitName, oldDeployUnitLevel);
				int oldPerAttack = 0;
				if (oldAttackSpeed > 0.0f)
				{
					oldPerAttack = (int)(oldPerSecond/oldAttackSpeed);
				}
				if (troopLevel <= 1 || perAttackDamage - oldPerAttack > 0)
				{
					controller = GetSlotController(nextStatIndex);
					controller.Init(String.Format(
						Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_deployed_troop_dps"), deployedTroopName), 
						NumericFormatter.ToDelimitedString(oldPerAttack), perAttackDamage - oldPerAttack, "icon_action_dps");
					nextStatIndex++;
				}				
				// Reuses the troop's health variables for the deployed unit's home health at the
				// new and old unit levels.
				health = TroopConfig.GetMaxHealthWithBonusesAtHome(deployUnitName, deployUnitLevel);
				oldHealth = TroopConfig.GetMaxHealthWithBonusesAtHome(oldDeployUnitName, oldDeployUnitLevel);
				if (troopLevel <= 1 || health - oldHealth > Mathf.Epsilon)
				{
					controller = GetSlotController(nextStatIndex);
					controller.Init(String.Format(
						Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_deployed_troop_health"), deployedTroopName), 
						NumericFormatter.ToDelimitedString(oldHealth), health-oldHealth, "icon_action_hitpoints");
					nextStatIndex++;
				}		
			}
		}
		// Strafing and bombing counts come straight from the level configs; rows appear only for
		// troops with at least one run.
		if (troopConfig.strafingRuns > 0)
		{
			if (troopLevel <= 1 || troopConfig.strafingRuns - oldTroopConfig.strafingRuns > 0)
			{
				controller = GetSlotController(nextStatIndex);
				controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_strafing_runs"),
					NumericFormatter.ToDelimitedString(oldTroopConfig.strafingRuns), troopConfig.strafingRuns - oldTroopConfig.strafingRuns, "icon_action_dps");
				nextStatIndex++;
			}
		}
		if (troopConfig.bombingRuns > 0)
		{
			if (troopLevel <= 1 || troopConfig.bombingRuns - oldTroopConfig.bombingRuns > 0)
			{
				controller = GetSlotController(nextStatIndex);
				controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_bombing_runs"),
					NumericFormatter.ToDelimitedString(oldTroopConfig.bombingRuns), troopConfig.bombingRuns - oldTroopConfig.bombingRuns, "icon_action_dps");
				nextStatIndex++;
			}		
		}
		// Air troops get no range row.
		if (!TroopConfig.IsAir(type))
		{
			float rangeInMeters = TroopConfig.GetAttackRadiusWithBonuses(type, troopLevel);
			float oldRangeInMeters = troopLevel > 1 ? TroopConfig.GetAttackRadiusWithBonuses(type, troopLevel - 1) : rangeInMeters;
			if (troopLevel <= 1 || rangeInMeters - oldRangeInMeters > Mathf.Epsilon)
			{
				string range;
				// Melee troops show a melee label in place of the old distance; the delta is still
				// the metre difference.
				if (TroopConfig.IsMeleeRangeDescription(type, troopLevel))
				{
					range = Main.GetInstance().miscMessagesMgr.GetWithLoc("train_melee");
				}
				else
				{
					range = oldRangeInMeters.ToString();
				}
				controller = GetSlotController(nextStatIndex);
				controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_range"), range, rangeInMeters-oldRangeInMeters, "icon_action_range");
				nextStatIndex++;
			}
		}

		int costAmount = troopConfig.buildCostAmount;
		int oldCostAmount = oldTroopConfig.buildCostAmount;
 		// Generals and troops without a build cost skip the cost row; a higher cost counts as the
 		// change to show. Food and gold have their own icons and any other cost type gets the oil
 		// icon.
 		if (TroopConfig.GetType(type) != TagEnum.general && costAmount > 0)
		{
			if (troopLevel <= 1 || costAmount - oldCostAmount > 0)
			{
				string spriteId;
				if (troopConfig.buildCostType == TagEnum.FOOD)
				{
					spriteId = "icon_action_food";
				}
				else if (troopConfig.buildCostType == TagEnum.GOLD)
				{
					spriteId = "icon_action_gold";
				}
				else
				{
					spriteId = "icon_action_oil";
				}
				controller = GetSlotController(nextStatIndex);
				controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_training_cost"), NumericFormatter.ToDelimitedString(oldCostAmount), 
					costAmount-oldCostAmount, spriteId);	
				nextStatIndex++;
			}
		}


		// Housing space and training time are skipped for mercenaries and generals; as with cost,
		// an increase is what shows.
		if (TroopConfig.GetType(type) != TagEnum.mercenary && TroopConfig.GetType(type) != TagEnum.general)
		{
			int queueCost = TroopConfig.GetQueueCost(type, troopLevel);
			int oldQueueCost = troopLevel > 1 ? TroopConfig.GetQueueCost(type, troopLevel - 1) : queueCost;
			if (troopLevel <= 1 || queueCost - oldQueueCost > 0)
			{
				string housingText;
				if (TroopConfig.IsAir(type))
				{
					housingText = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_air_housing_space");
				}
				else
				{
					housingText = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_housing_space");
				}
				controller = GetSlotController(nextStatIndex);
				controller.Init(housingText , NumericFormatter.ToDelimitedString(oldQueueCost), 
					queueCost-oldQueueCost, "icon_action_housing_space");	
				nextStatIndex++;
			}

			double buildTime = TroopConfig.GetBuildTime(type, troopLevel);
			double oldBuildTime = troopLevel > 1 ? TroopConfig.GetBuildTime(type, troopLevel - 1) : buildTime;
			// Build times are doubles, still compared against Mathf.Epsilon.
			if (troopLevel <= 1 || buildTime - oldBuildTime > Mathf.Epsilon)
			{
				controller = GetSlotController(nextStatIndex);
				controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_train_time"),  UIMarkup.GetTimeString(oldBuildTime), 
					buildTime-oldBuildTime, "icon_action_train_time");	
				nextStatIndex++;
			}
		}

		// Hides rows left from an earlier, longer claim and triggers the grid reposition.
		CleanupRemainingSlotControllers(nextStatIndex);
	}

	/// <summary>
	/// Fills the window for a spell by pairing each effect of spellLevel with the same-typed effect
	/// of spellLevel - 1. Every match computes all derived strings (damage, heal, summon, duration,
	/// protection, speed, attack speed, decoy), and the switch on the effect type then picks which
	/// of them become rows.
	/// </summary>
	public void SetupSpell(TagEnum type, int spellLevel, Action onContinue)
	{
		SetupUI(onContinue);
		
		SpellConfig config = SpellConfig.Get(type);
		int nextStatIndex = 0;
		ResearchClaimSlotController controller = null;
		
		// set the title and icon
		troopLabel.text = config.GetDisplayName();
		troopLevelLabel.text = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_level_label"), spellLevel);
		iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag( type ));
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 2f);
		
		// get the old and new effects
		List<SpellEffectConfig> oldEffects = config.GetSpellLevel(spellLevel-1).effects;
		List<SpellEffectConfig> effects = config.GetSpellLevel(spellLevel).effects;
		
		string damageStr = String.Empty;
		string oldDamageStr = String.Empty;;
		 
		string healAmountStr = String.Empty;
		string oldHealAmountStr = String.Empty;;
		string summonAmountStr = String.Empty;
		string oldSummonAmountStr = String.Empty;;
		string previousDuration = String.Empty;;
		string durationDiff = String.Empty;;
		string durationStr = String.Empty;;
		string durationDiffStr = String.Empty;;
		
		bool protDeltaWasNeg = false;
		bool attackSpeedDeltaWasNeg = false;
		string protectionStr = String.Empty;;
		string oldProtectionStr = String.Empty;;
		string attackSpeedStr = String.Empty;;
		string oldAttackSpeedStr = String.Empty;;
		string previousSpeedBonus = String.Empty;;
		string speedBonusDiff = String.Empty;;
		string troopDescStr = String.Empty;
		string oldTroopDescStr = String.Empty;
		string extraUnitsDescDiff = String.Empty;
		string extraUnitsDesc = String.Empty;
		float damageBonus = 0;
		
		bool duplicateSpeedBoosts = false;
		bool duplicateDurations = false;
		
		int numSpeedBoostsAdded = 0;
		int numDurationsAdded = 0;
		
		// For trade_radial_rally only the first duration row and the first speed-boost row are
		// added, however many of its effects ask for one.
		if(type == TagEnum.trade_radial_rally)
		{
			duplicateDurations = true;
			duplicateSpeedBoosts = true;
		}
		
		 // The lambdas capture nextStatIndex and the counters, so their increments update the same
		 // variables the loop uses; the slot argument is replaced by a fresh slot from
		 // GetSlotController, so the value passed in has no effect.
		 Action<ResearchClaimSlotController> setupSpeedBoost = ( (ResearchClaimSlotController slot) => 
		{
			if(!duplicateSpeedBoosts || numSpeedBoostsAdded < 1)
			{
				slot = GetSlotController(nextStatIndex);
				slot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_boost_speed"),
				 previousSpeedBonus, speedBonusDiff, "icon_action_duration");
				nextStatIndex++;
				numSpeedBoostsAdded++;
			}
		});
		
		// Uses previousDuration and durationDiff, which are built from effect amounts, not from
		// the duration field.
		Action<ResearchClaimSlotController> setupDuration = ( (ResearchClaimSlotController slot) => 
		{
			if(!duplicateDurations || numDurationsAdded < 1)	
			{
				slot = GetSlotController(nextStatIndex);
				slot.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration"),
				 previousDuration, durationDiff, "icon_action_duration");
				nextStatIndex++;
				numDurationsAdded++;
			}
		});

		// now go through each effect and do the proper compare from the previous and set the delta in the window
		foreach(SpellEffectConfig effect in effects)
		{
			// Skipped effects on either side add no row and take no part in matching.
			if(effect.skipInInfoWins)
			{
				continue;
			}
			
			// go through the old effects and see if there is an old version of each effect
			foreach(SpellEffectConfig oldEffect in oldEffects)
			{
				if(oldEffect.skipInInfoWins)
				{
					continue;
				}
				// The strings are set only on a match and are not reset between effects, so an
				// effect with no same-typed old effect shows whatever the previous match left, or
				// empty strings before any match; when several old effects share a type, the last
				// one wins.
				if(effect.type == oldEffect.type)
				{
					damageBonus = SpellConfig.GetDamageBonus(type);
					// Amounts are scaled by the spell's damage bonus percent: 80 to 100 with a
					// bonus of 25 becomes 100 to 125, giving old "100" and delta "25". A delta
					// under 1 becomes an empty string.
					float oldDamage = oldEffect.amount * ((100.0f+damageBonus)/100.0f);
					float damage = effect.amount * ((100.0f+damageBonus)/100.0f);
					
					float deltaValue = damage - oldDamage;
					
					oldDamageStr = NumericFormatter.ToDelimitedString(oldDamage);
					damageStr = deltaValue < 1 ? String.Empty : NumericFormatter.ToDelimitedString(deltaValue);
					
					deltaValue = effect.amount - oldEffect.amount;
					
					oldHealAmountStr = NumericFormatter.ToDelimitedString(oldEffect.amount);
					healAmountStr = deltaValue < 1 ? String.Empty : NumericFormatter.ToDelimitedString(deltaValue);
					
					
					// For converts the old value adds the convert bonus, while the delta is the
					// plain amount difference.
					float oldSummonAmount = oldEffect.amount  + SpellConfig.GetConvertBonus(type);
					deltaValue = effect.amount - oldEffect.amount;
					
					oldSummonAmountStr = NumericFormatter.ToDelimitedString( oldSummonAmount );
					summonAmountStr = deltaValue < 1 ? String.Empty : NumericFormatter.ToDelimitedString(deltaValue);
					
					float durationBonus = SpellConfig.GetDurationBonus(type, false);
					// This duration pair scales effect.amount and feeds setupDuration; the second
					// pair further down scales effect.duration and fills durationStr and
					// durationDiffStr.
					float oldDuration = oldEffect.amount * ((100.0f+durationBonus)/100.0f);
					float duration = effect.amount * ((100.0f+durationBonus)/100.0f);
					
					deltaValue = duration - oldDuration;
					
					previousDuration = UIMarkup.GetTimeString(oldDuration);
					durationDiff = deltaValue < 1 ? String.Empty : UIMarkup.GetTimeString(deltaValue);
					// Damage and attack-speed bonuses are fractions shown as percentages, with the
					// delta given as an absolute value plus a sign flag; damageBonus going from
					// 0.2 to 0.1 gives old "20", delta "10%" and protDeltaWasNeg true.
					deltaValue = (effect.damageBonus - oldEffect.damageBonus) * 100.0f;
					oldProtectionStr = NumericFormatter.ToDelimitedString(oldEffect.damageBonus*100.0f);
					protectionStr = Mathf.Abs(deltaValue) < 1 ? String.Empty : NumericFormatter.ToDelimitedString(Mathf.Abs(deltaValue)) + "%";
					protDeltaWasNeg = deltaValue < 0 ? true : false;
					
					deltaValue = (effect.speedBonus - oldEffect.speedBonus) * 100.0f;
					// Speed bonus is a multiplier: 1.2 shows as "20%", and 1.2 to 1.3 gives a
					// delta of "10%". There is no absolute value here, so a decrease gives an
					// empty delta.
					previousSpeedBonus = NumericFormatter.ToDelimitedString((oldEffect.speedBonus - 1) * 100.0f) + "%";
					speedBonusDiff = deltaValue < 1 ? String.Empty : NumericFormatter.ToDelimitedString(deltaValue) + "%";
					deltaValue = (effect.attackSpeedBonus - oldEffect.attackSpeedBonus) * 100.0f;
					oldAttackSpeedStr = NumericFormatter.ToDelimitedString(oldEffect.attackSpeedBonus*100.0f);
					attackSpeedStr = Mathf.Abs(deltaValue) < 1 ? String.Empty : NumericFormatter.ToDelimitedString(Mathf.Abs(deltaValue)) + "%";
					attackSpeedDeltaWasNeg = deltaValue < 0 ? true : false;
					
					durationBonus = SpellConfig.GetDurationBonus(type, false);
					oldDuration = oldEffect.duration * ((100.0f+durationBonus)/100.0f);
					duration = effect.duration * ((100.0f+durationBonus)/100.0f);
					
					deltaValue = duration - oldDuration;
					
					durationStr = UIMarkup.GetTimeString(oldDuration);
					durationDiffStr = deltaValue < 1 ? String.Empty : UIMarkup.GetTimeString(deltaValue);
					
					// Decoy spells fill a count pair from the effect amounts and a total-health
					// pair from SpellConfig; a delta of zero or less becomes an empty string.
					if(type == TagEnum.trade_decoy)
					{
						int oldDecoyAmountStr = SpellConfig.GetTotalDecoyHealthAmountWithBonus(spellLevel -1);
						// get the upgraded amount
						int newDecoyAmountStr = SpellConfig.GetTotalDecoyHealthAmountWithBonus(spellLevel);
						
						// get the upgrade delta
						int healthDelta = effect.amount - oldEffect.amount;
						int decoyDelta = newDecoyAmountStr - oldDecoyAmountStr;
						
						// setup the new defender count and total health amounts, with the upgrade + amount if the new defender count is more than 0
						extraUnitsDesc = NumericFormatter.ToDelimitedString(oldEffect.amount);
						oldTroopDescStr = NumericFormatter.ToDelimitedString(oldDecoyAmountStr);
						
						if(healthDelta > 0)
							extraUnitsDescDiff = NumericFormatter.ToDelimitedString(healthDelta);
						else
							extraUnitsDescDiff = String.Empty;
						
						if(decoyDelta > 0)
							troopDescStr = NumericFormatter.ToDelimitedString(decoyDelta);
						else
							troopDescStr = String.Empty;
					}
				}
			}
			
			// Effect types not listed here add no row.
			switch(effect.type)
			{
				case "damage":
				{
					controller = GetSlotController(nextStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage"), oldDamageStr, damageStr, "icon_action_damage" );	
					nextStatIndex++;
					break;
				}
				case "heal":
				{
					controller = GetSlotController(nextStatIndex);
					// Heal rows use the bonus-scaled damage strings.
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_heals"), oldDamageStr, damageStr, "icon_action_heals" );	
					nextStatIndex++;
					break;
				}
				case "summon":
				{
					controller = GetSlotController(nextStatIndex);
					// Summon rows use the unscaled amount strings, followed by the summoned
					// troop's description.
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_summons"), oldHealAmountStr + " " + Tag.GetTagDescription(effect.troopType), healAmountStr, "icon_action_summons" );	
					nextStatIndex++;
					break;
				}
				case "invulnerable":
				case "lockdown":
				case "halt_defender_production":
				{
					// These effects add only a duration row.
					setupDuration(controller);
					break;
				}
				// Empower adds a duration row, then damage from the effect's damageBonus and
				// attack speed, both passed without a sign flag.
				case "empower":
				{
					setupDuration(controller);
					
					// setup the amage and attack speed along with the duration
					controller = GetSlotController(nextStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage"), oldProtectionStr + "%", protectionStr, "icon_action_damage" );	
					nextStatIndex++;
					controller = GetSlotController(nextStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_speed"), oldAttackSpeedStr + "%", attackSpeedStr, "icon_action_damage" );	
					nextStatIndex++;
					break;
				}
				case "protection":
				{
					controller = GetSlotController(nextStatIndex);
					// The sign flag tells the slot that the protection delta is a decrease.
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_protection"), oldProtectionStr + "%", protectionStr, "icon_action_protection", protDeltaWasNeg );	
					nextStatIndex++;
					setupDuration(controller);
					break;
				}
				case "speed_boost":
				{
					setupDuration(controller);
					setupSpeedBoost(controller);
					break;
				}
				// Convert adds three rows: converted amount, attack speed reduction and damage
				// taken, the last two with their sign flags.
				case "convert":
				{
					controller = GetSlotController(nextStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_convert"), oldSummonAmountStr, summonAmountStr, "icon_action_summons" );	
					nextStatIndex++;
					
					controller = GetSlotController(nextStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_speed_reduction"), oldAttackSpeedStr + "%", attackSpeedStr, "icon_action_damage" , attackSpeedDeltaWasNeg);	
					nextStatIndex++;

					
					controller = GetSlotController(nextStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_takes_damage"), oldProtectionStr + "%", protectionStr, "icon_action_damage", protDeltaWasNeg );	
					nextStatIndex++;
					break;
				}
				case "spell_marker":
				{
					// Marker rows depend on markerType: heal markers show the damage strings as
					// percentages, and decoy markers show a count and a health row; both are
					// followed by a duration row.
					if(effect.markerType == TagEnum.heal)
					{
						controller = GetSlotController(nextStatIndex);
						controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_heals"), oldDamageStr + "%", damageStr, "icon_action_heals" );	
						nextStatIndex++;
					}
					
					if(effect.markerType == TagEnum.trade_decoy)
					{
						controller = GetSlotController(nextStatIndex);
						controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_decoy_amount"), extraUnitsDesc, extraUnitsDescDiff, "icon_action_wave_size");
						nextStatIndex++;
						
						controller = GetSlotController(nextStatIndex);
						controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_decoy_health"), oldTroopDescStr, troopDescStr, "statHealth");
						nextStatIndex++;
					}
					
					if(effect.markerType == TagEnum.heal || effect.markerType == TagEnum.trade_decoy)
					{
						setupDuration(controller);
					}
					break;
				}
			}
		}

		CleanupRemainingSlotControllers(nextStatIndex);
	}

	/// <summary>
	/// Fills the window for a coalition helper by comparing coalitionLevel with coalitionLevel - 1
	/// across its troops, its boost effects and its embassy recipe inputs, all sharing
	/// currentStatIndex.
	/// </summary>
	public void SetupCoalition(TagEnum type, int coalitionLevel, Action onContinue)
	{
		SetupUI(onContinue);


		EntityConfig coalitionEntity = EntityConfig.Get(type);
		CoalitionHelperConfig coalitionConfig = coalitionEntity.coalitionHelperConfig;
		int currentStatIndex = 0;
		ResearchClaimSlotController controller;

		troopLabel.text = coalitionEntity.GetDisplayName();
		troopLevelLabel.text = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("expedition_general_level_label"), coalitionLevel);
		iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(type));
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 2f);

		int currentLevel = coalitionLevel;
		int previousLevel = currentLevel -1;

		List<CoalitionTroopConfig> currentTroops = coalitionConfig.GetCoalitionTroops(currentLevel);
		List<CoalitionTroopConfig> previousTroops = coalitionConfig.GetCoalitionTroops(previousLevel);

		// Only troop types present at both levels are compared, so a troop new at this level adds
		// no row; amount and level rows appear only on an increase, labelled with the previous
		// level's troop name.
		foreach (CoalitionTroopConfig previousTroop in previousTroops)
		{
			foreach (CoalitionTroopConfig currentTroop in currentTroops)
			{
				if (currentTroop.type == previousTroop.type)
				{
					string name = TroopConfig.GetDisplayName(previousTroop.type, previousTroop.level);
					int previousAmount = previousTroop.amount;
					int currentAmount = currentTroop.amount;
					int amountDelta = currentAmount - previousAmount;

					if (amountDelta > 0)
					{
						controller = GetSlotController(currentStatIndex);
						
						controller.Init(
							String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_troop_amount_title"), name), 
							NumericFormatter.ToDelimitedString(previousAmount), 
							amountDelta, 
							"icon_action_wave_size");
						
						currentStatIndex++;
					}

					int previousTroopLevel = previousTroop.level;
					int currentTroopLevel = currentTroop.level;
					int levelDelta = currentTroopLevel - previousTroopLevel;
					if (levelDelta > 0)
					{
						controller = GetSlotController(currentStatIndex);
				    
						controller.Init(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_troop_level_title"), name),
					 		NumericFormatter.ToDelimitedString(previousTroopLevel), 
							levelDelta, 
							"icon_action_boost_amount");
						
						currentStatIndex++;
					}
				}
			}
		}

		List<BoostEffectConfig> previousEffects = coalitionConfig.GetEffects(coalitionLevel - 1);
		List<BoostEffectConfig> currentEffects = coalitionConfig.GetEffects(coalitionLevel);

		foreach (BoostEffectConfig config in currentEffects)
		{
			foreach (BoostEffectConfig previousConfig in previousEffects)
			{
				// shouldShow is read from the current effect, while isPercent below comes from the
				// previous one.
				if (config.shouldShow && config.type == previousConfig.type)
				{
					string previousAmount;
					string amountDelta;
					if(previousConfig.isPercent)
					{
						// Boosted amounts are computed for the player's pm and the delta is their
						// difference; percent effects get "%" appended to both strings.
						previousAmount = NumericFormatter.ToDelimitedString(previousConfig.GetCoalitionBoostedAmount(Main.GetInstance().pm)) + "%";
						amountDelta = NumericFormatter.ToDelimitedString(config.GetCoalitionBoostedAmount(Main.GetInstance().pm) - previousConfig.GetCoalitionBoostedAmount(Main.GetInstance().pm)) + "%";
					}
					else
					{
						previousAmount = NumericFormatter.ToDelimitedString(previousConfig.GetCoalitionBoostedAmount(Main.GetInstance().pm));
						amountDelta = NumericFormatter.ToDelimitedString(config.GetCoalitionBoostedAmount(Main.GetInstance().pm) - previousConfig.GetCoalitionBoostedAmount(Main.GetInstance().pm));
					};
					
					
					controller = GetSlotController(currentStatIndex);
					controller.Init(Main.GetInstance().miscMessagesMgr.GetWithLoc(config.effectTitle), 
						previousAmount, amountDelta, 
					    config.effectSpriteID, false);
					
					currentStatIndex++;
				}
			}				
		}

		// Cost rows need an embassy entity from tagQuery and the coalition's recipe on it;
		// otherwise the section is skipped.
		EntityController embassyEntity = Main.GetInstance().tagQuery.GetOne(TagEnum.embassy);
		if (embassyEntity != null)
		{
			string recipeName = Util.GetCoalitionRecipeName(type);
			RecipeConfig recipe = embassyEntity.GetRecipe(recipeName);
			if (recipe != null)
			{
				List<DeltaConfig> previousRecipeInputs = recipe.GetInputs(coalitionLevel -1);
				List<DeltaConfig> recipeInputs = recipe.GetInputs(coalitionLevel);

				foreach (DeltaConfig config in previousRecipeInputs)
				{
					foreach (DeltaConfig input in recipeInputs)
					{
						// Unlike the other rows, an input row is added for every matching tag even
						// when its amount did not change; the localisation key and sprite id are
						// both built from the tag's string.
						if (config.tag == input.tag)
						{
							int previousAmount = config.GetAmount();
							int amountDelta = input.GetAmount() - previousAmount;

							controller = GetSlotController(currentStatIndex);
							
							controller.Init(
								Main.GetInstance().miscMessagesMgr.GetWithLoc(Tag.GetStringFromTag(config.tag) + "_cost_title"),
								NumericFormatter.ToDelimitedString(previousAmount),
								amountDelta,
								"icon_action_" + Tag.GetStringFromTag(config.tag));
							
							currentStatIndex++;
						}
					}
				}
			}
		}

		// Hides rows left over from an earlier claim and repositions the grid.
		CleanupRemainingSlotControllers(currentStatIndex);
	}

	/// <summary>
	/// Library techs use no stat rows; only the title, icon, description and level labels are
	/// filled.
	/// </summary>
	public void SetupLibraryTech(TechConfig tech, Action onContinue)
	{
		SetupLibraryUI(onContinue);
		
		techLabel.text = tech.GetDisplayName() + Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_title");
		techSprite.SetUISpriteNameUsingXmlId(tech.GetName());
		string winDescStr = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("research_complete_discovered"), tech.GetDisplayName());
		// UIMarkup.greenColor tints the tech description that follows the discovery line.
		descriptionLabel.text = winDescStr + UIMarkup.greenColor + tech.GetFormattedDescriptionText() + ".";
		
		// The level shown is parsed from the tech id by Util.GetLevelFromTechID.
		int techLevel = Util.GetLevelFromTechID(tech.id);
		techLevelLabel.text = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), techLevel );
	}

	/// <summary>
	/// Returns the row for index, cloning the template under statGrid when index equals the current
	/// count. Only one row is created per call, so indices must be requested in order from 0, as
	/// the Setup methods do. The row is activated before it is returned.
	/// </summary>
	private ResearchClaimSlotController GetSlotController(int index)
	{
		if (index >= statSlots.Count)
		{
			GameObject statGo = NGUITools.AddChild(statGrid.gameObject, statSlot.gameObject);

			ResearchClaimSlotController controller = statGo.GetComponent<ResearchClaimSlotController>();
			statSlots.Add(controller);
		}

		statSlots[index].gameObject.SetActive(true);
		return statSlots[index];
	}

	/// <summary>
	/// Marks the grid and its centring for repositioning, then deactivates every slot from index
	/// on; for example, after 7 rows earlier and 4 now, slots 4 to 6 are hidden but kept for reuse.
	/// </summary>
	private void CleanupRemainingSlotControllers(int index)
	{
		statGrid.repositionNow = true;
		statGridCenter.repositionNow = true;
		for (; index < statSlots.Count; index++)
		{
			statSlots[index].gameObject.SetActive(false);
		}
	}
}
