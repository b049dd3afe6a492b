/*
 * Reports event rewards, recommended-gear clicks and expired buildings to analytics, adding the
 * time left until the configured event end where it applies. Each public method sends once and
 * ends the event.
 */
using System;

public class EventEvent : AnalyticsEvent
{
    #region Overridables
    protected override string CallType { get { return "om_event"; } }
    #endregion

    #region Public
    public void RewardEarned(int tier)
    {
        Call["action"] = "reward_earned";
        Call["tier"] = tier.ToString();
        AddTimeRemaining();
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    public void RewardClaimed(int tier, TagEnum obj)
    {
        Call["action"] = "reward_claimed";
        Call["tier"] = tier.ToString();
        Call["object"] = Tag.GetStringFromTag(obj);
        AddTimeRemaining();
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    public void RecommendedGearClick(string obj, bool isEvent = true)
    {
        Call["action"] = "recommended_gear_click";
        // Promo clicks skip the time_remaining field.
        Call["source"] = isEvent ? "event" : "promo";
        Call["object"] = obj;
        if (isEvent)
        {
            AddTimeRemaining();
        }
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }

    #endregion

    #region Adds
    /// <summary>
    /// Turns the unwarped seconds into a DateTime counted from Main.epochStart and subtracts it
    /// from endDate; after the end the value sent is negative.
    /// </summary>
    private void AddTimeRemaining()
    {
        DateTime end = Main.gameConfig.eventConfig.endDate;
        DateTime current = Main.epochStart.AddSeconds(Main.getUnwarpedTime());
        Call["time_remaining"] = (end - current).TotalSeconds.ToString();
    }
    #endregion
    
	public void BuildingExpired(string obj)
    {
        Call["action"] = "building_expired";
        Call["object"] = obj;
        AddStandardPlayerInfo(Main.GetInstance().pm);
        Send(false, true);
        Analytics.EndEvent(this);
    }
}
