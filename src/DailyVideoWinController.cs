using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The daily video rewards: one slot per prize of the day, in order; each prize is won by
/// watching one more video.
/// </summary>
public class DailyVideoWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public GameObject closeButton;
	public UIGrid slotGrid;
	public GameObject videoRewardSlot;

	/// <summary>
	/// Number of prizes today.
	/// </summary>
	public int rewardCount;

	private List<VideoRewardSlotController> m_slots = new List<VideoRewardSlotController>();

	void Awake()
	{
		Util.Parent(videoRewardSlot, gameObject);
		videoRewardSlot.SetActive(false);
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("daily_video_close");
			WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		};
	}

	void OnEnable()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("video_ad_title");
		BuildSlots();
		WinMgr.GetInstance().AddOpenedWindowWithAction(gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}

	private void BuildSlots()
	{
		List<object> configs = Main.gameConfig.videoRewardConfigs ?? new List<object>();
		rewardCount = configs.Count;
		for (int i = 0; i < configs.Count; i++)
		{
			if (i >= m_slots.Count)
			{
				GameObject slot = NGUITools.AddChild(slotGrid.gameObject, videoRewardSlot);
				m_slots.Add(slot.GetComponent<VideoRewardSlotController>());
			}
			m_slots[i].gameObject.SetActive(true);
			m_slots[i].Init(this, i, GetRewards(configs[i]));
		}
		for (int i = configs.Count; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		slotGrid.Reposition();
	}

	/// <summary>
	/// A prize is read as reward key to amount.
	/// </summary>
	private static VideoReward[] GetRewards(object config)
	{
		List<VideoReward> rewards = new List<VideoReward>();
		Dictionary<string, object> pairs = config as Dictionary<string, object>;
		if (pairs != null)
		{
			foreach (KeyValuePair<string, object> pair in pairs)
			{
				rewards.Add(new VideoReward(pair.Key, System.Convert.ToInt32(pair.Value)));
			}
		}
		return rewards.ToArray();
	}
}
