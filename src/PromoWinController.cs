using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The promotions window: one tab per offer (each sale package, the traveling merchant, the
/// special deal, the age-up offer, the supply drop), with the active tab's panel shown.
/// </summary>
public class PromoWinController : MonoBehaviour
{
	private class PromoSlot
	{
		public string packageId = string.Empty;
		public MultiwinEvent.TabGroup tabGroup = MultiwinEvent.TabGroup.sales;
		public bool isSale;
		public bool isAgeUp;
		public bool isTravelingMerchant;
		public bool isSupplyDrop;
		public bool isSpecialDeal;
		public GameObject tab;
	}

	public UILabel titleLabel;
	public GameObject closeButton;
	public UIGrid tabGrid;
	public GameObject tabTemplate;
	public GameObject salePanel;
	public GameObject travelingMerchantPanel;
	public GameObject specialDealPanel;
	public GameObject ageUpPanel;
	public GameObject supplyDropPanel;
	public GameObject[] infoBubbles;

	private List<PromoSlot> m_slots = new List<PromoSlot>();
	private PromoSlot m_current;

	public void Init()
	{
		Util.Parent(tabTemplate, gameObject);
		tabTemplate.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		Reinit();
	}

	/// <summary>
	/// Rebuilds the tabs from the offers there are now.
	/// </summary>
	public void Reinit()
	{
		foreach (PromoSlot slot in m_slots)
		{
			NGUITools.Destroy(slot.tab);
		}
		m_slots.Clear();
		m_current = null;

		foreach (string hash in Main.gameConfig.saleConfigs.Keys)
		{
			AddSlot(new PromoSlot() { packageId = hash, isSale = true }, hash);
		}
		foreach (string hash in Main.gameConfig.conditionalSaleConfigs.Keys)
		{
			AddSlot(new PromoSlot() { packageId = hash, isSale = true }, hash);
		}
		AddSlot(new PromoSlot() { isTravelingMerchant = true }, Main.GetInstance().miscMessagesMgr.GetWithLoc("traveling_merchant_title"));
		AddSlot(new PromoSlot() { isSpecialDeal = true }, Main.GetInstance().miscMessagesMgr.GetWithLoc("special_deal_title"));
		AddSlot(new PromoSlot() { isAgeUp = true }, Main.GetInstance().miscMessagesMgr.GetWithLoc("age_up_offer_title"));
		AddSlot(new PromoSlot() { isSupplyDrop = true, tabGroup = MultiwinEvent.TabGroup.events }, Main.GetInstance().miscMessagesMgr.GetWithLoc("supply_drop_title"));
		tabGrid.Reposition();

		if (m_slots.Count > 0)
		{
			Activate(m_slots[0]);
		}
	}

	private void AddSlot(PromoSlot slot, string label)
	{
		slot.tab = NGUITools.AddChild(tabGrid.gameObject, tabTemplate);
		slot.tab.SetActive(true);
		slot.tab.GetComponentInChildren<UILabel>().text = label;
		UIEventListener.Get(slot.tab).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("promo_tab_" + label);
			Activate(slot);
		};
		m_slots.Add(slot);
	}

	public bool HasPromoHash(string packageId)
	{
		foreach (PromoSlot slot in m_slots)
		{
			if (slot.isSale && slot.packageId == packageId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Shows the tab of the offer described: a sale by its package id, or one of the other kinds.
	/// </summary>
	public void ActivateSlot(string packageId, bool isSale, bool isAgeUp, bool isTravelingMerchant, bool isSupplyDrop, bool isSpecialDeal)
	{
		foreach (PromoSlot slot in m_slots)
		{
			bool match = (slot.isSale && (isSale || !string.IsNullOrEmpty(packageId)) && slot.packageId == packageId)
				|| (isAgeUp && slot.isAgeUp)
				|| (isTravelingMerchant && slot.isTravelingMerchant)
				|| (isSupplyDrop && slot.isSupplyDrop)
				|| (isSpecialDeal && slot.isSpecialDeal);
			if (match)
			{
				Activate(slot);
				return;
			}
		}
	}

	private void Activate(PromoSlot slot)
	{
		m_current = slot;
		HideAllInfoBubbles();
		titleLabel.text = slot.tab.GetComponentInChildren<UILabel>().text;
		salePanel.SetActive(slot.isSale);
		travelingMerchantPanel.SetActive(slot.isTravelingMerchant);
		specialDealPanel.SetActive(slot.isSpecialDeal);
		ageUpPanel.SetActive(slot.isAgeUp);
		supplyDropPanel.SetActive(slot.isSupplyDrop);
	}

	public string GetCurrentPackageId()
	{
		return m_current == null ? string.Empty : m_current.packageId;
	}

	/// <summary>
	/// The splash art of the current tab is named after its package.
	/// </summary>
	public string GetCurrentSplashURL()
	{
		return m_current == null || string.IsNullOrEmpty(m_current.packageId) ? string.Empty : "promo_" + m_current.packageId;
	}

	public MultiwinEvent.TabGroup GetCurrentTabGroup()
	{
		return m_current == null ? MultiwinEvent.TabGroup.sales : m_current.tabGroup;
	}

	/// <summary>
	/// The time a sale stays in view counts toward its being seen.
	/// </summary>
	void Update()
	{
		if (m_current != null && m_current.isSale)
		{
			Main.GetInstance().pm.UpdatePromoViewTime(m_current.packageId, true, false, Time.deltaTime);
		}
	}

	public void HideAllInfoBubbles()
	{
		foreach (GameObject bubble in infoBubbles)
		{
			bubble.SetActive(false);
		}
	}
}
