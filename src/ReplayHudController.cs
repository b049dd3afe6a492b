/*
 * Runs the replay HUD. Show fills both players' details, resource counters, oil columns and buff
 * icon rows from a BattleConfig and Main's battle manager. OnFixedUpdate then refreshes the loot
 * counters and the countdown on each tick. Init must run before use: it hides the template slots
 * and starts a coroutine that waits for the troop manager, fills the localized titles and raises
 * the initialized flag. The speed button, UpdateReplaySpeed and the pause toggle share playback
 * state through m_timeScale, m_userManipulated and the global paused flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReplayHudController : MonoBehaviour
{
	public bool IsInitialized()
	{
		return this.m_isInitialized;
	}

	public bool IsInitializing()
	{
		return this.m_isInitializing;
	}

	/// <summary>
	/// Can be called for each replay. Every section it touches is rebuilt or reset, so buff icons,
	/// oil layout and beta layout from an earlier call do not carry over. The battle manager must
	/// already describe this battle, because the counters and buff lists are read from it.
	/// </summary>
	public void Show(BattleConfig battleConfig)
	{
		this.m_battleConfig = battleConfig;
		this.attackerName.text = this.m_battleConfig.attackerModel.GetLeagueIcon() + " " + Util.TotallyUnEscape(this.m_battleConfig.attackerModel.id.name);
		this.defenderName.text = this.m_battleConfig.defenderModel.GetLeagueIcon() + " " + Util.TotallyUnEscape(this.m_battleConfig.defenderModel.id.name);
		this.attackerAlliance.text = this.m_battleConfig.attackerModel.GetAllianceCrestIcon() + Util.TotallyUnEscape(this.m_battleConfig.attackerModel.GetAllianceName());
		this.defenderAlliance.text = Util.TotallyUnEscape(this.m_battleConfig.defenderModel.GetAllianceName()) + this.m_battleConfig.defenderModel.GetAllianceCrestIcon();
		this.attackerNationAge.text = NationConfig.Get(this.m_battleConfig.attackerModel.GetNation()).GetDisplayName() + " - " + Age.GetAgeName(this.m_battleConfig.attackerModel.GetAge());
		this.defenderNationAge.text = NationConfig.Get(this.m_battleConfig.defenderModel.GetNation()).GetDisplayName() + " - " + Age.GetAgeName(this.m_battleConfig.defenderModel.GetAge());
		this.attackerLevel.text = this.m_battleConfig.attackerModel.GetLevel().ToString();
		this.defenderLevel.text = this.m_battleConfig.defenderModel.GetLevel().ToString();
		// The countdown and its title are shown through their parent objects. The countdown starts
		// at the full battle duration, and OnFixedUpdate lowers it.
		this.battleTimeRemainingLabel.gameObject.transform.parent.gameObject.SetActive(true);
		this.timeRemainingTitleLabel.gameObject.transform.parent.gameObject.SetActive(true);
		this.battleTimeRemainingLabel.text = UIMarkup.GetTimeString(Main.GetInstance().battleMgr.GetBattleDuration(), false);
		this.timeRemainingTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label");
		this.attackerTrophies.gameObject.SetActive(false);
		this.attackerTrophies.gameObject.transform.parent.gameObject.SetActive(false);
		this.defenderTrophies.gameObject.SetActive(false);
		this.defenderTrophies.gameObject.transform.parent.gameObject.SetActive(false);
		BattleMgr battleMgr = Main.GetInstance().battleMgr;
		this.defenderGold.gameObject.SetActive(true);
		this.defenderFood.gameObject.SetActive(true);
		this.defenderGold.text = NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.GOLD));
		this.defenderFood.text = NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.FOOD));
		this.attackerGold.text = NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.GOLD));
		this.attackerFood.text = NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.FOOD));
		// Clearing this lets UpdateReplaySpeed apply automatic speeds again until the viewer
		// presses the speed button during this replay.
		this.m_userManipulated = false;
		// Oil columns appear when the attacker's STAT_SHOULD_SHOW_OIL total is 1 or more. Each
		// trophy container is re-anchored to the last visible resource sprite in its column: the
		// oil sprite here, or the food sprite otherwise.
		if (battleMgr.GetAttackerModel().GetTotalStat(TagEnum.STAT_SHOULD_SHOW_OIL) >= 1)
		{
			this.defenderOilContainer.SetActive(true);
			this.attackerOilContainer.SetActive(true);
			this.attackerTrophiesContainer.GetComponent<UIAnchor>().container = this.attackerOilSprite;
			this.defenderTrophiesContainer.GetComponent<UIAnchor>().container = this.defenderOilSprite;
			this.defenderOil.text = NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.OIL));
			this.attackerOil.text = NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.OIL));
		}
		else
		{
			this.defenderOilContainer.SetActive(false);
			this.attackerOilContainer.SetActive(false);
			this.attackerTrophiesContainer.GetComponent<UIAnchor>().container = this.attackerFoodSprite;
			this.defenderTrophiesContainer.GetComponent<UIAnchor>().container = this.defenderFoodSprite;
		}
		this.damagePercentWin.Init(battleMgr);
		this.damagePercentWin.OnOpen();
		base.gameObject.SetActive(true);
		// The beta layout needs both a world war battle and the global replay beta flag. Every
		// other case restores the default layout, which matters when the HUD is reused.
		if (this.m_battleConfig.isWorldWar && GlobalVars.worldWarReplayBeta)
		{
			this.EnableBetaDisplay();
		}
		else
		{
			this.DisableBetaDisplay();
		}
		this.defensiveBuffs.SetActive(true);
		// The container is activated and cleared of earlier icons before the row is rebuilt, so it
		// can be hidden again below if nothing is added.
		Util.DestroyChildren(this.defensiveBuffs, false, 0);
		// Defensive buffs are the entityId of each entity returned by the defense_blessing tag
		// query. In world war, the defender dot's defensive coalitions are added, if the world war
		// manager has a dot for that player.
		List<TagEnum> list = new List<TagEnum>();
		using (IEnumerator<EntityController> enumerator = Main.GetInstance().tagQuery.Get(TagEnum.defense_blessing).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				EntityController entityController = enumerator.Current;
				list.Add(entityController.entityId);
			}
		}
		if (this.m_battleConfig.isWorldWar)
		{
			PlayerModel defenderModel = this.m_battleConfig.defenderModel;
			WorldWarDotData dot = Main.GetInstance().worldWarMgr.GetDot(defenderModel.GetPlayerID().id);
			if (dot != null)
			{
				list.AddRange(dot.GetDefensiveCoalitions());
			}
		}
		// num counts the icons added. Zero hides the whole row instead of repositioning an empty
		// grid.
		int num = 0;
		using (List<TagEnum>.Enumerator enumerator2 = list.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				TagEnum tag = enumerator2.Current;
				// Each icon is a copy of the hidden template slot, so the copy must be activated.
				// Its sprite is named "buff_" plus the tag's string and sized at 100 percent.
				GameObject gameObject = NGUITools.AddChild(this.defensiveBuffs, this.defensiveBuffSlot);
				string str = "buff_" + Tag.GetStringFromTag(tag);
				gameObject.GetComponent<UISprite>().SetUISpriteNameUsingXmlId(str, false);
				gameObject.SetActive(true);
				WinMgr.MakePixelPerfectTimesPercent(gameObject.GetComponent<UISprite>(), 1f);
				num++;
			}
		}
		if (num > 0)
		{
			this.defensiveBuffs.GetComponent<UIGrid>().repositionNow = true;
		}
		else
		{
			this.defensiveBuffs.SetActive(false);
		}
		// Same steps as the defensive row. The list starts from the attacker's attack blessings
		// and, in world war, adds the attacker dot's offensive coalitions.
		this.offensiveBuffs.SetActive(true);
		Util.DestroyChildren(this.offensiveBuffs, false, 0);
		List<TagEnum> list2 = new List<TagEnum>();
		PlayerModel attackerModel = this.m_battleConfig.attackerModel;
		list2.AddRange(attackerModel.GetAttackBlessings());
		if (this.m_battleConfig.isWorldWar)
		{
			WorldWarDotData dot2 = Main.GetInstance().worldWarMgr.GetDot(attackerModel.GetPlayerID().id);
			if (dot2 != null)
			{
				list2.AddRange(dot2.GetOffensiveCoalitions());
			}
		}
		num = 0;
		using (List<TagEnum>.Enumerator enumerator3 = list2.GetEnumerator())
		{
			while (enumerator3.MoveNext())
			{
				TagEnum tag2 = enumerator3.Current;
				GameObject gameObject2 = NGUITools.AddChild(this.offensiveBuffs, this.offensiveBuffSlot);
				gameObject2.GetComponent<UISprite>().SetUISpriteNameUsingXmlId("buff_" + Tag.GetStringFromTag(tag2), false);
				gameObject2.SetActive(true);
				WinMgr.MakePixelPerfectTimesPercent(gameObject2.GetComponent<UISprite>(), 1f);
				num++;
			}
		}
		if (num > 0)
		{
			this.offensiveBuffs.GetComponent<UIGrid>().repositionNow = true;
		}
		else
		{
			this.offensiveBuffs.SetActive(false);
		}
	}

	public void SetTimeRemainingText(string str)
	{
		this.battleTimeRemainingLabel.text = str;
	}

	/// <summary>
	/// Adds nothing for TagEnum.unknown. Otherwise it copies templateSlot into grid, activates the
	/// copy and its ItemSprite child, and names that sprite "icon_action_" plus the enum name.
	/// </summary>
	private void CreateTradeGoodSlot(TagEnum collectible, GameObject grid, GameObject templateSlot)
	{
		if (collectible == TagEnum.unknown)
		{
			return;
		}
		GameObject gameObject = NGUITools.AddChild(grid, templateSlot);
		gameObject.SetActive(true);
		NGUITools.SetActive(gameObject, true);
		GameObject gameObject2 = gameObject.transform.Find("ItemSprite").gameObject;
		gameObject2.SetActive(true);
		gameObject2.GetComponent<UISprite>().SetUISpriteNameUsingXmlId("icon_action_" + collectible.ToString(), false);
		WinMgr.MakePixelPerfectTimesPercent(gameObject2.GetComponent<UISprite>(), 1f);
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Rereads the remaining and looted amounts on every call rather than tracking changes. The oil
	/// labels are null-checked; the gold and food labels are not.
	/// </summary>
	public void OnFixedUpdate()
	{
		BattleMgr battleMgr = Main.GetInstance().battleMgr;
		this.defenderGold.text = NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.GOLD));
		this.defenderFood.text = NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.FOOD));
		if (this.defenderOil != null)
		{
			this.defenderOil.text = NumericFormatter.ToDelimitedString(battleMgr.GetResource(TagEnum.OIL));
		}
		this.attackerGold.text = NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.GOLD));
		this.attackerFood.text = NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.FOOD));
		if (this.attackerOil != null)
		{
			this.attackerOil.text = NumericFormatter.ToDelimitedString(battleMgr.GetAttackerModel().GetResourceLooted(TagEnum.OIL));
		}
		// Example: a replay duration of 180 and a timer of 175.5 give 4.5. A timer of 182 gives
		// -2, which is clamped to 0. Once IsBattleRaging is false, the label keeps its last value.
		if (battleMgr.IsBattleRaging())
		{
			double num = Main.GetInstance().battleMgr.GetReplayBattleDuration() - Main.GetInstance().battleMgr.GetBattleTimer();
			num = Mathf.Max(0f, (float)num);
			this.SetTimeRemainingText(UIMarkup.GetTimeString(num, false));
		}
	}

	/// <summary>
	/// Only clears the flag. The coroutine started by Init keeps running and can still set
	/// m_isInitialized.
	/// </summary>
	public void CancelInitializing()
	{
		this.m_isInitializing = false;
	}

	/// <summary>
	/// The three slot templates are moved under this object and hidden, so they serve only as
	/// sources for copies. The coroutine is started on Main's component rather than on this one, so
	/// hiding the HUD does not stop it; Unity stops a behaviour's coroutines when its object is
	/// deactivated.
	/// </summary>
	public void Init()
	{
		Util.Parent(this.rareItemsSlot, base.gameObject);
		this.rareItemsSlot.SetActive(false);
		Util.Parent(this.defensiveBuffSlot, base.gameObject);
		this.defensiveBuffSlot.SetActive(false);
		Util.Parent(this.offensiveBuffSlot, base.gameObject);
		this.offensiveBuffSlot.SetActive(false);
		this.m_isInitializing = true;
		Main.GetInstance().StartCoroutine(this._Init());
	}

	public void Reset()
	{
		this.timeRemainingTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label");
	}

	private IEnumerator _Init()
	{
		// Polls once per frame until Main has a troop manager. Titles are read only after that.
		while (Main.GetInstance().troopMgr == null)
		{
			yield return 0;
		}
		this.timeRemainingTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label");
		this.availableLootLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_available_loot_label");
		this.availableTradeGoodsTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_available_trade_goods");
		this.nationalTradeGoodsTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_available_trade_goods");
		this.lootStolenTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_loot_stolen");
		this.betaLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("beta_version");
		// Set last, so IsInitialized turns true only after every title is filled.
		this.m_isInitialized = true;
		yield break;
	}

	/// <summary>
	/// Takes whatever Time.timeScale is when the HUD appears as the speed to restore after a pause.
	/// It also resets the icons to the playing state. The global paused flag is left unchanged.
	/// </summary>
	public void OnEnable()
	{
		this.m_timeScale = Time.timeScale;
		this.speedUpLabel.text = this.m_timeScale.ToString();
		this.pausesprite.gameObject.SetActive(true);
		this.playsprite.gameObject.SetActive(false);
	}

	/// <summary>
	/// Each press doubles the speed, 1 then 2 then 4 and so on, until Time.timeScale reaches
	/// GlobalVars.MAX_SPEEDUP_SCALE; the next press returns to 1. Before the battle is raging and
	/// before any press, the first press sets 2 directly.
	/// </summary>
	public void ToggleSpeedButtonCallback()
	{
		DBG.AddEventHistory("battle_win_speed_toggle_click");
		if (!GlobalVars.FIGHT_SPEEDUP_ENABLED)
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_unsupported_speedup"));
		}
		else
		{
			// Resuming first restores Time.timeScale from m_timeScale, so the MAX_SPEEDUP_SCALE
			// check below compares the real speed, not the paused value.
			if (GlobalVars.isInReplayPausedState)
			{
				this.TogglePauseButtonCallback();
			}
			if (!Main.GetInstance().battleMgr.IsBattleRaging() && !this.m_userManipulated)
			{
				this.m_timeScale = 2f;
			}
			else if (Time.timeScale >= GlobalVars.MAX_SPEEDUP_SCALE)
			{
				this.m_timeScale = 1f;
			}
			else
			{
				this.m_timeScale *= 2f;
			}
			Time.timeScale = this.m_timeScale;
			this.speedUpLabel.text = Time.timeScale.ToString();
			this.m_userManipulated = true;
		}
	}

	/// <summary>
	/// Applies a speed requested from outside. After the viewer has used the speed button, only a
	/// forced call gets through. With GlobalVars.fastReplays set, the applied speed is 4, while the
	/// label still shows the timeScale argument.
	/// </summary>
	public void UpdateReplaySpeed(float timeScale, bool force)
	{
		if (force || (!force && !this.m_userManipulated))
		{
			this.m_timeScale = timeScale;
			if (GlobalVars.fastReplays)
			{
				this.m_timeScale = 4f;
			}
			Time.timeScale = this.m_timeScale;
			this.speedUpLabel.text = timeScale.ToString();
		}
	}

	public void TogglePauseButtonCallback()
	{
		DBG.AddEventHistory("battle_win_pause_button_click");
		// m_timeScale is left untouched on pause, so resuming returns to the chosen speed. The
		// paused scale is 1E-06 rather than 0.
		if (GlobalVars.isInReplayPausedState)
		{
			GlobalVars.isInReplayPausedState = false;
			Time.timeScale = this.m_timeScale;
			this.pausesprite.gameObject.SetActive(true);
			this.playsprite.gameObject.SetActive(false);
		}
		else
		{
			GlobalVars.isInReplayPausedState = true;
			Time.timeScale = 1E-06f;
			this.pausesprite.gameObject.SetActive(false);
			this.playsprite.gameObject.SetActive(true);
		}
	}

	public void EndBattleButtonCallBack()
	{
		Main.GetInstance().GoHomeFromBattle();
	}

	/// <summary>
	/// Rebuilds both trade-goods panels. Both stay hidden while GlobalVars.STOREHOUSE_ENABLED is
	/// off.
	/// </summary>
	public void UpdateTradeGoodWin()
	{
		int num = 0;
		BattleMgr battleMgr = Main.GetInstance().battleMgr;
		if (GlobalVars.STOREHOUSE_ENABLED && battleMgr.GetAvailableTradeGoods().Count > 0)
		{
			this.availableTradeGoodsWin.SetActive(true);
			Util.DestroyChildren(this.rareItemsGrid.gameObject, true, 0);
			foreach (TagEnum collectible in battleMgr.GetAvailableTradeGoods())
			{
				this.CreateTradeGoodSlot(collectible, this.rareItemsGrid.gameObject, this.rareItemsSlot);
				// num counts every listed good, including unknown tags that produced no slot, and
				// sets the national panel's position below.
				num++;
			}
			this.rareItemsGrid.repositionNow = true;
		}
		else
		{
			this.availableTradeGoodsWin.SetActive(false);
		}
		// The national panel needs an active embassy stat on the attacker. With more than three
		// goods listed it sits at y -796, otherwise at -726. It shows one slot for the trade good
		// type tied to the defender's nation.
		if (GlobalVars.STOREHOUSE_ENABLED && battleMgr.GetAttackerModel().GetTotalStat(TagEnum.STAT_HAS_ACTIVE_EMBASSY) > 0)
		{
			this.nationalTradeGoodsWin.SetActive(true);
			if (num > 3)
			{
				this.nationalTradeGoodsWin.transform.localPosition = new Vector3(0f, -796f, 0f);
			}
			else
			{
				this.nationalTradeGoodsWin.transform.localPosition = new Vector3(0f, -726f, 0f);
			}
			Util.DestroyChildren(this.nationalItemsGrid.gameObject, true, 0);
			TagEnum combatNationalTradeGoodType = Collectible.GetCombatNationalTradeGoodType(battleMgr.GetDefenderModel().GetNation());
			this.CreateTradeGoodSlot(combatNationalTradeGoodType, this.nationalItemsGrid.gameObject, this.nationalItemsSlot);
			this.nationalItemsGrid.repositionNow = true;
		}
		else
		{
			this.nationalTradeGoodsWin.SetActive(false);
		}
	}

	/// <summary>
	/// Places both time labels 70 units lower than DisableBetaDisplay does and shows the beta
	/// label. Show calls one of the two on every call.
	/// </summary>
	private void EnableBetaDisplay()
	{
		this.battleTimeRemainingLabel.transform.localPosition = new Vector3(0f, -130f, 0f);
		this.timeRemainingTitleLabel.transform.localPosition = new Vector3(0f, -85f, 0f);
		this.betaLabel.gameObject.SetActive(true);
	}

	private void DisableBetaDisplay()
	{
		this.battleTimeRemainingLabel.transform.localPosition = new Vector3(0f, -60f, 0f);
		this.timeRemainingTitleLabel.transform.localPosition = new Vector3(0f, -15f, 0f);
		this.betaLabel.gameObject.SetActive(false);
	}

	public UILabel attackerName;

	public UILabel defenderName;

	public UILabel attackerNationAge;

	public UILabel attackerAlliance;

	public UILabel attackerLevel;

	public UILabel defenderLevel;

	public UILabel defenderNationAge;

	public UILabel defenderAlliance;

	public UILabel attackerGold;

	public UILabel attackerFood;

	public UILabel attackerOil;

	public UILabel defenderGold;

	public UILabel defenderFood;

	public UILabel defenderOil;

	public UILabel attackerTrophies;

	public UILabel defenderTrophies;

	public GameObject attackerFoodSprite;

	public GameObject attackerOilSprite;

	public GameObject defenderFoodSprite;

	public GameObject defenderOilSprite;

	public GameObject defenderLootWin;

	public GameObject attackerLootWin;

	public GameObject defensiveBuffs;

	/// <summary>
	/// Hidden template, copied once per defensive buff. offensiveBuffSlot and rareItemsSlot are
	/// used the same way.
	/// </summary>
	public GameObject defensiveBuffSlot;

	public GameObject offensiveBuffs;

	public GameObject offensiveBuffSlot;

	public GameObject attackerOilContainer;

	public GameObject attackerTrophiesContainer;

	public GameObject defenderOilContainer;

	public GameObject defenderTrophiesContainer;

	public UILabel lootStolenTitle;

	public UILabel availableLootLabel;

	public GameObject availableTradeGoodsWin;

	public UILabel availableTradeGoodsTitle;

	public UIGrid rareItemsGrid;

	public GameObject rareItemsSlot;

	public GameObject nationalTradeGoodsWin;

	public UILabel nationalTradeGoodsTitle;

	public UIGrid nationalItemsGrid;

	public GameObject nationalItemsSlot;

	public GameObject pausesprite;

	public GameObject playsprite;

	public DamagePercentWinController damagePercentWin;

	public GameObject endBattleButton;

	public UILabel endBattleLabel;

	public UILabel speedUpLabel;

	public UILabel battleTimeRemainingLabel;

	public UILabel timeRemainingTitleLabel;

	public UILabel betaLabel;

	private bool m_isInitialized;

	private bool m_isInitializing;

	/// <summary>
	/// Set by the speed button or UpdateReplaySpeed, and restored when unpausing.
	/// </summary>
	private float m_timeScale = 1f;

	/// <summary>
	/// Set by a speed button press. It blocks non-forced UpdateReplaySpeed calls until the next
	/// Show.
	/// </summary>
	private bool m_userManipulated;

	private BattleConfig m_battleConfig;
}
