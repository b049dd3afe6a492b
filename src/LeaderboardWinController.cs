/*
 * Each tab has its own row list in m_data, and the alliance list is kept apart in m_alliances. Any
 * change of what is shown goes through ShowTab: a tab click, a reopen, or new data arriving for
 * the tab on screen. ShowTab picks one of two scroller and grid pairs and sizes the scroller by
 * the row count. The scroller then calls FillSlot back for each cell it activates, and FillSlot
 * reads the same lists by index. Init must run before anything is shown, because it wires the tab
 * buttons and both cell callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The leaderboards: players, alliances and the player's league, one tab each. Rows come from the
/// lists handed to SetLeaderboardData (the alliances' to SetAllianceData), which LoadRows asks the
/// server for; until a list arrives a tab shows the player's own row.
/// </summary>
public class LeaderboardWinController : MonoBehaviour
{
	/// <summary>
	/// These values key m_data and name the current tab. ShowTab also puts their ToString into the
	/// event history entry and the scroller's name, so renaming a member changes those strings.
	/// </summary>
	public enum leaderboardTypes
	{
		PLAYERS,
		ALLIANCES,
		LEAGUE,
	}

	/// <summary>
	/// One player's row.
	/// </summary>
	public class LeaderboardData
	{
		public PlayerID id = new PlayerID();
		public TagEnum nation = TagEnum.DEFAULT;
		public int purchased_crowns;
		public int xp;
		public int age;
		public int trophies;
		public string allianceName = string.Empty;
		public int allianceCrest;
		public int allianceId = -1;
		public int playerDataVersion = 1;
		public int league;
		public int division;
		public int season;

		/// <summary>
		/// The keys match the ones GetFromServer reads. The nation is written as its tag string, so
		/// a row goes out and comes back unchanged.
		/// </summary>
		public Dictionary<string, object> GetSaveObject()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["id"] = id.id;
			data["name"] = id.name;
			data["nation"] = Tag.GetStringFromTag(nation);
			data["purchased_crowns"] = purchased_crowns;
			data["xp"] = xp;
			data["age"] = age;
			data["trophies"] = trophies;
			data["allianceName"] = allianceName;
			data["allianceCrest"] = allianceCrest;
			data["allianceId"] = allianceId;
			data["playerDataVersion"] = playerDataVersion;
			data["league"] = league;
			data["division"] = division;
			data["season"] = season;
			return data;
		}

		/// <summary>
		/// A row as GetSaveObject writes it; what is missing keeps its default.
		/// </summary>
		public static LeaderboardData GetFromServer(Dictionary<string, object> data)
		{
			LeaderboardData row = new LeaderboardData();
			object value;
			// Only id and name are read without TryGetValue, so a dictionary lacking either throws
			// KeyNotFoundException. Every other key is optional.
			row.id.id = Convert.ToInt32(data["id"]);
			row.id.name = Convert.ToString(data["name"]);
			if (data.TryGetValue("nation", out value)) row.nation = Tag.GetTagFromString(Convert.ToString(value));
			if (data.TryGetValue("purchased_crowns", out value)) row.purchased_crowns = Convert.ToInt32(value);
			if (data.TryGetValue("xp", out value)) row.xp = Convert.ToInt32(value);
			if (data.TryGetValue("age", out value)) row.age = Convert.ToInt32(value);
			if (data.TryGetValue("trophies", out value)) row.trophies = Convert.ToInt32(value);
			if (data.TryGetValue("allianceName", out value)) row.allianceName = Convert.ToString(value);
			if (data.TryGetValue("allianceCrest", out value)) row.allianceCrest = Convert.ToInt32(value);
			if (data.TryGetValue("allianceId", out value)) row.allianceId = Convert.ToInt32(value);
			if (data.TryGetValue("playerDataVersion", out value)) row.playerDataVersion = Convert.ToInt32(value);
			if (data.TryGetValue("league", out value)) row.league = Convert.ToInt32(value);
			if (data.TryGetValue("division", out value)) row.division = Convert.ToInt32(value);
			if (data.TryGetValue("season", out value)) row.season = Convert.ToInt32(value);
			return row;
		}
	}

	public UILabel titleLabel;
	public GameObject closeButton;
	public GameObject playersTabButton;
	public GameObject alliancesTabButton;
	public GameObject leagueTabButton;
	public GameObject leaderboardGrid;
	public GameObject myLeagueLeaderboardGrid;
	public GameObject leaderboardSlot;
	/// <summary>
	/// This value is handed to whichever scroller ShowTab initialises.
	/// </summary>
	public int bufferSize = 10;

	/// <summary>
	/// The players and alliances tabs share this scroller and leaderboardGrid. The league tab uses
	/// the second scroller on its own grid.
	/// </summary>
	public InfiniteScrollingGridHelper leaderboardInfScroller = new InfiniteScrollingGridHelper();
	public InfiniteScrollingGridHelper myLeagueleaderboardInfScroller = new InfiniteScrollingGridHelper();

	/// <summary>
	/// The tab is kept while the window is closed, so reopening shows the last tab chosen.
	/// </summary>
	private leaderboardTypes m_currentTab = leaderboardTypes.PLAYERS;
	/// <summary>
	/// A tab with no entry here, or an entry of null, falls back to a single own row in GetRows.
	/// </summary>
	private Dictionary<leaderboardTypes, List<LeaderboardData>> m_data = new Dictionary<leaderboardTypes, List<LeaderboardData>>();
	/// <summary>
	/// This stays null until SetAllianceData runs. While it is null, the alliances tab shows
	/// LeaderboardData rows like the other tabs.
	/// </summary>
	private List<Clan2> m_alliances;

	public void Init()
	{
		// The slot is the template the scrollers clone in ShowTab. It is hidden so the template
		// itself is not shown as a row.
		Util.Parent(leaderboardSlot, gameObject);
		leaderboardSlot.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_title");

		UIEventListener.Get(playersTabButton).onClick = delegate(GameObject go) { ShowTab(leaderboardTypes.PLAYERS); };
		UIEventListener.Get(alliancesTabButton).onClick = delegate(GameObject go) { ShowTab(leaderboardTypes.ALLIANCES); };
		UIEventListener.Get(leagueTabButton).onClick = delegate(GameObject go) { ShowTab(leaderboardTypes.LEAGUE); };

		// m_currentTab is read each time a cell activates, so this one scroller serves both the
		// players and the alliances tab.
		leaderboardInfScroller.OnCellActivated = delegate(int index, GameObject cell)
		{
			FillSlot(m_currentTab, index, cell);
		};
		myLeagueleaderboardInfScroller.OnCellActivated = delegate(int index, GameObject cell)
		{
			FillSlot(leaderboardTypes.LEAGUE, index, cell);
		};
		// This builds the first view and sets up the scroller the current tab needs.
		ShowTab(m_currentTab);
	}

	public leaderboardTypes GetCurrentTab()
	{
		return m_currentTab;
	}

	public void SetLeaderboardData(leaderboardTypes type, List<LeaderboardData> rows)
	{
		m_data[type] = rows;
		// Data for a tab that is not on screen, or for a closed window, is only stored. It shows
		// on the next ShowTab for that tab, including the one OnEnable runs on reopen.
		if (gameObject.activeSelf && (type == m_currentTab))
		{
			ShowTab(m_currentTab);
		}
	}

	public void SetAllianceData(List<Clan2> alliances)
	{
		m_alliances = alliances;
		// A refresh happens only if the alliances tab is on screen; the same rule as
		// SetLeaderboardData.
		if (gameObject.activeSelf && ShowsAlliances(m_currentTab))
		{
			ShowTab(m_currentTab);
		}
	}

	/// <summary>
	/// Asks the server for the players' and the alliances' rows.
	/// </summary>
	public void LoadRows()
	{
		// Both requests go out at once and are answered separately, in whatever order the server
		// replies. LEAGUE rows are not requested here.
		Main.GetInstance().GetServer().GetLeaderboard("players", delegate(List<Dictionary<string, object>> data)
		{
			SetLeaderboardData(leaderboardTypes.PLAYERS, data.ConvertAll(LeaderboardData.GetFromServer));
		});
		Main.GetInstance().GetServer().GetLeaderboard("alliances", delegate(List<Dictionary<string, object>> data)
		{
			SetAllianceData(data.ConvertAll(delegate(Dictionary<string, object> row)
			{
				Clan2 alliance = new Clan2();
				alliance.LoadData(row);
				return alliance;
			}));
		});
	}

	private bool ShowsAlliances(leaderboardTypes tab)
	{
		// ShowTab and FillSlot both decide through this, so the count a scroller is sized by and
		// the rows it fills come from the same list.
		return tab == leaderboardTypes.ALLIANCES && m_alliances != null;
	}

	public void ShowTab(leaderboardTypes tab)
	{
		DBG.AddEventHistory("leaderboard_tab_" + tab.ToString());
		m_currentTab = tab;
		bool league = tab == leaderboardTypes.LEAGUE;
		leaderboardGrid.SetActive(!league);
		myLeagueLeaderboardGrid.SetActive(league);
		InfiniteScrollingGridHelper scroller = league ? myLeagueleaderboardInfScroller : leaderboardInfScroller;
		GameObject grid = league ? myLeagueLeaderboardGrid : leaderboardGrid;
		// With no data for the tab, GetRows returns a one-entry list. An empty m_data therefore
		// gives a grid of one row holding the player.
		scroller.Init(grid, leaderboardSlot, bufferSize, ShowsAlliances(tab) ? m_alliances.Count : GetRows(tab).Count, "leaderboard_" + tab.ToString());
	}

	/// <summary>
	/// Closes every row's info window.
	/// </summary>
	public void HideInfoWins()
	{
		// Both grids are scanned whichever one is active, and only active slots are touched.
		foreach (GameObject grid in new GameObject[] { leaderboardGrid, myLeagueLeaderboardGrid })
		{
			for (int i = 0; i < grid.transform.childCount; i++)
			{
				LeaderboardSlotController slot = grid.transform.GetChild(i).GetComponent<LeaderboardSlotController>();
				if (slot != null && slot.gameObject.activeSelf)
				{
					slot.SetEnableInfoWindow(false);
				}
			}
		}
	}

	/// <summary>
	/// Unity calls this on every activation, so each reopen rebuilds the current tab from the lists
	/// held at that moment.
	/// </summary>
	void OnEnable()
	{
		// The first opening builds the tab once Init has hooked the rows up.
		if (leaderboardInfScroller.OnCellActivated != null)
		{
			ShowTab(m_currentTab);
		}
	}

	private List<LeaderboardData> GetRows(leaderboardTypes tab)
	{
		List<LeaderboardData> rows;
		if (m_data.TryGetValue(tab, out rows) && rows != null)
		{
			return rows;
		}
		// A new fallback list is built on every call. The own row therefore reflects the player
		// state at the moment a cell is filled.
		return new List<LeaderboardData>() { GetOwnRow() };
	}

	/// <summary>
	/// The row is built from the live player model. Trophies are the rating cast to int, which
	/// drops any fraction. purchased_crowns, season and playerDataVersion keep their defaults.
	/// </summary>
	private LeaderboardData GetOwnRow()
	{
		PlayerModel pm = Main.GetInstance().pm;
		LeaderboardData row = new LeaderboardData();
		row.id = pm.id;
		row.nation = pm.GetNation();
		row.xp = pm.GetTotalStat(TagEnum.XP);
		row.age = pm.GetAge();
		row.trophies = (int)Main.GetInstance().psm.rating;
		row.allianceId = pm.GetClanId2();
		// Outside an alliance the name stays empty and the crest stays 0.
		if (pm.IsInAlliance())
		{
			row.allianceName = pm.GetAllianceName();
			row.allianceCrest = pm.GetAllianceCrest();
		}
		row.league = pm.GetLeague().id;
		row.division = pm.GetLeague().division;
		return row;
	}

	/// <summary>
	/// A refilled row opens its info window again if it was the one tapped.
	/// </summary>
	private void FillSlot(leaderboardTypes tab, int index, GameObject cell)
	{
		LeaderboardSlotController slot = cell.GetComponent<LeaderboardSlotController>();
		slot.Init();
		// Ranks are one-based: cell index 0 shows rank 1.
		slot.count = index + 1;
		if (ShowsAlliances(tab))
		{
			// The index is valid for m_alliances because ShowTab sized the scroller by
			// m_alliances.Count under the same check.
			slot.UpdateAlliance(m_alliances[index]);
		}
		else
		{
			slot.LoadData(GetRows(tab)[index]);
		}
		slot.SetUPInfoWindow();
	}
}
