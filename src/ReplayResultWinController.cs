/*
 * Fills the results window after a replay from Main's battle manager and a BattleConfig. Show runs
 * optional replay validation and sets the localized titles, the winner banner, the star animation
 * and the player details. It then adds resource and trade-good totals, a headline chosen from the
 * viewer's side and the victory count, and a grid of troops and spells used. The troop slot
 * template is prepared only on the first Show. GoHomeButtonCallback resets the stars, releases an
 * unstarted friendly challenge and leaves the battle.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ReplayResultWinController : MonoBehaviour
{
	/// <summary>
	/// Show calls this only while m_initOnceComplete is false, so the template is moved under this
	/// window and hidden just once.
	/// </summary>
	private void InitOnce()
	{
		this.m_initOnceComplete = true;
		Util.Parent(this.troopSlot, base.gameObject);
		this.troopSlot.SetActive(false);
	}

	public void Show(BattleConfig battleConfig)
	{
		// The validation text is discarded. The replay's terminal attack history is used when
		// present, otherwise the battle manager's.
		if (GlobalVars.ENABLE_VALIDATE_REPLAYS)
		{
			if (Main.GetInstance().GetReplay().terminalAHDForValidation != null)
			{
				string text = null;
				Util.ValidateReplayResultsByAttackHistory(Main.GetInstance().GetReplay().terminalAHDForValidation, ref text);
			}
			else
			{
				string text2 = null;
				Util.ValidateReplayResultsByAttackHistory(Main.GetInstance().battleMgr.Replay_Attack_History_Data, ref text2);
			}
		}
		StringBuilder stringBuilder = new StringBuilder();
		this.goHomeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_home_button");
		this.armyUsedTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_army_dead");
		this.attackerLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_attacker");
		this.defenderLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_defender");
		this.attackerLootTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_loot_stolen");
		this.defenderLootTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_loot_available");
		this.attackerGoodsTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_goods_stolen");
		this.defenderGoodsTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_goods_available");
		this.totalDamageTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_damage");
		this.friendlyBattleInfoLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_info_help");
		this.friendlyBattleInfoLabelBottom.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_info_help");
		this.shareButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("attack_history_share_replay_button");
		if (!this.m_initOnceComplete)
		{
			this.InitOnce();
		}
		BattleMgr battleMgr = Main.GetInstance().battleMgr;
		if (Main.GetInstance().IsInFriendlyBattle())
		{
			this.friendlyBattleInfoLabel.gameObject.SetActive(true);
			this.friendlyBattleInfoLabelBottom.gameObject.SetActive(true);
		}
		else
		{
			this.friendlyBattleInfoLabel.gameObject.SetActive(false);
			this.friendlyBattleInfoLabelBottom.gameObject.SetActive(false);
		}
		this.attackerOutcome.transform.Find("Label").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_winner");
		this.defenderOutcome.transform.Find("Label").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_winner");
		// A count of 0 shows the defender's winner banner, and any other count shows the
		// attacker's. Both banners carry the same localized text.
		int victoryCount = battleMgr.GetVictoryCount();
		if (victoryCount == 0)
		{
			this.defenderOutcome.SetActive(true);
			this.attackerOutcome.SetActive(false);
		}
		else
		{
			this.defenderOutcome.SetActive(false);
			this.attackerOutcome.SetActive(true);
		}
		base.gameObject.SetActive(true);
		this.resultVictoryStars.ResetStars();
		this.resultVictoryStars.Show();
		this.resultVictoryStars.GetComponent<UIGrid>().Reposition();
		// Stars are reset, shown and repositioned now. The animation call is handed to
		// Util.WaitForNextFrame with an empty completion callback.
		Util.WaitForNextFrame(delegate
		{
			this.resultVictoryStars.Animate(delegate()
			{
			});
		});
		this.m_battleConfig = battleConfig;
		this.attackerName.text = this.m_battleConfig.attackerModel.GetLeagueIcon() + " " + Util.TotallyUnEscape(this.m_battleConfig.attackerModel.id.name);
		this.defenderName.text = this.m_battleConfig.defenderModel.GetLeagueIcon() + " " + Util.TotallyUnEscape(this.m_battleConfig.defenderModel.id.name);
		this.totalDamageLabel.text = battleMgr.GetDamagePercent().ToString() + "%";
		this.attackerAlliance.text = this.m_battleConfig.attackerModel.GetAllianceCrestIcon() + Util.TotallyUnEscape(this.m_battleConfig.attackerModel.GetAllianceName());
		this.defenderAlliance.text = Util.TotallyUnEscape(this.m_battleConfig.defenderModel.GetAllianceName()) + this.m_battleConfig.defenderModel.GetAllianceCrestIcon();
		this.attackerNationAge.text = NationConfig.Get(this.m_battleConfig.attackerModel.GetNation()).GetDisplayName() + " - " + Age.GetAgeName(this.m_battleConfig.attackerModel.GetAge());
		this.defenderNationAge.text = NationConfig.Get(this.m_battleConfig.defenderModel.GetNation()).GetDisplayName() + " - " + Age.GetAgeName(this.m_battleConfig.defenderModel.GetAge());
		this.attackerLevel.text = this.m_battleConfig.attackerModel.GetLevel().ToString();
		this.defenderLevel.text = this.m_battleConfig.defenderModel.GetLevel().ToString();
		this.defenderGold.text = "[coin]" + NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.GOLD));
		this.defenderFood.text = "[food]" + NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.FOOD));
		this.attackerGold.text = "[coin]" + NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.GOLD));
		this.attackerFood.text = "[food]" + NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.FOOD));
		// Oil appears only when the attacker's STAT_SHOULD_SHOW_OIL is positive and either the
		// defender's remaining oil or the looted oil is positive. Example: with the stat at 1 and
		// both amounts 0, both labels are emptied.
		if (battleMgr.GetAttackerModel().GetTotalStat(TagEnum.STAT_SHOULD_SHOW_OIL) > 0 && (battleMgr.GetResource(TagEnum.OIL) > 0 || battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.OIL) > 0))
		{
			this.defenderOil.text = UIMarkup.oilIcon + NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.OIL));
			this.attackerOil.text = UIMarkup.oilIcon + NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.OIL));
		}
		else
		{
			this.defenderOil.text = string.Empty;
			this.attackerOil.text = string.Empty;
		}
		// flag is true when the viewer counts as the defending side: either the viewer is the
		// defender, or the viewer is neither player but shares the defender's clan id. Being the
		// attacker outranks a shared clan.
		bool flag = false;
		if (this.m_battleConfig.defenderModel.id.id == Main.GetInstance().pm.id.id)
		{
			flag = true;
		}
		else if (this.m_battleConfig.attackerModel.id.id == Main.GetInstance().pm.id.id)
		{
			flag = false;
		}
		else if (this.m_battleConfig.defenderModel.GetClanId2() == Main.GetInstance().pm.GetClanId2())
		{
			flag = true;
		}
		// For the defending side, a count of 0 shows the victory_3 text and anything else shows
		// defeat_1. Otherwise 0 maps to defeat_1, 1 or 2 to victory_1, 3 or 4 to victory_3, and 5
		// to victory_5. Any other count leaves the label's previous text.
		if (flag)
		{
			if (victoryCount == 0)
			{
				this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_3");
			}
			else
			{
				this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_defeat_1");
			}
		}
		else if (victoryCount == 0)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_defeat_1");
		}
		else if (victoryCount == 1)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_1");
		}
		else if (victoryCount == 2)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_1");
		}
		else if (victoryCount == 3)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_3");
		}
		else if (victoryCount == 4)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_3");
		}
		else if (victoryCount == 5)
		{
			this.victoryLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_results_victory_5");
		}
		// Each available trade good adds a space followed by its text icon.
		stringBuilder.Clear();
		foreach (TagEnum tag in battleMgr.GetAvailableTradeGoods())
		{
			stringBuilder.Append(" ").Append(UIMarkup.GetResourceTextIcon(tag));
		}
		this.availableResources.text = stringBuilder.ToString();
		stringBuilder.Clear();
		// Each looted collectible except TagEnum.unknown adds its icon, its count and a space.
		// Example: three of one good yields its icon followed by "3 ".
		Dictionary<TagEnum, int> lootedCollectibles = battleMgr.GetLootedCollectibles();
		foreach (TagEnum tagEnum in lootedCollectibles.Keys)
		{
			if (tagEnum != TagEnum.unknown)
			{
				stringBuilder.Append(UIMarkup.GetResourceTextIcon(tagEnum)).Append(lootedCollectibles[tagEnum]).Append(" ");
			}
		}
		// The awarded national good is listed only when attack history exists, the attacker's
		// embassy stat is positive, and the award has a known key and a positive count. The bonus
		// good is listed only after that; it also needs a known key and a positive
		// TECH_LEADER_MOCTEZUMA stat, and its count is not checked.
		if (battleMgr.Replay_Attack_History_Data != null)
		{
			int totalStat = battleMgr.GetAttackerModel().GetTotalStat(TagEnum.STAT_HAS_ACTIVE_EMBASSY);
			KeyValuePair<TagEnum, int> awardedNatTradeGood = battleMgr.Replay_Attack_History_Data.awardedNatTradeGood;
			if (totalStat > 0 && awardedNatTradeGood.Key != TagEnum.unknown && awardedNatTradeGood.Value > 0)
			{
				stringBuilder.Append(UIMarkup.GetResourceTextIcon(awardedNatTradeGood.Key)).Append(awardedNatTradeGood.Value).Append(" ");
				KeyValuePair<TagEnum, int> bonusNatTradeGood = battleMgr.Replay_Attack_History_Data.bonusNatTradeGood;
				int totalStat2 = battleMgr.GetAttackerModel().GetTotalStat(TagEnum.TECH_LEADER_MOCTEZUMA);
				if (bonusNatTradeGood.Key != TagEnum.unknown && totalStat2 > 0)
				{
					stringBuilder.Append(UIMarkup.GetResourceTextIcon(bonusNatTradeGood.Key)).Append(bonusNatTradeGood.Value).Append(" ");
				}
			}
		}
		this.stolenResources.text = stringBuilder.ToString();
		// Old slots are cleared first. With the defensive bonus, the grid shows dead troops and
		// dead donated troops; otherwise it shows the spent ones. Spent mercenaries appear in both
		// cases, and num is not read afterwards.
		Util.DestroyChildren(this.usedTroopsGrid.gameObject, true, 0);
		GameObject gameObject = this.usedTroopsGrid.gameObject;
		GameObject slot = this.troopSlot;
		PlayerModel attackerModel = this.m_battleConfig.attackerModel;
		int num = 0;
		if (battleMgr.GetDefensiveBonus())
		{
			Util.DisplayTroopsOnResultWin(Main.GetInstance().battleMgr.GetDeadTroops(true), Main.GetInstance().battleMgr.GetSpentMercenaries(), Main.GetInstance().battleMgr.GetDeadDonatedTroops(), gameObject, slot, attackerModel, ref num);
		}
		else
		{
			Util.DisplayTroopsOnResultWin(Main.GetInstance().battleMgr.GetSpentTroops(), Main.GetInstance().battleMgr.GetSpentMercenaries(), Main.GetInstance().battleMgr.GetSpentDonatedTroops(), gameObject, slot, attackerModel, ref num);
		}
		// The attacker's tactics deploy count is reset after the troops are drawn and before
		// spells are added to the same grid. A single Reposition then lays out both.
		attackerModel.sm.ResetTroopTacticsDeployCount();
		Util.DisplaySpellsOnResultWin(Main.GetInstance().battleMgr.GetSpellsUsed(), gameObject, slot, attackerModel);
		this.usedTroopsGrid.Reposition();
		Util.EnableOtherButton(this.shareButton.GetComponent<UIButton>(), false);
	}

	/// <summary>
	/// Stars are reset before leaving. For a friendly battle the player never started, the
	/// challenge message stops updating and the player's attacked mark for that message id is
	/// cleared. The game then returns home and this window hides.
	/// </summary>
	public void GoHomeButtonCallback()
	{
		this.resultVictoryStars.ResetStars();
		if (Main.GetInstance().IsInFriendlyBattle() && !Main.GetInstance().battleMgr.DidPlayerStartAttack() && Main.GetInstance().battleMgr.GetBattleConfig().challengeMessage != null)
		{
			Main.GetInstance().battleMgr.GetBattleConfig().challengeMessage.isUpdating = false;
			Main.GetInstance().pm.ClearChallengeAttacked(Main.GetInstance().battleMgr.GetBattleConfig().challengeMessage.GetMessage().id);
		}
		Main.GetInstance().GoHomeFromBattle();
		base.gameObject.SetActive(false);
	}

	public UILabel victoryLabel;

	public UILabel attackerName;

	public UILabel defenderName;

	public UILabel attackerLabel;

	public UILabel defenderLabel;

	public UILabel attackerNationAge;

	public UILabel attackerAlliance;

	public UILabel attackerLevel;

	public UILabel defenderLevel;

	public UILabel defenderAlliance;

	public UILabel defenderNationAge;

	public UILabel attackerLootTitle;

	public UILabel defenderLootTitle;

	public UILabel attackerGoodsTitle;

	public UILabel defenderGoodsTitle;

	public UILabel attackerGold;

	public UILabel attackerFood;

	public UILabel attackerOil;

	public UILabel defenderGold;

	public UILabel defenderFood;

	public UILabel defenderOil;

	public UILabel availableResources;

	public UILabel stolenResources;

	public UIScrollView usedTroopsScrollView;

	public UILabel armyUsedTitleLabel;

	public UILabel goHomeButtonLabel;

	public GameObject boostButton;

	public UILabel boostLabel;

	public UIGrid usedTroopsGrid;

	/// <summary>
	/// Hidden template copied for troop and spell entries in usedTroopsGrid.
	/// </summary>
	public GameObject troopSlot;

	public GameObject shareButton;

	public UILabel shareButtonLabel;

	public UILabel totalDamageTitle;

	public UILabel totalDamageLabel;

	public UILabel friendlyBattleInfoLabel;

	public UILabel friendlyBattleInfoLabelBottom;

	/// <summary>
	/// Both banners need a child named Label, which Show fills with the winner text.
	/// </summary>
	public GameObject attackerOutcome;

	public GameObject defenderOutcome;

	/// <summary>
	/// Set by InitOnce, which limits the template setup to the first Show.
	/// </summary>
	private bool m_initOnceComplete;

	public ResultVictoryStarsController resultVictoryStars;

	private BattleConfig m_battleConfig;
}
