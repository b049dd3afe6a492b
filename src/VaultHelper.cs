using System;
using System.Collections.Generic;

/// <summary>
/// Keeps one deposit of a single resource safe from raids: food or gold up to the food/gold
/// capacity, or oil up to the oil capacity. The capacities are the vault's max stats for GOLD and
/// OIL at its level. Withdrawing gives the whole deposit back to the player.
/// </summary>
public class VaultHelper
{
	private EntityController ec;

	private TagEnum m_storedKey = TagEnum.NULL;

	private int m_storedAmount;

	private double m_depositTime;

	private bool m_hideDisabledPick;

	private GuitarPickController m_guitarPick;

	public VaultHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		m_storedKey = TagEnum.NULL;
		m_storedAmount = 0;
		m_depositTime = 0;
		m_hideDisabledPick = false;
	}

	public TagEnum GetStoredKey()
	{
		return m_storedKey;
	}

	public int GetStoredAmount(TagEnum resourceKey)
	{
		return resourceKey == m_storedKey ? m_storedAmount : 0;
	}

	public int GetFoodGoldCapacity()
	{
		return ec.m_maxStats.Get(TagEnum.GOLD);
	}

	/// <summary>
	/// The oil the vault could hold at its level, whether or not the player has oil yet.
	/// </summary>
	public int GetPotentialOilCapacity()
	{
		return ec.m_maxStats.Get(TagEnum.OIL);
	}

	/// <summary>
	/// Oil can only be kept once the player can hold oil at all.
	/// </summary>
	public int GetOilCapacity()
	{
		return ec.pm.GetTotalMaxStat(TagEnum.OIL) > 0 ? GetPotentialOilCapacity() : 0;
	}

	/// <summary>
	/// The time of the current deposit, 0 when the vault is empty.
	/// </summary>
	public double GetDepositTime()
	{
		return m_depositTime;
	}

	public bool CanDepositFoodGold()
	{
		return m_storedKey == TagEnum.NULL && GetFoodGoldCapacity() > 0;
	}

	public bool CanDepositOil()
	{
		return m_storedKey == TagEnum.NULL && GetOilCapacity() > 0;
	}

	public bool IsBoosted()
	{
		return ec.pm.GetTotalStat(TagEnum.boost_storage_guard) > 0;
	}

	/// <summary>
	/// Moves the amount, cut to the capacity for its type and to what the player holds, from the
	/// player into the vault.
	/// </summary>
	public void Deposit(TagEnum resourceKey, int resourceAmount)
	{
		bool isOil = resourceKey == TagEnum.OIL;
		if (isOil ? !CanDepositOil() : !CanDepositFoodGold())
		{
			return;
		}
		int capacity = isOil ? GetOilCapacity() : GetFoodGoldCapacity();
		int amount = Math.Min(Math.Min(resourceAmount, capacity), ec.pm.GetTotalStat(resourceKey));
		if (amount <= 0)
		{
			return;
		}
		Analytics.GetEvent<SpendEvent>().Deposit(ec, resourceKey, amount, ec.pm.GetTotalStat(resourceKey), ec.pm.GetTotalMaxStat(resourceKey));
		ec.pm.SimSubtract(resourceKey, amount);
		m_storedKey = resourceKey;
		m_storedAmount = amount;
		m_depositTime = Main.getTime();
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void Withdraw()
	{
		if (m_storedKey == TagEnum.NULL)
		{
			return;
		}
		TagEnum key = m_storedKey;
		int amount = m_storedAmount;
		m_storedKey = TagEnum.NULL;
		m_storedAmount = 0;
		m_depositTime = 0;
		ec.pm.SimAdd(key, amount);
		Analytics.GetEvent<EarnEvent>().Withdraw(ec, key, amount, ec.pm.GetTotalStat(key), ec.pm.GetTotalMaxStat(key));
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void SetHideDisabledPick(bool active)
	{
		m_hideDisabledPick = active;
	}

	public void FixedUpdate()
	{
		// The pick shows at home while something is stored, as the way to take it out.
		bool show = Main.GetInstance().IsAtPeacefulHome() && m_storedKey != TagEnum.NULL && !m_hideDisabledPick && !ec.IsUpgrading();
		if (show && m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Vault);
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

	public void OnRemovedFromSimulation()
	{
		m_guitarPick = null;
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		AddCapacityBar(infoBarDataList, TagEnum.GOLD, GetFoodGoldCapacity(), 0);
		if (GetOilCapacity() > 0)
		{
			AddCapacityBar(infoBarDataList, TagEnum.OIL, GetOilCapacity(), 0);
		}
	}

	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		int nextLevel = ec.GetLevel() + 1;
		UpgradeHelperConfig upgradeConfig = ec.c.upgradeHelperConfig;
		AddCapacityBar(infoBarDataList, TagEnum.GOLD, GetFoodGoldCapacity(), UpgradeHelper.GetItemStatAtLevel(upgradeConfig, TagEnum.GOLD, true, nextLevel) - GetFoodGoldCapacity());
		if (GetOilCapacity() > 0)
		{
			AddCapacityBar(infoBarDataList, TagEnum.OIL, GetOilCapacity(), UpgradeHelper.GetItemStatAtLevel(upgradeConfig, TagEnum.OIL, true, nextLevel) - GetOilCapacity());
		}
	}

	private void AddCapacityBar(List<InfoBarData> infoBarDataList, TagEnum key, int capacity, int change)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = GetStoredAmount(key);
		infoBarData.max = capacity;
		infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current) + " / " + NumericFormatter.ToDelimitedString(capacity);
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_vault_capacity");
		infoBarData.spriteId = "icon_action_" + key.ToString();
		infoBarData.changedAmount = NumericFormatter.ToDelimitedString(change);
		infoBarData.hideChange = (byte)(change == 0 ? 1 : 0);
		infoBarDataList.Add(infoBarData);
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary["storedKey"] = Tag.GetStringFromTag(m_storedKey);
		dictionary["storedAmount"] = m_storedAmount;
		dictionary["depositTime"] = m_depositTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		return dictionary;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
		m_storedKey = Tag.GetTagFromString(Convert.ToString(dictionary["storedKey"]));
		m_storedAmount = Convert.ToInt32(dictionary["storedAmount"]);
		m_depositTime = double.Parse(Convert.ToString(dictionary["depositTime"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
	}
}
