using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pick-one reward window: one slot per offered reward; claiming a slot closes the window and
/// passes the slot's index to OnComplete.
/// </summary>
public class ChooseRewardWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel selectLabel;
	public GameObject closeButton;
	public UIGrid bonusSlotContainer;
	public GameObject bonusSlot;

	public List<KeyValuePair<string, object>> rewards;
	public System.Action<int> OnComplete;

	void OnEnable()
	{
		System.Action closeAction = () =>
		{
			WinMgr.GetInstance().HideChooseRewardWin();
		};
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject, closeAction);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}

	public void Init()
	{
		// The slot template is kept hidden under the window; each reward gets a copy of it.
		Util.Parent(bonusSlot.gameObject, gameObject);
		NGUITools.SetActive(bonusSlot, false);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("choose_reward_title");
		selectLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_bonuses_league_select");

		UIEventListener.Get(closeButton).onClick = (go) =>
		{
			DBG.AddEventHistory("choose_reward_close");
			WinMgr.GetInstance().HideChooseRewardWin();
		};
	}

	public void UpdateUI(System.Action<int> onComplete, List<KeyValuePair<string, object>> rewards)
	{
		this.OnComplete = onComplete;
		this.rewards = rewards;

		Util.DestroyChildren(bonusSlotContainer.gameObject, true);
		int i = 0;
		foreach (KeyValuePair<string, object> reward in rewards)
		{
			GameObject slot = Instantiate(bonusSlot) as GameObject;
			NGUITools.AddExistingChild(bonusSlotContainer.gameObject, slot);
			slot.GetComponent<BonusesSlotController>().Init(this, reward, i);
			slot.SetActive(true);
			++i;
		}
		bonusSlotContainer.Reposition();
	}
}
