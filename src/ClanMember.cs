/*
 * A plain data record for one clan member, with its clan, player id, rank and stats, and no logic
 * of its own.
 */
using UnityEngine;

public class ClanMember
{
    public Clan2 clan;
    public PlayerID id = new PlayerID();
    public string rank = "Member";
    public int xp = 0;
    public int rating = 0;
    public int assistGiven = 0;
    public int assistReceived = 0;
    public bool worldWarStatus = true;
    public bool worldWarPreference = true;
    /// <summary>
    /// -1 is the default for league, division, season, age and defensiveRating.
    /// </summary>
    public int league = -1;
    public int division = -1;
    public int season = -1;
    public int age = -1;
    public TagEnum nation = TagEnum.NULL;
    public int defensiveRating = -1;
	public double lastSyncTime = 0;
    public int lifetimeAssistGiven = 0;
    public int lifetimeAssistReceived = 0;
}
