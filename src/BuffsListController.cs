/*
 * Wires the buffs window buttons: close hides the window, university and library leave it naming
 * the destination, and four category tabs pick a store tab. SetCategory stores the category,
 * passes it to the player's SetStoreTab and redraws the highlight. Init must run once before any
 * button responds, since it installs all handlers.
 */
using UnityEngine;

public class BuffsListController : MonoBehaviour {
	public GameObject closeButton;
	public GameObject universityButton;
	public GameObject libraryButton;
	public GameObject offenseButton;
	public GameObject defenseButton;
	public GameObject economyButton;
	public GameObject miscButton;
	public GameObject offenseSelectedSprite;
	public GameObject defenseSelectedSprite;
	public GameObject economySelectedSprite;
	public GameObject miscSelectedSprite;
	
	/// <summary>
	/// One of the four constants below, or null before any tab is chosen, in which case no
	/// highlight shows.
	/// </summary>
	private string m_category;
	
	public const string OFFENSE = "offense";
	public const string DEFENSE = "defense";
	public const string ECONOMY = "economy";
	public const string MISC = "misc";
	
	public void Init() {
		UIEventListener.Get(closeButton).onClick = go => {
			DBG.AddEventHistory("buffswin_close_click");
			WinMgr.GetInstance().HideBuffsWin();
		};
		UIEventListener.Get(universityButton).onClick = go => {
			DBG.AddEventHistory("buffswin_close_click");
			WinMgr.GetInstance().LeaveBuffsWin("university");
		};
		UIEventListener.Get(libraryButton).onClick = go => {
			DBG.AddEventHistory("buffswin_close_click");
			WinMgr.GetInstance().LeaveBuffsWin("library");
		};
		UIEventListener.Get(offenseButton).onClick = go => {
			DBG.AddEventHistory("buffs_win_offense_click");
			SetCategory(OFFENSE);
		};
		UIEventListener.Get(defenseButton).onClick = go => {
			DBG.AddEventHistory("buffs_win_defense_click");
			SetCategory(DEFENSE);
		};
		UIEventListener.Get(economyButton).onClick = go => {
			DBG.AddEventHistory("buffs_win_economy_click");
			SetCategory(ECONOMY);
		};
		UIEventListener.Get(miscButton).onClick = go => {
			DBG.AddEventHistory("buffs_win_misc_click");
			SetCategory(MISC);
		};
	}
	
	public void SetCategory(string category) {
		m_category = category;
		Main.GetInstance().pm.SetStoreTab(category);
		SetSelectedSprite(true);
	}
	
	/// <summary>
	/// All four highlights are cleared first, then only the one matching m_category is turned back
	/// on; any other string leaves all four off.
	/// </summary>
	public void SetSelectedSprite(bool show) {
		offenseSelectedSprite.SetActive(false);
		defenseSelectedSprite.SetActive(false);
		economySelectedSprite.SetActive(false);
		miscSelectedSprite.SetActive(false);
		switch(m_category) {
			case OFFENSE: offenseSelectedSprite.SetActive(true); break;
			case DEFENSE: defenseSelectedSprite.SetActive(true); break;
			case ECONOMY: economySelectedSprite.SetActive(true); break;
			case MISC: miscSelectedSprite.SetActive(true); break;
		}
	}
}
