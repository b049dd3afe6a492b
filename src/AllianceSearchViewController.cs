/*
 * Runs alliance searches against the server and lists the results. Search builds the request,
 * shows the saving animation and sets m_searching; the callback hides the animation and rebuilds
 * the grid from the hidden allianceSlot template. Opening the tab starts a search unless one is
 * still pending, while the button starts one at any time.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The alliance search tab: the player types a name (or leaves it empty for suggestions) and the
/// alliances the server finds are listed, each opening its info on a tap.
/// </summary>
public class AllianceSearchViewController : MonoBehaviour
{
	public GameObject alliancesSlotContainer;
	public GameObject allianceSlot;
	public UIInput searchInput;
	public GameObject searchButton;
	public UILabel searchButtonLabel;
	public UILabel noResultsLabel;
	public int returnSize = 50;

	private bool m_searching;

	public void Init()
	{
		Util.Parent(allianceSlot.gameObject, this.gameObject);
		NGUITools.SetActive(this.allianceSlot, false);
		searchButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_search_button");
		noResultsLabel.text = string.Empty;
		UIEventListener.Get(searchButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("alliance_search_click");
			Search();
		};
	}

	void OnEnable()
	{
		if (!m_searching)
		{
			Search();
		}
	}

	private void Search()
	{
		GetAlliancesListTELRILIOParameters parameters = new GetAlliancesListTELRILIOParameters();
		parameters.SetReturnSize(returnSize);
		// Leading and trailing spaces are trimmed, so an input of only spaces sends no search
		// term, just like an empty one.
		string search = searchInput.value.Trim();
		if (search.Length > 0)
		{
			// The term goes through the profanity filter and then Unicode escaping before it is
			// set on the request.
			parameters.SetSearch(Util.UnicodeEscape(Util.ProfanityFilter(search)));
		}
		m_searching = true;
		WinMgr.GetInstance().ShowSavingAnimation();
		System.Action<List<Clan2>> onFound = delegate(List<Clan2> clans)
		{
			m_searching = false;
			WinMgr.GetInstance().HideSavingAnimation();
			UpdateUI(clans);
		};
		Main.GetInstance().GetServer().GetAlliancesList(parameters, onFound);
	}

	private void UpdateUI(List<Clan2> clans)
	{
		for (int i = this.alliancesSlotContainer.transform.childCount - 1; i >= 0; i--)
		{
			NGUITools.Destroy(this.alliancesSlotContainer.transform.GetChild(i).gameObject);
		}
		foreach (Clan2 clan in clans)
		{
			GameObject slot = NGUITools.AddChild(this.alliancesSlotContainer, this.allianceSlot);
			slot.name = clan.clanName;
			slot.GetComponent<AllianceSlotController>().Init(clan);
			NGUITools.SetActive(slot, true);
		}
		this.alliancesSlotContainer.GetComponent<UIGrid>().repositionNow = true;
		// Scrolls the list back to its start, so a new result set opens at the top.
		this.alliancesSlotContainer.GetComponent<UIScrollView>().ResetPosition();
		// The no-results text shows only when the server returned an empty list.
		noResultsLabel.text = clans.Count == 0 ? Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_search_no_results") : string.Empty;
	}

	public void HideInfoWins()
	{
		for (int i = 0; i < this.alliancesSlotContainer.transform.childCount; i++)
		{
			this.alliancesSlotContainer.transform.GetChild(i).GetComponent<AllianceSlotController>().HideInfoWin();
		}
	}
}
