/// <summary>
/// Sends om_treasure_pass_win calls as the player opens, views, clicks, buys from or closes a
/// treasure pass screen, each tagged with an action and standard player info. Open, View and Click
/// leave the instance registered in Analytics. Purchase and Close end it, so the next GetEvent
/// creates a new instance.
/// </summary>
public class TreasurePassWinEvent : AnalyticsEvent
{
	/// <summary>
	/// Enum member names are sent as they are through ToString, so renaming a member changes the
	/// reported value.
	/// </summary>
	public enum TabGroup
	{
		available,
		active
	}

	public enum Source
	{
		multiwin,
		crown_dock,
		market_win,
		final_claim_win
	}

	public TreasurePassWinEvent() { }

	protected override string CallType
	{
		get { return "om_treasure_pass_win"; }
	}


	/// <summary>
	/// Only Open records the source.
	/// </summary>
	public void Open(TabGroup category, Source source, string id, string packageId)
	{
		Call["tab_group"] = category.ToString();
		Call["source"] = source.ToString();
		Call["tab_name"] = id;
		Call["package"] = packageId;
		Call["action"] = "open";

		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);
	}

	public void View(TabGroup category, string id, string packageId)
	{
		Call["tab_group"] = category.ToString();
		Call["tab_name"] = id;
		Call["package"] = packageId;
		Call["action"] = "view";

		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);
	}

	public void Click(TabGroup category, string id, string packageId)
	{
		Call["tab_group"] = category.ToString();
		Call["tab_name"] = id;
		Call["package"] = packageId;
		Call["action"] = "click";

		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);
	}

	public void Purchase(TabGroup category, string id, string packageId)
	{
		Call["tab_group"] = category.ToString();
		Call["tab_name"] = id;
		Call["package"] = packageId;
		Call["action"] = "purchase";

		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);

		Analytics.EndEvent(this);
	}

	public void Close()
	{
		Call["action"] = "close";

		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);

		Analytics.EndEvent(this);
	}
}
