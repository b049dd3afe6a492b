/*
 * Runs the traveling merchant entity while the event is configured. Time left is the config end
 * date minus unwarped game time, and FixedUpdate ends the event and removes the entity once that
 * goes negative. A reminder timer, restarted whenever the trade window opens, fires a bubble
 * prompt at home from time to time. An off-screen marker with a guitar pick highlights the
 * merchant until it has been seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TravelingMerchantHelper
{
	private EntityController ec;
	private GuitarPickController m_guitarPick = null;
	private double m_reminderStartTime = 0;
	private double m_reminderInterval = 0;
	private bool m_force = false;

	public TravelingMerchantHelper(EntityController ec)
	{
		this.ec = ec;
	}

	/// <summary>
	/// True only when the pick exists and its GameObject is itself active; both harvest checks
	/// return this, so harvesting works just while the marker shows.
	/// </summary>
	private bool IsGuitarPickEnabled
	{
		get
		{
			bool attacking = true;
			return m_guitarPick && m_guitarPick.gameObject.activeSelf == attacking;
		}
	}

	public void Reset()
	{
		m_reminderInterval = GlobalVars.ReminderTime;
		m_reminderStartTime = Main.getTime();
	}

	public void UpdateDisplay()
	{
		ec.display.changeState("default");
	}

	public void OnAddedToSimulation()
	{
		ec.ChangeDisplayState(TagEnum.idle);

		if (Main.GetInstance().IsAtPeacefulHome())
		{
			ec.display.Show();
			// Runs once per new merchant hash: the hash is stored and saved before the camera
			// pans, so a reload does not replay the fireworks.
			if (GlobalVars.TravelingMerchantHash != ec.pm.GetTravelingMerchantHash())
			{
				ec.pm.SetTravelingMerchantHash();
				Main.GetInstance().SavePlayerModel();
				Util.CenterCameraOnIsoPosition(ec.isobody.position, () =>
			   {
				   ParticleEffectsMgr.instance.Play(TagEnum.fireworks, ec);
				   AudioMgr.Play(TagEnum.fireworks);
			   });
			}
			UpdateOffScreenNotifications();
		}
		else
			ec.display.Hide();
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		if (Main.gameConfig.travelingMerchantConfig != null)
		{
			ActionIconData data = new ActionIconData();
			data.id = "action_traveling_merchant";
			data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_trade");
			data.icon = "merchant_action";

			// Seconds until the end date; an end date already passed gives a negative time.
			TimeSpan endDateTimeSpan = Main.gameConfig.travelingMerchantConfig.endDate - Main.epochStart.AddSeconds(Main.getUnwarpedTime());
			data.time = endDateTimeSpan.TotalSeconds;

			data.action = ShowWindow;
			actionIconDataList.Add(data);
		}
	}

	public double GetDuration()
	{
		//if there's no end date then we cannot calculate
		//Do Not Use DateTime.Now because this user could have spoofed it to have traveling merchant indefinitely.
		if (Main.gameConfig.travelingMerchantConfig == null)
			return -1;

		TimeSpan duration = Main.gameConfig.travelingMerchantConfig.endDate - Main.epochStart.AddSeconds(Main.getUnwarpedTime());
		return duration.TotalSeconds;
	}

	public void FixedUpdate()
	{
		// Also true with no config, since GetDuration returns -1 then, so a missing config ends
		// the event the same way.
		if (GetDuration() < 0)
		{
			// turn off rails
			if (RailsMgr.Instance.IsEnabled() && RailsMgr.Instance.RailId == "traveling_merchant")
			{
				RailsMgr.Instance.Finish();
			}

			GlobalVars.TravelingMerchantIsActive = false;
			SpecialDealMgr.instance.ResetDeal();
			SpecialDealMgr.instance.refreshSpecialDealsFlag = true;
			if (WinMgr.GetInstance().IsPromoWinReady())
			{
				WinMgr.GetInstance().promoWin.Reinit();
			}

			Main.GetInstance().RemoveFromSimulation(ec);
		}

		// The interval grows by ReminderTime after each check, so with ReminderTime 60 checks come
		// 60, 120, then 180 seconds apart until the window opens again. Before Reset or a window
		// opening the interval is 0, so the first check at home passes at once.
		if (Main.GetInstance().IsAtPeacefulHome() && Main.getTime() - m_reminderStartTime > m_reminderInterval)
		{
			if (TradesAvailable())
			{
				int rand = Util.RandomRange(0, 100);

				// An 85 percent roll shows the bubble; a miss sets m_force so the next check
				// always shows it.
				if (m_force || rand < 85)
				{
					BubbleText.Fire(Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_trades_available"),
									ec, new Color(1f, 1f, 0.25f, 1f));
					m_force = false;
				}
				else
					m_force = true;
			}

			m_reminderInterval += GlobalVars.ReminderTime;
			m_reminderStartTime = Main.getTime();
		}
	}

	public bool TradesAvailable()
	{
		return true;
	}

	public void DoDoubleTapAction()
	{
		WinMgr.GetInstance().ShowTravelingMerchantWin();
		m_reminderInterval = GlobalVars.ReminderTime;
		m_reminderStartTime = Main.getTime();
	}

	public bool CanHarvest()
	{
		return IsGuitarPickEnabled;
	}

	public bool ShouldHarvestOnTap()
	{
		return IsGuitarPickEnabled;
	}

	public void ShowWindow()
	{
		WinMgr.GetInstance().ShowTravelingMerchantWin();
		m_reminderInterval = GlobalVars.ReminderTime;
		m_reminderStartTime = Main.getTime();
	}

	public void UpdateOffScreenNotifications()
	{
		if (!ec.pm.HasSeenCurrentTravelingMerchant && !ec.IsFTUEReady() && GlobalVars.TravelingMerchantIsActive)
		{
			OffScreenNotifMgr.Instance.Register(ec);

			// The pick is created and positioned only once, then just enabled or disabled on later
			// calls.
			if (m_guitarPick == null)
			{
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Marco_Polo);
				m_guitarPick.transform.localPosition = GlobalVars.TravelingMerchantLocation;
			}
			Util.EnableGameObject(m_guitarPick.gameObject);
		}
		else
		{
			OffScreenNotifMgr.Instance.Deregister(ec);
			if (m_guitarPick != null)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}
	}
}
