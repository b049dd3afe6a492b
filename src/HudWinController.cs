using UnityEngine;

/// <summary>
/// The home HUD: the player's resources against their caps, level, alliance, peace-treaty shield
/// countdown, and the market, alliance, settings and battle buttons. The side bar (LAYP) and the
/// building advisor live inside it.
/// </summary>
public class HudWinController : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel goldLabel;
	public UILabel foodLabel;
	public UILabel oilLabel;
	public GameObject oilContainer;
	public UILabel gemsLabel;
	public UILabel allianceLabel;
	public UILabel shieldLabel;
	public GameObject shieldContainer;

	public GameObject marketButton;
	public GameObject allianceButton;
	public GameObject settingsButton;
	public GameObject battleButton;

	public GameObject buildingRecWin;
	public LAYPWinController laypWin;
	public ActionWinController actionWin;

	private double m_shieldEndTime;
	private bool m_allianceDirty = true;
	private string m_allianceNameShown;

	public void Init()
	{
		UIEventListener.Get(marketButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("hud_market_click");
			WinMgr.GetInstance().ShowMarket();
		};
		UIEventListener.Get(allianceButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("hud_alliance_click");
			WinMgr.GetInstance().ShowAllianceManagerWin();
		};
		UIEventListener.Get(settingsButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("hud_settings_click");
			WinMgr.GetInstance().ShowSettingsWin();
		};
		UIEventListener.Get(transform.Find("LeaderboardButton").gameObject).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("hud_leaderboard_click");
			WinMgr.GetInstance().ShowLeaderboard();
		};
		UIEventListener.Get(battleButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("hud_battle_click");
			if (!Main.GetInstance().troopMgr.HasTroops())
			{
				GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_build_troops"));
				return;
			}
			Main.GetInstance().inputHandler.DoUnselect(false);
			WinMgr.GetInstance().FindNextMatchButtonPress();
		};

		laypWin.Init();
		actionWin.Init();
		// The advisor panel is made through WinMgr (its Init) while the HUD is still hidden, so its
		// slots stand before it shows; a pop-up window, it stands hidden until the HUD shows it.
		AdvisorWinController advisorWin = WinMgr.GetInstance().AdvisorWin;
		WinMgr.GetInstance().HideAdvisor();
		m_shieldEndTime = Main.GetInstance().player.GetPlayerStatusModel().shieldEndTime;
		UpdateUI();
	}

	/// <summary>
	/// The alliance name is read again on the next update.
	/// </summary>
	public void SetAllianceDirty()
	{
		m_allianceDirty = true;
	}

	public void SetShieldEndTime(double shieldEndTime)
	{
		m_shieldEndTime = shieldEndTime;
		UpdateShield();
	}

	void Update()
	{
		UpdateUI();
	}

	private void UpdateUI()
	{
		PlayerModel pm = Main.GetInstance().pm;
		if (pm == null)
		{
			return;
		}
		nameLabel.text = Util.TotallyUnEscape(pm.id.name);
		levelLabel.text = NumericFormatter.ToDelimitedString(pm.GetLevel());
		SetResource(goldLabel, pm, TagEnum.GOLD);
		SetResource(foodLabel, pm, TagEnum.FOOD);
		SetResource(oilLabel, pm, TagEnum.OIL);
		oilContainer.SetActive(Util.ShouldShowOil());
		gemsLabel.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(TagEnum.GEMS));

		if (m_allianceDirty || pm.GetAllianceName() != m_allianceNameShown)
		{
			m_allianceDirty = false;
			m_allianceNameShown = pm.GetAllianceName();
			allianceLabel.text = pm.IsInAlliance()
				? Util.TotallyUnEscape(pm.GetAllianceName())
				: Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_no_alliance");
		}
		UpdateShield();
	}

	private static void SetResource(UILabel label, PlayerModel pm, TagEnum resource)
	{
		label.text = NumericFormatter.ToDelimitedString(pm.GetTotalStat(resource)) + "/" + NumericFormatter.ToDelimitedString(pm.GetTotalMaxStat(resource));
	}

	/// <summary>
	/// The shield counts down in unwarped time, as the treaty end time is set in it.
	/// </summary>
	private void UpdateShield()
	{
		double remaining = m_shieldEndTime - Main.getUnwarpedTime();
		bool shielded = remaining > 0d;
		shieldContainer.SetActive(shielded);
		if (shielded)
		{
			shieldLabel.text = UIMarkup.GetTimeString(remaining);
		}
	}
}
