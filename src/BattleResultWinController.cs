/*
 * Drives the end-of-battle results window. Init is called with the BattleMgr to set the fixed
 * captions, wire the continue and share buttons and cache anchor offsets. Each OnEnable then
 * rebuilds the window from that BattleMgr and the player model: victory text, trophies, league
 * rewards, lost troops and spells, looted collectibles, bonus rows and trade-good text. OnEnable
 * also starts the star animations and records the time that Update uses to count looted resources
 * up from zero. The progress bars read the bonusStars and domBonusStars counters, which OnEnable
 * zeroes and later callbacks raise. Leaving through the continue button or the action registered
 * with WinMgr runs ReturnHome, which reports analytics, resets the stars, goes home and hides the
 * window.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// Init must run before the object is first enabled, because OnEnable, Update and the share handler
/// all read the battleMgr stored there.
/// </summary>
public class BattleResultWinController : UnityEngine.MonoBehaviour
{
	public UILabel victoryLabel;
	public UnityEngine.GameObject tradeGoodPanel;
	public UIGrid rareItemsGrid;
	public UnityEngine.GameObject rareItemsSlot;
	public UILabel bonusTradeGoodTitle;
	public UILabel bonusItemsLabel;
	public UILabel newBonusTradeGoodTitle;
	public UILabel newBonusItemsLabel;
	
	public UILabel damageTitle;
	public UILabel trophiesTitle;
	public UILabel lootTitle;
	public UILabel resourcesTitle;
	public UILabel goldLabel;
	public UILabel foodLabel;
	public UILabel oilLabel;
	public UILabel rubyLabel;
	public UILabel fragmentLabel;
	public UILabel trophiesLabel;
	public UILabel trophiesPlusMinusLabel;
	public UILabel damageLabel;
	public UILabel defendersKilledLabel;
	public UnityEngine.Transform homeButton;
	public UILabel homeButtonLabel;
	public UnityEngine.GameObject retrainButton;
	public UnityEngine.GameObject shareButton;
	public UILabel shareButtonLabel;
	
	public UIGrid troopsLostGrid;
	public UnityEngine.GameObject troopsLostSlot;

	public UIGrid starsGrid;
	public ResultVictoryStarsController resultVictoryStars;

	public UnityEngine.GameObject bonusWin;
	public UnityEngine.GameObject newBonusWin;
	public UILabel bonusHeader;
	public UILabel newBonusHeader;
	public UILabel[] bonusTitle;
	public UILabel[] bonusReward;
	public UILabel[] newBonusTitle;
	public UILabel[] newBonusReward;
	public UnityEngine.GameObject leagueRewardWin;
	public UILabel leagueRewardTitle;
	public UILabel[] leagueRewards;
	

	public UILabel armyUsedLabel;
	public UnityEngine.GameObject armyPanel;
	public UnityEngine.GameObject victoryStarContainer;
	public UILabel victoryStarTitle;
	public UILabel victoryStarProgress;
	public UnityEngine.GameObject newStarsProgressBar;
	public UnityEngine.GameObject oldStarsProgressBar;
	public UIProgressBar domBonusProgressBar;
	public UnityEngine.GameObject fullBarGlow;
	public UnityEngine.GameObject domBonusSprite;
	public UISprite newStarsSprite;
	public UnityEngine.GameObject progressBarCompleteAnim;
	private TweenColor newStarColorAnim;
	
	public UnityEngine.Animation victoryStarAnim;
	public UnityEngine.Animation DomBonusAnim;

	/// <summary>
	/// Victory-star bonus earned in this showing. OnEnable resets it to zero and
	/// UpdateVictoryStarBonus raises it. It is added to the player's stored progress for both the
	/// bar and the completion animation check in Update.
	/// </summary>
	private int bonusStars 		= 0;
	/// <summary>
	/// Domination stars counted so far in this showing. OnEnable resets it, the delayed callback in
	/// UpdateDomBonusStar raises it, and UpdateDomBonusProgressBar divides it by MAX_VICTORY_STARS
	/// to fill the bar.
	/// </summary>
	private int domBonusStars 	= 0;
	
	/// <summary>
	/// Seconds over which Update counts the looted food, gold and oil up from zero to their full
	/// amounts.
	/// </summary>
	private const int REWARDS_ANIM_TIME_SECS = 2;
	/// <summary>
	/// Unwarped time recorded near the end of OnEnable; Update measures the elapsed time of the
	/// count-up from it.
	/// </summary>
	private double m_onEnableTimestamp = 0;

	private BattleMgr battleMgr;

	/// <summary>
	/// Read from domination reward labels 0 and 3 during Init. OnEnable writes the large offset
	/// back onto row 0 in multiplayer attacks and the small one onto row 0 otherwise.
	/// </summary>
	private UnityEngine.Vector2 originalOffset_large;
	private UnityEngine.Vector2 originalOffset_small;

	/// <summary>
	/// Sets the fixed captions and caches the TweenColor that UpdateBonusStarProgressBar restarts.
	/// It then hooks up the buttons. The share handler reads battleMgr at click time, so it uses
	/// whichever BattleMgr the most recent Init call stored.
	/// </summary>
	public void Init(BattleMgr stats)
	{
	    homeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_continue");
		armyUsedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_army_dead");
		bonusHeader.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_bonuses");
		newBonusHeader.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_bonuses");
		damageTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_damage");
		trophiesTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_trophies");
		resourcesTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_resources");
		lootTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_summary");
		leagueRewardTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_league_reward_title");
		victoryStarTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_star_bonus");
		shareButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_share_replay_button");
		this.newStarColorAnim = this.newStarsSprite.gameObject.GetComponent<TweenColor>();

		UIEventListener.Get(homeButton.gameObject).onClick = OnClickContinue;
		UIEventListener.Get(shareButton.gameObject).onClick = delegate(UnityEngine.GameObject go) {
			// Outside an alliance a click only posts a message. Inside one, the click shares the
			// stored attack-history replay, or does nothing when that data is null.
			if( !Main.GetInstance().pm.IsInAlliance() )
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("share_replay_no_alliance"));
			}
			else
			{
			    if( battleMgr.Replay_Attack_History_Data != null )
			    {
			        Main.GetInstance().TryShareReplay(battleMgr.Replay_Attack_History_Data);
			    }
			}
		};
		// The retrain button stays hidden here; retraining is offered instead from OnClickContinue
		// once the game is back home.
		retrainButton.SetActive(false);
		
		//attach to parent
		Util.Parent(this.troopsLostSlot, this.gameObject);
		// The template stays inactive. OnEnable passes it to the Util troop and spell display
		// calls as the slot used to fill the troops grid.
		this.troopsLostSlot.SetActive(false);
		//attach to parent
		Util.Parent(this.rareItemsSlot, this.gameObject);
		// This is kept inactive as the template that CreateTradeGoodSlot clones; each clone is
		// activated on its own.
		this.rareItemsSlot.SetActive(false);
		
		this.battleMgr = stats;
		// Offsets are read only for the domination layout, since only that layout writes them
		// back. Index 3 needs at least four newBonusReward labels; with fewer, GetBonusReward
		// falls back to the last label.
		if (GlobalVars.EnableDominationBonus)
		{
			originalOffset_large = GetBonusReward(0).GetComponent<UIAnchor>().pixelOffset;
			originalOffset_small = GetBonusReward(3).GetComponent<UIAnchor>().pixelOffset;
		}
		
		// The share button is enabled only when the global share switch is on, the player is in an
		// alliance, and, for world-war battles, the world-war share switch is also on. For
		// example, a world-war battle with shareWorldWarReplaysEnabled off disables the button
		// even for an alliance member.
		bool shareEnabled = (!battleMgr.IsWorldWar() || GlobalVars.shareWorldWarReplaysEnabled) && GlobalVars.shareReplaysEnabled && Main.GetInstance().pm.IsInAlliance();
		Util.EnableOtherButton(shareButton.GetComponent<UIButton>(), shareEnabled);
	}

	/// <summary>
	/// Removes the window's registration before leaving. If the player is eligible to retrain and
	/// some spent troop can be retrained, PendingRetrainWin is set and the retrain window opens
	/// only after GoHomeFromBattle completes. Otherwise the game simply returns home.
	/// </summary>
	void OnClickContinue(UnityEngine.GameObject go)
	{
		DBG.AddEventHistory("battle_results_win_on_click_continue");
		WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);

		PlayerModel pm = Main.GetInstance().pm;
		Dictionary<TagEnum, int> killedTroops = Main.GetInstance().battleMgr.GetSpentTroops();
		if (pm.EligibleForRetrain() && Util.HasRetrainable(Main.GetInstance().troopMgr.GetCurrentTroops(), killedTroops, pm.cm))
		{
			GlobalVars.PendingRetrainWin = true;
			this.ReturnHome(() =>
			{
				WinMgr.GetInstance().ShowRetrainArmyWin(true);
			});
		}
		else
		{
			this.ReturnHome();
		}
	}

	/// <summary>
	/// This is the exit path for both the continue button and the action registered with WinMgr in
	/// OnEnable. A non-null attacked-status model marks the battle as PvP, both for load-time
	/// tracking and for picking the PvP funnel event keyed by the defender id; otherwise the PvE
	/// event is sent. Any victory count above zero is reported as a victory.
	/// </summary>
	private void ReturnHome(System.Action onComplete = null)
	{
		bool victory = battleMgr.GetVictoryCount() > 0;
		bool isPlayerBeingAttacked = (battleMgr.GetPlayerBeingAttackedStatusModel() != null);
		Main.GetInstance().StartTrackingLoadTime("return_home", isPlayerBeingAttacked);
		if (isPlayerBeingAttacked)
		{
			Analytics.Platform.BattleFunnelPvpEvent(victory ? "return_home_victory" : "return_home_defeat", battleMgr.GetDefenderModel().id.id, battleMgr.IsWorldWar());
		}
		else
		{
			Analytics.Platform.BattleFunnelPveEvent(victory ? "return_home_victory" : "return_home_defeat", string.Empty);
		}
		resultVictoryStars.ResetStars();
        // The callback is passed only when there is one, so the plain continue path calls the
        // parameterless GoHomeFromBattle.
        if (onComplete == null)
        {
            Main.GetInstance().GoHomeFromBattle();
        }
        else
        {
            Main.GetInstance().GoHomeFromBattle(onComplete);
        }
        // Deactivating runs OnDisable, which removes the window registration and rewinds the
        // domination animation.
        this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Rebuilds every part of the window from battleMgr each time it is shown. The same object is
	/// reused across battles, so its labels, grids and anchors still hold the previous battle's
	/// state until they are overwritten here.
	/// </summary>
	void OnEnable()
	{
	    if (GlobalVars.isDoingCombatTest)
	    {
	        Main.GetInstance().GetServer().ResetBatches();
	    }
		// Registers ReturnHome as this window's action with the window manager. OnClickContinue
		// and OnDisable remove this registration again.
		WinMgr.GetInstance().AddOpenedWindowWithAction(this.gameObject,()=>{ReturnHome();});
		this.gameObject.SetActive(true);
		// Resetting and then showing makes the star row start empty. The row animation waits one
		// frame, and only when it finishes are the victory-star bonus and the delayed domination
		// star applied.
		resultVictoryStars.ResetStars();

		resultVictoryStars.Show();
		starsGrid.Reposition();
		
		// The counters start at zero each showing; only the star-animation callback raises them.
		this.bonusStars 		= 0;
		domBonusStars 	= 0;
		int victoryStars	= battleMgr.GetVictoryCount();
		
		Util.WaitForNextFrame(() => {
			resultVictoryStars.Animate(()=>
			{
				UpdateVictoryStarBonus();
				UpdateDomBonusStar(victoryStars);
			});
		});
		// The victory-star and domination clips start right away, separately from the star-row
		// animation that waits a frame.
		AnimateBonusStars();


		PlayerModel pm = Main.GetInstance().pm;
		Dictionary<TagEnum, int> killedTroops = Main.GetInstance().battleMgr.GetSpentTroops();

		if (battleMgr.IsWorldWar())
		{
			homeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_battlewin_war_map");
		}
		else
		{
			homeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_continue");
		}
		bool isWorldWar = Main.GetInstance().battleMgr.IsWorldWar();
		
		// Star counts share messages in pairs: 1 and 2 use the first victory text, 3 and 4 use the
		// third, and 5 has its own. A count outside 0 to 5 leaves the previous battle's text in
		// place.
		if (victoryStars == 0)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_defeat_1");
		}
		else if (victoryStars == 1)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_1");
		}
		else if (victoryStars == 2)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_1");
		}
		else if (victoryStars == 3)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_3");
		}
		else if (victoryStars == 4)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_3");
		}
		else if (victoryStars == 5)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_5");
		}
		
		// Trophies and league rewards apply only to multiplayer attacks. Every other play state
		// hides them and sends only the PvE funnel event.
		if (Main.GetInstance().GetCurrentPlayState() == Main.GamePlayState.Attack_Multi_Player)
		{
			string trophyLabelText = string.Empty;
						if (victoryStars > 0)
			{
				trophyLabelText += NumericFormatter.ToDelimitedString(battleMgr.GetRatingPointsWin()) + "[trophylarge]";
				trophiesPlusMinusLabel.text = "+";
				this.trophiesLabel.color = new UnityEngine.Color32(93, 247, 93, 255);
				this.trophiesPlusMinusLabel.color = new UnityEngine.Color32(93, 247, 93, 255);
				Analytics.Platform.BattleFunnelPvpEvent("victory_screen", battleMgr.GetDefenderModel().id.id, battleMgr.IsWorldWar());
			}
			else
			{
				// A defeat never shows a drop below PLAYER_STARTING_TROPHIES. For example, with a
				// starting rating of 420, a loss of 30 and a floor of 400, the result 390 is under
				// the floor, so the loss shown becomes 420 - 400 = 20.
				int trophyPointsLost = battleMgr.GetRatingPointsLose();
				int trophiesAfterDefeat = battleMgr.GetStartingRating() - trophyPointsLost;
				if (trophiesAfterDefeat < GlobalVars.PLAYER_STARTING_TROPHIES)
				{
					trophyPointsLost = battleMgr.GetStartingRating() - GlobalVars.PLAYER_STARTING_TROPHIES;
				}
				trophyLabelText += NumericFormatter.ToDelimitedString(trophyPointsLost) + "[trophylarge]";
				trophiesPlusMinusLabel.text = "-";
				this.trophiesLabel.color = new UnityEngine.Color32(246, 89, 64, 255);
				this.trophiesPlusMinusLabel.color = new UnityEngine.Color32(246, 89, 64, 255);
				Analytics.Platform.BattleFunnelPvpEvent("defeat_screen", battleMgr.GetDefenderModel().id.id, battleMgr.IsWorldWar());
			}

			// World-war battles still build the trophy text but hide all three trophy labels.
			if( !isWorldWar )
			{
				this.trophiesPlusMinusLabel.gameObject.SetActive(true);
				this.trophiesTitle.gameObject.SetActive(true);
				this.trophiesLabel.gameObject.SetActive(true);
				this.trophiesLabel.text = trophyLabelText;
			}
			else
			{
				this.trophiesPlusMinusLabel.gameObject.SetActive(false);
				this.trophiesTitle.gameObject.SetActive(false);
				this.trophiesLabel.gameObject.SetActive(false);
			}

			// League rewards need a win, a league id of zero or more, and a battle that is not
			// world war.
			if (victoryStars > 0 && Main.GetInstance().pm.GetLeague().id > -1 && !isWorldWar)
			{
				leagueRewardWin.SetActive(true);
				LeagueObj league = Main.GetInstance().pm.GetLeague();
				leagueRewardTitle.text = UIMarkup.GetLeagueTextIcon(league.id, league.division, league.season) +
					Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_league_reward_title");
				// All reward labels are hidden first. Each reward then fills the next label in
				// dictionary order, so there must be no more rewards than there are leagueRewards
				// labels.
				for (int i = 0; i < this.leagueRewards.GetLength(0); i++)
				{
					this.leagueRewards[i].gameObject.SetActive(false);
				}
				int labelIndex = 0;
				foreach (KeyValuePair<TagEnum, int> reward in Main.GetInstance().pm.cm.battleConsumptionHistory.GetLeagueBattleRewards())
				{					
					this.leagueRewards[labelIndex].gameObject.SetActive(true);
					this.leagueRewards[labelIndex].text = "+" + NumericFormatter.ToDelimitedString(reward.Value) +
						UIMarkup.GetResourceTextIcon(reward.Key);
					labelIndex++;
				}
			}
			else
			{
				leagueRewardWin.SetActive(false);
			}
		}
		else
		{
			if (victoryStars > 0)
			{
				Analytics.Platform.BattleFunnelPveEvent("victory_screen", string.Empty);
			}
			else
			{
				Analytics.Platform.BattleFunnelPveEvent("defeat_screen", string.Empty);
			}
			this.trophiesPlusMinusLabel.gameObject.SetActive(false);
			this.trophiesLabel.gameObject.SetActive(false);
			this.trophiesTitle.gameObject.SetActive(false);
			leagueRewardWin.SetActive(false);
		}
		
		
		// Running count of troops and spells shown. Both Util calls add to it through ref, and a
		// total below one hides the whole army panel.
		int attackersSpentNumTroopsKilled = 0;
		// Slots left over from the previous showing are destroyed before new ones are added to the
		// grid.
		Util.DestroyChildren(((UnityEngine.Component)this.troopsLostGrid).gameObject, true, 0);

		UnityEngine.GameObject troopsLostGridObj = this.troopsLostGrid.gameObject;
		UnityEngine.GameObject troopsLostSlotObj = this.troopsLostSlot;

		// With a defensive bonus the grid lists the troops from GetDeadTroops(true) and the dead
		// donated troops. Otherwise it lists the spent troops and spent donated troops. Spent
		// mercenaries are listed in both cases.
		if (battleMgr.GetDefensiveBonus())
		{
			Util.DisplayTroopsOnResultWin(Main.GetInstance().battleMgr.GetDeadTroops(true), 
				Main.GetInstance().battleMgr.GetSpentMercenaries(), 
				Main.GetInstance().battleMgr.GetDeadDonatedTroops(),
				troopsLostGridObj, troopsLostSlotObj,
				pm,
				ref attackersSpentNumTroopsKilled);
		}
		else
		{
			Util.DisplayTroopsOnResultWin(killedTroops,
				Main.GetInstance().battleMgr.GetSpentMercenaries(), 
				Main.GetInstance().battleMgr.GetSpentDonatedTroops(),
				troopsLostGridObj, troopsLostSlotObj,
				pm,
				ref attackersSpentNumTroopsKilled);
		}

		int defendingSpentNumTroopsKilled = 0;
		// Spells go into the same grid and add to the same count, so a battle with spells but no
		// lost troops still keeps the army panel visible.
		Util.DisplaySpellsOnResultWin(Main.GetInstance().battleMgr.GetSpellsUsed(), 
			troopsLostGridObj, troopsLostSlotObj,
			pm,
			ref defendingSpentNumTroopsKilled);
		attackersSpentNumTroopsKilled += defendingSpentNumTroopsKilled;

		// An immediate reposition and a deferred one are both requested, so the grid lays out the
		// slots just added.
		this.troopsLostGrid.Reposition();
		this.troopsLostGrid.repositionNow = true;
		if (attackersSpentNumTroopsKilled < 1)
			armyPanel.SetActive(false);
		else
			armyPanel.SetActive(true);

		// With the storehouse on, the rare-items grid is cleared and gets one slot per looted
		// collectible type; otherwise the whole trade-good panel is hidden.
		if (GlobalVars.STOREHOUSE_ENABLED)
		{
			tradeGoodPanel.SetActive(true);
			Util.DestroyChildren(this.rareItemsGrid.gameObject, true, 0);
			Dictionary<TagEnum, int> collectilbes = battleMgr.GetLootedCollectibles();
			foreach (TagEnum collectible in collectilbes.Keys)
			{
				CreateTradeGoodSlot(collectible, collectilbes[collectible], this.rareItemsGrid.gameObject);
			}
			this.rareItemsGrid.repositionNow = true;
		}
		else
		{
			tradeGoodPanel.SetActive(false);
		}
		
		this.damageLabel.text = battleMgr.GetDamagePercent().ToString() + "%";
		this.defendersKilledLabel.text = "[redskull]" + NumericFormatter.ToDelimitedString(battleMgr.GetDefendersKilled()) + " kills";
		// Starts the resource count-up. The labels are blanked so nothing from an earlier battle
		// shows before Update or the fragment code below writes them.
		m_onEnableTimestamp = Main.getUnwarpedTime();
		this.goldLabel.text = "";
		this.foodLabel.text = "";
		this.oilLabel.text = "";
		this.rubyLabel.text = "";
		this.fragmentLabel.text = "";

		// Only one of the two bonus panels is shown: the one whose labels GetBonusTitle and
		// GetBonusReward return.
		this.newBonusWin.SetActive(GlobalVars.EnableDominationBonus);
		this.bonusWin.SetActive(!GlobalVars.EnableDominationBonus);


		// While rows are filled, bonusCount is the next free bonus row. Afterward it is
		// decremented to the last row used and clamped at zero.
		int bonusCount = 0;
		int bonusTitleLength = (GlobalVars.EnableDominationBonus ? this.newBonusTitle.GetLength(0) : this.bonusTitle.GetLength(0));
		// Every title and reward row is hidden first; only the rows filled below are shown again.
		for (int i = 0; i < bonusTitleLength; i++)
		{
			GetBonusTitle(i).gameObject.SetActive(false);
			GetBonusReward(i).gameObject.SetActive(false);
		}
		
		if (GlobalVars.EnableDominationBonus)
		{
			// Anchors are re-enabled one frame later, after the texts and anchor containers below
			// have been assigned.
			Util.WaitForNextFrame(() => {
				for (int i = 0; i < bonusTitleLength; i++)
				{
					GetBonusTitle(i).GetComponent<UIAnchor>().enabled = true;
					GetBonusReward(i).GetComponent<UIAnchor>().enabled = true;
				}
			});

			// In multiplayer attacks, row 0 carries the domination title with the gold reward. The
			// food reward, and the oil reward when oil is shown, follow in the next rows without
			// titles. Each amount comes from the defender model's age (held in attackerAge), the
			// attacker model and the victory stars.
			if (Main.GetInstance().IsInMultiplayerPlayerAttack()) 
			{
				this.domBonusProgressBar.gameObject.SetActive(true);
				GetBonusTitle(bonusCount).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_bonus_domination_title");
				GetBonusTitle(bonusCount).gameObject.SetActive(true);
				int attackerAge = battleMgr.GetDefenderModel().GetAge();
				UIAnchor anchor_large = GetBonusReward(bonusCount).GetComponent<UIAnchor>();
				anchor_large.enabled = true;
				anchor_large.pixelOffset = originalOffset_large; //put back to original values since it may be different from previous battle
				GetBonusReward(bonusCount).text = "+" + NumericFormatter.ToDelimitedString(GlobalVars.victoryGoldBonus(attackerAge, battleMgr.GetAttackerModel(), victoryStars)) + UIMarkup.goldIcon;
				GetBonusReward(bonusCount).gameObject.SetActive(true);
				bonusCount++;
				
				GetBonusReward(bonusCount).text = "+" + NumericFormatter.ToDelimitedString(GlobalVars.victoryFoodBonus(attackerAge, battleMgr.GetAttackerModel(), victoryStars)) + UIMarkup.foodIcon;
				GetBonusReward(bonusCount).gameObject.SetActive(true);
				bonusCount++;

				if (Util.ShouldShowOil()) 
				{
					// The oil reward is anchored to the food reward directly above it.
					GetBonusReward(bonusCount).GetComponent<UIAnchor>().container = GetBonusReward(bonusCount - 1).gameObject;
					GetBonusReward(bonusCount).text = "+" + NumericFormatter.ToDelimitedString(GlobalVars.victoryOilBonus(attackerAge, battleMgr.GetAttackerModel(), victoryStars)) + UIMarkup.oilIcon;
					GetBonusReward(bonusCount).gameObject.SetActive(true);
					bonusCount++;
				}
				else
				{
					// Without oil, the next title and reward are chained under the food reward, so
					// a defensive row that follows sits directly beneath it.
					GetBonusTitle(bonusCount).GetComponent<UIAnchor>().container = GetBonusReward(bonusCount - 1).gameObject;
					GetBonusReward(bonusCount).GetComponent<UIAnchor>().container = GetBonusTitle(bonusCount).gameObject;
				}
			}
			else
			{
				// In other play states the domination bar is hidden, and row 0 gets its anchor and
				// small offset restored before any defensive row is placed there.
				this.domBonusProgressBar.gameObject.SetActive(false);
				UIAnchor anchor_small = GetBonusReward(bonusCount).GetComponent<UIAnchor>();
				anchor_small.enabled = true;
				anchor_small.pixelOffset = originalOffset_small; //put back to original values since it may be different from previous battle
			}
			
			// The defensive bonus takes the next free row, with a localized title and a
			// surviving-troops reward text.
			if (battleMgr.GetDefensiveBonus())
			{				
				GetBonusTitle(bonusCount).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_defensive");
				GetBonusReward(bonusCount).text = "+" + Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_surviving");
				GetBonusTitle(bonusCount).gameObject.SetActive(true);
				GetBonusReward(bonusCount).gameObject.SetActive(true);
				bonusCount++;
			}
			
			// If nothing was filled, row 0 shows the none message. bonusCount stays 0, the
			// decrement below makes it -1, and the later clamp brings it back to 0.
			if (bonusCount == 0)
			{
				GetBonusTitle(0).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_none");
				GetBonusReward(0).text = "";
				GetBonusTitle(0).gameObject.SetActive(true);
				GetBonusReward(0).gameObject.SetActive(true);
			}
			// Example: a multiplayer attack with oil and a defensive bonus fills rows 0 to 3, so
			// bonusCount goes from 4 to 3, the last row used.
			bonusCount--;
		}
		else if (HasBonuses())
		{
			// Classic layout: each granted bonus takes the next row with its own title. Victory
			// stars are passed as 0, and only the gold amount also receives the attacker model.
			int attackerAge = battleMgr.GetDefenderModel().GetAge();
			if (battleMgr.GetFoodBonus())
			{
				GetBonusTitle(bonusCount).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_food");
				GetBonusReward(bonusCount).text = "+" + NumericFormatter.ToDelimitedString(GlobalVars.victoryFoodBonus(attackerAge, null, 0)) + UIMarkup.foodIcon;
				GetBonusTitle(bonusCount).gameObject.SetActive(true);
				GetBonusReward(bonusCount).gameObject.SetActive(true);
				bonusCount++;
			}
			
			if (battleMgr.GetGoldBonus())
			{
				GetBonusTitle(bonusCount).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_gold");
				GetBonusReward(bonusCount).text = "+" + NumericFormatter.ToDelimitedString(GlobalVars.victoryGoldBonus(attackerAge, battleMgr.GetAttackerModel(), 0)) + UIMarkup.goldIcon;
				GetBonusTitle(bonusCount).gameObject.SetActive(true);
				GetBonusReward(bonusCount).gameObject.SetActive(true);
				bonusCount++;
			}
			
			if (Util.ShouldShowOil() && battleMgr.GetOilBonus())
			{
				GetBonusTitle(bonusCount).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_oil");
				GetBonusReward(bonusCount).text = "+" + NumericFormatter.ToDelimitedString(GlobalVars.victoryOilBonus(attackerAge, null, 0)) + UIMarkup.oilIcon;
				GetBonusTitle(bonusCount).gameObject.SetActive(true);
				GetBonusReward(bonusCount).gameObject.SetActive(true);
				bonusCount++;
			}
			
			if (battleMgr.GetDefensiveBonus())
			{				
				GetBonusTitle(bonusCount).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_defensive");
				GetBonusReward(bonusCount).text = "+" + Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_surviving");
				GetBonusTitle(bonusCount).gameObject.SetActive(true);
				GetBonusReward(bonusCount).gameObject.SetActive(true);
				bonusCount++;
			}
			
			if (bonusCount == 0)
			{
				GetBonusTitle(bonusCount).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_none");
				GetBonusTitle(bonusCount).gameObject.SetActive(true);
				GetBonusReward(bonusCount).gameObject.SetActive(false);
				bonusCount++;
			}
			
			bonusCount--;
		}
		else //zero bonuses, your total is zero
		{
			// Only row 0 shows, with an empty reward. bonusCount stays 0, so the trade-goods title
			// is anchored under that row.
			GetBonusTitle(0).text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_none");
			GetBonusReward(0).text = "";
			GetBonusTitle(0).gameObject.SetActive(true);
			GetBonusReward(0).gameObject.SetActive(true);
			GetBonusTitle(1).gameObject.SetActive(false);
			GetBonusReward(1).gameObject.SetActive(false);
			GetBonusTitle(2).gameObject.SetActive(false);
			GetBonusReward(2).gameObject.SetActive(false);
		}
		
		// Clamping keeps the anchor lookup below within range when the domination path ends at -1.
		if (bonusCount < 0)
			bonusCount = 0;
		
		//Attach Tradegoods Header underneath last shown benefit ... couldn't Grid it because it would take all the bonus bottom space when the Trade Goods header is hidden
		GetBonusTradeGoodTitle().GetComponent<UIAnchor>().container = GetBonusReward(bonusCount).gameObject;
		
		
		// Collects bonus trade goods keyed by type, summing the amounts when a type arrives twice.
		// A NONE key marks an absent collectible and is skipped.
		Dictionary<TagEnum, int> tradegoodsBenefits = new Dictionary<TagEnum, int>();
		KeyValuePair<TagEnum, int> LootedCollectible = battleMgr.GetBonusCollectible();
		if (LootedCollectible.Key != TagEnum.NONE)
		{
			if (!tradegoodsBenefits.ContainsKey(LootedCollectible.Key))
			{
				tradegoodsBenefits.Add(LootedCollectible.Key, LootedCollectible.Value);
			}
			else
			{
				tradegoodsBenefits[LootedCollectible.Key] += LootedCollectible.Value;
			}
		}
		
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		sb.Clear();
		KeyValuePair<TagEnum, int> kv = battleMgr.GetNationCollectibles();
		KeyValuePair<TagEnum, int> Coal = battleMgr.GetBonusCoalitionCollectible();
		// Nation collectibles count only when their amount is positive. The coalition collectible
		// is added alongside them only when the attacker has a nonzero TECH_LEADER_MOCTEZUMA stat.
		if (kv.Value > 0)
		{
			tradegoodsBenefits.Add(kv.Key, kv.Value);
			// Moctezuma has a global effect on all attacks during a week
			int MoctUnits = battleMgr.GetAttackerModel().GetTotalStat(TagEnum.TECH_LEADER_MOCTEZUMA);
			if (Coal.Key != TagEnum.NONE && MoctUnits > 0)
			{
				if (!tradegoodsBenefits.ContainsKey(Coal.Key))
				{
					tradegoodsBenefits.Add(Coal.Key, Coal.Value);
				}
				else
				{
					tradegoodsBenefits[Coal.Key] += Coal.Value;
				}
			}
		}
		
		// Builds the bonus-items text as an icon, the amount and a trailing space for each trade
		// good.
		foreach (TagEnum tradegood in tradegoodsBenefits.Keys)
		{
			if (tradegood != TagEnum.NONE)
				sb.Append(UIMarkup.GetResourceTextIcon(tradegood)).Append(tradegoodsBenefits[tradegood]).Append(" ");
		}
		
		// The trade-goods title is shown only when at least one entry was collected.
		if (tradegoodsBenefits.Count > 0)
		{
			GetBonusTradeGoodTitle().gameObject.SetActive(true);
			GetBonusTradeGoodTitle().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_bonus_trade_goods");
		}
		else
		{
			GetBonusTradeGoodTitle().gameObject.SetActive(false);
		}
		
		// Mysterious fragments take the first resource label the other loot leaves free. Outside
		// world war with no oil looted, they use the oil label. In world war with no oil, where
		// Update puts rubies in the oil label, or outside world war with oil, they use the ruby
		// label. Only world war with oil uses fragmentLabel.
		if (Util.HasActiveMuseum())
		{
			int mysteriousFragments = battleMgr.GetMysteriousFragments();
			if (mysteriousFragments > 0)
			{
				if( !battleMgr.IsWorldWar() && Main.GetInstance().pm.GetResourceLooted(TagEnum.OIL) <= 0 )
				{
					oilLabel.text = UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT_LARGE) + NumericFormatter.ToDelimitedString(mysteriousFragments);
				}
				else if( battleMgr.IsWorldWar() && Main.GetInstance().pm.GetResourceLooted(TagEnum.OIL) <= 0 ||
				         !battleMgr.IsWorldWar() && Main.GetInstance().pm.GetResourceLooted(TagEnum.OIL) > 0)
				{
					rubyLabel.text = UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT_LARGE) + NumericFormatter.ToDelimitedString(mysteriousFragments);
				}
				else
				{
					this.fragmentLabel.text = UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT_LARGE) + NumericFormatter.ToDelimitedString(mysteriousFragments);
				}
			}

		}
		// The text is written even when it is empty, which clears the previous battle's items.
		GetBonusItemLabel().text = sb.ToString();


		// The count-up sound plays only when some food, gold or oil was looted.
		if (Main.GetInstance().pm.GetResourceLooted(TagEnum.FOOD) > 0 ||
		    Main.GetInstance().pm.GetResourceLooted(TagEnum.GOLD) > 0 ||
		    Main.GetInstance().pm.GetResourceLooted(TagEnum.OIL) > 0)
		{
			AudioMgr.Play(TagEnum.slot_machine_numbers);
		}

		// Single-player attacks push the campaign state to the server; the completion callback
		// does nothing.
		if (Main.GetInstance().IsInSinglePlayerAttack())
		{
			Main.GetInstance().GetServer().UpdatePlayerCampaignBlob(Main.GetInstance().pm.id, () => { });
		}

		// These calls run before the star-animation callback, so at first they show only the
		// stored progress. UpdateVictoryStarBonus and UpdateDomBonusStar redraw later with this
		// battle's stars.
		UpdateBonusStarProgressBar();
		UpdateDomBonusProgressBar();
	}
	
	void OnDisable()
	{
		// Removes the window's registration however the window was closed.
		WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);

		//Clips must be sampled as they are neccessary to create the needed bone controllers
		//If we sample 0 they are essentially killed off ... takes away some of our control but this
		//animation does need to be reset each time
		UnityEngine.AnimationClip clip = DomBonusAnim.GetClip("DOM_5StarAnim");
		clip.SampleAnimation(DomBonusAnim.gameObject, 0);
		// Stopping after sampling time 0 leaves the domination animation on its first frame for
		// the next showing.
		DomBonusAnim.Stop();

	}
	
	/// <summary>
	/// Each frame during the count-up, redraws the resource labels from the looted totals scaled by
	/// elapsed progress. It also switches the star-bonus completion animation on or off whenever
	/// the bonus is off cooldown.
	/// </summary>
	void Update()
	{
		//during our victory animation we will tick the "looted resources," as in the +tranimfood thing
		double elapsedSeconds = Main.getUnwarpedTime() - m_onEnableTimestamp;

		double animStartDelayMilliseconds = 500;

		if (elapsedSeconds < REWARDS_ANIM_TIME_SECS + animStartDelayMilliseconds)
		{
			// The fraction rises linearly and is capped at 1. With 2 seconds and 1,000 gold
			// looted, 0.5 seconds in shows 250 gold, and any time past 2 seconds shows 1,000.
			float percent = UnityEngine.Mathf.Min(1.0f, (float)elapsedSeconds / (float)REWARDS_ANIM_TIME_SECS);
			string foodString = UIMarkup.GetResourceTextIcon(TagEnum.FOODLARGE);
			string goldString = UIMarkup.GetResourceTextIcon(TagEnum.GOLDLARGE);
			Dictionary<TagEnum, int> adjustTempBattleConsumption = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
			adjustTempBattleConsumption[TagEnum.FOODLARGE] = Main.GetInstance().pm.GetResourceLooted(TagEnum.FOOD);
			foodString += NumericFormatter.ToDelimitedString((int)(Main.GetInstance().pm.GetResourceLooted(TagEnum.FOOD) * percent));
			adjustTempBattleConsumption[TagEnum.GOLDLARGE] = Main.GetInstance().pm.GetResourceLooted(TagEnum.GOLD);
			goldString += NumericFormatter.ToDelimitedString((int)(Main.GetInstance().pm.GetResourceLooted(TagEnum.GOLD) * percent));

			this.goldLabel.text = goldString;
			this.foodLabel.text = foodString;
			// Oil is redrawn only when it is shown and some was looted. Otherwise the oil label
			// keeps what OnEnable wrote, either empty or the fragments.
			if (Util.ShouldShowOil() && Main.GetInstance().pm.GetResourceLooted(TagEnum.OIL) > 0)
			{
				string oilString = UIMarkup.GetResourceTextIcon(TagEnum.OILLARGE);
				adjustTempBattleConsumption[TagEnum.OILLARGE] = Main.GetInstance().pm.GetResourceLooted(TagEnum.OIL);
				oilString += NumericFormatter.ToDelimitedString((int)(Main.GetInstance().pm.GetResourceLooted(TagEnum.OIL) * percent));
				this.oilLabel.text = oilString;
			}

			// In world-war wins with alliance currency on, rubies come from the defender dot's
			// available rubies. That amount is scaled by factors picked from the
			// attacker-minus-defender age gap, clamped to the configured range. For example, a gap
			// of 5 with a maximum of 2 uses the factors for 2.
			if (GlobalVars.EnableAllianceCurrency && Main.GetInstance().battleMgr.IsWorldWar() && Main.GetInstance().battleMgr.GetVictoryCount() > 0)
			{
				int availableRubies = Main.GetInstance().worldWarMgr.GetDot(this.battleMgr.GetDefenderModel().id.id).rubiesAvailable;

				int delta = battleMgr.GetAttackerModel().GetAge() - battleMgr.GetDefenderModel().GetAge();
				delta = UnityEngine.Mathf.Clamp(delta, GlobalVars.rubiesMinAgeDelta, GlobalVars.rubiesMaxAgeDelta);
				int rubiesLooted = WorldWarMgr.GetFullWarLootValue(availableRubies,
					GlobalVars.rubiesDeltaMultiplier(delta), GlobalVars.rubiesDeltaDivisor(delta));

				// Rubies take the oil label when no oil was looted and the ruby label otherwise,
				// matching the fragment placement in OnEnable.
				if (Main.GetInstance().pm.GetResourceLooted(TagEnum.OIL) <= 0)
				{
					this.oilLabel.text = UIMarkup.GetResourceTextIcon(TagEnum.RUBIESLARGE) + NumericFormatter.ToDelimitedString(rubiesLooted);
				}
				else
				{
					this.rubyLabel.text = UIMarkup.GetResourceTextIcon(TagEnum.RUBIESLARGE) + NumericFormatter.ToDelimitedString(rubiesLooted);
				}
			}
		}

		// Each frame, compares the stored progress plus this battle's bonus stars, capped at the
		// maximum, against the maximum. The completion animation therefore turns on once
		// UpdateVictoryStarBonus brings the total up to the maximum.
		if (!Main.GetInstance().pm.IsStarBonusOnCooldown())
		{
			int adjustedStarBonusProcess = System.Math.Min(Main.GetInstance().pm.GetStarBonusProgress() + bonusStars, Main.GetInstance().pm.GetStarBonusMax());
			if (adjustedStarBonusProcess == Main.GetInstance().pm.GetStarBonusMax())
			{
				progressBarCompleteAnim.SetActive(true);
			}
			else
			{
				progressBarCompleteAnim.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Clones the rare-item template into the grid and fills it; NONE creates no slot. The player's
	/// total of this collectible is compared with the COLLECTIBLES maximum. Below it the slot looks
	/// plain; at or above it the count and plus sign turn red and the capacity error shows the
	/// at-max message. The amount is shown in both cases.
	/// </summary>
	private void CreateTradeGoodSlot(TagEnum collectible, int amount, UnityEngine.GameObject grid)
	{
		if (collectible != TagEnum.NONE)
		{
			UnityEngine.GameObject t = NGUITools.AddChild(grid, this.rareItemsSlot);
			t.SetActive(true);
			NGUITools.SetActive(t, true);
			
			// The template must contain children with these exact names, because each Find result
			// is dereferenced right away.
			UnityEngine.GameObject countLabel = t.transform.Find("ItemCountLabel").gameObject;
			UnityEngine.GameObject plusLabel = t.transform.Find("ItemPlusLabel").gameObject;
			UnityEngine.GameObject sprite = t.transform.Find("ItemSprite").gameObject;
			UnityEngine.GameObject capacityError = t.transform.Find("capacityError").gameObject;
			UnityEngine.GameObject capacityErrorBacking = t.transform.Find("capacityErrorBacking").gameObject;
			
			int maxCapacityForCollectible = Main.GetInstance().pm.GetTotalMaxStat(TagEnum.COLLECTIBLES);
			int curTotalCollectible = Main.GetInstance().pm.GetTotalStat(collectible);
			
			if (curTotalCollectible < maxCapacityForCollectible)
			{
				countLabel.SetActive(true);
				sprite.SetActive(true);
				capacityError.SetActive(false);
				capacityErrorBacking.SetActive(false);
				countLabel.GetComponent<UILabel>().text = NumericFormatter.ToDelimitedString(amount);
				
				sprite.GetComponent<UISprite>().SetUISpriteNameUsingXmlId(collectible.ToString());
				// The item sprite is sized to half its pixel-perfect size in both branches.
				WinMgr.MakePixelPerfectTimesPercent(sprite.GetComponent<UISprite>(), 0.5f);
				
			}
			else
			{
				countLabel.SetActive(true);
				sprite.SetActive(true);
				capacityError.SetActive(true);
				capacityErrorBacking.SetActive(true);
				countLabel.GetComponent<UILabel>().text = NumericFormatter.ToDelimitedString(amount);
				
				sprite.GetComponent<UISprite>().SetUISpriteNameUsingXmlId(collectible.ToString());
				WinMgr.MakePixelPerfectTimesPercent(sprite.GetComponent<UISprite>(), 0.5f);
				
				countLabel.GetComponent<UILabel>().color = new UnityEngine.Color32(235, 75, 75, 255);
				plusLabel.GetComponent<UILabel>().color = new UnityEngine.Color32(235, 75, 75, 255);
				sprite.GetComponent<UISprite>().color = new UnityEngine.Color32(255, 255, 255, 255);
				
				string atMaxString = Main.GetInstance().miscMessagesMgr.GetWithLoc("collectible_at_max");
				capacityError.GetComponent<UILabel>().text = atMaxString;
			}
		}
	}
	
	
	/// <summary>
	/// Matches the four row conditions of OnEnable's classic layout, so a true result means at
	/// least one row gets filled there.
	/// </summary>
	private bool HasBonuses()
	{
		return battleMgr.GetFoodBonus() || battleMgr.GetGoldBonus() || (Util.ShouldShowOil() && battleMgr.GetOilBonus()) || battleMgr.GetDefensiveBonus();
	}
	
	/// <summary>
	/// Runs once per showing, after the star row finishes animating. When the bonus is off cooldown
	/// and the battle is neither single-player nor world war, it adds one bonus star and redraws
	/// the bar. Otherwise it hides the container.
	/// </summary>
	private void UpdateVictoryStarBonus()
	{
		if( !Main.GetInstance().pm.IsStarBonusOnCooldown() &&
		   !Main.GetInstance().IsInSinglePlayerAttack() &&
		   !battleMgr.IsWorldWar())
		{
			victoryStarContainer.SetActive(true);
			bonusStars++;
			UpdateBonusStarProgressBar();
		}
		else
		{
			victoryStarContainer.SetActive(false);
		}
	}
	
	/// <summary>
	/// The text shows stored progress plus bonus stars, capped at the maximum. newStarsProgressBar
	/// shows that same sum and oldStarsProgressBar the stored progress alone, both capped at 1. For
	/// example, 3 of 5 plus one star gives 4/5, 0.8 and 0.6. The color tween restarts on every
	/// redraw.
	/// </summary>
	private void UpdateBonusStarProgressBar()
	{
		if (Main.GetInstance().pm.IsStarBonusOnCooldown() ||
		    Main.GetInstance().IsInSinglePlayerAttack() ||
		    battleMgr.IsWorldWar())
		{
			victoryStarContainer.SetActive(false);
			return;
		}
		
		int adjustedStarBonusProcess = System.Math.Min(Main.GetInstance().pm.GetStarBonusProgress() + bonusStars, Main.GetInstance().pm.GetStarBonusMax());
		
		victoryStarProgress.text = adjustedStarBonusProcess.ToString() + "/" + Main.GetInstance().pm.GetStarBonusMax().ToString();
		this.newStarsProgressBar.GetComponent<UIProgressBar>().value = UnityEngine.Mathf.Min(1.0f, ((float)(Main.GetInstance().pm.GetStarBonusProgress() + bonusStars) / (float)(Main.GetInstance().pm.GetStarBonusMax())));
		this.oldStarsProgressBar.GetComponent<UIProgressBar>().value = UnityEngine.Mathf.Min(1.0f, ((float)Main.GetInstance().pm.GetStarBonusProgress() / (float)(Main.GetInstance().pm.GetStarBonusMax())));
		
		this.newStarColorAnim.ResetToBeginning();
		this.newStarColorAnim.enabled = true;
	}
	
	/// <summary>
	/// Only with domination on in a multiplayer attack, adds one domination star after a delay of
	/// 0.3 seconds plus 0.3 per victory star (3 stars wait 1.2 seconds). It then redraws the bar
	/// and plays the glow sound.
	/// </summary>
	private void UpdateDomBonusStar(int victoryStars)
	{
		if (GlobalVars.EnableDominationBonus && Main.GetInstance().IsInMultiplayerPlayerAttack())
		{
			Util.WaitSeconds(0.3f + (victoryStars * 0.3f), () => {
				domBonusStars++;
				UpdateDomBonusProgressBar();
				AudioMgr.Play(TagEnum.battle_dombonus_glow);
			});
		}
	}
	
	/// <summary>
	/// The bar is domBonusStars as a fraction of MAX_VICTORY_STARS, capped at 1. For example, one
	/// star with a maximum of 5 reads 0.2.
	/// </summary>
	private void UpdateDomBonusProgressBar()
	{
		domBonusProgressBar.value = UnityEngine.Mathf.Min(1.0f, ((float)domBonusStars / (float)GlobalVars.MAX_VICTORY_STARS));
	}
	
	/// <summary>
	/// Plays the victory-star clip for counts 1 to 5, and the matching domination clip when the
	/// domination bonus applies. Any other count plays nothing; the full-bar glow is hidden in
	/// every case.
	/// </summary>
	private void AnimateBonusStars()
	{
		int victoryStars	= battleMgr.GetVictoryCount();
		bool domBonus 		= GlobalVars.EnableDominationBonus && Main.GetInstance().IsInMultiplayerPlayerAttack();
		
		this.domBonusSprite.SetActive(domBonus && victoryStars > 0);
		
		this.fullBarGlow.SetActive(false);
		
		switch(victoryStars) {
		case 1:
			this.victoryStarAnim.Play("VS_OneStarAnim"); 
			if (domBonus) DomBonusAnim.Play("DOM_1StarAnim");
			break;
		case 2:
			this.victoryStarAnim.Play("VS_TwoStarsAnim"); 
			if (domBonus) DomBonusAnim.Play("DOM_2StarAnim");
			break;
		case 3:
			this.victoryStarAnim.Play("VS_ThreeStarsAnim"); 
			if (domBonus) DomBonusAnim.Play("DOM_3StarAnim");
			break;
		case 4:
			this.victoryStarAnim.Play("VS_FourStarsAnim"); 
			if (domBonus) DomBonusAnim.Play("DOM_4StarAnim"); 
			break;
		case 5:
			this.victoryStarAnim.Play("VS_FiveStarAnim"); 
			if (domBonus) DomBonusAnim.Play("DOM_5StarAnim"); 
			break;
		}
	}
	
	/// <summary>
	/// Returns a label from the set chosen by EnableDominationBonus. An index past the end logs a
	/// severe message and returns the last label, so extra rows reuse the final label instead of
	/// throwing.
	/// </summary>
	private UILabel GetBonusTitle(int index)
	{
		if (GlobalVars.EnableDominationBonus)
		{
			if (index < this.newBonusTitle.Length)
			{
				return this.newBonusTitle[index];
			}
			else
			{
				DBG.Log("BattleResultWin: tried to index newBonusTitle with out of range index: " + index, DBG.LogSeverity.SEVERE);
				return this.newBonusTitle[this.newBonusTitle.Length - 1];
			}
		}
		else
		{
			if (index < this.bonusTitle.Length)
			{
				return this.bonusTitle[index];
			}
			else
			{
				DBG.Log("BattleResultWin: tried to index bonusTitle with out of range index: " + index, DBG.LogSeverity.SEVERE);
				return this.bonusTitle[this.bonusTitle.Length - 1];
			}
		}
	}

	/// <summary>
	/// Same selection and fallback as GetBonusTitle, applied to the reward labels.
	/// </summary>
	private UILabel GetBonusReward(int index)
	{
		if (GlobalVars.EnableDominationBonus)
		{
			if (index < newBonusReward.Length)
			{
				return newBonusReward[index];
			}
			else
			{
				DBG.Log("BattleResultWin: tried to index newBonusReward with out of range index: " + index, DBG.LogSeverity.SEVERE);
				return newBonusReward[newBonusReward.Length - 1];
			}
		}
		else
		{
			if (index < bonusReward.Length)
			{
				return bonusReward[index];
			}
			else
			{
				DBG.Log("BattleResultWin: tried to index bonusReward with out of range index: " + index, DBG.LogSeverity.SEVERE);
				return bonusReward[bonusReward.Length - 1];
			}
		}
	}

	/// <summary>
	/// Picks from the same panel as the bonus rows, so the trade-goods title anchored in OnEnable
	/// stays inside the visible panel.
	/// </summary>
	private UILabel GetBonusTradeGoodTitle()
	{
		return (GlobalVars.EnableDominationBonus ? newBonusTradeGoodTitle : bonusTradeGoodTitle);
	}

	private UILabel GetBonusItemLabel()
	{
		return (GlobalVars.EnableDominationBonus ? newBonusItemsLabel : bonusItemsLabel);
	}
}
