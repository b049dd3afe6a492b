using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The upgrade window for spells, coalitions, expansions and mastery skills. Each kind has a
/// helper that fills the window; the window routes its upgrade and instant buttons to the helper
/// of the kind being shown.
/// </summary>
public class UpgradeWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel reqLabel;
	public UILabel troopBodyLabel;
	public UILabel upgradeLabel;
	public UILabel upgradeTimeLabel;
	public UILabel instantLabel;
	public UILabel instantTimeLabel;
	public UILabel costOriginalLabel;
	public UILabel costDiscountLabel;
	public UILabel percentOffLabel;
	public UILabel screenShotLabel;
	public UILabel leagueStrengthTitle;
	public UILabel leagueStrengthDesc;
	public UILabel leagueWeaknessTitle;
	public UILabel leagueWeaknessDesc;

	public UISprite iconSprite;
	public UISprite spritePreview;
	public UITexture screenShot;

	public GameObject closeButton;
	public GameObject upgradeButton;
	public GameObject instantButton;
	public GameObject upgradesWin;
	public GameObject upgradesBg;
	public GameObject iconBacking;
	public GameObject unitStatTopPanel;
	public GameObject statTopPanel;
	public GameObject statTopLargePanel;
	public GameObject tacticStatTopPanel;

	public InfoBarController duoInfoBar;
	public InfoBarController largeInfoBar;
	public UIGrid duoInfoBarGrid;
	public UIGrid largeInfoBarGrid;
	public UIGrid tacticInfoBarGrid;
	public UIGrid buttonGrid;

	private UpgradeWinHelperSpell m_spellHelper = new UpgradeWinHelperSpell();
	private UpgradeWinHelperCoalition m_coalitionHelper = new UpgradeWinHelperCoalition();
	private UpgradeWinHelperExpansion m_expansionHelper = new UpgradeWinHelperExpansion();
	private UpgradeWinHelperMastery m_masteryHelper = new UpgradeWinHelperMastery();

	private Action m_upgradeAction;
	private Action m_instantAction;
	/// <summary>
	/// XP the shown upgrade gives, for AddXPDataList.
	/// </summary>
	private int m_xpAmount;

	public void Init()
	{
		m_spellHelper.Init(this);
		m_coalitionHelper.Init(this);
		m_expansionHelper.Init(this);
		m_masteryHelper.Init(this);

		WinMgr.ModalInitHelper(gameObject, closeButton);
		UIEventListener.Get(upgradeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("upgrade_win_upgrade_click");
			if (m_upgradeAction != null)
			{
				m_upgradeAction();
			}
		};
		UIEventListener.Get(instantButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("upgrade_win_instant_click");
			if (m_instantAction != null)
			{
				m_instantAction();
			}
		};
	}

	#region Kinds
	public void SetSpell(TagEnum spellType, EntityController target, bool displayOnly = false)
	{
		m_upgradeAction = m_spellHelper.UpgradeSpellCallBack;
		m_instantAction = m_spellHelper.InstantSpellCallBack;
		m_spellHelper.SetSpell(spellType, target, displayOnly);
	}

	public void SetCoalition(TagEnum type, EntityController target, bool displayOnly = false)
	{
		m_upgradeAction = m_coalitionHelper.UpgradeCoalitionCallBack;
		m_instantAction = m_coalitionHelper.InstantCoalitionCallBack;
		m_coalitionHelper.SetCoalition(type, target, displayOnly);
	}

	public void SetExpansion(EntityController target)
	{
		m_upgradeAction = m_expansionHelper.UpgradeExpansionCallBack;
		m_instantAction = m_expansionHelper.InstantExpansionCallBack;
		m_expansionHelper.SetExpansion(target);
	}

	public void SetMasteryNode(MasterySkillConfig skill, EntityController university, bool displayOnly = false)
	{
		m_upgradeAction = m_masteryHelper.UpgradeMasterySkillCallBack;
		m_instantAction = m_masteryHelper.InstantMasterySkillCallBack;
		m_xpAmount = skill.GetLevelXPReward(university.GetResearchedMasterySkillLevel(skill) + 1);
		m_masteryHelper.SetMasteryNode(skill, university, displayOnly);
	}
	#endregion

	/// <summary>
	/// Lays the buttons out again; with displayOnly the window only shows, so both buttons hide.
	/// </summary>
	public void UpdateUI(bool displayOnly)
	{
		if (displayOnly)
		{
			upgradeButton.SetActive(false);
			NGUITools.SetActive(instantButton, false);
		}
		buttonGrid.repositionNow = true;
	}

	/// <summary>
	/// A discounted price shows the struck original, the discounted price and the percent off in
	/// place of the plain price; a citizen discount shows the same way. showButtons false hides
	/// both buttons.
	/// </summary>
	public void UpdateButtonLabels(bool showDiscount, bool showCitizenDiscount, bool showButtons)
	{
		bool discounted = showDiscount || showCitizenDiscount;
		costOriginalLabel.gameObject.SetActive(discounted);
		costDiscountLabel.gameObject.SetActive(discounted);
		percentOffLabel.gameObject.SetActive(showDiscount);
		upgradeLabel.gameObject.SetActive(!discounted);
		if (!showButtons)
		{
			upgradeButton.SetActive(false);
			NGUITools.SetActive(instantButton, false);
		}
		buttonGrid.repositionNow = true;
	}

	/// <summary>
	/// Refuses a purchase whose resources would not fit in the player's storage.
	/// </summary>
	public bool StorageCheck(int amount, TagEnum resourceType)
	{
		if (amount <= 0)
		{
			return true;
		}
		PlayerModel pm = Main.GetInstance().pm;
		if (pm.GetTotalStat(resourceType) + amount > pm.GetTotalMaxStat(resourceType))
		{
			GlobalMessage.Add(UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("resource_cant_hold"), UIMarkup.GetResourceTextIcon(resourceType)) + UIMarkup.endMarkup);
			Analytics.GetEvent<DialogEvent>().GlobalMessage("resource_cant_hold", Tag.GetStringFromTag(resourceType), amount);
			return false;
		}
		return true;
	}

	public void OnNoResearchSlotsAvailable()
	{
		GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_no_research_slot") + UIMarkup.endMarkup);
	}

	/// <summary>
	/// Adds a bar for the XP the shown upgrade gives.
	/// </summary>
	public void AddXPDataList(GameObject grid, GameObject bar)
	{
		InfoBarData xpInfoBarData = new InfoBarData();
		xpInfoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_xp");
		xpInfoBarData.title = UIMarkup.upgradeColor + NumericFormatter.ToDelimitedString(m_xpAmount);
		xpInfoBarData.hideChange = 1;
		xpInfoBarData.spriteId = "icon_action_xp";
		GameObject row = NGUITools.AddChild(grid, bar);
		row.SetActive(true);
		row.GetComponent<InfoBarController>().SetData(xpInfoBarData);
		grid.GetComponent<UIGrid>().repositionNow = true;
	}
}
