using System.Collections.Generic;

/// <summary>
/// The town hall keeps the troops donated to defend it: one TroopModel per troop, removed when
/// that troop dies in battle.
/// </summary>
public class TownHallHelper
{
	private EntityController ec;

	private List<TroopModel> m_donatedTroops = new List<TroopModel>();

	public TownHallHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_donatedTroops.Clear();
	}

	public void AddDonatedTroop(TroopModel model)
	{
		m_donatedTroops.Add(model);
	}

	public void ClearDonatedTroops()
	{
		m_donatedTroops.Clear();
	}

	public bool HasDonatedTroops()
	{
		return m_donatedTroops.Count > 0;
	}

	public List<TroopModel> GetDonatedTroops()
	{
		return m_donatedTroops;
	}

	/// <summary>
	/// Drops the first donated troop of the dead troop's type and level.
	/// </summary>
	public void OnDonatedTroopDeath(EntityController troop)
	{
		for (int i = 0; i < m_donatedTroops.Count; i++)
		{
			if (m_donatedTroops[i].troopType == troop.entityId && m_donatedTroops[i].level == troop.GetLevel())
			{
				m_donatedTroops.RemoveAt(i);
				return;
			}
		}
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		if (m_donatedTroops.Count == 0)
		{
			return;
		}
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = m_donatedTroops.Count;
		infoBarData.max = m_donatedTroops.Count;
		infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_donated_troops");
		infoBarData.spriteId = "icon_action_troops";
		infoBarDataList.Add(infoBarData);
	}
}
