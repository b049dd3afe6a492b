/*
 * Fills one row of the attack history list from an AttackHistoryData record and handles that row's
 * buttons. init must run first: it stores the record, works out which player is the opponent,
 * fills the labels and stars, builds the unit grid through UpdateUnitsUsed and wires the click
 * handlers. ActivateClaim then fills the outcome, loot and claim panel according to the attack or
 * defense flag, and it relies on m_ahd already being set by init. The replay, revenge, claim,
 * share and visit handlers all act on the stored record and opponent. The revenge path passes
 * through confirmation popups before Revenge checks the target's status with the server and starts
 * the attack. Unit sprite names are cached in a static dictionary that every row shares.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Widgets are public fields assigned on the prefab. init reads them without null checks, except
/// for the four optional labels it tests.
/// </summary>
public class AttackHistorySlotController : MonoBehaviour
{
	public UILabel attackerNameLabel;

	public UILabel attackerMemberLabel;

	public UILabel attackerChallengeRankLabel;

	public UILabel battleTimeLabel;

	public UILabel percentLabel;

	public UILabel attackersAllianceLabel;

	public UILabel attackerLevelLabel;

	public UILabel resourcesTakenLabel;

	public UILabel resourcesTakenTitleLabel;

	public UILabel timeLabel;

	public UILabel resultsLabel;

	public UILabel outcomeLabel;

	public UILabel defenseAwardLabel;

	public UILabel trophiesLabel;

	/// <summary>
	/// Shown only for defenses that were neither revenge attacks nor already revenged, and whose
	/// game data version does not exceed the client's replay data version. It is greyed out with
	/// the dead sprite when matchmaking is unavailable.
	/// </summary>
	public GameObject revengeButton;

	public GameObject replayButton;

	public GameObject shareButton;

	public GameObject claimButton;

	public GameObject claimPanel;

	public UILabel claimLabel;

	public UILabel claimButtonLabel;

	public UILabel claimAmountLabel;

	public UILabel troopsDestroyedLabel;

	public UILabel levelLabel;

	public UILabel revengeButtonLabel;

	public UILabel replayButtonLabel;

	public UIScrollView troopsScrollView;

	public UIGrid troopsGrid;

	public UILabel shareButtonLabel;

	/// <summary>
	/// Template for every grid cell. init keeps it inactive, and CreateSlot and CreateSlotSpell
	/// clone it under troopsGrid and activate each clone.
	/// </summary>
	public GameObject troopSlot;

	public GameObject troopsWin;

	public UISprite backgroundSprite;

	public UISprite starVictory50;

	public UISprite starVictory75;

	public UISprite starVictory100;

	public UISprite starVictoryClock;

	public UISprite starVictoryCivic;

	public List<TagEnum> starsEarned;

	/// <summary>
	/// Played forward or in reverse together by AnimateClaim, depending on whether the claim panel
	/// is active in the hierarchy.
	/// </summary>
	public UITweener[] claimTweens;

	/// <summary>
	/// Toggled by the slot button. EnableInfoWindow only leaves it open when shouldShowInfo is
	/// true.
	/// </summary>
	public GameObject infoWindow;

	public UIGrid infoGrid;

	public GameObject slotButton;

	public GameObject visitButton;

	public UILabel visitLabel;

	/// <summary>
	/// Set in init to the same condition that shows the share button: the replay version matches
	/// the client's, sharing is enabled and the battle was not friendly.
	/// </summary>
	private bool shouldShowInfo;

	/// <summary>
	/// Selects which side this row shows. ActivateClaim checks attack before defense, and init uses
	/// defense to pick the rating delta and its sign and to allow the revenge button.
	/// </summary>
	public bool attack;

	public bool defense;

	/// <summary>
	/// Hides sharing and is passed to StartReplay. In the attack branch of ActivateClaim it
	/// switches the name and alliance shown to the attacker's.
	/// </summary>
	public bool isFriendlyBattle;

	public bool isWorldWar;

	/// <summary>
	/// The opponent: the attackee when the local player id matches the attacker id, otherwise the
	/// attacker. Visit and revenge both target it.
	/// </summary>
	private PlayerID m_player;

	private AttackHistoryData m_ahd;

	/// <summary>
	/// Per-row grouping of used troops by resolved sprite name, rebuilt on each UpdateUnitsUsed
	/// call. Troops that resolve to the same sprite share one grid cell.
	/// </summary>
	private Dictionary<string, HistorySlotUnitSpriteModel> m_slotSpriteModelsByName;

	/// <summary>
	/// Static, so every row shares it for the life of the process. It maps type name, level and
	/// lowercased nation, concatenated without separators, to the sprite name returned by
	/// Util.GetUnitSpriteName.
	/// </summary>
	private static Dictionary<string, string> m_spriteNameCache = new Dictionary<string, string>();

	private static Action cds;

	/// <summary>
	/// Reads the stored record, so it is only valid after init.
	/// </summary>
	public double GetAttackTime()
	{
		return m_ahd.attackTime;
	}

	public void init(AttackHistoryData ahd, int index = 0)
	{
		// Moves the template under this object and hides it, so only the clones created in
		// UpdateUnitsUsed appear in the grid.
		Util.Parent(troopSlot, base.gameObject);
		troopSlot.SetActive(false);
		if (Main.GetInstance().pm.id.id == ahd.attacker.id)
		{
			m_player = ahd.attackee;
		}
		else
		{
			m_player = ahd.attacker;
		}
		m_ahd = ahd;
		// Stars are first reset to fully transparent. SetStars then raises alpha to 1 for each
		// star type listed in the record.
		SetStarsInactive();
		SetStars();
		// Defense rows use the defender's delta and attack rows use the attacker's. When both
		// per-side deltas are zero it falls back to ratingDelta, negated for defense, so
		// ratingDelta 12 on a defense row gives -12.
		int trophyChange = ((!defense) ? ahd.attackerRatingDelta : ahd.defenderRatingDelta);
		if (ahd.defenderRatingDelta == 0 && ahd.attackerRatingDelta == 0)
		{
			trophyChange = ((!defense) ? ahd.ratingDelta : (ahd.ratingDelta * -1));
		}
		// Zero takes this branch, so a change of 0 shows as "0" in the error colour. Positive
		// values get a "+" and dark green, so 8 shows as "+8".
		if (trophyChange <= 0)
		{
			trophiesLabel.text = UIMarkup.errorColor + string.Empty + trophyChange;
		}
		else
		{
			trophiesLabel.text = UIMarkup.darkGreenColor + "+" + trophyChange;
		}
		// Elapsed time uses the unwarped clock. Zero or negative elapsed time logs an error and
		// leaves the label empty.
		double timeSinceAttack = Main.getUnwarpedTime() - ahd.attackTime;
		if (timeSinceAttack > 0.0)
		{
			timeLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_time"), UIMarkup.GetTimeString(timeSinceAttack));
		}
		else
		{
			DBG.Log("Negative attack time detected", DBG.LogSeverity.ERROR);
			timeLabel.text = string.Empty;
		}
		resultsLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_stars"), NumericFormatter.ToDelimitedString(ahd.starsWon));
		resourcesTakenTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_resources_taken");
		// The defense award line only appears for a positive reward, formatted with delimiters and
		// followed by the gems icon.
		if (ahd.defenseReward > 0)
		{
			defenseAwardLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_defense_award") + " +" + NumericFormatter.ToDelimitedString(ahd.defenseReward) + UIMarkup.gemsIcon;
		}
		else
		{
			defenseAwardLabel.text = string.Empty;
		}
		replayButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_replay_button");
		revengeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_revenge_button");
		UIEventListener.Get(revengeButton).onClick = RevengeButtonDelegate;
		UIEventListener.Get(replayButton).onClick = ReplayButtonDelegate;
		UIEventListener.Get(claimButton).onClick = ClaimButtonDelegate;
		double replayDataVersion = GlobalVars.ReplayDataVersion;
		int attackDataVersion = 0;
		// A gameDataVersion that does not parse leaves attackDataVersion at 0, which never exceeds the replay
		// data version, so it never hides the revenge button by itself.
		int.TryParse(ahd.gameDataVersion, out attackDataVersion);
		// Revenge is hidden for revenge attacks, already revenged records, attack rows, and
		// records whose parsed game data version is above the client's replay data version. When
		// shown, the button is placed at z 0.
		if (m_ahd.isRevengeAttack || ahd.revenged || !defense || replayDataVersion < attackDataVersion)
		{
			revengeButton.gameObject.SetActive(false);
		}
		else
		{
			revengeButton.gameObject.SetActive(true);
			revengeButton.transform.position = new Vector3(revengeButton.transform.position.x, revengeButton.transform.position.y, 0f);
		}
		// Unavailable matchmaking does not hide the button. It swaps every sprite state to
		// ButtonDEAD, and a click still reaches RevengeButtonDelegate, which then shows the
		// matchmaking-down popup.
		if (GlobalVars.matchmakingUnavailable)
		{
			UISprite gradientSprite = revengeButton.transform.Find("BackgroundGradient").GetComponent<UISprite>();
			if (gradientSprite != null)
			{
				gradientSprite.spriteName = "ButtonDEAD";
			}
			UIButton button = revengeButton.GetComponent<UIButton>();
			if (button != null)
			{
				button.normalSprite = "ButtonDEAD";
				button.hoverSprite = "ButtonDEAD";
				button.pressedSprite = "ButtonDEAD";
			}
		}
		// Replays from a different replay data version move the replay button to z -100, while
		// matching versions keep it at z 0. ReplayButtonDelegate itself only checks replayId and
		// the in-progress flag.
		if (ahd.replayVer != GlobalVars.ReplayDataVersion)
		{
			replayButton.transform.position = new Vector3(replayButton.transform.position.x, replayButton.transform.position.y, -100f);
		}
		else
		{
			replayButton.transform.position = new Vector3(replayButton.transform.position.x, replayButton.transform.position.y, 0f);
		}
		// Rebuilds the unit grid from the stored record, so it relies on m_ahd being assigned
		// above.
		UpdateUnitsUsed();
		claimLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_claim_reward");
		claimButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_claim_reward_button");
		// The open state is read before HideInfoWins runs. A click on an open window therefore
		// closes it, and a click on a closed one opens it after the others are hidden.
		UIEventListener.Get(slotButton).onClick = delegate
		{
			DBG.AddEventHistory("ahd_inspect_click");
			bool wasOpen = infoWindow.activeSelf;
			WinMgr.GetInstance().attackHistoryWin.HideInfoWins();
			if (!wasOpen)
			{
				EnableInfoWindow();
			}
			else
			{
				SetEnableInfoWindow(false);
			}
		};
		UIEventListener.Get(visitButton).onClick = delegate
		{
			DBG.AddEventHistory("ahd_visit_click");
			VisitPlayer(m_player);
		};
		// Sharing does nothing while chat is disconnected. Outside an alliance, or during the
		// share cooldown, it posts a message instead; the cooldown message includes the remaining
		// time.
		UIEventListener.Get(shareButton).onClick = delegate
		{
			DBG.AddEventHistory("ahd_share_replay_click");
			if (!Main.GetInstance().pm.cm.IsChatConnected())
			{
				return;
			}
			if (Main.GetInstance().pm.IsInAlliance())
			{
				if (Main.GetInstance().pm.CanShareReplay())
				{
					SetEnableInfoWindow(false);
					Main.GetInstance().TryShareReplay(m_ahd);
				}
				else
				{
					GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_share_on_cooldown"), UIMarkup.GetTimeString(Main.GetInstance().pm.ReplayShareCooldownRemaining())));
				}
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("share_replay_no_alliance"));
			}
		};
		if (ahd.replayVer == GlobalVars.ReplayDataVersion && GlobalVars.shareReplaysEnabled && !isFriendlyBattle)
		{
			shareButton.SetActive(true);
			shouldShowInfo = true;
		}
		else
		{
			shareButton.SetActive(false);
			shouldShowInfo = false;
		}
		visitLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_visit_button");
		shareButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_share_replay_button");
		if (attackerMemberLabel != null)
		{
			attackerMemberLabel.text = string.Empty;
		}
		// The rank shown is one-based, so index 0 becomes "1".
		if (attackerChallengeRankLabel != null)
		{
			attackerChallengeRankLabel.text = (index + 1).ToString();
		}
		if (battleTimeLabel != null)
		{
			battleTimeLabel.text = UIMarkup.GetTimeString(ahd.attackLength);
		}
		if (percentLabel != null)
		{
			// damage is shown as-is with a percent sign, so 75 becomes "75%".
			percentLabel.text = ahd.damage + "%";
		}
		// The info window always starts closed after init.
		SetEnableInfoWindow(false);
	}

	/// <summary>
	/// Closes this row's info window and the leaderboard before starting the visit to the given
	/// player.
	/// </summary>
	private void VisitPlayer(PlayerID id)
	{
		SetEnableInfoWindow(false);
		WinMgr.GetInstance().HideLeaderboard();
		Main.GetInstance().StartPlayerVisit(id, false);
	}

	/// <summary>
	/// Leaves the window in the state given by shouldShowInfo. A closed window is first opened and
	/// then set again, so a row without share rights ends closed.
	/// </summary>
	public void EnableInfoWindow()
	{
		bool activeSelf = infoWindow.activeSelf;
		if (!activeSelf)
		{
			SetEnableInfoWindow(!activeSelf);
		}
		SetEnableInfoWindow(shouldShowInfo);
	}

	public void SetEnableInfoWindow(bool isActive)
	{
		infoWindow.SetActive(isActive);
	}

	/// <summary>
	/// Blocked with a wait message while InboxSlotController reports another token claim.
	/// </summary>
	private void ReplayButtonDelegate(GameObject go)
	{
		if (InboxSlotController.isClaimingAnotherToken)
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
		}
		else
		{
			// A replayId of 0 leaves nothing to fetch. The global flag is set before the request
			// so further taps return early while GetReplay is pending; this method does not clear
			// it.
			if (m_ahd.replayId == 0 || GlobalVars.isInReplayInitialization)
			{
				return;
			}
			GlobalVars.isInReplayInitialization = true;
			// When the replay arrives, playback starts with this row's world war and friendly
			// flags. The history, alliance battle results, world war (only if active) and HUD
			// windows are then hidden.
			Main.GetInstance().GetServer().GetReplay(m_ahd, delegate(Replay replay)
			{
				Main.GetInstance().StartReplay(replay, m_ahd, null, isWorldWar, isFriendlyBattle);
				WinMgr.GetInstance().HideAttackHistoryWin();
				WinMgr.GetInstance().HideAllianceBattleResultsWin();
				if (WinMgr.GetInstance().IsWorldWarActive())
				{
					WinMgr.GetInstance().HideWorldWar();
				}
				WinMgr.GetInstance().hudWin.gameObject.SetActive(false);
			});
		}
	}

	/// <summary>
	/// Checks run in this order: matchmaking down shows a popup, no troops shows an error, and a
	/// pending token claim asks the player to wait. Otherwise, if the local player's shield is
	/// still running and not hidden, a yes/no popup must be accepted first, since Revenge ends that
	/// shield on success. Both paths log the revenge funnel event, then go through the battle prep
	/// window when it is enabled or call Revenge directly.
	/// </summary>
	private void RevengeButtonDelegate(GameObject go)
	{
		if (GlobalVars.matchmakingUnavailable)
		{
			WinMgr.GetInstance().ShowOkClosePopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_matchmaking_down_title"), Main.GetInstance().miscMessagesMgr.GetWithLoc("error_matchmaking_down_body"), delegate
			{
			}, Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok"), null);
		}
		else if (!Main.GetInstance().troopMgr.HasTroops())
		{
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_build_troops"));
		}
		else if (InboxSlotController.isClaimingAnotherToken)
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
		}
		else
		{
			PlayerStatusModel playerStatusModel = Main.GetInstance().player.GetPlayerStatusModel();
			if (playerStatusModel.shieldEndTime - Main.getTime() > 0.0 && !playerStatusModel.shieldHidden)
			{
				string treatyTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_treaty_title");
				string treatyBody = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_treaty_cancel");
				WinMgr.GetInstance().ShowYesNoPopup(treatyTitle, treatyBody, delegate
				{
					Analytics.Platform.BattleFunnelPvpEvent("revenge", m_ahd.attacker.id);
					if (GlobalVars.battlePrepScreenForNormalBattleEnabled)
					{
						WinMgr.GetInstance().ShowBattlePrepWin(Revenge, string.Empty, true, true);
					}
					else
					{
						Revenge();
					}
				});
			}
			else
			{
				Analytics.Platform.BattleFunnelPvpEvent("revenge", m_ahd.attacker.id);
				if (GlobalVars.battlePrepScreenForNormalBattleEnabled)
				{
					WinMgr.GetInstance().ShowBattlePrepWin(Revenge, string.Empty, true, true);
				}
				else
				{
					Revenge();
				}
			}
		}
	}

	/// <summary>
	/// Grants the defense reward as gems. Then, for a positive boost_storage_refund percentage, it
	/// refunds that share of each stolen resource, truncated to int: 25 with 1,000 gold stolen
	/// gives (int)(0.25 * 1000) = 250 gold. Amounts that truncate to 0 are skipped. Each grant is
	/// applied locally through SimAdd and logged with the new total and max. The record is marked
	/// redeemed before the server call, so a second tap returns at the top.
	/// </summary>
	private void ClaimButtonDelegate(GameObject go)
	{
		if (m_ahd.redeemed)
		{
			return;
		}
		PlayerModel pm = Main.GetInstance().pm;
		int amount = m_ahd.defenseReward;
		TagEnum resource = TagEnum.GEMS;
		pm.SimAdd(resource, amount);
		int totalStat = pm.GetTotalStat(resource);
		int totalMaxStat = pm.GetTotalMaxStat(resource);
		Analytics.Platform.EarnEvent("defend", "battle", m_ahd.attacker.id.ToString(), resource, amount, 0, 0, 0, 0, "pvp", m_ahd.troopsDestroyed, 0, 0, totalStat, totalMaxStat);
		if (m_ahd.boost_storage_refund > 0)
		{
			amount = (int)(m_ahd.boost_storage_refund / 100f * m_ahd.goldStolen);
			if (amount > 0)
			{
				resource = TagEnum.GOLD;
				pm.SimAdd(resource, amount);
				totalStat = pm.GetTotalStat(resource);
				totalMaxStat = pm.GetTotalMaxStat(resource);
				Analytics.Platform.EarnEvent("defend", "battle", m_ahd.attacker.id.ToString(), resource, amount, 0, 0, 0, 0, "pvp", m_ahd.boost_storage_refund, 0, 0, totalStat, totalMaxStat);
			}
			amount = (int)(m_ahd.boost_storage_refund / 100f * m_ahd.foodStolen);
			if (amount > 0)
			{
				resource = TagEnum.FOOD;
				pm.SimAdd(resource, amount);
				totalStat = pm.GetTotalStat(resource);
				totalMaxStat = pm.GetTotalMaxStat(resource);
				Analytics.Platform.EarnEvent("defend", "battle", m_ahd.attacker.id.ToString(), resource, amount, 0, 0, 0, 0, "pvp", m_ahd.boost_storage_refund, 0, 0, totalStat, totalMaxStat);
			}
			amount = (int)(m_ahd.boost_storage_refund / 100f * m_ahd.oilStolen);
			if (amount > 0)
			{
				resource = TagEnum.OIL;
				pm.SimAdd(resource, amount);
				totalStat = pm.GetTotalStat(resource);
				totalMaxStat = pm.GetTotalMaxStat(resource);
				Analytics.Platform.EarnEvent("defend", "battle", m_ahd.attacker.id.ToString(), resource, amount, 0, 0, 0, 0, "pvp", m_ahd.boost_storage_refund, 0, 0, totalStat, totalMaxStat);
			}
		}
		m_ahd.redeemed = true;
		// The claim is reported to the server for the local player, local state is saved, and
		// AnimateClaim runs. The claim panel is not deactivated here.
		Main.GetInstance().GetServer().ClaimAttackHistoryReward(Main.GetInstance().player.id, m_ahd);
		Main.GetInstance().SavePlayerState();
		AnimateClaim();
	}

	/// <summary>
	/// Fills the outcome, loot, opponent and claim panel. attack takes precedence over defense, and
	/// with neither set only the grid is repositioned. In attack rows a victory means any stars
	/// won; in defense rows a victory means zero stars, so the same record shows opposite outcomes
	/// on each side.
	/// </summary>
	public void ActivateClaim(AttackHistoryData ahd)
	{
		if (attack)
		{
			if (ahd.starsWon > 0)
			{
				outcomeLabel.text = UIMarkup.darkGreenColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_victory");
			}
			else
			{
				outcomeLabel.text = UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_defeat");
			}
			// Attack loot is shown in green. Gold and food always appear, even at 0. Oil appears
			// only when positive and fragments only with an active museum. Every stolen trade good
			// and the awarded national trade good follow.
			string resourcesText = UIMarkup.darkGreenColor;
			resourcesText += UIMarkup.goldIcon + NumericFormatter.ToDelimitedString(ahd.goldStolen);
			resourcesText = resourcesText + "  " + UIMarkup.foodIcon + NumericFormatter.ToDelimitedString(ahd.foodStolen);
			if (ahd.oilStolen > 0)
			{
				resourcesText = resourcesText + "  " + UIMarkup.oilIcon + NumericFormatter.ToDelimitedString(ahd.oilStolen);
			}
			if (Util.HasActiveMuseum() && ahd.fragmentsAwarded > 0)
			{
				resourcesText = resourcesText + " " + UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT) + NumericFormatter.ToDelimitedString(ahd.fragmentsAwarded);
			}
			foreach (KeyValuePair<TagEnum, int> tradeGood in ahd.tradeGoodsStolen._foreach())
			{
				resourcesText = resourcesText + " " + UIMarkup.GetResourceTextIcon(tradeGood.Key) + NumericFormatter.ToDelimitedString(tradeGood.Value);
			}
			if (ahd.awardedNatTradeGood.Value > 0)
			{
				resourcesText = resourcesText + " " + UIMarkup.GetResourceTextIcon(ahd.awardedNatTradeGood.Key) + NumericFormatter.ToDelimitedString(ahd.awardedNatTradeGood.Value);
				int moctezumaStat = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_LEADER_MOCTEZUMA);
				// In the attack branch, the bonus national trade good is added only when its key
				// is set and the local player has a positive TECH_LEADER_MOCTEZUMA total. The
				// defense branch checks the key alone.
				if (ahd.bonusNatTradeGood.Key != 0 && moctezumaStat > 0)
				{
					resourcesText = resourcesText + " " + UIMarkup.GetResourceTextIcon(ahd.bonusNatTradeGood.Key) + NumericFormatter.ToDelimitedString(ahd.bonusNatTradeGood.Value);
				}
			}
			resourcesTakenLabel.text = resourcesText;
			claimPanel.SetActive(false);
			// Friendly battles show the attacker's name and alliance. Other attacks show the
			// attackee's, and the alliance label is disabled when the attackee has no alliance
			// name.
			if (isFriendlyBattle)
			{
				attackerNameLabel.text = Util.TotallyUnEscape(ahd.attacker.name);
				attackersAllianceLabel.text = "[alliance_crest_" + ahd.attackerAllianceCrest + "] " + Util.TotallyUnEscape(ahd.attackerAllianceName);
			}
			else
			{
				attackerNameLabel.text = Util.TotallyUnEscape(ahd.attackee.name);
				if (ahd.attackeeAllianceName == string.Empty)
				{
					attackersAllianceLabel.enabled = false;
				}
				else
				{
					attackersAllianceLabel.text = "[alliance_crest_" + ahd.attackeeAllianceCrest + "] " + Util.TotallyUnEscape(ahd.attackeeAllianceName);
				}
			}
			attackerLevelLabel.text = NumericFormatter.ToDelimitedString(ahd.attackerLevel);
		}
		else if (defense)
		{
			if (ahd.starsWon < 1)
			{
				outcomeLabel.text = UIMarkup.darkGreenColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_victory");
			}
			else
			{
				outcomeLabel.text = UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_defeat");
			}
			// Refunds repeat ClaimButtonDelegate's formula on the stored record, so the panel
			// shows what a claim would grant. Oil is only computed when some was stolen.
			int goldRefund = 0;
			int foodRefund = 0;
			int oilRefund = 0;
			if (m_ahd.boost_storage_refund > 0)
			{
				goldRefund = (int)(m_ahd.boost_storage_refund / 100f * m_ahd.goldStolen);
				foodRefund = (int)(m_ahd.boost_storage_refund / 100f * m_ahd.foodStolen);
				if (m_ahd.oilStolen > 0)
				{
					oilRefund = (int)(m_ahd.boost_storage_refund / 100f * m_ahd.oilStolen);
				}
			}
			// The claim panel appears only for unredeemed records with a positive defense reward
			// or refund. Its text lists each positive part, starting with the reward followed by
			// the crown tag.
			if (!m_ahd.redeemed && (m_ahd.defenseReward > 0 || goldRefund > 0 || foodRefund > 0 || oilRefund > 0))
			{
				claimPanel.SetActive(true);
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				if (ahd.defenseReward > 0)
				{
					stringBuilder.Append(NumericFormatter.ToDelimitedString(ahd.defenseReward)).Append("[crown] ");
				}
				if (goldRefund > 0)
				{
					stringBuilder.Append(NumericFormatter.ToDelimitedString(goldRefund)).Append(UIMarkup.GetResourceTextIcon(TagEnum.GOLD)).Append(" ");
				}
				if (foodRefund > 0)
				{
					stringBuilder.Append(NumericFormatter.ToDelimitedString(foodRefund)).Append(UIMarkup.GetResourceTextIcon(TagEnum.FOOD)).Append(" ");
				}
				if (oilRefund > 0)
				{
					stringBuilder.Append(NumericFormatter.ToDelimitedString(oilRefund)).Append(UIMarkup.GetResourceTextIcon(TagEnum.OIL)).Append(" ");
				}
				claimAmountLabel.text = stringBuilder.ToString();
				// troopsDestroyedLabel is only written when the panel is shown; otherwise it keeps
				// its previous text.
				if (ahd.troopsDestroyed > 0)
				{
					troopsDestroyedLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_troops_destroyed"), ahd.troopsDestroyed);
				}
				else
				{
					troopsDestroyedLabel.text = string.Empty;
				}
			}
			else
			{
				claimPanel.SetActive(false);
			}
			// Defense loot uses the error colour because it was lost, followed by the same parts
			// as the attack branch.
			string resourcesText = UIMarkup.errorColor;
			resourcesText += UIMarkup.goldIcon + NumericFormatter.ToDelimitedString(ahd.goldStolen);
			resourcesText = resourcesText + "  " + UIMarkup.foodIcon + NumericFormatter.ToDelimitedString(ahd.foodStolen);
			if (ahd.oilStolen > 0)
			{
				resourcesText = resourcesText + "  " + UIMarkup.oilIcon + NumericFormatter.ToDelimitedString(ahd.oilStolen);
			}
			if (Util.HasActiveMuseum() && ahd.fragmentsAwarded > 0)
			{
				resourcesText = resourcesText + UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT) + NumericFormatter.ToDelimitedString(ahd.fragmentsAwarded);
			}
			foreach (KeyValuePair<TagEnum, int> tradeGood in ahd.tradeGoodsStolen._foreach())
			{
				resourcesText = resourcesText + " " + UIMarkup.GetResourceTextIcon(tradeGood.Key) + NumericFormatter.ToDelimitedString(tradeGood.Value);
			}
			if (ahd.awardedNatTradeGood.Value > 0)
			{
				resourcesText = resourcesText + " " + UIMarkup.GetResourceTextIcon(ahd.awardedNatTradeGood.Key) + NumericFormatter.ToDelimitedString(ahd.awardedNatTradeGood.Value);
				if (ahd.bonusNatTradeGood.Key != 0)
				{
					resourcesText = resourcesText + " " + UIMarkup.GetResourceTextIcon(ahd.bonusNatTradeGood.Key) + NumericFormatter.ToDelimitedString(ahd.bonusNatTradeGood.Value);
				}
			}
			resourcesTakenLabel.text = resourcesText;
			attackerNameLabel.text = Util.TotallyUnEscape(ahd.attacker.name);
			if (ahd.attackerAllianceName == string.Empty)
			{
				attackersAllianceLabel.text = string.Empty;
			}
			else
			{
				attackersAllianceLabel.text = "[alliance_crest_" + ahd.attackerAllianceCrest + "]" + Util.TotallyUnEscape(ahd.attackerAllianceName);
			}
			attackerLevelLabel.text = NumericFormatter.ToDelimitedString(ahd.attackerLevel);
		}
		// Repositions the grid after the labels change and resets the scroll view to its start
		// position.
		troopsGrid.Reposition();
		troopsScrollView.ResetPosition();
	}

	/// <summary>
	/// activeInHierarchy also requires every parent to be active, so a row under a hidden parent
	/// plays the tweens in reverse.
	/// </summary>
	public void AnimateClaim()
	{
		if (claimPanel.activeInHierarchy)
		{
			foreach (UITweener tween in claimTweens)
			{
				tween.PlayForward();
			}
		}
		else
		{
			foreach (UITweener tween in claimTweens)
			{
				tween.PlayReverse();
			}
		}
	}

	/// <summary>
	/// Only raises alphas and never lowers them, so it depends on SetStarsInactive running first.
	/// Star types other than these five are ignored.
	/// </summary>
	private void SetStars()
	{
		if (m_ahd.starTypesEarned.Contains(TagEnum.victory_50))
		{
			starVictory50.alpha = 1f;
		}
		if (m_ahd.starTypesEarned.Contains(TagEnum.victory_75))
		{
			starVictory75.alpha = 1f;
		}
		if (m_ahd.starTypesEarned.Contains(TagEnum.victory_100))
		{
			starVictory100.alpha = 1f;
		}
		if (m_ahd.starTypesEarned.Contains(TagEnum.victory_civic))
		{
			starVictoryCivic.alpha = 1f;
		}
		if (m_ahd.starTypesEarned.Contains(TagEnum.victory_clock))
		{
			starVictoryClock.alpha = 1f;
		}
	}

	private void SetStarsInactive()
	{
		starVictory50.alpha = 0f;
		starVictory75.alpha = 0f;
		starVictory100.alpha = 0f;
		starVictoryCivic.alpha = 0f;
		starVictoryClock.alpha = 0f;
	}

	/// <summary>
	/// An air-unit boost counts as consumed only if an air unit was used. A barracks boost counts
	/// only if a barracks, event or expedition troop, or a troop spell, was used. Any other boost
	/// always counts as consumed, and null lists count as empty.
	/// </summary>
	public bool ConsumedInBattle(TagEnum boost, List<TroopModel> troops, List<TagEnum> tactics)
	{
		if (Util.IsAirUnitsBoost(boost))
		{
			return UsedAirUnitsInBattle(troops);
		}
		if (Util.IsBarrackUnitsBoost(boost))
		{
			return UsedBarrackUnitsInBattle(troops, tactics);
		}
		return true;
	}

	private bool UsedAirUnitsInBattle(List<TroopModel> troops)
	{
		if (troops != null)
		{
			foreach (TroopModel troop in troops)
			{
				if (Util.IsAirUnit(troop.troopType))
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool UsedBarrackUnitsInBattle(List<TroopModel> troops, List<TagEnum> tactics)
	{
		if (troops != null)
		{
			foreach (TroopModel troop in troops)
			{
				if (Util.IsBarracksUnit(troop.troopType) || Util.IsEventTroop(troop.troopType) || Util.IsExpeditionTroop(troop.troopType))
				{
					return true;
				}
			}
		}
		if (tactics != null)
		{
			foreach (TagEnum tactic in tactics._foreach())
			{
				if (Util.IsTroopSpell(tactic))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Rebuilds the grid in four passes: troops grouped by sprite name, then tactics, then the
	/// stronghold air mercenaries collected during the tactic pass, then blessings. A tactic or
	/// blessing merges into an existing cell whose key equals its tag string, adding 1 to its
	/// count; otherwise it gets a new cell. unknown_army tactics and blessings share one
	/// "event_summon_unknown_army" cell.
	/// </summary>
	private void UpdateUnitsUsed()
	{
		Util.DestroyChildren(troopsGrid.gameObject);
		m_slotSpriteModelsByName = new Dictionary<string, HistorySlotUnitSpriteModel>();
		foreach (TroopModel troop in m_ahd.troopsUsed)
		{
			// Hidden types are skipped entirely, so they are neither counted nor shown.
			if (Util.IsHiddenInAttackHistory(troop.troopType))
			{
				continue;
			}
			// The key joins the type name, the level digits and the lowercased nation with no
			// separator. The nation is lowercased again for the lookup call.
			string cacheKey = troop.troopType.ToString() + troop.level + troop.nation.ToString().ToLower();
			string spriteName;
			if (!m_spriteNameCache.ContainsKey(cacheKey))
			{
				spriteName = Util.GetUnitSpriteName(troop.troopType, troop.level, troop.nation.ToString().ToLower());
				m_spriteNameCache[cacheKey] = spriteName;
			}
			else
			{
				spriteName = m_spriteNameCache[cacheKey];
			}
			if (!m_slotSpriteModelsByName.ContainsKey(spriteName))
			{
				m_slotSpriteModelsByName[spriteName] = new HistorySlotUnitSpriteModel();
				m_slotSpriteModelsByName[spriteName].amount = 0;
				m_slotSpriteModelsByName[spriteName].spriteName = spriteName;
				m_slotSpriteModelsByName[spriteName].troopModel = troop;
			}
			// Air units keep the largest numOffset seen rather than a count, so entries with
			// numOffset 2 and 5 show 5. Every other troop adds 1 per entry, so three entries show
			// 3.
			if (Util.IsAirUnit(troop.troopType))
			{
				m_slotSpriteModelsByName[spriteName].amount = Mathf.Max(m_slotSpriteModelsByName[spriteName].amount, troop.numOffset);
			}
			else
			{
				m_slotSpriteModelsByName[spriteName].amount++;
			}
		}
		Dictionary<string, GameObject> slotsByName = new Dictionary<string, GameObject>();
		foreach (KeyValuePair<string, HistorySlotUnitSpriteModel> entry in m_slotSpriteModelsByName)
		{
			string spriteName = entry.Key;
			HistorySlotUnitSpriteModel slotModel = entry.Value;
			GameObject slot = CreateSlot(spriteName);
			// The unknown army sprite gets no troop model on its controller. General troops show
			// their level in the GeneralLevel badge.
			if (spriteName != "event_summon_unknown_army")
			{
				slot.GetComponent<InfoWinTroopController>().InitTroopModel(slotModel.troopModel);
			}
			GameObject generalLevel = slot.transform.Find("GeneralLevel").gameObject;
			if (Util.IsGeneral(slotModel.troopModel.troopType))
			{
				generalLevel.SetActive(true);
				UILabel generalLevelLabel = generalLevel.transform.Find("LevelLabel").GetComponent<UILabel>();
				generalLevelLabel.text = slotModel.troopModel.level.ToString();
			}
			else
			{
				generalLevel.SetActive(false);
			}
			// Keys here are sprite names, which the tactic and blessing passes below look up by
			// tag string.
			slotsByName.Add(spriteName, slot);
			UILabel amountLabel = slot.transform.Find("AmountLabel").GetComponent<UILabel>();
			amountLabel.gameObject.SetActive(true);
			amountLabel.text = slotModel.amount.ToString();
		}
		Dictionary<TagEnum, int> airMercCounts = new Dictionary<TagEnum, int>();
		foreach (TagEnum tactic in m_ahd.tacticsUsed)
		{
			// Tactic 0 and perpetual_rally are skipped, and unknown_army is handled in the else
			// branch.
			if (tactic != 0 && tactic != TagEnum.perpetual_rally && tactic != TagEnum.unknown_army)
			{
				string tacticName = Tag.GetStringFromTag(tactic);
				if (slotsByName.ContainsKey(tacticName))
				{
					GameObject slot = slotsByName[tacticName];
					UpdateSlotCount(slot, tactic);
					continue;
				}
				// Stronghold air mercenaries are only counted here. Their cells are built after
				// the loop, one per type.
				if (Util.IsStrongholdAirMerc(tactic))
				{
					if (airMercCounts.ContainsKey(tactic))
					{
						airMercCounts[tactic]++;
					}
					else
					{
						airMercCounts[tactic] = 1;
					}
					continue;
				}
				// The level defaults to 1 when the record has none for this tactic. The new cell
				// is registered so repeats of the same tactic raise its count.
				GameObject spellSlot = CreateSlotSpell(tactic);
				int level = 1;
				if (m_ahd.tacticsUsedLevels.ContainsKey(tactic))
				{
					level = m_ahd.tacticsUsedLevels[tactic];
				}
				spellSlot.GetComponent<InfoWinTroopController>().InitSpell(tacticName, level);
				slotsByName.Add(tacticName, spellSlot);
			}
			else if (tactic == TagEnum.unknown_army)
			{
				string unknownArmyName = "event_summon_unknown_army";
				if (slotsByName.ContainsKey(unknownArmyName))
				{
					GameObject slot = slotsByName[unknownArmyName];
					UpdateSlotCount(slot, tactic);
					continue;
				}
				GameObject unknownArmySlot = CreateSlot(unknownArmyName);
				slotsByName.Add(unknownArmyName, unknownArmySlot);
			}
		}
		// Each mercenary cell uses a TroopModel with the recorded level (default 1), the DEFAULT
		// nation and the collected count. These cells are not added to slotsByName.
		foreach (KeyValuePair<TagEnum, int> entry in airMercCounts)
		{
			TagEnum mercType = entry.Key;
			int mercCount = entry.Value;
			int mercLevel = 1;
			if (m_ahd.tacticsUsedLevels.ContainsKey(mercType))
			{
				mercLevel = m_ahd.tacticsUsedLevels[mercType];
			}
			TroopModel troopModel = new TroopModel(mercType, mercLevel, TagEnum.DEFAULT, mercCount);
			string unitSpriteName = Util.GetUnitSpriteName(troopModel.troopType, troopModel.level, string.Empty);
			GameObject mercSlot = CreateSlot(unitSpriteName);
			mercSlot.GetComponent<InfoWinTroopController>().InitTroopModel(troopModel);
			UILabel amountLabel = mercSlot.transform.Find("AmountLabel").GetComponent<UILabel>();
			amountLabel.gameObject.SetActive(true);
			amountLabel.text = mercCount.ToString();
		}
		foreach (TagEnum blessing in m_ahd.blessingsUsed)
		{
			// Blessings whose boost was not used, according to ConsumedInBattle, are left out.
			if (!ConsumedInBattle(blessing, m_ahd.troopsUsed, m_ahd.tacticsUsed))
			{
				continue;
			}
			if (blessing != 0 && blessing != TagEnum.unknown_army)
			{
				string blessingName = Tag.GetStringFromTag(blessing);
				if (slotsByName.ContainsKey(blessingName))
				{
					GameObject slot = slotsByName[blessingName];
					UpdateSlotCount(slot, blessing);
					continue;
				}
				GameObject blessingSlot = CreateSlot(blessingName);
				// The last argument tells InitBlessing whether the record's attacker is the local
				// player.
				blessingSlot.GetComponent<InfoWinTroopController>().InitBlessing(blessing, null, m_ahd.attacker.id == Main.GetInstance().player.id.id);
				slotsByName.Add(blessingName, blessingSlot);
			}
			else if (blessing == TagEnum.unknown_army)
			{
				string unknownArmyName = "event_summon_unknown_army";
				if (slotsByName.ContainsKey(unknownArmyName))
				{
					GameObject slot = slotsByName[unknownArmyName];
					UpdateSlotCount(slot, blessing);
					continue;
				}
				GameObject unknownArmySlot = CreateSlot(unknownArmyName);
				slotsByName.Add(unknownArmyName, unknownArmySlot);
			}
		}
		// The grid is repositioned on its next update rather than immediately.
		troopsGrid.repositionNow = true;
	}

	/// <summary>
	/// Increments the number shown on an existing cell by parsing its label text. CreateSlot and
	/// CreateSlotSpell seed that text with "1", and UpdateUnitsUsed overwrites it with troop
	/// counts, so a cell at "3" becomes "4". For keys with a SpellConfig, the label is hidden for
	/// recursive-cast spells, though the count still changes.
	/// </summary>
	private void UpdateSlotCount(GameObject slot, TagEnum key)
	{
		UILabel amountLabel = slot.transform.Find("AmountLabel").GetComponent<UILabel>();
		SpellConfig spellConfig = SpellConfig.Get(key);
		if (spellConfig != null)
		{
			amountLabel.gameObject.SetActive(!spellConfig.recursiveCast);
		}
		int count = Convert.ToInt32(amountLabel.text);
		amountLabel.text = (count + 1).ToString();
	}

	/// <summary>
	/// Clones the template under the grid, activates it, sets the front sprite by XML id and scales
	/// it to 90% of pixel-perfect size. The amount label starts visible at "1".
	/// </summary>
	private GameObject CreateSlot(string spriteName)
	{
		GameObject slot = NGUITools.AddChild(troopsGrid.gameObject, troopSlot);
		slot.SetActive(true);
		NGUITools.SetActive(slot, true);
		UISprite frontSprite = slot.transform.Find("ClippingWin/FrontSprite").GetComponent<UISprite>();
		frontSprite.SetUISpriteNameUsingXmlId(spriteName);
		Transform amountTransform = slot.transform.Find("AmountLabel");
		amountTransform.gameObject.SetActive(true);
		amountTransform.GetComponent<UILabel>().text = "1";
		WinMgr.MakePixelPerfectTimesPercent(slot.transform.Find("ClippingWin/FrontSprite").GetComponent<UISprite>(), 0.9f);
		return slot;
	}

	/// <summary>
	/// Summon spells show the first summoned troop's sprite inside the flag container; other spells
	/// use the spell sprite at their recorded level, or level 1 when none is recorded in
	/// tacticsUsedLevels.
	/// </summary>
	private GameObject CreateSlotSpell(TagEnum spell_type)
	{
		GameObject slot = NGUITools.AddChild(troopsGrid.gameObject, troopSlot);
		slot.SetActive(true);
		NGUITools.SetActive(slot, true);
		UISprite frontSprite = slot.transform.Find("ClippingWin/FrontSprite").GetComponent<UISprite>();
		UISprite troopSprite = slot.transform.Find("ClippingWin/TroopFlagContainer/TroopSprite").GetComponent<UISprite>();
		GameObject troopFlagContainer = slot.transform.Find("ClippingWin/TroopFlagContainer").gameObject;
		if (Util.ShouldShowTroopFlagContainer(spell_type))
		{
			troopFlagContainer.SetActive(true);
			frontSprite.gameObject.SetActive(false);
			SpellEffectConfig summonTroopEffect = SpellConfig.GetSummonTroopEffect(spell_type);
			base.name = Tag.GetStringFromTag(spell_type);
			// The flag uses the first summoned troop's key, nation and level, with the level
			// evaluated using the shared spell effect coefficients.
			string unitSpriteName = Util.GetUnitSpriteName(summonTroopEffect.summonedTroopKeys[0], summonTroopEffect.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(summonTroopEffect.summonedTroopNations[0]));
			troopSprite.SetUISpriteNameUsingXmlId(unitSpriteName);
			WinMgr.MakePixelPerfectTimesPercent(troopSprite, 0.7f);
		}
		else
		{
			troopFlagContainer.SetActive(false);
			frontSprite.gameObject.SetActive(true);
			int level = 1;
			if (m_ahd.tacticsUsedLevels.ContainsKey(spell_type))
			{
				level = m_ahd.tacticsUsedLevels[spell_type];
			}
			base.name = Util.GetSpellSpriteName(spell_type, level);
			frontSprite.SetUISpriteNameUsingXmlId(base.name);
			WinMgr.MakePixelPerfectTimesPercent(frontSprite, 0.9f);
		}
		Transform amountTransform = slot.transform.Find("AmountLabel");
		SpellConfig spellConfig = SpellConfig.Get(spell_type);
		// Recursive-cast spells hide the amount label, as UpdateSlotCount does on repeats.
		amountTransform.gameObject.SetActive(!spellConfig.recursiveCast);
		amountTransform.GetComponent<UILabel>().text = "1";
		return slot;
	}

	/// <summary>
	/// Registers a 6.5 loading bar with a 2.5 step for the status query, and hides the history
	/// window before requesting the opponent's status. Each failure posts an error naming the
	/// opponent and hides the loading window: no status, an active shield, a last play time within
	/// OFFLINE_TIMEOUT, or a failed TryToStartAttack. On success, an active local shield is ended
	/// at the current time, saved and shown on the HUD before the attack starts with the status
	/// rating deltas.
	/// </summary>
	private void Revenge()
	{
		WinMgr.GetInstance().RegisterLoadingBar(6.5f);
		WinMgr.GetInstance().HideAttackHistoryWin();
		WinMgr.GetInstance().StartLoadingBarStep("get_psm_for_revenge", 2.5f);
		PlayerStatusQuery.GetPlayerStatusData(m_player, delegate(PlayerStatusModel psm)
		{
			WinMgr.GetInstance().FinishLoadingBarStep("get_psm_for_revenge");
			if (psm == null)
			{
				GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_unable_error"), Util.TotallyUnEscape(m_player.name)));
				WinMgr.GetInstance().SetLoadingWinActive(false);
			}
			else
			{
				// Both opponent checks use the unwarped clock, while the local shield check below
				// uses Main.getTime.
				double timeSinceLastPlayed = Main.getUnwarpedTime() - psm.lastTimePlayed;
				double shieldTimeLeft = psm.shieldEndTime - Main.getUnwarpedTime();
				if (shieldTimeLeft > 0.0)
				{
					GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_unable_treaty"), Util.TotallyUnEscape(m_player.name)));
					WinMgr.GetInstance().SetLoadingWinActive(false);
				}
				else if (timeSinceLastPlayed < GlobalVars.OFFLINE_TIMEOUT)
				{
					GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_unable_online"), Util.TotallyUnEscape(m_player.name)));
					WinMgr.GetInstance().SetLoadingWinActive(false);
				}
				else
				{
					Main.GetInstance().GetServer().TryToStartAttack(m_player, delegate(bool success)
					{
						if (!success)
						{
							GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_unable_currentlyattacked"), Util.TotallyUnEscape(m_player.name)));
							WinMgr.GetInstance().SetLoadingWinActive(false);
						}
						else
						{
							PlayerStatusModel playerStatusModel = Main.GetInstance().player.GetPlayerStatusModel();
							if (playerStatusModel.shieldEndTime - Main.getTime() > 0.0)
							{
								playerStatusModel.shieldEndTime = Main.getTime();
								PlayerStatusQuery.Update(playerStatusModel, false, false);
								Analytics.Platform.ShieldEvent("off", "attack");
								WinMgr.GetInstance().hudWin.SetShieldEndTime(playerStatusModel.shieldEndTime);
							}
							Main.GetInstance().StartPlayerAttack(m_player, psm.rating_delta, psm, true, psm.loss_rating_delta);
						}
					});
				}
			}
		});
	}

	/// <summary>
	/// Enables the share button only while chat is connected; the share handler checks the
	/// connection again on each click.
	/// </summary>
	public void HandleChatStatusChange()
	{
		Util.EnableOtherButton(shareButton.GetComponent<UIButton>(), Main.GetInstance().pm.cm.IsChatConnected());
	}
}
