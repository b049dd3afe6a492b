/*
 * Keeps two fill levels for one building: m_fill is the saved home fill, and m_battleFill is a
 * copy that a battle spends. Fill passes CanFill, charges the player through SimSubtract, then
 * sets both levels to 1 through FreeFill and saves. Reset, OnAddedToSimulation and LoadObject copy
 * m_fill into m_battleFill, so spending in a battle never changes the saved fill.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A building that must be filled before it works, from the config's minLevel on: a fill costs the
/// building's stat for the fill resource and gives one full charge. Using the building (ChargeUse
/// at home, ChargeBattleUse in a battle) empties it until it is filled again; a battle starts from
/// the fill the building had.
/// </summary>
public class ActivationHelper
{
	private EntityController ec;

	private float m_fill;

	private float m_battleFill;

	public ActivationHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public ActivationHelperConfig Config()
	{
		return ec.c.activationHelperConfig;
	}

	public void Reset()
	{
		m_battleFill = m_fill;
	}

	public bool IsAvailable()
	{
		return ec.GetLevel() >= Config().minLevel;
	}

	public TagEnum GetFillResource()
	{
		return Config().resourceKey;
	}

	public int GetFillCost()
	{
		return ec.m_stats.Get(Config().resourceKey);
	}

	public float GetFillLevel()
	{
		return m_fill;
	}

	public float GetBattleFill()
	{
		return m_battleFill;
	}

	public bool CanFill()
	{
		// False below minLevel, when the building is already full (m_fill at 1), or when the
		// player holds too little of the fill resource. For example, a cost of 500 with 499 held
		// fails.
		return IsAvailable() && m_fill < 1f && ec.pm.GetTotalStat(GetFillResource()) >= GetFillCost();
	}

	public void Fill()
	{
		if (!CanFill())
		{
			return;
		}
		// The arguments are read before SimSubtract runs, so the balance in the spend event is the
		// player's total before paying.
		Analytics.Platform.SpendEvent("fill", "building", string.Empty, GetFillResource(), GetFillCost(), Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1, ec.pm.GetTotalStat(GetFillResource()), ec.pm.GetTotalMaxStat(GetFillResource()));
		ec.pm.SimSubtract(GetFillResource(), GetFillCost());
		FreeFill();
		Main.GetInstance().SavePlayerState();
	}

	public void FreeFill()
	{
		m_fill = 1f;
		m_battleFill = 1f;
		Main.GetInstance().UpdateEntity(ec);
	}

	public void ChargeUse()
	{
		m_fill = 0f;
		Main.GetInstance().UpdateEntity(ec);
	}

	public void ChargeBattleUse()
	{
		// Changes only the battle copy and calls no UpdateEntity, so the home fill that gets saved
		// stays as it was.
		m_battleFill = 0f;
	}

	public void OnAddedToSimulation()
	{
		m_battleFill = m_fill;
	}

	public void OnRemovedFromSimulation()
	{
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		if (!Config().hasFillDisplay)
		{
			return;
		}
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = m_fill;
		infoBarData.max = 1f;
		infoBarData.title = NumericFormatter.ToDelimitedString(GetFillCost()) + UIMarkup.GetResourceTextIcon(GetFillResource());
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_fill");
		infoBarData.spriteId = "icon_action_" + GetFillResource().ToString();
		infoBarDataList.Add(infoBarData);
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		if (!Config().hasFillDisplay)
		{
			return;
		}
		int current = GetFillCost();
		// The next level's cost comes from the upgrade config at level + 1. For example, a current
		// cost of 400 and a next cost of 600 shows a change of 200; equal costs hide the change.
		int next = UpgradeHelper.GetItemStatAtLevel(ec.c.upgradeHelperConfig, GetFillResource(), false, ec.GetLevel() + 1);
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = current;
		infoBarData.max = next;
		infoBarData.title = NumericFormatter.ToDelimitedString(current);
		infoBarData.changedAmount = NumericFormatter.ToDelimitedString(next - current);
		infoBarData.hideChange = (byte)(next == current ? 1 : 0);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_fill");
		infoBarData.spriteId = "icon_action_" + GetFillResource().ToString();
		infoBarDataList.Add(infoBarData);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		// Stored as an invariant-culture string so the decimal point reads back the same under any
		// device locale.
		data["fill"] = m_fill.ToString(System.Globalization.CultureInfo.InvariantCulture);
		return data;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		// Both levels take the loaded value.
		m_fill = float.Parse(Convert.ToString(data["fill"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
		m_battleFill = m_fill;
	}
}
