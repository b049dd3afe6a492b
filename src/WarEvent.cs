/// <summary>
/// Sends one om_war call carrying the player's alliance id, then removes itself from the Analytics
/// registry.
/// </summary>
public class WarEvent : AnalyticsEvent
{
	protected override string CallType
	{
		get { return "om_war"; }
	}

	public void StartWar()
	{
		Call["alliance_id"] = Main.GetInstance().pm.Alliance.clanId.ToString();
		
		Send(false, true, false);
		Analytics.EndEvent(this);
	}
}
