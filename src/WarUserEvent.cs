/// <summary>
/// Reports war opt-in and opt-out actions with an alliance id and standard player info; each method
/// sends once and then removes the instance from the Analytics registry.
/// </summary>
public class WarUserEvent : AnalyticsEvent
{
	protected override string CallType
	{
		get { return "om_war_user"; }
	}
	
	public void LeaderOptIn(int uid)
	{
		Call["action"] = "leader_opt_in";
		Call["alliance_id"] = Main.GetInstance().pm.Alliance.clanId.ToString();
		AddStandardPlayerInfo(Main.GetInstance().pm);
		// These overrides are set after the standard player info, carrying the given uid and a
		// user_code of alternate_player.
		Call.SetOverride("uid", uid.ToString());
		Call.SetOverride("user_code", "alternate_player");
		Send(false, true, false);
		Analytics.EndEvent(this);
	}
	
	public void PlayerOptIn()
	{
		Call["action"] = "player_opt_in";
		// Only this method checks for a missing alliance; in that case alliance_id is sent as an
		// empty string.
		if (Main.GetInstance().pm.Alliance != null)
		{
			Call["alliance_id"] = Main.GetInstance().pm.Alliance.clanId.ToString();
		}
		else
		{
			Call["alliance_id"] = string.Empty;
		}
		AddStandardPlayerInfo(Main.GetInstance().pm);
		Send(false, true, false);
		Analytics.EndEvent(this);
	}
	
	public void PlayerOptOut()
	{
		Call["action"] = "player_opt_out";
		Call["alliance_id"] = Main.GetInstance().pm.Alliance.clanId.ToString();
		AddStandardPlayerInfo(Main.GetInstance().pm);
		Send(false, true, false);
		Analytics.EndEvent(this);
	}
}
