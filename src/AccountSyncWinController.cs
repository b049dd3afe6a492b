using System;
using UnityEngine;

/// <summary>
/// Account sync: this device's game beside the game saved for the player's account elsewhere.
/// The player keeps one: loading the other game replaces this one, keeping this one overwrites
/// the other.
/// </summary>
public class AccountSyncWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public GameObject closeButton;
	public AccountSyncSlotController localSlot;
	public AccountSyncSlotController remoteSlot;
	public GameObject loadButton;
	public GameObject keepButton;

	private Action m_onLoad;
	private Action m_onKeep;

	public void Init()
	{
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_title");
		UIEventListener.Get(loadButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("account_sync_load");
			Choose(m_onLoad);
		};
		UIEventListener.Get(keepButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("account_sync_keep");
			Choose(m_onKeep);
		};
	}

	void OnEnable()
	{
		PlayerModel pm = Main.GetInstance().pm;
		TagEnum nation = pm.GetNation();
		string nationName = nation == TagEnum.DEFAULT ? string.Empty : NationConfig.Get(nation).GetDisplayName();
		localSlot.SetSelectSlot(false, pm.id.name, nationName, pm.GetAge(), pm.GetTotalStat(TagEnum.GEMS), pm.GetTotalStat(TagEnum.XP));
	}

	/// <summary>
	/// The other game, as the server describes it, and what each choice does.
	/// </summary>
	public void SetRemoteAccount(string name, string nation, int age, int crowns, int xp, Action onLoad, Action onKeep)
	{
		remoteSlot.SetSelectSlot(true, name, nation, age, crowns, xp);
		m_onLoad = onLoad;
		m_onKeep = onKeep;
	}

	private void Choose(Action choice)
	{
		m_onLoad = null;
		m_onKeep = null;
		WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
		if (choice != null)
		{
			choice();
		}
	}
}
