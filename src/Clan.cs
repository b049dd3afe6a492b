/*
 * Holds a clan's server id, name, creation time, creator, open flag, member list and team
 * challenge, which the constructor sets to empty values. A clan counts as valid only once its name
 * is non-empty.
 */
using System;
using System.Collections.Generic;

public class Clan
{
	public struct PlayerInfo
	{
		public string Id;

		public string Name;
	}

	public string m_serverId;

	public string m_name;

	public DateTime m_timeCreated;

	public string m_creatorId;

	public bool m_isOpen;

	public List<Clan.PlayerInfo> m_players;

	private TeamChallenge m_teamChallenge;

	public TeamChallenge Challenge
	{
		get
		{
			return this.m_teamChallenge;
		}
	}

	public string ServerId
	{
		get
		{
			return this.m_serverId;
		}
	}

	public Clan()
	{
		this.m_serverId = string.Empty;
		this.m_name = string.Empty;
		this.m_creatorId = string.Empty;
		this.m_isOpen = false;
		this.m_players = new List<Clan.PlayerInfo>();
		this.m_teamChallenge = new TeamChallenge();
	}

	public void SetServer(IServer server)
	{
	}

	public void RefreshClanData(QueryData clanData)
	{
	}

	public bool IsValid()
	{
		// A freshly constructed clan returns false here until m_name is set.
		return !string.IsNullOrEmpty(this.m_name);
	}
}
