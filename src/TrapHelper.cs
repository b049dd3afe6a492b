using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hidden trap. In a defense it fires once when an attacker comes inside its RANGE: everything in
/// range takes its DAMAGE, it is shown, and for the rest of that battle it slows troops by SLOW
/// percent (an area trap instead cuts the damage of the troops that set it off). After firing it stays spent until the owner
/// rearms it, paying its rearm cost, or rearms it for free with an item. A spy can disarm it first.
/// </summary>
public class TrapHelper
{
	private EntityController ec;

	private bool m_fired;

	private bool m_spent;

	private bool m_disarmed;

	private int m_battlesSinceTriggered;

	private int m_rearmCost;

	private string m_highlight;

	private string m_disarmHighlight;

	private EntityController m_decoy;

	private GuitarPickController m_guitarPick;

	public TrapHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_fired = false;
		m_spent = false;
		m_disarmed = false;
		m_battlesSinceTriggered = 0;
		m_highlight = null;
		m_disarmHighlight = null;
		m_decoy = null;
		ResetRearmCost();
	}

	public void OnAddedToSimulation()
	{
		m_fired = false;
		m_disarmed = false;
		m_highlight = null;
		m_disarmHighlight = null;
		Main.GetInstance().aoeManager.RegisterAoeSource(ec, AoeManager.GetPossibleTargetFlags(TagEnum.ground_unit), 0f, GetRange());
		// The defender never sees the attacker's traps until they fire.
		if (!Main.GetInstance().IsAtPeacefulHome() && !m_spent)
		{
			ec.display.Hide();
		}
		RecalculateRearmCost();
	}

	public void OnRemovedFromSimulation()
	{
		m_guitarPick = null;
		CleanupDecoy();
	}

	public float GetRange()
	{
		return ec.m_stats.Get(TagEnum.RANGE);
	}

	public bool IsTrapFired()
	{
		return m_fired;
	}

	public bool IsTrapSpent()
	{
		return m_spent;
	}

	public bool IsTrapDisarmed()
	{
		return m_disarmed;
	}

	public void Disarm()
	{
		if (m_fired)
		{
			return;
		}
		m_disarmed = true;
		ec.display.Show();
	}

	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome() || m_fired || m_spent || m_disarmed)
		{
			return;
		}
		if (Main.GetInstance().aoeManager.GetClosestReceiver(ec, true) != null)
		{
			Fire();
		}
	}

	private void Fire()
	{
		m_fired = true;
		m_spent = true;
		m_battlesSinceTriggered = 0;
		ec.display.Show();
		float damage = ec.HasTag(TagEnum.trap_area) ? 0f : ec.m_stats.Get(TagEnum.DAMAGE);
		if (damage > 0)
		{
			foreach (EntityController receiver in Main.GetInstance().aoeManager.GetReceiversInRange(ec, true))
			{
				receiver.UpdateHealth(-damage);
			}
		}
		ec.ChangeDisplayState(TagEnum.attack, TagEnum.NULL);
	}

	/// <summary>
	/// Counts a defense that happened while the trap stayed spent.
	/// </summary>
	public void OnBattleEnded()
	{
		if (m_spent)
		{
			m_battlesSinceTriggered++;
		}
	}

	public int GetNumberBattlesSinceTriggered()
	{
		return m_battlesSinceTriggered;
	}

	public int GetSlow()
	{
		return ec.m_stats.Get(TagEnum.SLOW);
	}

	public bool ShouldSlow()
	{
		return m_fired && GetSlow() > 0;
	}

	/// <summary>
	/// An area trap does no damage itself: its DAMAGE stat is the cut it makes to the damage of the
	/// troops that set it off.
	/// </summary>
	public int GetDamageReduction()
	{
		return ec.HasTag(TagEnum.trap_area) ? ec.m_stats.Get(TagEnum.DAMAGE) : 0;
	}

	public bool ShouldDamageReduction()
	{
		return m_fired && GetDamageReduction() > 0;
	}

	public void GiveHighlight(string glowType)
	{
		m_highlight = glowType;
		ec.display.Show();
	}

	public bool HasHighlight()
	{
		return m_highlight != null;
	}

	public void GiveDisarmHighlight(string glowType)
	{
		m_disarmHighlight = glowType;
	}

	public bool HasDisarmHighlight()
	{
		return m_disarmHighlight != null;
	}

	/// <summary>
	/// Keeps the decoy troop this trap let out, so it goes when the trap does.
	/// </summary>
	public void SetDecoy(EntityController decoy)
	{
		m_decoy = decoy;
	}

	public void CleanupDecoy()
	{
		if (m_decoy != null)
		{
			EntityController decoy = m_decoy;
			m_decoy = null;
			if (decoy.InSimulation)
			{
				Main.GetInstance().RemoveFromSimulation(decoy);
			}
		}
	}

	public TagEnum GetRearmKey()
	{
		return ec.GetCostType();
	}

	public int GetRearmCost()
	{
		return m_rearmCost;
	}

	/// <summary>
	/// The rearm stat of the trap's level, less the player's boost_trap_rearm percent.
	/// </summary>
	public void RecalculateRearmCost()
	{
		int baseCost = ec.m_stats.Get(TagEnum.rearm);
		int discount = ec.pm.GetTotalStat(TagEnum.boost_trap_rearm);
		m_rearmCost = Math.Max(0, baseCost * (100 - discount) / 100);
	}

	public void ResetRearmCost()
	{
		m_rearmCost = ec.m_stats != null ? ec.m_stats.Get(TagEnum.rearm) : 0;
	}

	public void RearmTrap()
	{
		if (!m_spent || ec.pm.GetTotalStat(GetRearmKey()) < GetRearmCost())
		{
			return;
		}
		Analytics.Platform.SpendEvent("rearm", "trap", string.Empty, GetRearmKey(), GetRearmCost(), Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1, ec.pm.GetTotalStat(GetRearmKey()), ec.pm.GetTotalMaxStat(GetRearmKey()));
		ec.pm.SimSubtract(GetRearmKey(), GetRearmCost());
		FreeRearmTrap();
		Main.GetInstance().SavePlayerState();
	}

	public void FreeRearmTrap()
	{
		m_spent = false;
		m_fired = false;
		m_battlesSinceTriggered = 0;
		Main.GetInstance().UpdateEntity(ec);
	}

	public bool CanHarvest()
	{
		return m_spent;
	}

	public bool ShouldHarvestOnTap()
	{
		return m_spent;
	}

	public void UpdateGuitarPick()
	{
		bool show = Main.GetInstance().IsAtPeacefulHome() && m_spent;
		if (show && m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Rearm_Trap);
		}
		if (m_guitarPick != null)
		{
			if (show)
			{
				Util.EnableGameObject(m_guitarPick.gameObject);
			}
			else
			{
				Util.DisableGameObject(m_guitarPick.gameObject);
			}
		}
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		AddBar(infoBarDataList, TagEnum.DAMAGE, "action_sub_damage", "icon_action_dps", 0);
		AddBar(infoBarDataList, TagEnum.RANGE, "cannon_info_range", "icon_action_radius", 0);
		if (GetSlow() > 0)
		{
			AddBar(infoBarDataList, TagEnum.SLOW, "action_sub_slow", "icon_action_slow", 0);
		}
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		AddBar(infoBarDataList, TagEnum.DAMAGE, "action_sub_damage", "icon_action_dps", ec.GetNextLevelAmount(TagEnum.DAMAGE));
	}

	private void AddBar(List<InfoBarData> infoBarDataList, TagEnum stat, string subtitleKey, string spriteId, int change)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = ec.m_stats.Get(stat);
		infoBarData.max = ec.GetMaxLevelAmount(stat);
		infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(subtitleKey);
		infoBarData.spriteId = spriteId;
		infoBarData.changedAmount = change.ToString();
		infoBarData.hideChange = (byte)(change == 0 ? 1 : 0);
		infoBarDataList.Add(infoBarData);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["spent"] = m_spent;
		dictionary["battlesSinceTriggered"] = m_battlesSinceTriggered;
		return dictionary;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		m_spent = Convert.ToBoolean(dictionary["spent"]);
		m_battlesSinceTriggered = Convert.ToInt32(dictionary["battlesSinceTriggered"]);
	}
}
