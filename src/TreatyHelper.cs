/*
 * Gives a building a peace treaty action with a cooldown. StartTreaty, reached through a
 * confirmation popup from the action icon, sets the player's shield end time and records the start
 * time. OnCooldown compares elapsed time with the configured cooldown after tech reductions, and
 * that result gates the action icon and the progress bar shown while selected. The start time is
 * held in a FuzzedLong, so every Create and Get passes the shared treatyCoefficients, and it is
 * saved and loaded as a plain number.
 */
using System;
using System.Collections.Generic;

public class TreatyHelper
{
  // You can never see this value in the save file.
  private const int FAKE_RANDOM = 123456789;

  private const uint TREATY_XOR1 = 0x97ECD86E;
  private const uint TREATY_XOR2 = 0xFE684663;
  public static FuzzingCoefficients treatyCoefficients = new FuzzingCoefficients
  {
	random = FAKE_RANDOM,
	xor1 = TREATY_XOR1,
	xor2 = TREATY_XOR2,
  };

  private EntityController ec;
  private FuzzedLong m_startTime;

  public TreatyHelper(EntityController ec)
  {
	this.ec = ec;
	// A start time of 0 puts the cooldown far in the past, so the treaty is available at once;
	// Reset and ResetBonusCooldown rely on the same effect.
	m_startTime = FuzzedLong.Create(ref treatyCoefficients, 0);
  }

  public void Reset()
  {
	m_startTime = FuzzedLong.Create(ref treatyCoefficients, 0);
  }

  private TreatyHelperConfig Config()
  {
	return ec.c.treatyHelperConfig;
  }

  private void StartTreaty()
  {
	PlayerStatusModel pm = Main.GetInstance().player.GetPlayerStatusModel();
	// A visible shield with time left blocks a new treaty; a hidden or expired shield is
	// overwritten.
	if (pm.shieldEndTime - Main.getTime() > 0 &&
		pm.shieldHidden == false)
	{
	  GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("market_treaty_active") + UIMarkup.endMarkup);

	  return;
	}

	TagEnum treaty = Config().treaty;
	double lengthSeconds = PeaceTreatyConfig.Get(treaty).GetTreatyLength(ec.pm, true);
	double now = Main.getUnwarpedTime();

	double endTime = now + lengthSeconds;

	pm.shieldEndTime = endTime;
	pm.shieldHidden = false;

	PlayerStatusQuery.Update(pm);

	HudWinController hwc = WinMgr.GetInstance().hudWin;
	hwc.SetShieldEndTime(pm.shieldEndTime);

	ec.GetOverlayComponent().SetProgressBarActive(true, TagEnum.progress_bar_cooldown);

	// Recording the start here begins the cooldown, which keeps the action icon hidden until it
	// elapses.
	m_startTime = FuzzedLong.Create(ref treatyCoefficients, (long)Main.getUnwarpedTime());

	Main.GetInstance().UpdateEntity(ec, null);
  }

  public void Update()
  {
	if (OnCooldown() && ec.IsSelected())
	{
	  UpdateCooldownBar();
	}
	else
	{
	  ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
	}
  }

  private bool OnCooldown()
  {
	double delta = Main.getTime() - m_startTime.Get(ref treatyCoefficients);
	double cooldown = GetCooldownWithTechBonusInSeconds();

	return delta < cooldown;
  }

  private void UpdateCooldownBar()
  {
	double delta = Main.getTime() - m_startTime.Get(ref treatyCoefficients);

	double cooldown = GetCooldownWithTechBonusInSeconds();

	// The slider shows the elapsed fraction, capped at 1: with a one-day cooldown of 86400 seconds
	// and 43200 elapsed it reads 0.5, and the text shows 43200 seconds left.
	ec.GetOverlayComponent().UpdateProgressBarSlider((float)(Math.Min(delta, cooldown) / cooldown));
	ec.GetOverlayComponent().UpdateProgressBarText(UIMarkup.GetTimeString(Math.Round(cooldown - delta)));
  }

  private double GetCooldownWithTechBonusInSeconds()
  {
	// The config cooldown is in days. The Suleiman stat cuts it by that percent, and for
	// pre-atomic wonders only the wonder stat removes that many hours: 3 days is 259200 s, 10
	// percent leaves 233280 s, and a stat of 2 takes off 7200 s for 226080 s.
	double cooldown = Config().cooldown * 60 * 60 * 24;
	int suleimanTech = ec.pm.GetTotalStat(TagEnum.TECH_LEADER_SULEIMAN);
	cooldown = cooldown * (100 - suleimanTech) / 100.0;

	double wonderTechBonusSeconds = 0;
	if (Util.IsPreAtomicAgeWonder(ec.GetTagComponent().tags) == true)
	{
	  wonderTechBonusSeconds = ec.pm.GetTotalStat(TagEnum.TECH_WONDER_PEACE_TREATY_COOLDOWN_BONUS) * 60 * 60;
	}
	cooldown -= wonderTechBonusSeconds;

	return cooldown;
  }

  public void Select()
  {
	if (OnCooldown())
	{
	  ec.GetOverlayComponent().SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
	}
  }

  public void Unselect()
  {
	if (OnCooldown())
	{
	  ec.GetOverlayComponent().SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
	}
  }

  public void ResetBonusCooldown()
  {
	m_startTime = FuzzedLong.Create(ref treatyCoefficients, 0);
  }

  public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
  {
	if (ec.IsConstructed())
	{
	  if (!OnCooldown())
	  {
		ActionIconData data = new ActionIconData();
		data.id = "action_treaty";
		data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_treaty");
		data.icon = "treaty_store_large";
		data.action = () =>
		{
		  TagEnum treaty = Config().treaty;
		  double lengthSeconds = PeaceTreatyConfig.Get(treaty).GetTreatyLength(ec.pm, true);

		  string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_treaty_title");
		  string body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_treaty_body"), UIMarkup.GetTimeString(lengthSeconds));
		  // The popup only offers the treaty; StartTreaty still checks the current shield when Yes
		  // is chosen.
		  WinMgr.GetInstance().ShowYesNoPopup(title, body, StartTreaty);
		};
		actionIconDataList.Add(data);
	  }
	}
  }

  public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
  {
	TagEnum treaty = Config().treaty;
	double lengthSeconds = PeaceTreatyConfig.Get(treaty).GetTreatyLength(ec.pm, true);
	double cooldown = GetCooldownWithTechBonusInSeconds();

	{
	  InfoBarData data;
	  data = new InfoBarData();
	  data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_treaty_length");
	  data.title = UIMarkup.GetTimeString(lengthSeconds);
	  data.spriteId = "icon_action_time_bonus";
	  infoBarDataList.Add(data);
	}
	{
	  InfoBarData data;
	  data = new InfoBarData();
	  data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_treaty_cooldown");
	  data.title = UIMarkup.GetTimeString(cooldown);
	  data.spriteId = "icon_action_time_bonus";
	  infoBarDataList.Add(data);
	}
  }

  public object GetSaveObject()
  {
	return new Dictionary<string, object>() {
	  {"m_startTime", m_startTime.Get(ref treatyCoefficients)},
	};
  }

  public void LoadObject(object obj)
  {
	Dictionary<string, object> dict = obj as Dictionary<string, object>;

	// Expects the dictionary written by GetSaveObject; the stored value is converted to long and
	// wrapped again with the same coefficients.
	m_startTime = FuzzedLong.Create(ref treatyCoefficients, Convert.ToInt64(dict["m_startTime"]));
  }
}
