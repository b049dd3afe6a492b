/*
 * Fills the friends tab from a server call. SwitchToTab asks for the player's friends, and the
 * callback rebuilds the grid: it destroys every slot, then clones the hidden friendSlot template
 * once per friend. Init must run first; it reparents the template under this object and hides it,
 * keeping it out of the container that UpdateUI clears.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The friends tab of the alliance window: the player's friends from the social network, best
/// rated first.
/// </summary>
public class AllianceFriendsViewController : MonoBehaviour
{
	public GameObject friendsSlotContainer;
	public GameObject friendSlot;
	public UILabel noFriendsLabel;

	public void Init()
	{
		Util.Parent(friendSlot.gameObject, this.gameObject);
		NGUITools.SetActive(this.friendSlot, false);
		noFriendsLabel.text = string.Empty;
	}

	/// <summary>
	/// The list is fetched again each time the tab is chosen.
	/// </summary>
	public void SwitchToTab()
	{
		System.Action<List<SocialFriend>> onFriends = delegate(List<SocialFriend> friends)
		{
			// A null list from the server counts as no friends, so the no-friends text shows.
			UpdateUI(friends ?? new List<SocialFriend>());
		};
		Main.GetInstance().GetServer().NetworkGetFriends(Main.GetInstance().pm.id.id, onFriends);
	}

	private void UpdateUI(List<SocialFriend> friends)
	{
		for (int i = this.friendsSlotContainer.transform.childCount - 1; i >= 0; i--)
		{
			NGUITools.Destroy(this.friendsSlotContainer.transform.GetChild(i).gameObject);
		}
		friends.Sort(delegate(SocialFriend a, SocialFriend b)
		{
			// Comparing b to a puts the highest rating first; for example, ratings 3, 9, 5 come
			// out as 9, 5, 3.
			return b.rating.CompareTo(a.rating);
		});
		foreach (SocialFriend friend in friends)
		{
			GameObject slot = NGUITools.AddChild(this.friendsSlotContainer, this.friendSlot);
			slot.name = friend.name;
			slot.GetComponent<AllianceSlotController>().Init(friend);
			NGUITools.SetActive(slot, true);
		}
		this.friendsSlotContainer.GetComponent<UIGrid>().repositionNow = true;
		noFriendsLabel.text = friends.Count == 0 ? Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_no_friends") : string.Empty;
	}

	public void HideInfoWins()
	{
		for (int i = 0; i < this.friendsSlotContainer.transform.childCount; i++)
		{
			this.friendsSlotContainer.transform.GetChild(i).GetComponent<AllianceSlotController>().HideInfoWin();
		}
	}
}
