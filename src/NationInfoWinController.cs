/*
 * Shows one nation's name, its unique unit portrait and bonus, a list of bonus deltas, its
 * description, and a select button. Init sets up the list, modal closing and the select handler;
 * SetNation then fills the view and stores the nation and callback that the handler reads. On
 * click, the nation goes to the callback if one was given, otherwise straight to the player; then
 * state is saved and both nation windows are hidden.
 */
using System.Collections.Generic;

using UnityEngine;

public class NationInfoWinController : MonoBehaviour
{
	public UILabel titleLabel;

	public UISprite unitSprite;

	public UILabel uniqueUnitLabel;

	public UILabel bodyUniqueUnitBonusLabel;

	public GameObject closeButton;

	public GameObject selectButton;

	public UILabel alreadySelectedLabel;

	public UILabel nationBodyLabel;

	public KeyValuePairListController nationBonusListController;

	private TagEnum m_nation;

	/// <summary>
	/// When null, a selection is applied directly through the player manager's SetNation.
	/// </summary>
	private System.Action<TagEnum> m_callback;

	public void Init()
	{
		nationBonusListController.Init();
		WinMgr.ModalInitHelper(base.gameObject, closeButton, null);
		// Each Init call adds another InputHandler with its own click handler.
		InputHandler inputHandler = selectButton.AddComponent<InputHandler>();
		inputHandler.OnClickEventCallback += delegate
		{
			DBG.AddEventHistory("nation_select_choose: " + m_nation);
			if (m_callback == null)
			{
				Main.GetInstance().pm.SetNation(m_nation, true);
			}
			else
			{
				m_callback(m_nation);
			}
			Main.GetInstance().SavePlayerState();
			WinMgr.GetInstance().HideNationInfoWin();
			WinMgr.GetInstance().HideNationSelect();
		};
	}

	public void SetNation(TagEnum nation, System.Action<TagEnum> callback)
	{
		m_nation = nation;
		m_callback = callback;
		titleLabel.text = NationConfig.Get(m_nation).GetDisplayName();
		DeltaConfig bonusTroops = NationConfig.Get(m_nation).bonusTroops;
		TagEnum tag = bonusTroops.tag;
		string unitSpriteName = Util.GetUnitSpriteName(tag, 1, string.Empty);
		unitSprite.SetUISpriteNameUsingXmlId(unitSpriteName, false);
		uniqueUnitLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_unique_unit"), TroopConfig.GetDisplayName(tag));
		bodyUniqueUnitBonusLabel.text = NationConfig.Get(m_nation).GetUnitBonusDesc();
		nationBonusListController.gameObject.SetActive(true);
		List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
		NationConfig nationConfig = NationConfig.Get(m_nation);
		if (nationConfig != null)
		{
			// Each delta becomes a value string made of its sign, delimited amount and optional
			// percent, so a positive percent delta of 10 reads "+10%".
			foreach (DeltaConfig nonPersistentPlayerDelta in nationConfig.nonPersistentPlayerDeltas)
			{
				string empty = string.Empty;
				if (nonPersistentPlayerDelta.isPositive)
				{
					empty += "+";
				}
				if (nonPersistentPlayerDelta.isNegative)
				{
					empty += "-";
				}
				empty += NumericFormatter.ToDelimitedString(nonPersistentPlayerDelta.GetAmount());
				if (nonPersistentPlayerDelta.isPercent)
				{
					empty += "%";
				}
				// Activation deltas replace the whole built string with a localized message.
				if (nonPersistentPlayerDelta.isActivation)
				{
					empty = Main.GetInstance().miscMessagesMgr.GetWithLoc("nation_power_active");
				}
				// The list key is the delta tag's enum name.
				KeyValuePair<string, string> item = new KeyValuePair<string, string>(nonPersistentPlayerDelta.tag.ToString(), empty);
				list.Add(item);
			}
		}
		nationBonusListController.SetData(list);
		nationBodyLabel.text = NationConfig.Get(m_nation).GetDescription();
		UpdateUI();
	}

	public void UpdateUI()
	{
		// alreadySelectedLabel is hidden in both branches; only the select button's visibility
		// depends on whether a nation is already chosen.
		if (Main.GetInstance().pm.HasSelectedDesiredNation())
		{
			selectButton.SetActive(false);
			alreadySelectedLabel.gameObject.SetActive(false);
		}
		else
		{
			selectButton.SetActive(true);
			alreadySelectedLabel.gameObject.SetActive(false);
		}
	}
}
