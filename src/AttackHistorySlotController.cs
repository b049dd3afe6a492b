using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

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

	public GameObject troopSlot;

	public GameObject troopsWin;

	public UISprite backgroundSprite;

	public UISprite starVictory50;

	public UISprite starVictory75;

	public UISprite starVictory100;

	public UISprite starVictoryClock;

	public UISprite starVictoryCivic;

	public List<TagEnum> starsEarned;

	public UITweener[] claimTweens;

	public GameObject infoWindow;

	public UIGrid infoGrid;

	public GameObject slotButton;

	public GameObject visitButton;

	public UILabel visitLabel;

	private bool shouldShowInfo;

	public bool attack;

	public bool defense;

	public bool isFriendlyBattle;

	public bool isWorldWar;

	private PlayerID m_player;

	private AttackHistoryData m_ahd;

	private Dictionary<string, HistorySlotUnitSpriteModel> m_slotSpriteModelsByName;

	private static Dictionary<string, string> m_spriteNameCache = new Dictionary<string, string>();

	private static Action cds;

	public double GetAttackTime()
	{
		return m_ahd.attackTime;
	}

	public void init(AttackHistoryData ahd, int index = 0)
	{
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
		SetStarsInactive();
		SetStars();
		// Trophy change is shown from the viewer's side: the defender delta when this slot is a
		// defense entry, otherwise the attacker delta.
		int num = ((!defense) ? ahd.attackerRatingDelta : ahd.defenderRatingDelta);
		// When both per-side deltas are zero the single ratingDelta is used instead, negated for a
		// defense, so ratingDelta 12 shows as -12 to the defender.
		if (ahd.defenderRatingDelta == 0 && ahd.attackerRatingDelta == 0)
		{
			num = ((!defense) ? ahd.ratingDelta : (ahd.ratingDelta * -1));
		}
		// Zero counts as a loss and is drawn in the error color with no sign; only strictly
		// positive values get the green "+" prefix.
		if (num <= 0)
		{
			trophiesLabel.text = UIMarkup.errorColor + string.Empty + num;
		}
		else
		{
			trophiesLabel.text = UIMarkup.darkGreenColor + "+" + num;
		}
		// Elapsed seconds since the battle; a zero or negative value leaves the time label blank
		// and is only logged, never formatted.
		double num2 = Main.getUnwarpedTime() - ahd.attackTime;
		if (num2 > 0.0)
		{
			timeLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_time"), UIMarkup.GetTimeString(num2));
		}
		else
		{
			DBG.Log("Negative attack time detected", DBG.LogSeverity.ERROR);
			timeLabel.text = string.Empty;
		}
		resultsLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_stars"), NumericFormatter.ToDelimitedString(ahd.starsWon));
		resourcesTakenTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_resources_taken");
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
		int result = 0;
		// A gameDataVersion that does not parse leaves result at 0, which never exceeds the replay
		// data version, so it never hides the revenge button by itself.
		int.TryParse(ahd.gameDataVersion, out result);
		// Revenge is offered only on a defense entry that is not itself a revenge, has not already
		// been revenged, and whose data version is not newer than this client's.
		if (m_ahd.isRevengeAttack || ahd.revenged || !defense || replayDataVersion < (double)result)
		{
			revengeButton.gameObject.SetActive(false);
		}
		else
		{
			revengeButton.gameObject.SetActive(true);
			revengeButton.transform.position = new Vector3(revengeButton.transform.position.x, revengeButton.transform.position.y, 0f);
		}
		// With matchmaking down the revenge button stays clickable but is drawn as dead;
		// RevengeButtonDelegate then shows the matchmaking-down popup instead of attacking.
		if (GlobalVars.matchmakingUnavailable)
		{
			UISprite uISprite = revengeButton.transform.Find("BackgroundGradient").GetComponent<UISprite>();
			if (uISprite != null)
			{
				uISprite.spriteName = "ButtonDEAD";
			}
			UIButton component = revengeButton.GetComponent<UIButton>();
			if (component != null)
			{
				component.normalSprite = "ButtonDEAD";
				component.hoverSprite = "ButtonDEAD";
				component.pressedSprite = "ButtonDEAD";
			}
		}
		// A replay recorded with another replay data version gets its button moved to z -100
		// rather than deactivated; a matching version puts it back at z 0, so a reused slot does
		// not keep the old depth.
		if (ahd.replayVer != GlobalVars.ReplayDataVersion)
		{
			replayButton.transform.position = new Vector3(replayButton.transform.position.x, replayButton.transform.position.y, -100f);
		}
		else
		{
			replayButton.transform.position = new Vector3(replayButton.transform.position.x, replayButton.transform.position.y, 0f);
		}
		// Built before the info window handlers so the troop grid is populated whichever way the
		// slot is opened.
		UpdateUnitsUsed();
		claimLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_claim_reward");
		claimButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_claim_reward_button");
		UIEventListener.Get(slotButton).onClick = delegate
		{
			DBG.AddEventHistory("ahd_inspect_click");
			// Visibility is read before HideInfoWins closes every slot's window, so a second click
			// on the same slot closes it instead of reopening it.
			bool activeSelf = infoWindow.activeSelf;
			WinMgr.GetInstance().attackHistoryWin.HideInfoWins();
			if (!activeSelf)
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
		UIEventListener.Get(shareButton).onClick = delegate
		{
			DBG.AddEventHistory("ahd_share_replay_click");
			// Sharing goes through chat, so with chat disconnected the click does nothing and
			// gives no message.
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
		// Share is offered only for replays in the current data version, with sharing enabled and
		// outside friendly battles; the same condition decides whether the info window may show at
		// all.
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
		if (attackerChallengeRankLabel != null)
		{
			// Rank is the zero-based list index shifted to start at 1.
			attackerChallengeRankLabel.text = (index + 1).ToString();
		}
		if (battleTimeLabel != null)
		{
			battleTimeLabel.text = UIMarkup.GetTimeString(ahd.attackLength);
		}
		if (percentLabel != null)
		{
			percentLabel.text = ahd.damage + "%";
		}
		// The info window always starts closed; it opens only through the slot button.
		SetEnableInfoWindow(false);
	}

	private void VisitPlayer(PlayerID id)
	{
		SetEnableInfoWindow(false);
		WinMgr.GetInstance().HideLeaderboard();
		Main.GetInstance().StartPlayerVisit(id, false);
	}

	/// <summary>
	/// Ends with the window shown only if shouldShowInfo is true, so slots without share support
	/// never show it even when asked.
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

	private void ReplayButtonDelegate(GameObject go)
	{
		// While another token claim is in progress replays are refused, to avoid two server flows
		// at once.
		if (InboxSlotController.isClaimingAnotherToken)
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
		}
		else
		{
			// A replayId of 0 means there is no replay to fetch. The global flag blocks a second
			// request while one is loading; it is set here and not cleared in this class.
			if (m_ahd.replayId == 0 || GlobalVars.isInReplayInitialization)
			{
				return;
			}
			GlobalVars.isInReplayInitialization = true;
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
			// Attacking ends the player's own shield, so an active, visible shield asks for
			// confirmation first; a hidden shield skips the prompt.
			if (playerStatusModel.shieldEndTime - Main.getTime() > 0.0 && !playerStatusModel.shieldHidden)
			{
				string withLoc = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_treaty_title");
				string withLoc2 = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_treaty_cancel");
				WinMgr.GetInstance().ShowYesNoPopup(withLoc, withLoc2, delegate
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
	/// Gems come from defenseReward; gold, food and oil refunds are boost_storage_refund percent of
	/// what was stolen, truncated. For example refund 25 and 1,000 gold stolen gives 250 gold, and
	/// amounts that truncate to 0 are skipped.
	/// </summary>
	private void ClaimButtonDelegate(GameObject go)
	{
		if (m_ahd.redeemed)
		{
			return;
		}
		PlayerModel pm = Main.GetInstance().pm;
		int num = m_ahd.defenseReward;
		TagEnum tagEnum = TagEnum.GEMS;
		// Each currency is added locally and logged to analytics before the server call; the
		// server is told once, after all grants.
		pm.SimAdd(tagEnum, num);
		int totalStat = pm.GetTotalStat(tagEnum);
		int totalMaxStat = pm.GetTotalMaxStat(tagEnum);
		Analytics.Platform.EarnEvent("defend", "battle", m_ahd.attacker.id.ToString(), tagEnum, num, 0, 0, 0, 0, "pvp", m_ahd.troopsDestroyed, 0, 0, totalStat, totalMaxStat);
		if (m_ahd.boost_storage_refund > 0)
		{
			num = (int)((float)m_ahd.boost_storage_refund / 100f * (float)m_ahd.goldStolen);
			if (num > 0)
			{
				tagEnum = TagEnum.GOLD;
				pm.SimAdd(tagEnum, num);
				totalStat = pm.GetTotalStat(tagEnum);
				totalMaxStat = pm.GetTotalMaxStat(tagEnum);
				Analytics.Platform.EarnEvent("defend", "battle", m_ahd.attacker.id.ToString(), tagEnum, num, 0, 0, 0, 0, "pvp", m_ahd.boost_storage_refund, 0, 0, totalStat, totalMaxStat);
			}
			num = (int)((float)m_ahd.boost_storage_refund / 100f * (float)m_ahd.foodStolen);
			if (num > 0)
			{
				tagEnum = TagEnum.FOOD;
				pm.SimAdd(tagEnum, num);
				totalStat = pm.GetTotalStat(tagEnum);
				totalMaxStat = pm.GetTotalMaxStat(tagEnum);
				Analytics.Platform.EarnEvent("defend", "battle", m_ahd.attacker.id.ToString(), tagEnum, num, 0, 0, 0, 0, "pvp", m_ahd.boost_storage_refund, 0, 0, totalStat, totalMaxStat);
			}
			num = (int)((float)m_ahd.boost_storage_refund / 100f * (float)m_ahd.oilStolen);
			if (num > 0)
			{
				tagEnum = TagEnum.OIL;
				pm.SimAdd(tagEnum, num);
				totalStat = pm.GetTotalStat(tagEnum);
				totalMaxStat = pm.GetTotalMaxStat(tagEnum);
				Analytics.Platform.EarnEvent("defend", "battle", m_ahd.attacker.id.ToString(), tagEnum, num, 0, 0, 0, 0, "pvp", m_ahd.boost_storage_refund, 0, 0, totalStat, totalMaxStat);
			}
		}
		// Marked redeemed before saving so the claim panel stays hidden after a reload and the
		// reward cannot be claimed twice from this entry.
		m_ahd.redeemed = true;
		Main.GetInstance().GetServer().ClaimAttackHistoryReward(Main.GetInstance().player.id, m_ahd);
		Main.GetInstance().SavePlayerState();
		AnimateClaim();
	}

	/// <summary>
	/// Fills the result text from the viewer's side. For an attack, any star is a victory; for a
	/// defense, zero stars is a victory. If neither flag is set, only the grid is repositioned.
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
			string text = UIMarkup.darkGreenColor;
			text += UIMarkup.goldIcon + NumericFormatter.ToDelimitedString(ahd.goldStolen);
			text = text + "  " + UIMarkup.foodIcon + NumericFormatter.ToDelimitedString(ahd.foodStolen);
			// Gold and food are always listed, even at 0; oil, fragments and trade goods appear
			// only when present.
			if (ahd.oilStolen > 0)
			{
				text = text + "  " + UIMarkup.oilIcon + NumericFormatter.ToDelimitedString(ahd.oilStolen);
			}
			if (Util.HasActiveMuseum() && ahd.fragmentsAwarded > 0)
			{
				text = text + " " + UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT) + NumericFormatter.ToDelimitedString(ahd.fragmentsAwarded);
			}
			foreach (KeyValuePair<TagEnum, int> item in ahd.tradeGoodsStolen._foreach())
			{
				text = text + " " + UIMarkup.GetResourceTextIcon(item.Key) + NumericFormatter.ToDelimitedString(item.Value);
			}
			if (ahd.awardedNatTradeGood.Value > 0)
			{
				text = text + " " + UIMarkup.GetResourceTextIcon(ahd.awardedNatTradeGood.Key) + NumericFormatter.ToDelimitedString(ahd.awardedNatTradeGood.Value);
				int totalStat = Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_LEADER_MOCTEZUMA);
				// A bonus national trade good shows on attacks only if the player has the
				// TECH_LEADER_MOCTEZUMA stat; defense entries show it whenever the key is set.
				if (ahd.bonusNatTradeGood.Key != 0 && totalStat > 0)
				{
					text = text + " " + UIMarkup.GetResourceTextIcon(ahd.bonusNatTradeGood.Key) + NumericFormatter.ToDelimitedString(ahd.bonusNatTradeGood.Value);
				}
			}
			resourcesTakenLabel.text = text;
			claimPanel.SetActive(false);
			// In a friendly battle the attacker's own name and alliance are shown; otherwise the
			// opponent is the attackee.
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
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			// These refunds must match the amounts ClaimButtonDelegate grants, so the panel never
			// promises a reward the claim would not give.
			if (m_ahd.boost_storage_refund > 0)
			{
				num = (int)((float)m_ahd.boost_storage_refund / 100f * (float)m_ahd.goldStolen);
				num2 = (int)((float)m_ahd.boost_storage_refund / 100f * (float)m_ahd.foodStolen);
				if (m_ahd.oilStolen > 0)
				{
					num3 = (int)((float)m_ahd.boost_storage_refund / 100f * (float)m_ahd.oilStolen);
				}
			}
			// The claim panel appears only for unredeemed entries with at least one non-zero
			// reward.
			if (!m_ahd.redeemed && (m_ahd.defenseReward > 0 || num > 0 || num2 > 0 || num3 > 0))
			{
				claimPanel.SetActive(true);
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				if (ahd.defenseReward > 0)
				{
					stringBuilder.Append(NumericFormatter.ToDelimitedString(ahd.defenseReward)).Append("[crown] ");
				}
				if (num > 0)
				{
					stringBuilder.Append(NumericFormatter.ToDelimitedString(num)).Append(UIMarkup.GetResourceTextIcon(TagEnum.GOLD)).Append(" ");
				}
				if (num2 > 0)
				{
					stringBuilder.Append(NumericFormatter.ToDelimitedString(num2)).Append(UIMarkup.GetResourceTextIcon(TagEnum.FOOD)).Append(" ");
				}
				if (num3 > 0)
				{
					stringBuilder.Append(NumericFormatter.ToDelimitedString(num3)).Append(UIMarkup.GetResourceTextIcon(TagEnum.OIL)).Append(" ");
				}
				claimAmountLabel.text = stringBuilder.ToString();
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
			string text2 = UIMarkup.errorColor;
			text2 += UIMarkup.goldIcon + NumericFormatter.ToDelimitedString(ahd.goldStolen);
			text2 = text2 + "  " + UIMarkup.foodIcon + NumericFormatter.ToDelimitedString(ahd.foodStolen);
			if (ahd.oilStolen > 0)
			{
				text2 = text2 + "  " + UIMarkup.oilIcon + NumericFormatter.ToDelimitedString(ahd.oilStolen);
			}
			if (Util.HasActiveMuseum() && ahd.fragmentsAwarded > 0)
			{
				text2 = text2 + UIMarkup.GetResourceTextIcon(TagEnum.MYSTERIOUS_FRAGMENT) + NumericFormatter.ToDelimitedString(ahd.fragmentsAwarded);
			}
			foreach (KeyValuePair<TagEnum, int> item2 in ahd.tradeGoodsStolen._foreach())
			{
				text2 = text2 + " " + UIMarkup.GetResourceTextIcon(item2.Key) + NumericFormatter.ToDelimitedString(item2.Value);
			}
			if (ahd.awardedNatTradeGood.Value > 0)
			{
				text2 = text2 + " " + UIMarkup.GetResourceTextIcon(ahd.awardedNatTradeGood.Key) + NumericFormatter.ToDelimitedString(ahd.awardedNatTradeGood.Value);
				if (ahd.bonusNatTradeGood.Key != 0)
				{
					text2 = text2 + " " + UIMarkup.GetResourceTextIcon(ahd.bonusNatTradeGood.Key) + NumericFormatter.ToDelimitedString(ahd.bonusNatTradeGood.Value);
				}
			}
			resourcesTakenLabel.text = text2;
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
		troopsGrid.Reposition();
		troopsScrollView.ResetPosition();
	}

	public void AnimateClaim()
	{
		// Plays forward when the panel is visible and in reverse otherwise, so the same tweens
		// both reveal and dismiss it.
		if (claimPanel.activeInHierarchy)
		{
			UITweener[] array = claimTweens;
			foreach (UITweener uITweener in array)
			{
				uITweener.PlayForward();
			}
		}
		else
		{
			UITweener[] array2 = claimTweens;
			foreach (UITweener uITweener2 in array2)
			{
				uITweener2.PlayReverse();
			}
		}
	}

	/// <summary>
	/// SetStarsInactive must run first; this only raises alpha for earned star types and never
	/// lowers any.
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
	/// Air and barracks boosts count only if matching units or troop spells were used; every other
	/// boost counts as consumed.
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

	private void UpdateUnitsUsed()
	{
		// Rebuilt from scratch on every init, so reused slots never keep troops from an earlier
		// entry.
		Util.DestroyChildren(troopsGrid.gameObject);
		m_slotSpriteModelsByName = new Dictionary<string, HistorySlotUnitSpriteModel>();
		foreach (TroopModel item in m_ahd.troopsUsed)
		{
			if (Util.IsHiddenInAttackHistory(item.troopType))
			{
				continue;
			}
			// The static cache key joins type, level and lowercased nation, so the same unit from
			// two nations resolves separately. The cache lives for the whole process.
			string key = item.troopType.ToString() + item.level + item.nation.ToString().ToLower();
			string value;
			if (!m_spriteNameCache.ContainsKey(key))
			{
				value = Util.GetUnitSpriteName(item.troopType, item.level, item.nation.ToString().ToLower());
				m_spriteNameCache[key] = value;
			}
			else
			{
				value = m_spriteNameCache[key];
			}
			// Troops sharing a sprite merge into one slot, and the first model seen stands for the
			// group.
			if (!m_slotSpriteModelsByName.ContainsKey(value))
			{
				m_slotSpriteModelsByName[value] = new HistorySlotUnitSpriteModel();
				m_slotSpriteModelsByName[value].amount = 0;
				m_slotSpriteModelsByName[value].spriteName = value;
				m_slotSpriteModelsByName[value].troopModel = item;
			}
			// Air units take the largest numOffset seen rather than counting each entry; other
			// troops add 1 per entry.
			if (Util.IsAirUnit(item.troopType))
			{
				m_slotSpriteModelsByName[value].amount = Mathf.Max(m_slotSpriteModelsByName[value].amount, item.numOffset);
			}
			else
			{
				m_slotSpriteModelsByName[value].amount++;
			}
		}
		Dictionary<string, GameObject> dictionary = new Dictionary<string, GameObject>();
		foreach (KeyValuePair<string, HistorySlotUnitSpriteModel> item2 in m_slotSpriteModelsByName)
		{
			string key2 = item2.Key;
			HistorySlotUnitSpriteModel value2 = item2.Value;
			GameObject gameObject = CreateSlot(key2);
			// The unknown army slot has no troop model to show, so it keeps only its sprite.
			if (key2 != "event_summon_unknown_army")
			{
				gameObject.GetComponent<InfoWinTroopController>().InitTroopModel(value2.troopModel);
			}
			GameObject gameObject2 = gameObject.transform.Find("GeneralLevel").gameObject;
			if (Util.IsGeneral(value2.troopModel.troopType))
			{
				gameObject2.SetActive(true);
				UILabel component = gameObject2.transform.Find("LevelLabel").GetComponent<UILabel>();
				component.text = value2.troopModel.level.ToString();
			}
			else
			{
				gameObject2.SetActive(false);
			}
			dictionary.Add(key2, gameObject);
			UILabel component2 = gameObject.transform.Find("AmountLabel").GetComponent<UILabel>();
			component2.gameObject.SetActive(true);
			component2.text = value2.amount.ToString();
		}
		Dictionary<TagEnum, int> dictionary2 = new Dictionary<TagEnum, int>();
		foreach (TagEnum item3 in m_ahd.tacticsUsed)
		{
			// Tag 0, perpetual_rally and unknown_army are left out of normal spell slots;
			// unknown_army gets a shared generic slot below.
			if (item3 != 0 && item3 != TagEnum.perpetual_rally && item3 != TagEnum.unknown_army)
			{
				string stringFromTag = Tag.GetStringFromTag(item3);
				// A tactic whose tag string matches an existing slot name bumps that slot's count
				// instead of adding a new one.
				if (dictionary.ContainsKey(stringFromTag))
				{
					GameObject slot = dictionary[stringFromTag];
					UpdateSlotCount(slot, item3);
					continue;
				}
				// Stronghold air mercenaries are counted here and drawn later as troop slots, one
				// per type with the total amount.
				if (Util.IsStrongholdAirMerc(item3))
				{
					if (dictionary2.ContainsKey(item3))
					{
						dictionary2[item3]++;
					}
					else
					{
						dictionary2[item3] = 1;
					}
					continue;
				}
				TagEnum tactic = item3;
				GameObject gameObject3 = CreateSlotSpell(tactic);
				// A tactic without a recorded level is shown at level 1.
				int level = 1;
				if (m_ahd.tacticsUsedLevels.ContainsKey(tactic))
				{
					level = m_ahd.tacticsUsedLevels[tactic];
				}
				gameObject3.GetComponent<InfoWinTroopController>().InitSpell(stringFromTag, level);
				dictionary.Add(stringFromTag, gameObject3);
			}
			else if (item3 == TagEnum.unknown_army)
			{
				string text = "event_summon_unknown_army";
				if (dictionary.ContainsKey(text))
				{
					GameObject slot2 = dictionary[text];
					UpdateSlotCount(slot2, item3);
					continue;
				}
				GameObject value3 = CreateSlot(text);
				dictionary.Add(text, value3);
			}
		}
		foreach (KeyValuePair<TagEnum, int> item4 in dictionary2)
		{
			TagEnum key3 = item4.Key;
			int value4 = item4.Value;
			int level2 = 1;
			if (m_ahd.tacticsUsedLevels.ContainsKey(key3))
			{
				level2 = m_ahd.tacticsUsedLevels[key3];
			}
			TroopModel troopModel = new TroopModel(key3, level2, TagEnum.DEFAULT, value4);
			string unitSpriteName = Util.GetUnitSpriteName(troopModel.troopType, troopModel.level, string.Empty);
			GameObject gameObject4 = CreateSlot(unitSpriteName);
			gameObject4.GetComponent<InfoWinTroopController>().InitTroopModel(troopModel);
			UILabel component3 = gameObject4.transform.Find("AmountLabel").GetComponent<UILabel>();
			component3.gameObject.SetActive(true);
			component3.text = value4.ToString();
		}
		foreach (TagEnum item5 in m_ahd.blessingsUsed)
		{
			// Boosts that did not affect anything in this battle are not shown.
			if (!ConsumedInBattle(item5, m_ahd.troopsUsed, m_ahd.tacticsUsed))
			{
				continue;
			}
			if (item5 != 0 && item5 != TagEnum.unknown_army)
			{
				string stringFromTag2 = Tag.GetStringFromTag(item5);
				if (dictionary.ContainsKey(stringFromTag2))
				{
					GameObject slot3 = dictionary[stringFromTag2];
					UpdateSlotCount(slot3, item5);
					continue;
				}
				GameObject gameObject5 = CreateSlot(stringFromTag2);
				gameObject5.GetComponent<InfoWinTroopController>().InitBlessing(item5, null, m_ahd.attacker.id == Main.GetInstance().player.id.id);
				dictionary.Add(stringFromTag2, gameObject5);
			}
			else if (item5 == TagEnum.unknown_army)
			{
				string text2 = "event_summon_unknown_army";
				if (dictionary.ContainsKey(text2))
				{
					GameObject slot4 = dictionary[text2];
					UpdateSlotCount(slot4, item5);
					continue;
				}
				GameObject value5 = CreateSlot(text2);
				dictionary.Add(text2, value5);
			}
		}
		// Deferred reposition, since slots were created this frame.
		troopsGrid.repositionNow = true;
	}

	/// <summary>
	/// The label must hold a plain integer; CreateSlot and CreateSlotSpell seed it with "1".
	/// Recursive-cast spells hide the amount, but the count still increases.
	/// </summary>
	private void UpdateSlotCount(GameObject slot, TagEnum key)
	{
		UILabel component = slot.transform.Find("AmountLabel").GetComponent<UILabel>();
		SpellConfig spellConfig = SpellConfig.Get(key);
		if (spellConfig != null)
		{
			component.gameObject.SetActive(!spellConfig.recursiveCast);
		}
		// Convert.ToInt32 throws if the label text is not numeric.
		int num = Convert.ToInt32(component.text);
		component.text = (num + 1).ToString();
	}

	private GameObject CreateSlot(string spriteName)
	{
		GameObject gameObject = NGUITools.AddChild(troopsGrid.gameObject, troopSlot);
		gameObject.SetActive(true);
		NGUITools.SetActive(gameObject, true);
		UISprite component = gameObject.transform.Find("ClippingWin/FrontSprite").GetComponent<UISprite>();
		component.SetUISpriteNameUsingXmlId(spriteName);
		Transform transform = gameObject.transform.Find("AmountLabel");
		transform.gameObject.SetActive(true);
		transform.GetComponent<UILabel>().text = "1";
		WinMgr.MakePixelPerfectTimesPercent(gameObject.transform.Find("ClippingWin/FrontSprite").GetComponent<UISprite>(), 0.9f);
		return gameObject;
	}

	/// <summary>
	/// Summon spells show the first summoned troop's sprite inside the flag container; other spells
	/// use the spell sprite at their recorded level, or level 1 when none is recorded in
	/// tacticsUsedLevels.
	/// </summary>
	private GameObject CreateSlotSpell(TagEnum spell_type)
	{
		GameObject gameObject = NGUITools.AddChild(troopsGrid.gameObject, troopSlot);
		gameObject.SetActive(true);
		NGUITools.SetActive(gameObject, true);
		UISprite component = gameObject.transform.Find("ClippingWin/FrontSprite").GetComponent<UISprite>();
		UISprite component2 = gameObject.transform.Find("ClippingWin/TroopFlagContainer/TroopSprite").GetComponent<UISprite>();
		GameObject gameObject2 = gameObject.transform.Find("ClippingWin/TroopFlagContainer").gameObject;
		if (Util.ShouldShowTroopFlagContainer(spell_type))
		{
			gameObject2.SetActive(true);
			component.gameObject.SetActive(false);
			SpellEffectConfig summonTroopEffect = SpellConfig.GetSummonTroopEffect(spell_type);
			// Writes this component's GameObject name, not the new slot's.
			base.name = Tag.GetStringFromTag(spell_type);
			string unitSpriteName = Util.GetUnitSpriteName(summonTroopEffect.summonedTroopKeys[0], summonTroopEffect.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(summonTroopEffect.summonedTroopNations[0]));
			component2.SetUISpriteNameUsingXmlId(unitSpriteName);
			WinMgr.MakePixelPerfectTimesPercent(component2, 0.7f);
		}
		else
		{
			gameObject2.SetActive(false);
			component.gameObject.SetActive(true);
			int level = 1;
			if (m_ahd.tacticsUsedLevels.ContainsKey(spell_type))
			{
				level = m_ahd.tacticsUsedLevels[spell_type];
			}
			base.name = Util.GetSpellSpriteName(spell_type, level);
			component.SetUISpriteNameUsingXmlId(base.name);
			WinMgr.MakePixelPerfectTimesPercent(component, 0.9f);
		}
		Transform transform = gameObject.transform.Find("AmountLabel");
		SpellConfig spellConfig = SpellConfig.Get(spell_type);
		transform.gameObject.SetActive(!spellConfig.recursiveCast);
		transform.GetComponent<UILabel>().text = "1";
		return gameObject;
	}

	private void Revenge()
	{
		// Loading bar budget is 6.5, of which 2.5 is the status fetch step.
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
				// Revenge is refused for a target under a shield or one that has played within
				// OFFLINE_TIMEOUT; the shield check comes first.
				double num = Main.getUnwarpedTime() - psm.lastTimePlayed;
				double num2 = psm.shieldEndTime - Main.getUnwarpedTime();
				if (num2 > 0.0)
				{
					GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_unable_treaty"), Util.TotallyUnEscape(m_player.name)));
					WinMgr.GetInstance().SetLoadingWinActive(false);
				}
				else if (num < (double)GlobalVars.OFFLINE_TIMEOUT)
				{
					GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_unable_online"), Util.TotallyUnEscape(m_player.name)));
					WinMgr.GetInstance().SetLoadingWinActive(false);
				}
				else
				{
					// The server can still refuse if someone else is already attacking the target.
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
							// Starting the attack removes the attacker's own remaining shield and
							// pushes the new end time to the server and the HUD.
							if (playerStatusModel.shieldEndTime - Main.getTime() > 0.0)
							{
								playerStatusModel.shieldEndTime = Main.getTime();
								PlayerStatusQuery.Update(playerStatusModel, false, false);
								Analytics.Platform.ShieldEvent("off", "attack");
								HudWinController hudWin = WinMgr.GetInstance().hudWin;
								hudWin.SetShieldEndTime(playerStatusModel.shieldEndTime);
							}
							Main.GetInstance().StartPlayerAttack(m_player, psm.rating_delta, psm, true, psm.loss_rating_delta);
						}
					});
				}
			}
		});
	}

	public void HandleChatStatusChange()
	{
		Util.EnableOtherButton(shareButton.GetComponent<UIButton>(), Main.GetInstance().pm.cm.IsChatConnected());
	}
}
