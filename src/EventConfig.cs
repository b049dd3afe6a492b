using System;

/// <summary>
/// The running event's dates and art, as the server sends them; Main.gameConfig.eventConfig is null
/// while no event runs.
/// </summary>
public class EventConfig
{
	public DateTime preDate;

	public DateTime startDate;

	public DateTime endDate;

	public DateTime rewardDate;

	public string hudIconName;

	public string title;

	// the art of the event's tiers
	public string sprite;
}
