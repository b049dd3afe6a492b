/*
 * Shows the player's bookmarked alliances as a list of slots. Enabling the object starts a refresh
 * that asks the server for every bookmarked alliance, and each reply updates the stored bookmark.
 * When the reply count reaches the bookmark count, the list is rebuilt, the player model saved and
 * the loading animation hidden. With no bookmarks, the list is rebuilt and saved at once.
 */
using System.Collections.Generic;


using UnityEngine;




public class AllianceBookmarksController : MonoBehaviour

{

	public GameObject alliancesSlotContainer;

	public GameObject allianceSlot;

	public UILabel noBookmarksLabel;

	public UILabel allianceTitle;

	public UILabel memberTitle;

	public UILabel medalTitle;

	public UILabel gloryTitle;



	/// <summary>
	/// Replies received in the current refresh, compared against m_allianceCount.
	/// </summary>
	private int m_updateCount;



	private bool m_refreshing;

	private bool m_showingLoadAnimation;

	private int m_allianceCount;



	public void Init()

	{

		Util.Parent(allianceSlot.gameObject, this.gameObject);

		NGUITools.SetActive(this.allianceSlot, false);



		m_refreshing = false;

		m_showingLoadAnimation = false;



		this.allianceTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_bookmark_tab_alliance");

		this.memberTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_bookmark_tab_members");

		this.medalTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_bookmark_tab_medals");

		this.gloryTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_war_glory_title");

	}



	/// <summary>
	/// Skipped while a refresh is in flight, so toggling the object does not start a second set of
	/// requests.
	/// </summary>
	void OnEnable()

	{

		if (m_refreshing == false)

		{

			RefreshAlliances();

		}

	}



	public void UpdateUI()

	{

		PlayerModel pm = Main.GetInstance().pm;

		ClearSlots();



		// One Clan2 instance is refilled for each bookmark and handed to that slot's Init.
		Clan2 clan = new Clan2();

		foreach (AllianceBookmarkData bookmarkData in pm.GetAllianceBookmarks())

		{

			clan.clanId = bookmarkData.allianceId;

			clan.clanName = bookmarkData.allianceName;

			clan.crest = bookmarkData.allianceCrest;

			clan.privacy = bookmarkData.alliancePrivacy;

			clan.memberCount = bookmarkData.allianceMemberCount;

			clan.rating = bookmarkData.rating;

			clan.glory = bookmarkData.glory;

			clan.level = bookmarkData.level;



			GameObject slot = NGUITools.AddChild(this.alliancesSlotContainer, this.allianceSlot);

			slot.name = clan.clanName;

			slot.GetComponent<AllianceSlotController>().Init(clan);

			NGUITools.SetActive(slot, true);



			this.alliancesSlotContainer.GetComponent<UIGrid>().repositionNow = true;

			this.alliancesSlotContainer.GetComponent<UIScrollView>().ResetPosition();

		}



		// Shows the empty-list message when the container has no children after rebuilding.
		if (this.alliancesSlotContainer.gameObject.transform.childCount == 0)

		{

			this.noBookmarksLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_no_bookmarks");

		}

		else

		{

			this.noBookmarksLabel.text = string.Empty;

		}

	}



	private void ClearSlots()

	{

		// Delete current slots

		for (int i = this.alliancesSlotContainer.transform.childCount - 1; i >= 0; i--)

		{

			// Children are removed from last to first so the indices still to be visited stay
			// valid.
			NGUITools.Destroy(this.alliancesSlotContainer.transform.GetChild(i).gameObject);

		}

	}



	public void HideInfoWins()

	{

		for (int i = 0; i < this.alliancesSlotContainer.transform.childCount; i++)

		{

			GameObject slot = this.alliancesSlotContainer.transform.GetChild(i).gameObject;

			AllianceSlotController slotController = slot.GetComponent<AllianceSlotController>();



			slotController.HideInfoWin();

		}

	}



	public void RefreshAlliances()

	{

		PlayerModel pm = Main.GetInstance().pm;



		m_updateCount = 0;

		m_refreshing = true;

		// The total is taken before any request is sent, since replies can arrive while others are
		// still pending.
		m_allianceCount = pm.GetAllianceBookmarks().Count;



		List<AllianceBookmarkData> bookmarks = pm.GetAllianceBookmarks();



		if (bookmarks.Count > 0)

		{

			this.ShowLoadingAnimation();

			foreach (AllianceBookmarkData bookmarkData in bookmarks)

			{

				Main.GetInstance().GetServer().GetAlliance(bookmarkData.allianceId, delegate(Clan2 clan)

				{

					Main.GetInstance().pm.UpdateBookmark(clan.clanId, clan.clanName, clan.crest, clan.privacy, clan.memberCount, clan.rating, clan.glory, clan.level);



					m_updateCount++;



					// Only the reply that brings the count up to the total rebuilds the list; with
					// 3 bookmarks that is the third reply, whichever alliance it is for.
					if (m_updateCount >= m_allianceCount)

					{

						this.UpdateUI();



						Main.GetInstance().SavePlayerModel();

						m_refreshing = false;

						this.HideLoadingAnimation();

					}

				});

			}

		}

		else

		{

			this.UpdateUI();

			

			Main.GetInstance().SavePlayerModel();

			m_refreshing = false;

			this.HideLoadingAnimation();

		}

	}



	public void ShowLoadingAnimation()

	{

		// The flag keeps show and hide paired, so repeated calls do not show or hide the saving
		// animation twice.
		if (!m_showingLoadAnimation)

		{

			WinMgr.GetInstance().ShowSavingAnimation();

			m_showingLoadAnimation = true;

		}

	}



	public void HideLoadingAnimation()

	{

		if (m_showingLoadAnimation)

		{

			WinMgr.GetInstance().HideSavingAnimation();

			m_showingLoadAnimation = false;

		}

	}



}
