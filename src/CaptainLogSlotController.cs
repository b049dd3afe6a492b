/*
 * Shows one day of a daily login bonus track. Init stores the slot's day and fills its labels,
 * including the outcome for past days, and UpdateUI, called afterwards, fills the outcome for the
 * current and later days with a countdown to their claim time.
 */
using System;
using UnityEngine;

public class CaptainLogSlotController : MonoBehaviour
{
    public UILabel dayLabel;
    public UILabel outcomeLabel;

    bool m_isClaimed;
    int m_claimDay;
    int m_currentDay;
    string m_loginBonusId;

    public void Init(bool isClaimed, int claimDay, int currentDay, string loginBonusId)
    {
        m_isClaimed = isClaimed;
        m_claimDay = claimDay;
        m_currentDay = currentDay;
        m_loginBonusId = loginBonusId;

        // claimDay is zero-based, so day 0 is shown as day 1.
        dayLabel.text = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_day"), (claimDay + 1).ToString());

        // Only past days get an outcome here, either claimed or missed; the current and later days
        // are left to UpdateUI.
        if (claimDay < currentDay)
        {
            if (isClaimed)
            {
                outcomeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_claimed");
            }
            else
            {
                outcomeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_missed");
            }
        }
        
    }

    public void UpdateUI()
    {
        if (m_claimDay >= m_currentDay)
        {
            DateTime nextLoginBonusClaimTime = Main.GetInstance().pm.sm.GetDailyLoginBonus(m_loginBonusId).nextClaimTime;
            // Each later slot is offset by whole days from the bonus's next claim time; for
            // claimDay 4 and currentDay 2 the target is two days after that time.
            nextLoginBonusClaimTime = nextLoginBonusClaimTime.Add(new TimeSpan(m_claimDay - m_currentDay, 0, 0, 0));

            // getTime is scaled by 1000 before subtracting, so the difference is the remaining
            // time in milliseconds.
            double timeSpanInMilliseconds = Main.ConvertToUnixEpochMilliSeconds(nextLoginBonusClaimTime) - Main.getTime() * 1000.0;
            double timeSpanInDays = timeSpanInMilliseconds / (1000 * 60 * 60 * 24);

            // Zero or less means the claim is open now. Up to one day uses the soon text, anything
            // longer uses the later text, and both show the remaining time converted to seconds.
            if (timeSpanInMilliseconds <= 0)
            {
                outcomeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_available");
            }
            else if (timeSpanInDays <= 1)
            {
                outcomeLabel.text = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_soon"), UIMarkup.GetTimeString(timeSpanInMilliseconds / 1000.0, false));
            }
            else
            {
                outcomeLabel.text = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("treasure_pass_later"), UIMarkup.GetTimeString(timeSpanInMilliseconds / 1000.0, false));
            }
        }
    }
}
