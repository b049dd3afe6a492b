/*
 * Tracks the lifetime of a timed event building with a start time and a FuzzedLong duration that
 * is multiplied by 60 when compared against the unwarped clock. Once the remaining time reaches
 * zero, FixedUpdate refunds any event troops and removes the building at home, and boosts are
 * exempt from this expiry. The helper also builds info-bar rows and a destroy action whose popup
 * keeps its confirm button disabled during a short countdown. It saves the start time, duration
 * and global-expiration flag as a dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventBuildingHelper
{
    private EntityController m_ec;
    private double m_startTime;
	private FuzzedLong m_duration;
    private bool m_isGlobalExpiration = false;
    private const int FAKE_RANDOM = 123456789;
    private const uint EBH_XOR1 = 2930208793;
    private const uint EBH_XOR2 = 2034428447;
    /// <summary>
    /// Every FuzzedLong create and read in this class passes these same coefficients by ref.
    /// </summary>
    public static FuzzingCoefficients eventBuildingCoefficients = new FuzzingCoefficients { random = FAKE_RANDOM, xor1 = EBH_XOR1, xor2 = EBH_XOR2 };
    /// <summary>
    /// Seconds, counted with Time.deltaTime, during which the destroy popup keeps its confirm
    /// button disabled.
    /// </summary>
    private static int WAIT_TIME = 3;

    public EventBuildingHelper(EntityController ec)
    {
        m_ec = ec;
        m_startTime = 0;
        // A new helper has zero start time and zero duration until Reset, SetDuration or
        // LoadObject sets them.
        m_duration = FuzzedLong.Create(ref eventBuildingCoefficients, 0);
    }

    public void Reset()
    {
        // The clock starts now, with the global event bonus process time as the duration.
        m_startTime = Main.getUnwarpedTime();
        m_duration = FuzzedLong.Create(ref eventBuildingCoefficients, (long)GlobalVars.EVENT_BONUS_PROCESS_TIME);
    }

    public void OnRemovedFromSimulation()
    {
        // Non-persistent stats are removed unless a player attack is starting and this building
        // belongs to the attacker.
        if (!GlobalVars.inStartPlayerAttack || (Main.GetInstance().battleMgr.GetAttackerModel() != m_ec.pm))
            m_ec.RemoveNonPersistentStats();

        WinMgr.GetInstance().ForceWinUIUpdate();
    }
    
    public void SetDuration(double duration, bool isGlobalExpiration = false)
    {
        // A duration above -1 is used as given, truncated to a whole number; -1 or lower falls
        // back to the config default.
        if (duration > -1)
            m_duration = FuzzedLong.Create(ref eventBuildingCoefficients, (long)duration);

        else
            m_duration = FuzzedLong.Create(ref eventBuildingCoefficients, (long)m_ec.c.eventBuildingHelperConfig.defaultDuration);
        m_isGlobalExpiration = isGlobalExpiration;
    }

    public void AddDuration(double duration)
    {
        // Values of -1 or lower are ignored; the rest are truncated and added to the current
        // duration.
        if (duration > -1)
            m_duration = FuzzedLong.CreateAndAdd(ref eventBuildingCoefficients, m_duration, (long)duration);
    }

    public double GetDuration()
    {
        // Boosts without a global expiration report 0 remaining, and FixedUpdate never expires
        // boosts.
        if(m_ec.IsABoost() && !m_isGlobalExpiration)
        {
            return 0;
        }
        // Start plus duration times 60, minus now. A start of 1000 with duration 5 ends at 1300,
        // so at 1200 this returns 100, and anything at or below 0 means expired.
        return m_startTime + m_duration.Get(ref eventBuildingCoefficients) * 60 - Main.getUnwarpedTime();
    }

    public void FixedUpdate()
    {
        if (!m_ec.IsABoost() && GetDuration() <= 0 && Main.GetInstance().IsAtPeacefulHome())
        {
            if (m_ec.GetTroopFactoryHelper() != null)
            {
                m_ec.GetTroopFactoryHelper().RefundEventTroops();
            }
            Analytics.GetEvent<EventEvent>().BuildingExpired(Tag.GetStringFromTag(m_ec.entityId));
            Main.GetInstance().RemoveFromSimulation(m_ec);
            Main.GetInstance().DeleteGameObject(m_ec);
        }
    }

    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
    {
        InfoBarData infoBarData = new InfoBarData();
		
		// Boosts get only the category row.
		if(m_ec.IsABoost()) {
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("event_building_info_bar_subtitle");
			infoBarData.title = m_ec.c.eventBuildingHelperConfig.CategoryDisplayName;
			infoBarDataList.Add(infoBarData); 
			return;
		}
		
        // Without global expiration the row shows the full duration rather than what is left. With
        // it, the row shows the remaining time, or the expired label once that reaches 0.
        if(!m_isGlobalExpiration)
        {
            InfoBarData infoBarDataStepTimeDuration = new InfoBarData();
            infoBarDataStepTimeDuration.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
            infoBarDataStepTimeDuration.title = UIMarkup.GetTimeString(m_duration.Get(ref eventBuildingCoefficients) * 60);
            infoBarDataStepTimeDuration.spriteId = "icon_action_duration";
            infoBarDataList.Add(infoBarDataStepTimeDuration);
        }
        else
        {
            var remainingBattleTimeInfoBarData = new InfoBarData();
            remainingBattleTimeInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_time_remaining_label");
            var remainingTime = GetDuration();
            if (remainingTime > 0)
                remainingBattleTimeInfoBarData.title = UIMarkup.GetTimeString(remainingTime);
            else
                remainingBattleTimeInfoBarData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("expired");
            remainingBattleTimeInfoBarData.spriteId = "icon_action_duration";
            infoBarDataList.Add(remainingBattleTimeInfoBarData);
        }

        // The category row is created first but added last, so it follows the time row.
        infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("event_building_info_bar_subtitle");
        infoBarData.title = m_ec.c.eventBuildingHelperConfig.CategoryDisplayName;
        infoBarDataList.Add(infoBarData);
    }

    public object GetSaveObject()
    {
        var retval = new Dictionary<string, object>();
        // Values are stored as strings; LoadObject parses them back and replaces commas in the
        // start time so that comma-decimal saves still parse.
        retval["startTime"] = m_startTime.ToString();
		retval["duration"] = m_duration.Get(ref eventBuildingCoefficients).ToString();
        retval["isGlobalExpiration"] = m_isGlobalExpiration;

        return retval;
    }

    public void LoadObject(object obj)
    {
        // Each key is optional, and a missing key keeps its current value.
        Dictionary<string, object> d = obj as Dictionary<string, object>;

        if (d.ContainsKey("startTime")) {
			m_startTime = double.Parse(((string)d["startTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		}

        if (d.ContainsKey("duration")) {
			m_duration = FuzzedLong.Create(ref eventBuildingCoefficients, long.Parse((string)d["duration"]));
		}

        if(d.ContainsKey("isGlobalExpiration"))
        {
            m_isGlobalExpiration = Convert.ToBoolean(d["isGlobalExpiration"]);
        }
    }

    public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
    {
        ActionIconData actionIconDataStepTimeDestroy = new ActionIconData();
        actionIconDataStepTimeDestroy.id = "action_delete";
        actionIconDataStepTimeDestroy.icon = "trash";
        actionIconDataStepTimeDestroy.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("destroy");
        actionIconDataStepTimeDestroy.action = this.DisplayDestroyPopup;
        actionIconDataList.Add(actionIconDataStepTimeDestroy);
    }

    public void DisplayDestroyPopup()
    {
        var title = Main.GetInstance().miscMessagesMgr.GetWithLoc("destroy_building");
        // The popup quotes the longer of the event time left and the boost time left.
        var maxTime = Mathf.Max((float)GetDuration(), (float)m_ec.GetBoostTimeRemaining());
        var body = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("destroy_event_building_map"), m_ec.GetDisplayName(), UIMarkup.GetTimeString(maxTime));
        var okLabel = Main.GetInstance().miscMessagesMgr.GetWithLoc("destroy");
        DisplayDestroyPopup(title, body, okLabel);
    }

    public void DisplayDestroyPopup(string title, string body, string okLabel, System.Action onComplete=null)
    {
        float elapsedTime = 0;
        bool notReady = true;

        // Runs each frame while the popup is open. The first call greys out and disables the
        // confirm button, and the label then counts down from WAIT_TIME, showing 3 at 0.5 s, 2 at
        // 1.2 s and 1 at 2.9 s. After more than WAIT_TIME seconds the button shows okLabel and is
        // enabled, and later calls return at once.
        WinMgr.GetInstance().ShowOkCancelPopupWithUpdate(title, body, winController =>
        {
            if (notReady == false)
            {
                return;
            }
            if (elapsedTime == 0)
            {
                winController.GrayOutDoButton(true);
                winController.DoButtonEnable(false);
            }

            elapsedTime += Time.deltaTime;

            if (notReady && elapsedTime < WAIT_TIME)
                winController.doButtonLabel.text = (WAIT_TIME - Mathf.FloorToInt(elapsedTime)).ToString();

            if(notReady && elapsedTime > WAIT_TIME)
            {
                winController.doButtonLabel.text = okLabel;
                winController.GrayOutDoButton(false);
                winController.DoButtonEnable(true);
                notReady = false;
            }
        }, () =>
        {
            // Confirming does nothing away from home. At home it removes any player boost, refunds
            // event troops, and deletes and removes the building. For player boosts, each blessing
            // then rechecks its boost uses before onComplete runs.
            if (Main.GetInstance().IsAtPeacefulHome())
            {
                if (m_ec.IsABoost())
                {
                    m_ec.RemovePlayerBoost();
                }
                if (m_ec.GetTroopFactoryHelper() != null)
                {
                    m_ec.GetTroopFactoryHelper().RefundEventTroops();
                }
                Main.GetInstance().DeleteGameObject(m_ec);
                Main.GetInstance().RemoveFromSimulation(m_ec);
                if (m_ec.HasTag(TagEnum.player_boost))
                {
                    var blessings = Main.GetInstance().tagQuery.Get(TagEnum.blessing);
                    for (var i = 0; i < blessings.Count; i++)
                    {
                        blessings[i].CheckBoostUses();
                    }
                }

                onComplete?.Invoke();
            }
        }, () => { });
    }

    public bool IsGlobalExpiration()
    {
        return m_isGlobalExpiration;
    }
}
