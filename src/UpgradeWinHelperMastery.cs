/*
 * Drives the mastery-skill view of an upgrade window. Init stores the window, and SetMasteryNode
 * stores the skill and the university entity; every other method reads these, so both must run
 * first. UpdateUI fills in the cost, time and instant-buy labels and rebuilds the stat panel. The
 * two button callbacks either start a timed research, after any resource or worker popups, or
 * confirm an instant one priced in gems. While MasteryData.requestInFlight is set, instant and
 * normal starts show a wait message. If the same master already has a research running, both
 * callbacks open a finish-now popup instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpgradeWinHelperMastery
{
	/// <summary>
	/// University entity set by SetMasteryNode; its pm gives player stats and it holds the research
	/// state.
	/// </summary>
	private EntityController ec;
	private MasterySkillConfig m_masterySkill;
	/// <summary>
	/// Window that owns every widget this helper toggles; set once by Init.
	/// </summary>
	private UpgradeWinController upgradeWin;

	public void Init(UpgradeWinController upgradeWin)
	{
		this.upgradeWin = upgradeWin;
	}

	/// <summary>
	/// Starts timed research and closes the window. Used directly and as the success callback of
	/// the resource-buy popup.
	/// </summary>
	private void StartMasterySkillResearch()
	{
		ec.StartMasterySkillResearch(m_masterySkill);
		NGUITools.SetActive(upgradeWin.gameObject, false);
	}

	/// <summary>
	/// Runs when the yes/no confirm popup is accepted. It recomputes the price here instead of
	/// reusing the figures shown in the popup.
	/// </summary>
	private void StartInstantMasterySkillResearch()
	{
		if (!MasteryData.requestInFlight)
		{
			TagEnum costType = m_masterySkill.GetCostType();
			int masterySkillLevel = ec.pm.sm.GetMasterySkillLevel(m_masterySkill.id);
			// Resource shortfall: cost of the next level minus what is held. For example, cost 500
			// with 300 held gives 200 to convert to gems.
			int num = m_masterySkill.GetLevelCostAmount(masterySkillLevel + 1) - ec.pm.GetTotalStat(costType);
			int num2 = BuyoutCalculator.ConvertResourcesToGems(num, costType);
			int num3 = BuyoutCalculator.ConvertTimeToGems(m_masterySkill.GetLevelResearchTimeWithBonus(ec.pm, masterySkillLevel + 1), false);
			int num4 = num2 + num3;
			int totalStat = ec.pm.GetTotalStat(TagEnum.GEMS);
			// Stays 0 for the spend event and is only reassigned for the later earn event.
			int overflow = 0;
			// If gems fall short, the not-enough popup opens and the method returns before the
			// window is hidden, so the window stays open.
			if (totalStat < num4)
			{
				WinMgr.GetInstance().NotEnoughCrowns(null, false, null);
				return;
			}
			string itemId = $"mastery_skill_{m_masterySkill.masterId}_{m_masterySkill.id}";
			// Logged before the deduction, so totalStat here is the gem balance before spending.
			Analytics.Platform.SpendEvent("instant_upgrade", "mastery_research", string.Empty, TagEnum.GEMS, num4, itemId, masterySkillLevel + 1, 1, totalStat, overflow, null);
			ec.pm.DeductCrowns(costType, num, num2, num3);
			// Only when resources were missing: the missing amount is logged as an earned buy and
			// added to the local stat through SimAdd. The event reports the resource's current and
			// maximum amounts.
			if (num > 0)
			{
				totalStat = Main.GetInstance().pm.GetTotalStat(costType);
				overflow = Main.GetInstance().pm.GetTotalMaxStat(costType);
				Analytics.Platform.EarnEvent("buy_missing", "mastery_research", string.Empty, costType, num, 0, 0, 0, 0, itemId, masterySkillLevel + 1, 0, 0, totalStat, overflow);
				Main.GetInstance().pm.SimAdd(costType, num);
			}
			ec.StartInstantMasterySkillResearch(m_masterySkill);
		}
		else
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("university_instant_wait"));
		}
		// Reached after a successful start and after the wait message alike, so the window closes
		// in both cases.
		NGUITools.SetActive(upgradeWin.gameObject, false);
	}

	/// <summary>
	/// Switches the preview from screenshot to sprite and clears the duo info bars; UpdateUI fills
	/// the window afterwards.
	/// </summary>
	public void SetMasteryNode(MasterySkillConfig skill, EntityController university, bool displayOnly = false)
	{
		ec = university;
		m_masterySkill = skill;
		upgradeWin.screenShot.gameObject.SetActive(false);
		upgradeWin.spritePreview.gameObject.SetActive(true);
		Util.DestroyChildren(upgradeWin.duoInfoBarGrid.gameObject, false, 0);
		upgradeWin.duoInfoBarGrid.repositionNow = true;
	}

	public void UpdateUI(bool displayOnly = false)
	{
		// These defaults are what the labels and the instant-cost text get when requirements are
		// unmet and the else branch is skipped.
		TagEnum type = TagEnum.NULL;
		int num = 0;
		string text = string.Empty;
		string text2 = string.Empty;
		TagEnum costType = TagEnum.NULL;
		int num2 = 0;
		int num3 = 0;
		int num4 = 0;
		int num5 = 0;
		upgradeWin.unitStatTopPanel.SetActive(false);
		upgradeWin.tacticStatTopPanel.SetActive(false);
		upgradeWin.upgradesWin.SetActive(true);
		upgradeWin.upgradesBg.SetActive(true);
		upgradeWin.iconSprite.transform.localPosition = new Vector3(180f, -120f, 0f);
		upgradeWin.iconBacking.SetActive(true);
		upgradeWin.troopBodyLabel.text = m_masterySkill.GetDescription();
		upgradeWin.troopBodyLabel.gameObject.SetActive(true);
		if (!ec.CheckMasterySkillRequirement(m_masterySkill))
		{
			upgradeWin.reqLabel.gameObject.SetActive(true);
			upgradeWin.upgradeButton.SetActive(false);
			NGUITools.SetActive(upgradeWin.instantButton, false);
			upgradeWin.reqLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("requirements_not_met");
		}
		else
		{
			upgradeWin.reqLabel.gameObject.SetActive(false);
			upgradeWin.upgradeButton.SetActive(true);
			NGUITools.SetActive(upgradeWin.instantButton, true);
			// Prices, time and costs below are all for the level after the researched one.
			int researchedMasterySkillLevel = ec.GetResearchedMasterySkillLevel(m_masterySkill);
			type = m_masterySkill.GetCostType();
			num = m_masterySkill.GetLevelCostAmount(researchedMasterySkillLevel + 1);
			double time = m_masterySkill.GetLevelResearchTimeWithBonus(ec.pm, researchedMasterySkillLevel + 1);
			text2 = UIMarkup.GetTimeString(time, false);
			// The resource cost turns error-coloured when it exceeds current stock.
			if (num > Main.GetInstance().pm.GetTotalStat(type))
			{
				text += UIMarkup.errorColor;
			}
			text = text + NumericFormatter.ToDelimitedString(num) + UIMarkup.GetResourceTextIcon(type);
			// type is reused so the second part of the label shows the builders icon.
			type = TagEnum.BUILDERS;
			int citizenCostWithBonus = m_masterySkill.GetCitizenCostWithBonus(ec.pm);
			int civilianCost = m_masterySkill.civilianCost;
			// Citizen colour: error if more are needed than are available, discount if bonuses
			// changed the base civilianCost, otherwise base. For example, a base of 4 reduced to 3
			// with 5 available gives the discount colour.
			if (citizenCostWithBonus > Main.GetInstance().citizenManager.GetNumCitizensAvailable())
			{
				text += UIMarkup.errorColor;
			}
			else if (civilianCost != citizenCostWithBonus)
			{
				text += UIMarkup.discountColor;
			}
			else
			{
				text += UIMarkup.baseColor;
			}
			text = text + " " + NumericFormatter.ToDelimitedString(citizenCostWithBonus) + UIMarkup.GetResourceTextIcon(type);
			costType = m_masterySkill.GetCostType();
			// Instant price is gems for the missing resources plus gems for the research time.
			num2 = num - Main.GetInstance().pm.GetTotalStat(costType);
			num3 = BuyoutCalculator.ConvertResourcesToGems(num2, costType);
			num4 = BuyoutCalculator.ConvertTimeToGems(time, false);
			num5 = num3 + num4;
		}
		upgradeWin.upgradeLabel.text = text;
		upgradeWin.upgradeTimeLabel.text = "[time]" + text2;
		upgradeWin.UpdateButtonLabels(false, false, true);
		// Resource amount shown on the instant button: the full cost, or, when short, only the
		// stock held. For example, cost 500 with 300 held shows 300 plus the gem price.
		int b = num;
		if (num2 > 0)
		{
			b = ec.pm.GetTotalStat(costType);
		}
		upgradeWin.instantLabel.text = Util.GetCostButtonText(costType, b, TagEnum.GEMS, num5, false);
		upgradeWin.instantTimeLabel.text = "[time]" + Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_instant_label");
		// Only when requirements are met: the instant button is hidden below age 2 or when the
		// time costs under 1 gem, and also in displayOnly mode.
		if (!upgradeWin.reqLabel.gameObject.activeSelf)
		{
			if (ec.pm.GetAge() < 2 || num4 < 1)
			{
				NGUITools.SetActive(upgradeWin.instantButton, false);
			}
			else
			{
				NGUITools.SetActive(upgradeWin.instantButton, !displayOnly);
			}
		}
		upgradeWin.upgradesWin.SetActive(false);
		upgradeWin.upgradesBg.SetActive(false);
		SetMasterySkillStatPanel();
	}

	/// <summary>
	/// Normal research button. A running research by the same master goes to finish-now; an
	/// upgrading entity or a request in flight gives a message.
	/// </summary>
	public void UpgradeMasterySkillCallBack()
	{
		Main instance = Main.GetInstance();
		if (ec.IsResearchingUniversityMaster(m_masterySkill.masterId))
		{
			ShowMasterySkillFinishNowPopup();
		}
		else if (ec.IsUpgrading())
		{
			GlobalMessage.Add(string.Format(instance.miscMessagesMgr.GetWithLoc("research_finish_upgrading"), ec.GetDisplayName(), m_masterySkill.GetDisplayName()));
		}
		else if (!MasteryData.requestInFlight)
		{
			if (ec.CanResearchWithoutCheckingResource(m_masterySkill))
			{
				int researchedMasterySkillLevel = ec.GetResearchedMasterySkillLevel(m_masterySkill);
				TagEnum costType = m_masterySkill.GetCostType();
				int num = m_masterySkill.GetLevelCostAmount(researchedMasterySkillLevel + 1);
				int totalStat = instance.pm.GetTotalStat(costType);
				int citizenCostWithBonus = m_masterySkill.GetCitizenCostWithBonus(ec.pm);
				int numCitizensAvailable = Main.GetInstance().citizenManager.GetNumCitizensAvailable();
				int num2 = num - totalStat;
				// Checked in order: too few citizens in total; resources short and citizens busy
				// (combined popup that refreshes the UI); resources short only (buy popup, then
				// start); citizens busy only (worker popup); otherwise start at once.
				if (instance.citizenManager.GetTotalCitizens() < citizenCostWithBonus)
				{
					GlobalMessage.Add(string.Format(instance.miscMessagesMgr.GetWithLoc("citizens_not_enough"), UIMarkup.buildersIcon));
				}
				else if (num2 > 0 && numCitizensAvailable < citizenCostWithBonus)
				{
					WinMgr.GetInstance().ShowResourceBuyAndWorkerFinishPopup(citizenCostWithBonus, num2, costType, "mastery_research", m_masterySkill.id.ToString(), Main.GetInstance().pm.sm.GetMasterySkillLevel(m_masterySkill.id), delegate
					{
						UpdateUI();
					});
				}
				else if (totalStat < num)
				{
					WinMgr.GetInstance().ShowResourceBuyPopup(num2, costType, "mastery_research", m_masterySkill.id.ToString(), ec.GetResearchedMasterySkillLevel(m_masterySkill), delegate
					{
						StartMasterySkillResearch();
					});
				}
				else if (numCitizensAvailable < citizenCostWithBonus)
				{
					Analytics.GetEvent<DialogEvent>(null).View("worker_finish_popup", m_masterySkill.id.ToString(), ec.GetResearchedMasterySkillLevel(m_masterySkill));
					WinMgr.GetInstance().ShowWorkerFinishPopup(numCitizensAvailable, citizenCostWithBonus, null);
				}
				else
				{
					StartMasterySkillResearch();
				}
			}
		}
		else
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("university_instant_wait"));
		}
	}

	/// <summary>
	/// Instant button. It needs enough total citizens, a skill below max level with met
	/// requirements, and a passing StorageCheck before asking for confirmation.
	/// </summary>
	public void InstantMasterySkillCallBack()
	{
		if (!ec.IsResearchingUniversityMaster(m_masterySkill.masterId))
		{
			if (Main.GetInstance().citizenManager.GetTotalCitizens() < m_masterySkill.GetCitizenCostWithBonus(Main.GetInstance().pm))
			{
				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("citizens_not_enough"), UIMarkup.buildersIcon));
			}
			else if (!ec.MasterySkillAtMaxLevel(m_masterySkill) && ec.CheckMasterySkillRequirement(m_masterySkill))
			{
				int researchedMasterySkillLevel = ec.GetResearchedMasterySkillLevel(m_masterySkill);
				TagEnum costType = m_masterySkill.GetCostType();
				int num = m_masterySkill.GetLevelCostAmount(researchedMasterySkillLevel + 1);
				int num2 = num - ec.pm.GetTotalStat(costType);
				int num3 = BuyoutCalculator.ConvertResourcesToGems(num2, costType);
				int num4 = BuyoutCalculator.ConvertTimeToGems(m_masterySkill.GetLevelResearchTimeWithBonus(ec.pm, researchedMasterySkillLevel + 1), false);
				int buyoutAmt = num3 + num4;
				if (upgradeWin.StorageCheck(num2, costType))
				{
					// When short, the confirm text shows the stock held, matching the instant
					// button label from UpdateUI.
					if (num2 > 0)
					{
						num = ec.pm.GetTotalStat(costType);
					}
					string heading = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_finish_instant_title");
					string text = Util.GetInstantBuyoutConfirmText(costType, num, TagEnum.GEMS, buyoutAmt);
					// The confirm callback recomputes and charges the price on its own.
					WinMgr.GetInstance().ShowYesNoPopup(heading, text, false, 0f, StartInstantMasterySkillResearch);
				}
			}
		}
		else
		{
			ShowMasterySkillFinishNowPopup();
		}
	}

	/// <summary>
	/// Rebuilds the large stat panel: title, icon, XP rows, then one info bar per entry in the
	/// list.
	/// </summary>
	private void SetMasterySkillStatPanel()
	{
		upgradeWin.statTopPanel.SetActive(false);
		upgradeWin.statTopLargePanel.SetActive(true);
		Util.DestroyChildren(upgradeWin.largeInfoBarGrid.gameObject, false, 0);
		upgradeWin.titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("university_research_win_title"), m_masterySkill.GetDisplayName());
		string spriteA = m_masterySkill.spriteA;
		Extensions.SetUISpriteNameUsingXmlId(upgradeWin.iconSprite, spriteA, false);
		WinMgr.MakePixelPerfectTimesPercent(upgradeWin.iconSprite, 1.14f);
		upgradeWin.AddXPDataList(upgradeWin.largeInfoBarGrid.gameObject, upgradeWin.largeInfoBar.gameObject);
		List<InfoBarData> list = new List<InfoBarData>();
		// The list holds an optional bonus bar, then the researched-level bar, then requirement
		// bars only while requirements are unmet.
		if (m_masterySkill.ShouldShowBonusInfoBar())
		{
			InfoBarData masterySkillBonusInfoBar = Util.GetMasterySkillBonusInfoBar(m_masterySkill, ec);
			list.Add(masterySkillBonusInfoBar);
		}
		InfoBarData masterySkillResearchedLevelInfoBar = Util.GetMasterySkillResearchedLevelInfoBar(m_masterySkill, ec);
		list.Add(masterySkillResearchedLevelInfoBar);
		if (!ec.CheckMasterySkillRequirement(m_masterySkill))
		{
			ec.GetMasterySkillRequirementDataList(m_masterySkill, list);
		}
		foreach (InfoBarData item in list)
		{
			InfoBarController component = NGUITools.AddChild(upgradeWin.largeInfoBarGrid.gameObject, upgradeWin.largeInfoBar.gameObject).GetComponent<InfoBarController>();
			component.SetData(item);
			// These two icon ids are scaled by 1.8, every other icon by 1.
			if (item.spriteId == "icon_action_university" || item.spriteId == "icon_action_lock")
			{
				WinMgr.MakePixelPerfectTimesPercent(component.transform.Find("icon").gameObject.GetComponent<UISprite>(), 1.8f);
			}
			else
			{
				WinMgr.MakePixelPerfectTimesPercent(component.transform.Find("icon").gameObject.GetComponent<UISprite>(), 1f);
			}
		}
		// Reposition and scroll reset run after all bars are added, so the layout covers the new
		// children.
		upgradeWin.largeInfoBarGrid.repositionNow = true;
		upgradeWin.statTopLargePanel.transform.Find("TopStatPanel").GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// Offers to finish the master's current research for gems. It returns early with a message
	/// while a speed-up for that research is in flight.
	/// </summary>
	private void ShowMasterySkillFinishNowPopup()
	{
		MasterySkillConfig config = ec.GetCurrentResearchByMaster(m_masterySkill.masterId);
		// Initial button text; the update delegate below overwrites it on each refresh.
		string text = NumericFormatter.ToDelimitedString(ec.GetBuyThroughCost(config)) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
		if (ec.IsSpeedUpInFlightMastery(config))
		{
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_wait"));
			return;
		}
		WinMgr.GetInstance().ShowOkClosePopupWithUpdate(Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_one_upgrade_title"), delegate(PopupWinController popupWinController)
		{
			if (ec.IsResearching())
			{
				popupWinController.bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_one_upgrade_body");
				int buyThroughCost = ec.GetBuyThroughCost(config);
				if (buyThroughCost < 1)
				{
					popupWinController.doButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_free");
				}
				else if (buyThroughCost > ec.pm.GetTotalStat(TagEnum.GEMS))
				{
					popupWinController.doButtonLabel.text = UIMarkup.errorColor + NumericFormatter.ToDelimitedString(ec.GetBuyThroughCost(config)) + UIMarkup.endMarkup + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
				}
				else
				{
					popupWinController.doButtonLabel.text = NumericFormatter.ToDelimitedString(ec.GetBuyThroughCost(config)) + UIMarkup.GetResourceTextIcon(TagEnum.GEMS);
				}
			}
			else
			{
				popupWinController.bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("upgrade_one_upgrade_body_finished");
				popupWinController.doButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
			}
		}, delegate
		{
			// Confirm action: blocked while a request is in flight. It buys through if affordable,
			// otherwise opens the not-enough-crowns popup.
			if (!MasteryData.requestInFlight)
			{
				if (ec.CanBuyThroughByMaster(m_masterySkill.masterId))
				{
					ec.DoBuyThroughByMaster(m_masterySkill.masterId, false);
				}
				else
				{
					WinMgr.GetInstance().NotEnoughCrowns(null, false, null);
				}
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("university_instant_wait"));
			}
		}, text, null);
	}
}
