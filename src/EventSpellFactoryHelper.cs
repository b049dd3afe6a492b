/*
 * Grants a configured spell or troop from an event building, then holds it on a cooldown before it
 * can be collected again. CollectSpellOrTroop grants the reward, stamps m_startTime and requests
 * the regenerating state. FixedUpdate ticks the state machine, whose regenerating handler calls
 * FinishRegenerate once the elapsed time reaches GetRegenTime, which returns it to ready and
 * refreshes the guitar pick. Buying through with gems skips the wait. InitOnceOnCreateNew must run
 * before ticking, since it fetches the overlay and registers the state handlers; save and load
 * persist nextState and m_startTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventSpellFactoryHelper
{
	/// <summary>
	/// Owning entity; config, level, player model and overlay are all reached through it.
	/// </summary>
	private EntityController ec;

	public const string STATE_READY = "state_ready";

	public const string STATE_REGENERATING = "state_regenerating";

	private StateMachine m_stateMachine;

	/// <summary>
	/// Game time of the last grant; the cooldown is measured from it, so it survives save and load.
	/// </summary>
	private double m_startTime;

	private bool m_inSimulation;

	private Overlay m_overlay;

	private GuitarPickController m_guitarPick;

	/// <summary>
	/// Set when a collect grants nothing, so ProcessGuitarPick hides the pick instead of showing it
	/// with a disabled background.
	/// </summary>
	private bool m_hideDisabledPick;

	public int amount
	{
		get
		{
			return Config().amount;
		}
	}

	public TagEnum spell
	{
		get
		{
			// The tag is the config name plus the entity level, e.g. name "x" at level 3 looks up
			// "x_3"; an empty name gives NULL.
			if (Config().spell == string.Empty)
			{
				return TagEnum.NULL;
			}
			return Tag.GetTagFromString(Config().spell + "_" + ec.GetLevel());
		}
	}

	public TagEnum airTroop
	{
		get
		{
			if (Config().airTroop == string.Empty)
			{
				return TagEnum.NULL;
			}
			return Tag.GetTagFromString(Config().airTroop);
		}
	}

	public double regenTime
	{
		get
		{
			return Config().regenTime;
		}
	}

	public EventSpellFactoryHelper(EntityController ec)
	{
		this.ec = ec;
		m_stateMachine = new StateMachine();
	}

	public void Reset()
	{
		m_hideDisabledPick = false;
		m_stateMachine.currentState = (m_stateMachine.nextState = "state_ready");
	}

	public bool CanBuyThrough()
	{
		if (m_stateMachine.currentState == "state_regenerating")
		{
			// Allowed only while regenerating and when gems cover the cost, e.g. cost 5 with 5
			// gems returns true.
			int jobBuyThroughCost = ec.GetJobBuyThroughCost(0);
			int totalStat = ec.pm.GetTotalStat(TagEnum.GEMS);
			return jobBuyThroughCost <= totalStat;
		}
		return false;
	}

	public void DoJobBuyThrough()
	{
		int totalStat = ec.pm.GetTotalStat(TagEnum.GEMS);
		// The analytics event gets the gem balance from before the subtraction below.
		Analytics.Platform.SpendEvent("finish", "gatherable", string.Empty, TagEnum.GEMS, ec.GetJobBuyThroughCost(0), Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1, totalStat, 0, null);
		ec.pm.SimSubtract(TagEnum.GEMS, ec.GetJobBuyThroughCost(0));
		ForceToBeReady();
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		// The finish action appears only during cooldown; tapping it goes through the entity's own
		// buy-through check and shows the not-enough message on failure.
		if (OnCooldown())
		{
			actionIconDataList.Add(new ActionIconData
			{
				id = "action_finish",
				title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_finish"),
				icon = "finish",
				cost = ec.GetJobBuyThroughCost(0),
				costType = TagEnum.GEMS,
				action = delegate
				{
					if (ec.CanBuyThrough())
					{
						ec.DoBuyThrough();
					}
					else
					{
						WinMgr.GetInstance().NotEnoughCrowns();
					}
				}
			});
		}
	}

	public void FixedUpdate()
	{
		// Outside the home base the cooldown does not tick, but elapsed time is measured from
		// m_startTime, so the first tick back at home can finish it at once.
		if (m_inSimulation && Main.GetInstance().IsAtPeacefulHome())
		{
			m_stateMachine.Tick();
		}
	}

	public void Update()
	{
		if (OnCooldown())
		{
			m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(GetRegenTimeLeft()));
			// Remaining over total, so the slider runs from 1 toward 0; 30 of 120 seconds left
			// gives 0.25.
			m_overlay.UpdateProgressBarSlider((float)(GetRegenTimeLeft() / GetRegenTime()));
		}
	}

	private void FinishRegenerate()
	{
		m_stateMachine.nextState = "state_ready";
		m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
		ProcessGuitarPick();
		// Saves and updates the entity so the persisted state matches the new ready request.
		Main.GetInstance().SavePlayerState();
		Main.GetInstance().UpdateEntity(ec);
	}

	private void ProcessGuitarPick()
	{
		// True when a collect would grant something. Troops leave it true; spells need room below
		// amount, e.g. amount 3 with 3 owned gives 0 and a disabled pick.
		bool flag = true;
		if (airTroop == TagEnum.NULL)
		{
			int num = (amount - ec.pm.GetSpellCount(spell));
			if (num < 1)
			{
				flag = false;
			}
		}
		// Not hiding: show the pick with an enabled or disabled background. Hiding but a grant is
		// possible again: clear the flag. Hiding and still blocked: hide the pick.
		if (!m_hideDisabledPick)
		{
			EnsureGuitarPick();
			Util.EnableGameObject(m_guitarPick.gameObject);
			if (flag)
			{
				m_guitarPick.ShowEnabledBackground();
			}
			else
			{
				m_guitarPick.ShowDisabledBackground();
			}
		}
		else if (flag)
		{
			m_hideDisabledPick = false;
		}
		else if (m_guitarPick != null)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
	}

	public void ForceToBeReady()
	{
		// FinishRegenerate requests ready, refreshes the pick and saves; Reset then sets the
		// current state to ready and clears the hide flag.
		FinishRegenerate();
		Reset();
		m_overlay.SetProgressBarActive(false);
	}

	public void OnAddedToSimulation()
	{
		m_inSimulation = true;
		EnsureGuitarPick();
		// At home the pick shows when ready is pending; elsewhere it is hidden.
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			if (m_stateMachine.nextState == "state_ready")
			{
				Util.EnableGameObject(m_guitarPick.gameObject);
			}
		}
		else if ((bool)m_guitarPick && m_guitarPick.gameObject.activeSelf)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
	}

	public void OnRemovedFromSimulation()
	{
		// Drops the reference; the next EnsureGuitarPick attaches a fresh one.
		m_guitarPick = null;
	}

	public double GetRegenTimeLeft()
	{
		// Goes negative once elapsed time passes the regen time.
		return GetRegenTime() - (Main.getTime() - m_startTime);
	}

	private void UpdateProgressBar()
	{
		// Elapsed time is clamped to the regen time so the slider stops at 1, and the text shows
		// rounded remaining seconds.
		double num = Main.getTime() - m_startTime;
		double num2 = GetRegenTime();
		if (!(num2 <= 0.0))
		{
			m_overlay.UpdateProgressBarSlider((float)(Math.Min(num, num2) / num2));
			m_overlay.UpdateProgressBarText(UIMarkup.GetTimeString(Math.Round(num2 - num)));
		}
	}

	private double GetRegenTime()
	{
		// At least 10 seconds: a configured 0 or 4 gives 10, 60 gives 60.
		return Mathf.Max(10f, (float)regenTime);
	}

	public void InitOnceOnCreateNew()
	{
		m_overlay = ec.GetOverlayComponent();
		// Entering ready refreshes the pick; each regenerating tick checks whether the cooldown
		// has elapsed.
		m_stateMachine.register("state_ready", StateMachine.ON_ENTER, delegate
		{
			ProcessGuitarPick();
		});
		m_stateMachine.register("state_regenerating", StateMachine.ON_TICK, delegate
		{
			if (Main.getTime() - m_startTime >= GetRegenTime())
			{
				FinishRegenerate();
			}
		});
	}

	public EventSpellFactoryHelperConfig Config()
	{
		return ec.c.eventSpellFactoryHelperConfig;
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		string subtitle = string.Empty;
		// A troop's name is preferred; otherwise the spell config is looked up by the
		// level-specific tag.
		if (airTroop != TagEnum.NULL)
		{
			subtitle = TroopConfig.GetDisplayName(airTroop);
		}
		else
		{
			SpellConfig spellConfig = SpellConfig.Get(spell);
			subtitle = spellConfig.GetDisplayName();
		}
		string spriteId = "icon_action_troop_type_b";
		string title = "+" + NumericFormatter.ToDelimitedString(amount);
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.subtitle = subtitle;
		infoBarData.title = title;
		infoBarData.spriteId = spriteId;
		infoBarDataList.Add(infoBarData);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		// nextState is stored, so a pending transition survives a reload.
		dictionary["nextState"] = m_stateMachine.nextState;
		dictionary["m_startTime"] = m_startTime.ToString();
		return dictionary;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		if (dictionary.ContainsKey("nextState"))
		{
			m_stateMachine.nextState = (string)dictionary["nextState"];
		}
		// Commas become dots before an invariant parse, so "12,5" reads as 12.5.
		m_startTime = double.Parse(((string)dictionary["m_startTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
		// A saved "empty" state is treated as ready.
		if (m_stateMachine.nextState == "empty")
		{
			m_stateMachine.nextState = "state_ready";
		}
		m_stateMachine.ReenterCurrentState();
	}

	public void OnNewWorldWakeup()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{
		}
	}

	public void Select()
	{
		string currentState = m_stateMachine.currentState;
		// The cooldown bar shows on selection only while regenerating.
		if (currentState == "state_regenerating")
		{
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
		}
	}

	public void Unselect()
	{
		string currentState = m_stateMachine.currentState;
		if (currentState == "state_regenerating")
		{
			m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
		}
	}

	private void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			// The icon follows the event tag; any other entity gets the third icon.
			if (ec.HasTag(TagEnum.event_zulu_camp))
			{
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Event_Zulu_Camp);
			}
			else if (ec.HasTag(TagEnum.event_night_witch_hangar))
			{
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Event_Night_Witch);
			}
			else
			{
				m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Event_French_Consulate);
			}
		}
	}

	public bool OnCooldown()
	{
		if (m_stateMachine.currentState == "state_regenerating")
		{
			// After the time passes but before a tick finishes the cooldown, this returns false,
			// so CanHarvest already allows harvesting.
			return Main.getTime() - m_startTime < GetRegenTime();
		}
		return false;
	}

	public bool CanHarvest()
	{
		if (GlobalVars.inMapEditorMode)
		{
			return false;
		}
		if (OnCooldown())
		{
			return false;
		}
		return true;
	}

	public bool ShouldHarvestOnTap()
	{
		// Unity's bool conversion treats a destroyed pick as absent.
		if ((bool)m_guitarPick && m_guitarPick.gameObject.activeSelf)
		{
			return true;
		}
		return false;
	}

	public void CollectSpellOrTroop()
	{
		bool flag = false;
		if (airTroop != TagEnum.NULL)
		{
			if (SingleUnitCapCheck(airTroop))
			{
				// Air troops go to the air barracks, falling back to regular barracks if there is
				// none.
				TagEnum tagEnum = TagEnum.barracks;
				if (TroopConfig.IsAir(airTroop))
				{
					tagEnum = TagEnum.air_barracks;
				}
				EntityController one = Main.GetInstance().tagQuery.GetOne(tagEnum);
				if (one == null)
				{
					one = Main.GetInstance().tagQuery.GetOne(TagEnum.barracks);
				}
				// Adds one troop to that barracks.
				Util.AddTroopToSimulation(one, airTroop, TroopCampHelper.MethodToFormation.SNAP, true, null);
				Main.GetInstance().UpdateEntity(one);
				flag = true;
			}
		}
		else
		{
			// Tops the spell inventory up to amount, e.g. amount 3 with 1 owned adds 2; with
			// amount or more owned nothing is added.
			int num = amount - ec.pm.GetSpellCount(spell);
			for (int i = 0; i < num; i++)
			{
				ec.pm.AddToSpellInventory(spell);
				flag = true;
			}
		}
		if (flag)
		{
			string text = string.Empty;
			if (airTroop != TagEnum.NULL)
			{
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_received_bonus"), amount, TroopConfig.GetDisplayName(airTroop)));
			}
			else
			{
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_received_bonus"), amount, SpellConfig.Get(spell).GetDisplayName()));
			}
			ec.AddBubbleText(text);
			// The cooldown starts from this moment.
			m_startTime = Main.getTime();
			m_stateMachine.nextState = "state_regenerating";
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
			if (m_guitarPick != null)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
			Main.GetInstance().UpdateEntity(ec);
			Main.GetInstance().SavePlayerModel();
		}
		else
		{
			// Nothing was granted: hide the pick and, if it existed, report the cap.
			m_hideDisabledPick = true;
			if (m_guitarPick != null)
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
				if (airTroop != TagEnum.NULL)
				{
					GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_spell_cap_error"), TroopConfig.GetDisplayName(airTroop)));
				}
				else
				{
					GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("wonder_spell_cap_error"), SpellConfig.Get(spell).GetDisplayName()));
				}
			}
		}
	}

	private bool SingleUnitCapCheck(TagEnum troopID)
	{
		// Sums this troop across all troop camps; a single one anywhere blocks the grant.
		int num = 0;
		IList<EntityController> list = Main.GetInstance().tagQuery.Get(TagEnum.troop_camp);
		foreach (EntityController item in list)
		{
			num += item.GetTroopCount(troopID);
		}
		if (num < 1)
		{
			return true;
		}
		return false;
	}
}
