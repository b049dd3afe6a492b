/*
 * Fills one modal info window for many kinds of game content: troops, buildings and other
 * entities, inventory and consumable items, spells, army markers, blessings, techs, recipes, gifts
 * and mastery skills. Every public Set method first calls ResetInfoWindow to hide the optional
 * parts. It then writes the title, description and icon, may fill a troop tray through
 * BuildTroopBar, and collects InfoBarData rows that BuildInfoBars turns into bars in a chosen
 * panel and grid. Init must run before any of this, because it reparents the row and slot
 * templates, creates iconParent and wires the close button. The shared fields track the shown
 * entity for upgrade refreshes, the key handed to the details window, and a close override that
 * reopens an earlier window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements IUpgradeWinSource. OnEntityUpgradeStateChanged redraws the window when the shown
/// spell, troop or coalition troop changes level. OnEnable and OnDisable hide the upgrade window
/// while this window is open and register the window with WinMgr.
/// </summary>
public class InfoWinController : MonoBehaviour, IUpgradeWinSource {
	public const int TYPE_TROOP = 1;
	public const int TYPE_OBJECT = 2;
	public const int TYPE_RECIPE = 3;
	public const int TYPE_SPELL = 4;
	public const int TYPE_MARKER = 5;

	public GameObject infoWinContainer;
	public UILabel titleLabel;

	public UISprite unitSprite;

	/// <summary>
	/// Main icon for most content types. ResetInfoWindow hides it, clears UsesTK and puts it back
	/// at local position (94, 9, 0) with no rotation, because SetTech and SetMasterySkillNode move
	/// or tilt it.
	/// </summary>
	public tkUISprite iconSprite;
	/// <summary>
	/// Created empty in Init and passed to Util.SetUISprite by SetGameObject, together with
	/// iconParent, when an entity's visuals are set up.
	/// </summary>
	List<tkUISprite> iconSprites;

	public GameObject troopFlagContainer;
	public UISprite troopSprite;

	/// <summary>
	/// A clone of iconSprite made in Init under the same parent and at the same local position.
	/// ResetInfoWindow hides it, and SetGameObject hands it to Util.SetUISprite.
	/// </summary>
	private GameObject iconParent;
	public GameObject iconBacking;

	public GameObject closeButton;
	public UILabel descriptionLabel;
	public GameObject upgradeButton;
	public UILabel upgradeButtonLabel;

    #region donation
    public GameObject donateInfoWinContainer;
    public UILabel donateTitleLabel;
    public UILabel donateDescriptionLabel;
    public GameObject backButton;
    public GameObject nextButton;
    public GameObject donateCancelButton;
    public UILabel donateCancelButtonLabel;
    public GameObject donateButton;
    public UILabel donateButtonLabel;
    public UIScrollView donateTroopScroll;
    public UIGrid donateTroopsGrid;
	/// <summary>
	/// Template for one slot in the donate troop grid. Init moves it under this object and hides
	/// it, and BuildDonateTroopBar clones it.
	/// </summary>
	public GameObject donateTroopSlot;
	public UILabel donateTroopLabel;
    #endregion

	public GameObject techBook;

	public GameObject troopsWin;
	public UIScrollView troopScroll;
	public UIGrid troopsGrid;
	public UILabel troopTitle;
	/// <summary>
	/// Template for one slot in the normal troop tray. Init reparents it to this object and hides
	/// it, so clearing troopsGrid never destroys the template that BuildTroopBar clones.
	/// </summary>
	public GameObject troopSlot;

	/// <summary>
	/// Each of the following top panels holds a child named "StatPanel" with a UIScrollView.
	/// BuildInfoBars looks that child up by name to scroll the rows back to the top.
	/// </summary>
	public GameObject unitStatTopPanel;
	public GameObject tacticStatTopPanel;
	public GameObject statTopPanel;
	public GameObject techTopPanel;
    public GameObject donateStatTopPanel;
	public GameObject troopTrayTopPanel;

	/// <summary>
	/// Grids that receive cloned info bars. The solo grid is used by most entity, item, blessing
	/// and marker views, the duo grid by troops, the tactic grid by spells, the tech grid by
	/// library techs and the tray grid by troops that show deployed or summoned units.
	/// </summary>
	public UIGrid soloInfoBarGrid;
	public UIGrid tacticInfoBarGrid;
	public UIGrid duoInfoBarGrid;
	public UIGrid techInfoBarGrid;
    public UIGrid donateInfoBarGrid;
	public UIGrid troopTrayInfoBarGrid;

	/// <summary>
	/// Row templates cloned into the grids above. Init reparents them to this object so a grid's
	/// DestroyChildren call leaves them in place.
	/// </summary>
	public GameObject soloInfoBar;
	public GameObject duoInfoBar;
	public GameObject techInfoBar;
	public GameObject donateInfoBar;
	public GameObject troopTrayInfoBar;

	public UILabel strengthTitle;
	public UILabel strengthDesc;
	public UILabel weaknessTitle;
	public UILabel weaknessDesc;
	public UILabel favoriteTitle;
	public UILabel favoriteDesc;

	public UILabel troopTrayStrengthTitle;
	public UILabel troopTrayStrengthDesc;
	public UILabel troopTrayWeaknessTitle;
	public UILabel troopTrayWeaknessDesc;
	public UILabel troopTrayFavoriteTitle;
	public UILabel troopTrayFavoriteDesc;

	public UILabel tacticStrengthTitle;
	public UILabel tacticStrengthDesc;
	public UILabel tacticWeaknessTitle;
	public UILabel tacticWeaknessDesc;

	public UILabel uniqueLabel;
	public UILabel mercCountLabel;

	public UILabel hintLabel;

	/// <summary>
	/// Type of the content on show, set by the troop, item, spell, blessing, marker and mastery Set
	/// methods and compared in OnEntityUpgradeStateChanged. SetTech, SetRecipe, SetGift and
	/// SetAllianceGift do not write it, so it keeps the previous value while those views are open.
	/// </summary>
	private TagEnum m_entityType = TagEnum.NULL;

	/// <summary>
	/// Key returned by GetMoreInfoKey. ResetInfoWindow clears it. SetTroopNode sets it to the troop
	/// tag plus level and nation, and SetGameObject sets it to the entity tag for wonders and
	/// coalitions.
	/// </summary>
	private string m_moreInfoTag;
	public GameObject moreInfoWin;
	/// <summary>
	/// Opened by a click on moreInfoWin and hidden by both close paths.
	/// </summary>
	public DetailsWinController detailsWin;

	// overrides for showing more info win
	private TagEnum m_overrideTag = TagEnum.NULL;
	/// <summary>
	/// Entity to reopen through WinMgr.ShowInfoWin when the close button is pressed. It is set by
	/// SetInfoWinCloseOverride and is independent of m_overrideTag, so both can fire on one close.
	/// </summary>
	private EntityController m_overrideEC = null;
	/// <summary>
	/// Selects which reopen path a non-NULL m_overrideTag takes: true reopens the simple info
	/// window at m_overrideLevel, false reopens an army marker window.
	/// </summary>
	private bool m_simple = false;
	/// <summary>
	/// Level passed to ShowInfoWinSimple on close. Init and both close paths reset it to 1.
	/// </summary>
	private int m_overrideLevel;
    /// <summary>
    /// When true, closing reopens the donate version of the army marker window and passes
    /// m_donateTactics and m_donateAction back to it.
    /// </summary>
    private bool m_wasDonateWin = false;
    /// <summary>
    /// Set in OnEnable when the upgrade window was visible and had to be hidden. OnDisable uses it
    /// to show that window again and then clears it.
    /// </summary>
    private bool m_wasUpgradeWin;
    /// <summary>
    /// Ordered list of tactics cycled by the donate window's back and next buttons.
    /// SetDonateArmyMarker and SetInfoWinCloseOverride set it, and CloseDetailsWin clears it.
    /// </summary>
    private List<TagEnum> m_donateTactics;
    /// <summary>
    /// Callback run with the shown marker type when the donate button is pressed.
    /// ButtonCloseDetailsWin leaves it set so that button can still call it afterwards.
    /// </summary>
    private Action<TagEnum> m_donateAction;
    /// <summary>
    /// Callback stored by SetGift when the gift config exists. OnDisable runs it once.
    /// </summary>
    private Action m_onClose;
    private static Dictionary<string, int> csp;

    /// <summary>
    /// Must run once before any Set method is used. It prepares templates, label texts, the icon
    /// clone, the close button and the more-info click handler.
    /// </summary>
    public void Init()
    {
		// Moving every template under this object keeps it outside the grids, so later
		// DestroyChildren calls on the grids cannot remove it and AddChild can keep cloning it.
		Util.Parent(soloInfoBar, this.gameObject);
		Util.Parent(duoInfoBar, this.gameObject);
		Util.Parent(troopSlot, this.gameObject);
		Util.Parent(techInfoBar, this.gameObject);
        Util.Parent(donateTroopSlot, this.gameObject);
        Util.Parent(donateInfoBar, this.gameObject);
		Util.Parent(troopTrayInfoBar, this.gameObject);

		// The templates stay hidden, and only their clones are meant to appear in grids. The
		// upgrade button is hidden until EnableUpgradeButton shows it for a researchable troop or
		// tactic.
		soloInfoBar.SetActive(false);
		duoInfoBar.SetActive(false);
		troopTrayInfoBar.SetActive(false);
		troopSlot.SetActive(false);
		techInfoBar.SetActive(false);
        donateTroopSlot.SetActive(false);
        donateInfoBar.SetActive(false);
        upgradeButton.SetActive(false);

        // iconParent is a second copy of iconSprite in the same parent, placed at the same local
        // position. Util.SetUISprite receives both and the list, and ResetInfoWindow hides the
        // copy.
        iconSprites = new List<tkUISprite>();
		iconParent = NGUITools.AddChild(iconSprite.transform.parent.gameObject, iconSprite.gameObject);
		iconParent.transform.localPosition = iconSprite.transform.localPosition;

        // These label texts are localised once here. They do not change between Set calls.
        upgradeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_upgrade_available");
		hintLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_hint");
        donateTroopLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troops");
        donateCancelButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_cancel");
        donateButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_donate_button");

		// Wires the close button to ButtonCloseDetailsWin, which may reopen a previous window
		// according to the override fields.
		WinMgr.ModalInitHelper(gameObject, closeButton, ButtonCloseDetailsWin);

        // Starts with no close override, using the same defaults as CloseDetailsWin, including a
        // fallback level of 1.
        m_overrideTag = TagEnum.NULL;
        m_overrideEC = null;
        m_simple = false;
        m_overrideLevel = 1;
        m_wasDonateWin = false;
        m_donateTactics = null;
        m_donateAction = null;

        // need to remove the in-editor sample icons for the info bars
		Util.DestroyChildren(soloInfoBarGrid.gameObject, false, 0);
		Util.DestroyChildren(duoInfoBarGrid.gameObject, false, 0);
		Util.DestroyChildren(troopTrayInfoBarGrid.gameObject, false, 0);
		// repositionNow asks NGUI to lay out each grid again on its next update, after the sample
		// children were removed.
		duoInfoBarGrid.repositionNow = true;
		soloInfoBarGrid.repositionNow = true;
		troopTrayInfoBarGrid.repositionNow = true;

		// The more-info button opens the details window with the InfoWin label tag. GetMoreInfoKey
		// exposes the key that the current Set call stored.
		UIEventListener.Get(moreInfoWin).onClick = delegate(GameObject go)
		{
			detailsWin.gameObject.SetActive(true);
			detailsWin.SetLabelTag(TagEnum.InfoWin);
		};
	}

    /// <summary>
    /// Runs each time the window is shown. A visible upgrade window is hidden and remembered for
    /// OnDisable, and the window is registered in WinMgr's open list.
    /// </summary>
    private void OnEnable()
    {
        if (WinMgr.GetInstance().IsUpgradeActive())
        {
            m_wasUpgradeWin = true;
            WinMgr.GetInstance().upgradeWin.gameObject.SetActive(false);
        }

        WinMgr.GetInstance().AddOpenedWindow(gameObject);
    }

    /// <summary>
    /// Reverses OnEnable in order: it restores the upgrade window, runs a pending gift callback,
    /// and then unregisters from WinMgr's open list.
    /// </summary>
    void OnDisable()
    {
        if (m_wasUpgradeWin)
        {
            WinMgr.GetInstance().upgradeWin.gameObject.SetActive(true);
            m_wasUpgradeWin = false;
        }
        // The gift close callback runs once when the window is disabled and is then cleared, so
        // a later window close does not invoke it again.
        if (m_onClose != null)
        {
            // The field is cleared before the call. A callback that opens another gift and
            // installs a new callback is therefore not wiped by this method afterwards.
            Action onClose = m_onClose;
            m_onClose = null;
            onClose();
        }

        WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
    }

    /// <summary>
    /// Hides the details window and drops every override field, including the donate list and
    /// action, without reopening anything. It is the quiet counterpart of ButtonCloseDetailsWin.
    /// </summary>
    public void CloseDetailsWin()
    {
        detailsWin.gameObject.SetActive(false);

        // clears the override on close 
        m_overrideTag = TagEnum.NULL;
        m_overrideEC = null;
        m_simple = false;
        m_overrideLevel = 1;
        m_wasDonateWin = false;
        m_donateTactics = null;
        m_donateAction = null;
    }

    /// <summary>
    /// Close-button handler. It hides the details window, replays the stored override to return to
    /// the previous window, and then clears the override.
    /// </summary>
    private void ButtonCloseDetailsWin() {
		detailsWin.gameObject.SetActive(false);

		// A tag override without the simple flag goes back to an army marker window. The donate
		// version takes the saved tactics list and donate callback.
		if (m_overrideTag != TagEnum.NULL && !m_simple)
        {
            if (m_wasDonateWin)
                WinMgr.GetInstance().ShowArmyMarkerDonateWin(m_overrideTag, m_donateTactics, m_donateAction);
            else
			    WinMgr.GetInstance().ShowArmyMarkerInfoWin(m_overrideTag);
		}

		// A tag override with the simple flag reopens the simple info window at the saved level.
		if (m_overrideTag != TagEnum.NULL && m_simple)
		{
			WinMgr.GetInstance().ShowInfoWinSimple(m_overrideTag, m_overrideLevel);
		}

		// Checked separately from the tag cases, so an entity override also reopens its full info
		// window even when a tag override has already fired.
		if (m_overrideEC != null)
		{
			WinMgr.GetInstance().ShowInfoWin(m_overrideEC);
		}

		// m_donateTactics and m_donateAction are left set here. The donate button handler calls
		// m_donateAction right after this method, and the back and next handlers still read the
		// tactics list.
		m_overrideTag = TagEnum.NULL;
		m_overrideEC = null;
		m_simple = false;
		m_overrideLevel = 1;
        m_wasDonateWin = false;
	}

	/// <summary>
	/// Only a positive amount shows the label, as the localised prefix followed directly by the
	/// number, for example prefix + "12". Zero or less leaves the label as it was, which is hidden
	/// after ResetInfoWindow.
	/// </summary>
	public void SetMercTroopAmount(int amount)
	{
		if (amount > 0) {
			mercCountLabel.gameObject.SetActive(true);
			mercCountLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_mercenarie_army_size") + amount.ToString();
		}
	}

	/// <summary>
	/// Puts the window in its blank state at the start of every Set call. It hides the troop tray,
	/// icons, tech book, panels, upgrade and more-info buttons, clears the more-info key and shows
	/// the normal container instead of the donate one. It does not hide donateStatTopPanel or clear
	/// the troop grid; ResetInfoBars and ResetTroopBar handle those.
	/// </summary>
	public void ResetInfoWindow() {
		m_moreInfoTag = string.Empty;
		upgradeButton.SetActive(false);
		troopsWin.SetActive(false);
		mercCountLabel.gameObject.SetActive(false);
		iconSprite.gameObject.SetActive(false);
		unitSprite.gameObject.SetActive(false);
		techBook.SetActive(false);
		iconSprite.UsesTK = false;
		moreInfoWin.SetActive(false);
		techTopPanel.SetActive(false);
		tacticStatTopPanel.SetActive(false);
		unitStatTopPanel.SetActive(false);
		troopTrayTopPanel.SetActive(false);
        statTopPanel.SetActive(false);

		// Restores the default icon placement that SetTech (120, 9, 0 with a tilt) and
		// SetMasterySkillNode (110, 0, 0) change.
		iconSprite.transform.localPosition = new Vector3(94f,9f,0f);
		iconSprite.transform.localRotation = Quaternion.Euler(0f,0f,0f);
		iconParent.SetActive(false);
		iconBacking.SetActive(false);

		infoWinContainer.SetActive(true);
        donateInfoWinContainer.SetActive(false);
		troopFlagContainer.SetActive(false);
	}

	/// <summary>
	/// Hides every stat panel apart from the troop tray panel. BuildInfoBars then shows only the
	/// panel it is given, so calling this first leaves one stat panel visible.
	/// </summary>
	public void ResetInfoBars()
	{
		techTopPanel.SetActive(false);
		tacticStatTopPanel.SetActive(false);
		unitStatTopPanel.SetActive(false);
		statTopPanel.SetActive(false);
        donateStatTopPanel.SetActive(false);
	}

	/// <summary>
	/// Shows the target panel, replaces the grid's children with one clone of targetBar per entry
	/// in list order, and scrolls the panel's "StatPanel" back to the top. An empty list leaves the
	/// panel visible with no rows. The panel needs a child named "StatPanel" with a UIScrollView,
	/// or the final lookup fails.
	/// </summary>
	public void BuildInfoBars(GameObject targetPanel, UIGrid targetGrid, GameObject targetBar, List<InfoBarData> infoBarDataList)
	{
		targetPanel.SetActive(true);

		// need to remove the in-editor sample icons for the info bars
		Util.DestroyChildren(targetGrid.gameObject, false, 0);
		targetGrid.repositionNow = true;
		foreach (InfoBarData data in infoBarDataList)
		{
			// Each clone is placed in the grid and receives its InfoBarData through
			// InfoBarController.SetData. The template therefore needs an InfoBarController
			// component.
			InfoBarController infoBar = NGUITools.AddChild(targetGrid.gameObject, targetBar.gameObject).GetComponent<InfoBarController>();
			infoBar.SetData(data);
			targetGrid.repositionNow = true;
		}
		targetGrid.repositionNow = true;
		targetPanel.transform.Find("StatPanel").GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// Same as BuildInfoBars but keeps the grid's existing rows, so the new rows are appended after
	/// them.
	/// </summary>
	public void BuildInfoBarsWithoutDestroyingChildren(GameObject targetPanel, UIGrid targetGrid, GameObject targetBar, List<InfoBarData> infoBarDataList)
	{
		targetPanel.SetActive(true);

		targetGrid.repositionNow = true;
		foreach (InfoBarData data in infoBarDataList)
		{
			InfoBarController infoBar = NGUITools.AddChild(targetGrid.gameObject, targetBar.gameObject).GetComponent<InfoBarController>();
			infoBar.SetData(data);
			targetGrid.repositionNow = true;
		}
		targetGrid.repositionNow = true;
		targetPanel.transform.Find("StatPanel").GetComponent<UIScrollView>().ResetPosition();
	}
	
	/// <summary>
	/// Shows the troop tray and removes every slot built earlier, so the caller can fill it from
	/// scratch through BuildTroopBar.
	/// </summary>
	public void ResetTroopBar()
	{
		troopsWin.SetActive(true);
		Util.DestroyChildren(troopsGrid.gameObject, true, 0);
	}
	
	/// <summary>
	/// Clones troopSlot into the troop grid and returns the slot's InfoWinTroopController, on which
	/// the caller then runs InitTroop, InitTroopModel or InitSpell. The slot needs children named
	/// "FrontSprite" and "AmountLabel". When shouldShowAmount is false the count label is hidden,
	/// as the war academy does for recursive-cast spells.
	/// </summary>
	private InfoWinTroopController BuildTroopBar(string spriteName, string amount, bool shouldShowAmount = true)
	{
		GameObject go = NGUITools.AddChild(troopsGrid.gameObject, troopSlot);
		go.SetActive(true);
		NGUITools.SetActive(go, true);
		go.transform.Find("FrontSprite").GetComponent<UISprite>().SetUISpriteNameUsingXmlId(spriteName);
        WinMgr.MakePixelPerfectTimesPercent(go.transform.Find("FrontSprite").GetComponent<UISprite>(), 1f);

		Transform amountTransform = go.transform.Find("AmountLabel");
		amountTransform.GetComponent<UILabel>().text = amount;

		amountTransform.gameObject.SetActive (shouldShowAmount);

		// Reposition lays out the grid immediately rather than on the next update, and the scroll
		// view is reset after every added slot.
		troopsGrid.Reposition();
		troopScroll.ResetPosition();
		InfoWinTroopController script = go.GetComponent<InfoWinTroopController>();

		return script;
	}

    /// <summary>
    /// Shows a troop at levelOverride when it is above 0, otherwise at the player's level, and in
    /// nationOverride unless it is NULL, otherwise in the player's nation. For example, an override
    /// of 0 with the player at level 3 shows level 3. It fills the labels, the unit sprite, the
    /// tray of deployed or summoned units and the stat bars, sets the more-info key, and may show
    /// the upgrade button.
    /// </summary>
    public void SetTroopNode(TroopConfig node, int levelOverride = 0, TagEnum nationOverride = TagEnum.NULL, bool researching = false, TagEnum troopTactic = TagEnum.NULL) {
		m_entityType = node.entityId;
		ResetInfoWindow();

		TagEnum type = node.entityId;
		int troopLevel = Main.GetInstance().pm.GetTroopLevel(type);

		int useLevel = levelOverride > 0 ? levelOverride : troopLevel;
		TagEnum useNation = nationOverride != TagEnum.NULL ? nationOverride : Main.GetInstance().pm.GetNation();
		titleLabel.text = TroopConfig.GetDisplayName(type, useNation, useLevel);
		// Stronghold troop spells add their spell level to the title through the localised
		// "info_troop_spell_level" format.
		if (Util.IsStrongholdSpell(troopTactic))
		{
			titleLabel.text += " " + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troop_spell_level"), 
				Util.GetTroopSpellLevel(troopTactic));
		}
		descriptionLabel.text = TroopConfig.GetDescription(type, useNation, useLevel);

		UILabel strengthTitle = this.strengthTitle;
		UILabel weaknessTitle = this.weaknessTitle;
		UILabel favoriteTitle = this.favoriteTitle;

		UILabel strengthDesc = this.strengthDesc;
		UILabel weaknessDesc = this.weaknessDesc;
		UILabel favoriteDesc = this.favoriteDesc;

		// Troops that show deployed or cast-on-death units use the troop tray layout, which has
		// its own strength, weakness and favourite labels. The locals are pointed at that set so
		// the writes below reach the visible panel.
		if (node.infoWinShowDeployedUnits || node.infoWinShowCastOnDeathUnits)
		{
			strengthTitle = troopTrayStrengthTitle;
			weaknessTitle = troopTrayWeaknessTitle;
			favoriteTitle = troopTrayFavoriteTitle;
			
			strengthDesc = troopTrayStrengthDesc;
			weaknessDesc = troopTrayWeaknessDesc;
			favoriteDesc = troopTrayFavoriteDesc;
		}

		strengthTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_strength_title");
		weaknessTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_weakness_title");
		favoriteTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_favorite_title");

		strengthDesc.text = TroopConfig.GetDamageBonusDesc(type, useNation, useLevel);
		weaknessDesc.text = TroopConfig.GetWeaknessDesc(type, useNation, useLevel);
		favoriteDesc.text = TroopConfig.GetPreferredTargetDesc(type, useNation, useLevel);

		unitSprite.gameObject.SetActive(true);
		string spriteName = Util.GetUnitSpriteName(type, useLevel, Tag.GetStringFromTag(useNation));
		unitSprite.SetUISpriteNameUsingXmlId(spriteName);
		WinMgr.MakePixelPerfectTimesPercent(unitSprite, 1.5f);

		// Build the bars
		string moreInfoWinString = Tag.GetStringFromTag(type);
		bool isGeneralMercenary = EntityConfig.Get(type).tagConfig.tags.Contains((ushort)TagEnum.mercenary_army);
		bool isBonusTroop = EntityConfig.Get(type).tagConfig.tags.Contains((ushort)TagEnum.bonus);
		if (TroopConfig.GetType(type) != TagEnum.mercenary && TroopConfig.GetType(type) != TagEnum.general && TroopConfig.GetType(type) != TagEnum.bonus_troop && !isGeneralMercenary && !isBonusTroop)
		{
			moreInfoWinString = moreInfoWinString + "_" + useLevel;
			if (useNation != TagEnum.DEFAULT && useNation != TagEnum.NULL && TroopConfig.HasNation(type, useNation, useLevel))
			{
				moreInfoWinString = moreInfoWinString + "_" + Tag.GetStringFromTag(useNation);
			}
		}

		BuildTroopNodeAttackStatInfoBars(type, useLevel, useNation);

		TroopLevelConfig levelConfig = TroopConfig.GetLevelConfig(type, useLevel);

        // The duo layout is the default target. Troops with a unit tray switch to the troop tray
        // panel, and ResetTroopBar shows and empties the tray before slots are added.
        GameObject infoWinTopPanel = unitStatTopPanel;
        UIGrid infoWinGrid = duoInfoBarGrid;
        GameObject infoWinBar = duoInfoBar;

        if (node.infoWinShowDeployedUnits || node.infoWinShowCastOnDeathUnits)
        {
            ResetTroopBar();
            unitStatTopPanel.SetActive(false);
            troopTrayTopPanel.SetActive(true);
            infoWinTopPanel = troopTrayTopPanel;
            infoWinGrid = troopTrayInfoBarGrid;
            infoWinBar = troopTrayInfoBar;
        }

		// One tray slot for the unit this troop deploys, labelled with the number deployed per
		// use. The sprite is taken at level 1 with no nation, while InitTroop receives the
		// configured deployed level.
		if (node.infoWinShowDeployedUnits)
		{
			TagEnum deployedUnitType = levelConfig.deployedUnitName;
			int deployedUnitLevel = levelConfig.deployedUnitLevel;
			int numUnitsDep = levelConfig.numUnitsDeployedPerUse; // This is only on the level config, not on the Troop Level Config
			string deployedUnitSprite = Util.GetUnitSpriteName(deployedUnitType, 1, string.Empty);

			BuildTroopBar(deployedUnitSprite, numUnitsDep.ToString()).InitTroop(deployedUnitType, TagEnum.NULL, null, deployedUnitLevel, TagEnum.DEFAULT, false);
		}

		// Adds one tray slot per summoned troop of each effect of the cast-on-death spell at its
		// configured level. summonedTroopKeys, summonedTroopLevels and summonedTroopAmounts are
		// parallel lists read at the same index, so the level and amount lists must be at least as
		// long as the key list.
		if (node.infoWinShowCastOnDeathUnits)
		{
			TagEnum castOnDeath = levelConfig.castOnDeathSpell;
			int castOnDeathLevel = levelConfig.castOnDeathSpellLevel;
			SpellConfig castOnDeathSpell = SpellConfig.Get(castOnDeath);
			SpellLevelConfig spellLevelConfig = castOnDeathSpell.GetSpellLevel(castOnDeathLevel);
			foreach(SpellEffectConfig effectConfig in spellLevelConfig.effects)
			{
				for(int i = 0; i < effectConfig.summonedTroopKeys.Count; i++)
				{
					TagEnum summonKey = effectConfig.summonedTroopKeys[i];
					// Levels and amounts are stored as expressions evaluated against the shared
					// SpellEffectConfig coefficients, not as plain integers.
					int summonLevel = effectConfig.summonedTroopLevels[i].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);
					int spellCount = effectConfig.summonedTroopAmounts[i].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);

					string spriteNameDeathUnit = Util.GetUnitSpriteName(summonKey, 1, string.Empty);
					
					BuildTroopBar(spriteNameDeathUnit, spellCount.ToString()).InitTroop(summonKey, TagEnum.NULL, null, summonLevel, TagEnum.DEFAULT, false);
				}
			}
		}

		// A troop with an additional info window gets two sections in one list. Each section is
		// headed by an AddAttackName row and is followed by the bars of that troop, first this
		// troop and then the additional troop type. The list is built once at the end. The
		// additional troop's bars work out their own level inside
		// BuildAdditionalTroopNodeInfoBars, from the override or else the player's level for that
		// type, while its heading uses useLevel.
		if (levelConfig.additionalInfoWin != TagEnum.NULL)
		{
			ResetInfoBars();
			List<InfoBarData> infoBarDataList = new List<InfoBarData>();
			AddAttackName(infoBarDataList, levelConfig.GetDisplayName());
			BuildAdditionalTroopNodeInfoBars(infoBarDataList, node, levelOverride, nationOverride, troopTactic);

			TroopLevelConfig additionalLevelConfig = TroopConfig.GetLevelConfig(levelConfig.additionalInfoWin, useLevel); //levelConfig.additionalInfoWin has the type of the troop extra dps troop

			AddAttackName(infoBarDataList, additionalLevelConfig.GetDisplayName());
			TroopConfig additionalTroopConfig = TroopConfig.Get(levelConfig.additionalInfoWin);
			BuildAdditionalTroopNodeInfoBars(infoBarDataList, additionalTroopConfig, levelOverride, nationOverride, troopTactic);

			BuildInfoBars(infoWinTopPanel, infoWinGrid, infoWinBar, infoBarDataList);
		}
		else
		{
			BuildTroopNodeInfoBars(node, infoWinTopPanel, infoWinGrid, infoWinBar, levelOverride, nationOverride, troopTactic);
		}
		
		// The key is only stored now, after every bar has been built, and the more-info button is
		// shown for all troops.
		m_moreInfoTag = moreInfoWinString;
		moreInfoWin.SetActive(true);

		// The upgrade button appears only when research exists for the troop, the troop is not
		// tagged as mercenary army, and the shown level is the player's own level (coalition
		// troops skip the level check). Viewing level 5 while the player has level 3 therefore
		// shows no button.
		if (!isGeneralMercenary && ResearchUtils.IsResearchAvailableForUnit(type))
		{
			if (troopLevel == useLevel || Util.IsCoalitionTroop(type)) 
			{
				EnableUpgradeButton(type);
			}
		}
	}

    /// <summary>
    /// Shows a mastery skill as researched in the given university. It moves the icon to (110, 0,
    /// 0) with its backing, and lists the XP reward for the next level plus an optional bonus row.
    /// </summary>
    public void SetMasterySkillNode(MasterySkillConfig config, EntityController university)
    {
        m_entityType = config.target;
        ResetInfoWindow();

        titleLabel.text = config.GetDisplayName();

        descriptionLabel.text = config.GetDescription();

        iconSprite.gameObject.SetActive(true);
        iconSprite.SetUISpriteNameUsingXmlId(config.spriteA);
        iconSprite.transform.localPosition = new Vector3(110f, 0f, 0f);
        iconBacking.SetActive(true);

        WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);

        ResetInfoBars();
        List<InfoBarData> infoBarDataList = new List<InfoBarData>();
        InfoBarData data;

        data = new InfoBarData();
        // The XP row describes the next level. With a current level of 2 it shows
        // GetLevelXPReward(3), and it is skipped when that reward is 0 or less, for example at the
        // last level.
        int currentLevel = university.GetResearchedMasterySkillLevel(config);
        int levelUpgradeXP = config.GetLevelXPReward(currentLevel + 1);
        if (levelUpgradeXP > 0)
        {
            data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_xp");
            data.title = UIMarkup.upgradeColor + NumericFormatter.ToDelimitedString(levelUpgradeXP);
            // hideChange set to 1 and an empty changedAmount keep the bar to the XP figure without
            // a change value.
            data.hideChange = 1;
            data.changedAmount = string.Empty;
            data.spriteId = "icon_action_xp";
            infoBarDataList.Add(data);
        }

        if (config.ShouldShowBonusInfoBar())
        {
            InfoBarData bonusInfoBar = Util.GetMasterySkillBonusInfoBar(config, university);
            infoBarDataList.Add(bonusInfoBar);
        }

        // The rows are built by hand instead of through BuildInfoBars so that each icon except the
        // XP one can be made pixel-perfect after SetData.
        statTopPanel.SetActive(true);
        Util.DestroyChildren(soloInfoBarGrid.gameObject, false, 0);
        soloInfoBarGrid.repositionNow = true;
        foreach (InfoBarData infoData in infoBarDataList)
        {
            InfoBarController infoBar = NGUITools.AddChild(soloInfoBarGrid.gameObject, soloInfoBar.gameObject).GetComponent<InfoBarController>();
            infoBar.SetData(infoData);
            if (infoData.spriteId != "icon_action_xp")
            {
                WinMgr.MakePixelPerfectTimesPercent(infoBar.transform.Find("icon").gameObject.GetComponent<UISprite>(), 1f);
            }
        }
        soloInfoBarGrid.repositionNow = true;

        // scroll it back to the top...
        statTopPanel.transform.Find("StatPanel").GetComponent<UIScrollView>().ResetPosition();
    }

	/// <summary>
	/// Collects label and value pairs for a troop level. The favourite target falls back to the
	/// localised "any target" text when no preferred target is set. A damage bonus target is
	/// labelled "bad against" when its modifier is below 1 and "good against" otherwise. Queue
	/// space is labelled air or troop space and added only for a positive queue cost, and training
	/// time only when it is positive.
	/// </summary>
	private void BuildTroopNodeAttackStatInfoBars(TagEnum type, int troopLevel, TagEnum troopNation)
	{
		TroopLevelConfig levelConfig = TroopConfig.GetLevelConfig(type, troopLevel);

		List<KeyValuePair<string, string>> infoDataList = new List<KeyValuePair<string, string>>();

		TagEnum preferredTarget = levelConfig.preferredTarget;
		string anyTargetMsg = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_any_target");
		string targetMsg = preferredTarget == TagEnum.NULL ? anyTargetMsg : Tag.GetTagDescription(preferredTarget);

		KeyValuePair<string, string> favorites = new KeyValuePair<string, string>(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_favorite_target"), targetMsg);
		infoDataList.Add(favorites);

		if (levelConfig.damageBonusTarget != TagEnum.NULL)
		{
			TagEnum weakness = levelConfig.damageBonusTarget;
			string weaknessMsg = Tag.GetTagDescription(weakness);

			float modifier = TroopConfig.GetDamageBonusModifierWithBonuses(type, troopLevel);
			string goodOrBad = modifier < 1f ? Main.GetInstance().miscMessagesMgr.GetWithLoc("info_bad_against") : Main.GetInstance().miscMessagesMgr.GetWithLoc("info_good_against");
			KeyValuePair<string, string> weaknesses = new KeyValuePair<string, string>(goodOrBad, weaknessMsg);
			infoDataList.Add(weaknesses);
		}

		string queueCategory = string.Empty;
		string queueValue = string.Empty;
		int queueCost = TroopConfig.GetQueueCost(type, troopNation, troopLevel);
		if (queueCost > 0)
		{

			if (TroopConfig.IsAir(type))
			{
				queueCategory = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_air_space");
			}
			else
			{
				queueCategory = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troop_space");
			}
			queueValue = levelConfig.popValue.ToString();

			queueValue = queueCost.ToString();

			KeyValuePair<string, string> popValues = new KeyValuePair<string, string>(queueCategory, queueValue);
			infoDataList.Add(popValues);
		}

		double buildTime = TroopConfig.GetBuildTime(type, troopLevel);
		if (buildTime > 0)
		{
			KeyValuePair<string, string> buildDurations = new KeyValuePair<string, string>(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_training_time"), UIMarkup.GetTimeString(buildTime));
			infoDataList.Add(buildDurations);
		}
	}

	/// <summary>
	/// Builds the troop node info bars.
	/// </summary>
	/// <param name="node">Node.</param>
	/// <param name="targetPanel">Target panel.</param>
	/// <param name="targetGrid">Target grid.</param>
	/// <param name="targetBar">Target bar.</param>
	/// <param name="levelOverride">levelOverride: used for showing nodes that don't match players current status.  normally 0 to show player level.</param>
	/// <param name="nationOverride">nationOverride: used for showing nodes that don't match players current troop nation.  normally TagEnum.NULL to show player nation.</param>
	private void BuildTroopNodeInfoBars(TroopConfig node, GameObject targetPanel = null, UIGrid targetGrid = null, GameObject targetBar = null, int levelOverride = 0, TagEnum nationOverride = TagEnum.NULL, TagEnum troopTactic = TagEnum.NULL)
	{
		// Missing targets fall back to the duo layout, which is what SetTroopNode uses unless the
		// troop has a unit tray.
		if (targetPanel == null)
		{
			targetPanel = unitStatTopPanel;
		}

		if (targetGrid == null)
		{
			targetGrid = duoInfoBarGrid;
		}

		if (targetBar == null)
		{
			targetBar = duoInfoBar;
		}
		
		TagEnum type = node.entityId;
		// Same level and nation rules as SetTroopNode: a positive override wins, otherwise the
		// player's current values are used.
		int troopLevel = levelOverride > 0 ? levelOverride : Main.GetInstance().pm.GetTroopLevel(type);
		TagEnum troopNation = nationOverride != TagEnum.NULL ? nationOverride : Main.GetInstance().pm.GetNation();
		
		TroopLevelConfig levelConfig = TroopConfig.GetLevelConfig(type, troopLevel);

		// Hides the other stat panels first, so only the target panel is visible once
		// BuildInfoBars runs.
		ResetInfoBars();
		List<InfoBarData> infoBarDataList = new List<InfoBarData>();

		InfoBarData data;

        // Util.InsertExtraXML adds config-defined extra rows for a group, before and after the
        // built-in rows, and this pattern repeats for every group below. The health bar uses the
        // max-level health as its maximum, so the bar shows how far the current level is from the
        // top.
        data = new InfoBarData();
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.health, ExtraXmlLine.ESortingType.before);
        data.max = TroopConfig.GetMaxLevelMaxHealthWithBonusesAtHome(type, troopNation);
        data.current = TroopConfig.GetMaxHealthWithBonusesAtHome(type, troopNation, troopLevel);
        data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_hitpoints");
        data.title = string.Empty + NumericFormatter.ToDelimitedString(data.current);
        data.spriteId = "icon_action_hitpoints";
        infoBarDataList.Add(data);
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.health, ExtraXmlLine.ESortingType.after);

		//ORDER HAS CHANGED
		//health
		//attack_1 -- if it's a dual-type the attack name has to show
		//attack_2 -- if it's a dual-type the attack name has to show
		//--extra
		//dps
		//range
		//deployed_units
		//attack_period
		//air_unit
		//cost
		//space
		//training_time
		//aura

		if (TroopConfig.HasTag(node.entityId, TagEnum.dual_attack))
		{
			HelpBuildTroopNodeInfoBarsAttack(infoBarDataList, levelConfig, node, type, troopNation, troopLevel,
											 troopTactic, levelConfig.dualAttack.GetAttackName());
			HelpBuildTroopNodeInfoBarsAttack(infoBarDataList, levelConfig.dualAttack, node, type, troopNation, troopLevel,
											 troopTactic, levelConfig.dualAttack.GetDualAttackName(), true);
			AddAttackName(infoBarDataList, string.Empty);
			HelpBuildTroopNodeInfoBars(infoBarDataList, levelConfig, node, type, troopNation, troopLevel, troopTactic);
		}
		else
		{
			HelpBuildTroopNodeInfoBarsAttack(infoBarDataList, levelConfig, node, type, troopNation, troopLevel,
											 troopTactic);
			HelpBuildTroopNodeInfoBars(infoBarDataList, levelConfig, node, type, troopNation, troopLevel, troopTactic);	
		}

		// The whole list is built in one pass, which replaces any rows already in the target grid.
		BuildInfoBars(targetPanel, targetGrid, targetBar, infoBarDataList);
	}

	/// <summary>
	/// Produces the same rows as BuildTroopNodeInfoBars but appends them to the caller's list
	/// without resetting panels or building the grid. SetTroopNode can therefore join two troops in
	/// one list before building it once.
	/// </summary>
	private void BuildAdditionalTroopNodeInfoBars(List<InfoBarData> infoBarDataList, TroopConfig node, int levelOverride = 0, TagEnum nationOverride = TagEnum.NULL, TagEnum troopTactic = TagEnum.NULL)
	{
		TagEnum type = node.entityId;
		int troopLevel = levelOverride > 0 ? levelOverride : Main.GetInstance().pm.GetTroopLevel(type);
		TagEnum troopNation = nationOverride != TagEnum.NULL ? nationOverride : Main.GetInstance().pm.GetNation();

		TroopLevelConfig levelConfig = TroopConfig.GetLevelConfig(type, troopLevel);

		InfoBarData data;

        data = new InfoBarData();
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.health, ExtraXmlLine.ESortingType.before);
        data.max = TroopConfig.GetMaxLevelMaxHealthWithBonusesAtHome(type, troopNation);
        data.current = TroopConfig.GetMaxHealthWithBonusesAtHome(type, troopNation, troopLevel);
        data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_hitpoints");
        data.title = string.Empty + NumericFormatter.ToDelimitedString(data.current);
        data.spriteId = "icon_action_hitpoints";
        infoBarDataList.Add(data);
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.health, ExtraXmlLine.ESortingType.after);

		//ORDER HAS CHANGED
		//health
		//attack_1
		//attack_2
		//--extra
		//dps
		//range
		//deployed_units
		//attack_period
		//air_unit
		//cost
		//space
		//training_time
		//aura

		if (TroopConfig.HasTag(node.entityId, TagEnum.dual_attack))
		{
			HelpBuildTroopNodeInfoBarsAttack(infoBarDataList, levelConfig, node, type, troopNation, troopLevel,
				troopTactic, levelConfig.dualAttack.GetAttackName());
			HelpBuildTroopNodeInfoBarsAttack(infoBarDataList, levelConfig.dualAttack, node, type, troopNation, troopLevel,
				troopTactic, levelConfig.dualAttack.GetDualAttackName(), true);
			AddAttackName(infoBarDataList, string.Empty);
			HelpBuildTroopNodeInfoBars(infoBarDataList, levelConfig, node, type, troopNation, troopLevel, troopTactic);
		}
		else
		{
			HelpBuildTroopNodeInfoBarsAttack(infoBarDataList, levelConfig, node, type, troopNation, troopLevel,
				troopTactic);
			HelpBuildTroopNodeInfoBars(infoBarDataList, levelConfig, node, type, troopNation, troopLevel, troopTactic);	
		}
	}

	/// <summary>
	/// Adds a row carrying only a title in beige body markup, used as a section heading. An empty
	/// name produces a blank spacer row.
	/// </summary>
	private void AddAttackName(List<InfoBarData> infoBarDataList, string attackName)
	{
		InfoBarData data;
		
		data = new InfoBarData();
		data.title = UIMarkup.beigeBodyColor + attackName + UIMarkup.endMarkup;
		infoBarDataList.Add(data);
	}

	/// <summary>
	/// Appends the damage, preferred-target damage, range and on-death rows for one attack.
	/// Dual-attack troops call it once with the main level config and once with the dual attack
	/// config. A header row from attackName comes before the damage rows when a name is given.
	/// </summary>
	private void HelpBuildTroopNodeInfoBarsAttack(List<InfoBarData> infoBarDataList, TroopLevelConfig levelConfig,
		TroopConfig node, TagEnum type, TagEnum troopNation, int troopLevel,
		TagEnum troopTactic = TagEnum.NULL, string attackName = null, bool dualAttackMode = false)
	{
		InfoBarData data;

		// DAMAGE
		Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.dps, ExtraXmlLine.ESortingType.before);
		// Troops tagged cannot_attack get no damage rows at all, but the extra rows around the
		// damage group are still inserted.
		if (!TroopConfig.HasTag(type, TagEnum.cannot_attack))
		{
			int flatDamageBonus = TroopConfig.GetFlatDamageBonus(type, troopNation, troopLevel);
			float damageWithoutBonuses = TroopConfig.GetDamageWithBonuses(levelConfig, type);
			// The flat bonus is added on top of the damage that already includes bonuses. For
			// example, 40 damage plus a flat bonus of 5 gives 45, and an attack speed value of 1.5
			// gives a current figure of (int)(45 / 1.5) = 30. An attack speed of 0 or less leaves
			// the figure at 0.
			float damageWithBonuses = damageWithoutBonuses + flatDamageBonus;
			float attackSpeedPerSecond = TroopConfig.GetAttackSpeedWithBonuses(levelConfig, type);
			
			int currentDps = 0;

			if (attackSpeedPerSecond > 0)
			{
				currentDps = (int)(damageWithBonuses / attackSpeedPerSecond);
			}
			
			// The bar maximum uses the max-level damage. It is multiplied by the preferred-target
			// modifier only when a bonus target exists and the modifier is above 1, the flat bonus
			// is added, and the result is divided by the max-level attack speed.
			float maxDamageWithBonuses = TroopConfig.GetMaxLevelDamageWithBonuses(type, troopNation);
			float targetPrefBonus = TroopConfig.GetDamageBonusModifierWithBonuses(type, troopLevel, levelConfig);

			if (levelConfig.damageBonusTarget != TagEnum.NULL)
			{
				if (targetPrefBonus > 1f)
				{
					maxDamageWithBonuses *= targetPrefBonus;
				}
			}
			maxDamageWithBonuses += flatDamageBonus;

			float maxAttackSpeed = TroopConfig.GetMaxLevelAttackSpeed(type, troopNation);
			
			int maxDps = 0;
			if (maxAttackSpeed > 0)
			{
				maxDps = (int)(maxDamageWithBonuses / maxAttackSpeed);
			}

			// Hybrid troops and multi_attack troops show raw damage plus the flat bonus instead of
			// a per-second figure. multi_attack is checked second, so it decides the result when
			// both apply.
			if (TroopConfig.IsHybrid(type, troopNation, troopLevel)) {
				currentDps = (int)damageWithBonuses + flatDamageBonus;
				maxDps = (int)maxDamageWithBonuses + flatDamageBonus;
			}

			if (TroopConfig.HasTag(type, TagEnum.multi_attack))
			{
				currentDps = (int)damageWithBonuses + flatDamageBonus;
				maxDps = (int)maxDamageWithBonuses + flatDamageBonus;
			}

            // apply multiplier if it exists, used for bombardment type attacks with multiple hits
            currentDps = Convert.ToInt32(currentDps * levelConfig.infoWinDpsMultiply);

			if (attackName != null)
			{
				AddAttackName(infoBarDataList, attackName);
			}
			
			// damage per second
			data = new InfoBarData();
			data.current = (float)currentDps;
			data.max = (float)maxDps;

            // Healer subtitles and sprites win over multi_attack, which wins over the plain
            // damage-per-second wording.
            if (TroopConfig.HasTag(type, TagEnum.healer))
            {
                data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps_heal");
                data.spriteId = "icon_action_heals";
            }
            else if (TroopConfig.HasTag(type, TagEnum.multi_attack))
            {
                data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage_rocket");
                data.spriteId = "icon_action_dps";
            }
            else
            {
                data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps");
                data.spriteId = "icon_action_dps";
            }
			
			data.title = string.Empty + NumericFormatter.ToDelimitedString(data.current);
			infoBarDataList.Add(data);

            // Healers get a second row that shows the same figure scaled by the bonus modifier
            // when that modifier is above 1. For example, 30 with a modifier of 1.5 shows 45, and
            // a modifier of 1 or less shows 30 again.
            if (TroopConfig.HasTag(type, TagEnum.healer))
            {
				InfoBarData healerValueInfoBar  = new InfoBarData();
				float currentMountedHealAmount = data.current;
				float mountedMultiplierForHealers = TroopConfig.GetDamageBonusModifierWithBonuses(type, troopLevel);
				if (mountedMultiplierForHealers > 1)
				{
					currentMountedHealAmount *= mountedMultiplierForHealers;
				}
				healerValueInfoBar.current = currentMountedHealAmount;
				healerValueInfoBar.title = NumericFormatter.ToDelimitedString(healerValueInfoBar.current);
				healerValueInfoBar.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_dps_heal_mounted_bonus");
				healerValueInfoBar.spriteId = "icon_action_heals";
				infoBarDataList.Add(healerValueInfoBar);
            }

			// The preferred-target row scales base damage plus the flat bonus by the modifier
			// before dividing by attack speed. For example, (40 + 5) × 2 = 90, divided by 1.5,
			// gives 60.
			if (levelConfig.damageBonusTarget != TagEnum.NULL)
			{
				float damageWithPrefBonus = (damageWithoutBonuses + flatDamageBonus) * targetPrefBonus;
                float prefAttackSpeedPerSecond = attackSpeedPerSecond;
				
				int currentDpsVersusPref = 0;
				
				if (prefAttackSpeedPerSecond > 0)
				{
					currentDpsVersusPref = (int)(damageWithPrefBonus / prefAttackSpeedPerSecond);
				}
				
				float maxDamageWithPrefBonus = (TroopConfig.GetMaxLevelDamageWithBonuses(type, troopNation) + flatDamageBonus) * targetPrefBonus;
				float maxAttackSpeedForPrefBonus = TroopConfig.GetMaxLevelAttackSpeed(type, troopNation);
				
				int maxDpsVersusPref = 0;
				
				if (maxAttackSpeedForPrefBonus > 0)
				{
					maxDpsVersusPref = (int)(maxDamageWithPrefBonus / maxAttackSpeedForPrefBonus);
				}

				// rangedsiege and healers never get this row. Hybrid troops switch to raw damage
				// here too, and the same multiplier scales only the current value.
				if(type != TagEnum.rangedsiege && !TroopConfig.HasTag(type, TagEnum.healer))
				{
					if (TroopConfig.IsHybrid(type, troopNation, troopLevel)) {
						currentDpsVersusPref = (int)damageWithPrefBonus + flatDamageBonus;
						maxDpsVersusPref = (int)maxDamageWithPrefBonus + flatDamageBonus;
					}

                    // apply multiplier if it exists, used for bombardment type attacks with multiple hits
                    currentDpsVersusPref = Convert.ToInt32(currentDpsVersusPref * levelConfig.infoWinDpsMultiply);

					data = new InfoBarData();
					data.current = (float)currentDpsVersusPref;
					data.max = (float)maxDpsVersusPref;
					data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(Util.GetDamageBonusTargetTextId(levelConfig));
					data.title = string.Empty + NumericFormatter.ToDelimitedString(data.current);
					data.spriteId = "icon_action_dps";
					infoBarDataList.Add(data);
				}
			}
		}
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.dps, ExtraXmlLine.ESortingType.after);

		// RANGE
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.range, ExtraXmlLine.ESortingType.before);
		// Air units get no range row. Melee troops show the localised melee text, and others show
		// the attack radius with bonuses.
		if(!TroopConfig.IsAir(type))
		{
			data = new InfoBarData();

			float attackRadiusWithBonuses = TroopConfig.GetAttackRadiusWithBonuses(levelConfig, type);
			string rangeString = "";
			
			if (levelConfig.isMeleeRangeDescription)
			{
				rangeString = Main.GetInstance().miscMessagesMgr.GetWithLoc("train_melee");
			}
			else
			{
				rangeString = attackRadiusWithBonuses.ToString();
			}
			
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_range");
			data.title = rangeString;
			data.spriteId = "icon_action_range";
			infoBarDataList.Add (data);
		}
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.range, ExtraXmlLine.ESortingType.after);

		// onDeathInfoWin is a localisation key. When it is set, the row shows the text it resolves
		// to.
		if(levelConfig.onDeathInfoWin != null)
		{
			data = new InfoBarData ();
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("on_death");
			data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc(levelConfig.onDeathInfoWin);
			data.spriteId = "icon_action_summons";
			infoBarDataList.Add(data);
		}
	}

	/// <summary>
	/// Appends the shared rows that follow the attack rows, in this group order: deployed units,
	/// attack period, air runs, cost, space, training time and aura, and finally the bottom extra
	/// rows. Each group is wrapped in InsertExtraXML calls so configured extra rows keep their
	/// place.
	/// </summary>
	private void HelpBuildTroopNodeInfoBars(List<InfoBarData> infoBarDataList, TroopLevelConfig levelConfig, TroopConfig node,
		TagEnum type, TagEnum troopNation, int troopLevel,
		TagEnum troopTactic = TagEnum.NULL)
	{
		InfoBarData data;
		
		// DEPLOYED
		int maxLevelTroop = TroopConfig.Get(type).maxLevel;
		TroopLevelConfig maxLevelConfig = TroopConfig.GetLevelConfig(type, maxLevelTroop);
		
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.deployed_units, ExtraXmlLine.ESortingType.before);
		if (TroopConfig.HasTag(type, TagEnum.deploys_units))
		{
			string titleKey = string.Empty;
			
			TagEnum deployedUnitType = TroopConfig.GetDeployedUnitName(type, troopNation, troopLevel);
			int deployedUnitLevel = TroopConfig.GetDeployedUnitLevel(type, troopNation, troopLevel);
            int numUnitsDep = TroopConfig.HomeCallOnly_GetNumUnitsDeployedPerUseWithBonuses(type, troopNation, troopLevel); 
			
			string deployedUnitDisplayName = TroopConfig.GetDisplayName(deployedUnitType, deployedUnitLevel);
			
            // A positive first-deployment cooldown gets its own row, and the regular cooldown is
            // then labelled as the additional cooldown. Without it the regular cooldown uses the
            // plain deployment wording.
            double firstDeployInSeconds = TroopConfig.GetFirstDeployInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel);
            if (firstDeployInSeconds > 0)
            {
                data = new InfoBarData();
                data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_first_deployment_cooldown");
                data.title = UIMarkup.GetTimeString(firstDeployInSeconds);
                data.spriteId = "icon_action_train_time";
                infoBarDataList.Add(data);
            }

			data = new InfoBarData();
            data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(firstDeployInSeconds > 0 ? "action_sub_additional_deployment_cooldown" : "action_sub_deployment_cooldown");
            data.title = UIMarkup.GetTimeString(TroopConfig.GetDeployCooldownInSecondsWithBonuses(Main.GetInstance().pm, type, troopLevel));
			data.spriteId = "icon_action_train_time";
			infoBarDataList.Add(data);
			
			data = new InfoBarData();
			// The localised formats take the deployed unit's display name, so each subtitle names
			// the unit that is deployed.
			titleKey = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_troop_per_deployment"), deployedUnitDisplayName);
            data.subtitle = titleKey;
            data.title = NumericFormatter.ToDelimitedString(numUnitsDep);
			data.spriteId = "icon_action_wave_size";
			infoBarDataList.Add(data);
			
			data = new InfoBarData();
			titleKey = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_deployed_troop_dps"), deployedUnitDisplayName);
			// The deployed unit's figure divides its damage with bonuses by its attack speed
			// without bonuses, and stays 0 when that speed is 0 or less.
			float deployedUnitDamageWithBonuses = TroopConfig.GetDamageWithBonuses(deployedUnitType, deployedUnitLevel);
			float deployedUnitAttackSpeedPerSecond = TroopConfig.GetAttackSpeed(deployedUnitType, deployedUnitLevel);
			
			int currentDpsDeployedUnit = 0;
			
			if (deployedUnitAttackSpeedPerSecond > 0)
			{
				currentDpsDeployedUnit = (int)(deployedUnitDamageWithBonuses / deployedUnitAttackSpeedPerSecond);
			}
			
            data.subtitle = titleKey;
            data.title = NumericFormatter.ToDelimitedString(currentDpsDeployedUnit);
			data.spriteId = "icon_action_dps";
			infoBarDataList.Add(data);
			
			data = new InfoBarData();
			titleKey = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_deployed_troop_health"), deployedUnitDisplayName);
			
            data.subtitle = titleKey;
            data.title = NumericFormatter.ToDelimitedString(TroopConfig.GetMaxHealthWithBonusesAtHome(deployedUnitType, deployedUnitLevel));
			data.spriteId = "icon_action_hitpoints";
			infoBarDataList.Add(data);
		}
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.deployed_units, ExtraXmlLine.ESortingType.after);
		
		// Multiattacks
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.attack_period, ExtraXmlLine.ESortingType.before);
		// multi_attack troops show the attack count with bonuses and the attack speed with
		// bonuses, the latter formatted as a time string.
		if (TroopConfig.HasTag(type, TagEnum.multi_attack))
		{
			data = new InfoBarData();
            data.title = NumericFormatter.ToDelimitedString(TroopConfig.GetMultiAttackCountWithBonuses(levelConfig, type));
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_number");
			data.spriteId = "icon_action_dps";
			infoBarDataList.Add(data);
			
			data = new InfoBarData();
            data.title = UIMarkup.GetTimeString(TroopConfig.GetAttackSpeedWithBonuses(levelConfig, type));
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_speed");
			data.spriteId = "icon_action_build_time";
			infoBarDataList.Add(data);
		}
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.attack_period, ExtraXmlLine.ESortingType.after);
		
		// Strafing Runs
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.air_unit, ExtraXmlLine.ESortingType.before);
		// Strafing and bombing run rows appear only for positive counts. Both sit inside the
		// air_unit extra-row group.
		if (levelConfig.strafingRuns > 0)
		{
			data = new InfoBarData();
			data.title = NumericFormatter.ToDelimitedString(levelConfig.strafingRuns);
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_strafing_runs");
			data.spriteId = "icon_action_dps";
			infoBarDataList.Add(data);
		}
		
		// Bombing Runs
		if (levelConfig.bombingRuns > 0)
		{
			data = new InfoBarData();
			data.title = NumericFormatter.ToDelimitedString(levelConfig.bombingRuns);
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_bombing_runs");
			data.spriteId = "icon_action_dps";
			infoBarDataList.Add(data);
		}
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.air_unit, ExtraXmlLine.ESortingType.after);
		
		// cost (This is the gold and/or elixir)
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.cost, ExtraXmlLine.ESortingType.before);
		int buildCostAmount = levelConfig.buildCostAmount;
		// Generals and free troops get no cost row. The maximum is the max-level cost, and the
		// icon follows the cost type: FOOD, GOLD, or the oil icon for any other type.
		if(TroopConfig.GetType(type) != TagEnum.general && buildCostAmount > 0)
		{
			data = new InfoBarData();
			data.max = (float)maxLevelConfig.buildCostAmount;
			data.current = (float)buildCostAmount;
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_training_cost");
			data.title = NumericFormatter.ToDelimitedString(data.current);
			if(levelConfig.buildCostType == TagEnum.FOOD)
			{
				data.spriteId = "icon_action_food";
			}
			else if(levelConfig.buildCostType == TagEnum.GOLD)
			{
				data.spriteId = "icon_action_gold";
			}
			else
			{
				data.spriteId = "icon_action_oil";
			}

			infoBarDataList.Add(data);
		}
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.cost, ExtraXmlLine.ESortingType.after);
		
		// press space per X troops (army capacity and CvC queue cost)
		// troops only (not generals or mercenaries)
		if (TroopConfig.GetType(type) != TagEnum.mercenary && TroopConfig.GetType(type) != TagEnum.general)
		{
            Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.space, ExtraXmlLine.ESortingType.before);
			if (TroopConfig.GetQueueCost(type, troopLevel) > 0)
			{
				data = new InfoBarData();
				data.max = 0f;
				data.current = 0f;
				data.changedAmount = string.Empty;
				
				if (TroopConfig.IsAir(type))
				{
					data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_air_housing_space");
				}
				else
				{
					data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_housing_space");
				}
				
				data.title = TroopConfig.GetQueueCost(type, troopLevel).ToString();
				data.spriteId = "icon_action_housing_space";
				infoBarDataList.Add(data);
			}
            Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.space, ExtraXmlLine.ESortingType.after);

            Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.training_time, ExtraXmlLine.ESortingType.before);
			double buildTime = Util.GetBuildTime(type, troopLevel);
			string buildTimeString = UIMarkup.GetTimeString(buildTime);
			// The training time is coloured as a bonus when a training time boost is active for
			// the troop's air or ground class. A time of 0 or less shows no row.
			if (HasTroopBuildTimeBoost(type))
			{
				buildTimeString = UIMarkup.bonusColor + buildTimeString + UIMarkup.endMarkup;
			}
			
			if (buildTime > 0)
			{
				data = new InfoBarData();
				data.max = 0f;
				data.current = 0f;
				data.changedAmount = string.Empty;
				data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_train_time");
				data.title = buildTimeString;
				data.spriteId = "icon_action_train_time";
				infoBarDataList.Add(data);
			}
            Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.training_time, ExtraXmlLine.ESortingType.after);
		}
		
		// Aura
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.aura, ExtraXmlLine.ESortingType.before);
		// Troops with an aura get a range row. A damage-buff aura adds a percentage row first, for
		// example "15%".
		if (TroopConfig.HasTag(type, TagEnum.has_troop_aura))
		{
			TagEnum auraType = TroopConfig.GetAuraEffectType(type, troopNation, troopLevel);
			float auraRadius = TroopConfig.GetAuraRadius(type, troopNation, troopLevel);
            float auraBuffAmount = TroopConfig.GetAuraBuffAmountPercentage(type, troopNation, troopLevel);
			
			if (auraType == TagEnum.troop_aura_type_buff_damage)
			{
				data = new InfoBarData();
				data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("aura_damage_boost");
				data.title = auraBuffAmount.ToString() + "%";
				data.spriteId = "icon_action_boost_amount";
				infoBarDataList.Add(data);
			}
			
			data = new InfoBarData();
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("aura_range");
			data.title = auraRadius.ToString();
			data.spriteId = "icon_action_range";
			infoBarDataList.Add(data);
		}
        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.aura, ExtraXmlLine.ESortingType.after);

        Util.InsertExtraXML(infoBarDataList, node, troopLevel, ExtraXmlLine.EGroupType.bottom, ExtraXmlLine.ESortingType.after);
	}
	
	/// <summary>
	/// Looks at every entity tagged boost and returns true at the first one with a positive
	/// training time boost. Air troops match either of the two air training boosts, other troops
	/// match the unit training boost, and no boost entities give false.
	/// </summary>
	private bool HasTroopBuildTimeBoost(TagEnum troopType)
	{
		bool buildTimeBonus = false;
		
		IList<EntityController> boostObjects = Main.GetInstance().tagQuery.Get(TagEnum.boost);
		bool isAirTroop = TroopConfig.IsAir(troopType);
		foreach (EntityController boostObject in boostObjects)
		{
			if (isAirTroop) {
				if (boostObject.GetBoostAmount(TagEnum.boost_air_unit_training_time, TagEnum.NULL) > 0 ||
				    boostObject.GetBoostAmount(TagEnum.boost_time_limited_air_training_time, TagEnum.NULL) > 0)
				{
					buildTimeBonus = true;
					break;
				}
			} 
			else
			if (boostObject.GetBoostAmount(TagEnum.boost_unit_training_time, TagEnum.NULL) > 0)
			{
				buildTimeBonus = true;
				break;
			}
		}
		
		return buildTimeBonus;
	}
	
	public void SetKvpIcon(string key, string value) {
		string skinnedKey = key;
		skinnedKey.ToLower();
	}

    /// <summary>
    /// Shows an entity from its tag and level through a temporary entity that is created from
    /// config here and dismissed once SetGameObject has filled the window. Event buildings are
    /// raised to at least the player's scaled entity level, so level 2 with a scaled level of 5
    /// shows level 5.
    /// </summary>
    public void SetGameObjectSimple(TagEnum tag, int level, GlobalExpirationData expirationData = null) {
		EntityController ec = GameObjectFactory.CreateEntityByConfig(tag, Main.GetInstance().pm);
        if (Util.IsEventBuilding(tag) && level < Main.GetInstance().pm.GetScaledEntityLevel()) 
		{
            level = Main.GetInstance().pm.GetScaledEntityLevel();
		}
		ec.SetLevel(level);
		ec.SetNonPersistentItemStats(level);
        // With expiration data the entity gets that duration in minutes and is shown in full mode.
        // Without it the duration is set to -1 and the simple mode is used.
        if (expirationData != null)
        {
            ec.SetDuration(expirationData.GetDurationAsMinutes(), true);
            SetGameObject(ec);
        }
        else
        {
            ec.SetDuration(-1, false);
            SetGameObject(ec, true);
        }

        ec.SetEventStats(0, -1);		
		GameObjectFactory.DismissObject(ec, true);
    }

	/// <summary>
	/// Shows a gift by its size, using the icon named "alliance_gift_" plus the size, for example
	/// "alliance_gift_2". No bars are built, and ResetInfoBars leaves every stat panel hidden.
	/// </summary>
	public void SetAllianceGift(int size)
	{
		ResetInfoWindow();
		
		AllianceGiftConfig config = AllianceGiftConfig.GetGiftBySize(size);
		titleLabel.text = config.GetDisplayName();
		descriptionLabel.text = config.GetDescription();
		
		iconSprite.gameObject.SetActive(true);
		iconSprite.SetUISpriteNameUsingXmlId("alliance_gift_" + size);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
		
		ResetInfoBars();
	}

	/// <summary>
	/// The level parameter only affects the title. The bars come from a temporary entity set to
	/// level 0, which is dismissed after its rows have been read.
	/// </summary>
	public void SetInventoryItem(TagEnum item, int level) {
		m_entityType = item;
		ResetInfoWindow();
	
		// Sometimes we want to show the max description rather than current.
		titleLabel.text = Util.GetItemDisplayName(item, true, level);
		descriptionLabel.text = Util.GetItemDescription(item);
		iconSprite.gameObject.SetActive(true);
		string spriteName = Util.GetItemIcon(item, Tag.GetStringFromTag(item));
		iconSprite.SetUISpriteNameUsingXmlId(spriteName);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);

		ResetInfoBars();
		EntityController ec = GameObjectFactory.CreateEntityByConfig(item, Main.GetInstance().pm);
		ec.SetLevel(0);
		ec.SetNonPersistentItemStats(0);
		ec.SetDuration(-1, false);
		ec.SetEventStats(0, -1);

		BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, ec.GetInfoBarDataList());	
		
		GameObjectFactory.DismissObject(ec, true);
	}

	/// <summary>
	/// Speed-up consumables get two rows: the level name with a duration icon, then the localised
	/// target text. Manual upgrades add one discount row only for the wall archive item. Every
	/// other category builds an empty but visible solo panel.
	/// </summary>
	public void SetConsumableItem(TagEnum item, int level)
	{
		m_entityType = item;
		ResetInfoWindow();

        ConsumableConfig config = ConsumableConfig.Get(item);

		// Sometimes we want to show the max description rather than current.
		titleLabel.text = config.GetLevelDisplayName(level);
		descriptionLabel.text = config.GetLevelDescription(level);
		iconSprite.gameObject.SetActive(true);
		iconSprite.SetUISpriteNameUsingXmlId(config.GetLevelSpriteName(level));
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);

		ResetInfoBars();

        List<InfoBarData> infoBarDataList = new List<InfoBarData>();

        if (config.category == TagEnum.speed_up)
        {
            InfoBarData data;

            data = new InfoBarData();
            data.title = config.GetLevelDisplayName(level);
            data.spriteId = "icon_action_duration";
            infoBarDataList.Add(data);

            data = new InfoBarData();
            data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc(config.infoBarTitleId);
            data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("speed_up_item_target_subtitle");
            infoBarDataList.Add(data);
        }
        else if (config.category == TagEnum.upgrade_manual)
        {
            InfoBarData data;

            data = new InfoBarData();
            data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc(config.infoBarTitleId);
            data.spriteId = "icon_action_discount";

            if (config.id == TagEnum.archive_upgrade_wall)
            {
                data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("wall_manual_item_target_subtitle");
                infoBarDataList.Add(data);
            }
        }
		
		BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarDataList);
	}

	// intended to set up simple buildings visuals without calling main controller listeners used for infowins on game state change
	public void SetGameObject(EntityController ec, bool simple = false) {
		// The entity's id is recorded so OnEntityUpgradeStateChanged can compare against it.
		m_entityType = ec.entityId;
		
		ResetInfoWindow();

		string objectName = ec.GetDisplayName();
		
		// for town hall, we want to show the age the building is currently at
		if (ec.GetTagComponent().HasTag(TagEnum.town_hall)) {
			objectName += " (" + Age.GetAgeName(ec.GetAge()) + ")";
        }
        else
        {
            // upgradeable units when at level 1, still have a level property set... so need to double check
            if (ec.IsUpgradable())
            {
                objectName += " (" + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " +  ec.GetLevel() + ")";
            }
            else if (ec.HasTag(TagEnum.coalition))
            {
                objectName += " (" + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_level") + " " + ec.GetLevel() + ")";
            }
        }

		titleLabel.text = objectName;
		descriptionLabel.text = ec.GetDescription();

		UIImageConfig config = UIImageConfig.Get(ec.entityId.ToString());
		var stage = 0;

		// Do initial prefab set up and sprite loading
		float scale = TKUIScaleHelperConfig.GetInfoScale(ec.entityId);
		// The icon setup starts at stage 0 and uses the per-entity info scale. Util.SetUISprite
		// receives iconParent and the shared iconSprites list together with the simple flag.
		Util.SetUISprite(ec, iconSprite, iconParent, iconSprites, config, stage, scale, simple);
		
		// check for any troop data in any ec component (aggregate)
		List<TroopData> troopList = new List<TroopData>();
		foreach (ITroopDataListProvider provider in ec.GetComponents(typeof(ITroopDataListProvider)))
		{
			troopList.AddRange(provider.GetTroopDataList());
		}

		// Only the first matching branch of this chain fills the troop tray, so the tag order
		// decides what an entity with several tags shows. Event buildings with a troop factory,
		// shown simply, list their troop types, or their mercenary types when there are none. The
		// types are keyed by sprite name so duplicates collapse into one slot, and the slots carry
		// no count.
		if (ec.GetTagComponent().HasTag(TagEnum.event_building) && ec.c.troopFactoryHelperConfig != null && simple)
		{
			Dictionary<string, TagEnum> troopTypes = new Dictionary<string, TagEnum>();
			List<TagEnum> aTroopList = ec.GetTroopTypes();
			if (aTroopList == null)
				aTroopList = ec.GetMercenaryTypes();
			if (aTroopList != null)
			{
				foreach (TagEnum aTroopType in aTroopList)
				{
					int troopLevel = Main.GetInstance().pm.GetTroopLevel(aTroopType);
					string troopSprite = Util.GetUnitSpriteName(aTroopType, troopLevel, string.Empty);
					troopTypes[troopSprite] = aTroopType;
				}
				troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_win_produces");
			}
			else
			{
				troopTitle.text = string.Empty;
			}

			ResetTroopBar();
			foreach (KeyValuePair<string, TagEnum> pair in troopTypes)
			{
				BuildTroopBar(pair.Key, string.Empty).InitTroop(pair.Value, ec.entityId, null, 0, TagEnum.DEFAULT, true, ec.GetLevel());
			}
		}
		else if (ec.GetTagComponent().HasTag(TagEnum.barracks) || ec.GetTagComponent().HasTag(TagEnum.oil_barracks) 
			|| ec.GetTagComponent().HasTag(TagEnum.air_barracks))
		{
			Dictionary<string, int> troops = new Dictionary<string, int>();
            Dictionary<string, TroopModel> troopTypes = new Dictionary<string, TroopModel>();
			Main.GetInstance().troopMgr.GatherTroops();
			foreach (TroopModel model in Main.GetInstance().troopMgr.GetTroops())
			{
				if (model.numTroops > 0 && TroopConfig.GetType(model.troopType) != TagEnum.mercenary && TroopConfig.GetType(model.troopType) != TagEnum.general)
				{
					string idRaw = Tag.GetStringFromTag(model.troopType);
					int level = Main.GetInstance().pm.GetTroopLevel(Tag.GetTagFromString(idRaw));
					string troopSprite=Util.GetUnitSpriteName(model.troopType, level, string.Empty);
					int numTroops = model.numTroops;
					if(idRaw != null) troops.Add(troopSprite, numTroops);
                    troopTypes[troopSprite] = model;
				}
			}
			
			troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_deploy_troops");
			ResetTroopBar();
			foreach (KeyValuePair<string, int> pair in troops)
			{
                BuildTroopBar(pair.Key, pair.Value.ToString()).InitTroopModel(troopTypes[pair.Key], TagEnum.NULL, ec);
			}
		}
		else if (ec.GetTagComponent().HasTag(TagEnum.castle))
		{
			troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_deploy_general");
			ResetTroopBar();
            // Castles list the active generals at the player's levels, with no count on the slot.
            foreach (TagEnum general in Main.GetInstance().troopMgr.GetActiveGenerals())
			{
                BuildTroopBar(Util.GetUnitSpriteName(general, Main.GetInstance().pm.GetTroopLevel(general), string.Empty), string.Empty).InitTroop(general, TagEnum.NULL, ec, Main.GetInstance().pm.GetTroopLevel(general), TagEnum.DEFAULT, false);
			}
		}
        else if (ec.GetTagComponent().HasTag(TagEnum.war_academy))
        {
            troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_deploy_spells");
            Dictionary<string, int> troops = new Dictionary<string, int>();
            // The war academy lists every spell in the inventory except stronghold spells, keyed
            // by tag string. The count is hidden for recursive-cast spells.
            foreach (TagEnum tag in Main.GetInstance().pm.GetSpellInventory().Keys)
            {
                if (!Util.IsStrongholdSpell(tag))
                {
                    string idRaw = Tag.GetStringFromTag(tag);
                    int numSpells = Main.GetInstance().pm.GetSpellCount(tag);
                    troops[idRaw] = numSpells;
                }
            }
            
            ResetTroopBar();
            foreach (string troop in troops.Keys)
            {
                SpellConfig spellConfig = SpellConfig.Get(Tag.GetTagFromString(troop));
                BuildTroopBar(troop, troops[troop].ToString(), !spellConfig.recursiveCast).InitSpell(troop, TagEnum.NULL, ec);
            }
        }
        else if (ec.GetTagComponent().HasTag(TagEnum.stronghold))
        {
            troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_deploy_troop_spells");
            Dictionary<string, int> troops = new Dictionary<string, int>();
            // Strongholds list their active troop spells by tag string, and a repeated spell type
            // keeps the last bucket's count. Air mercenaries open as troops at the stronghold
            // owner's level and nation, and everything else opens as a spell.
            IList<SpellBucket> spellList = ec.GetActiveTroopSpells();
            foreach (SpellBucket bucket in spellList)
            {
                string idRaw = Tag.GetStringFromTag(bucket.spellType);
                troops[idRaw] = bucket.count;
            }
            
            ResetTroopBar();
            foreach (string troop in troops.Keys)
            {
                TagEnum tempTag = Tag.GetTagFromString(troop);
                if (Util.IsStrongholdAirMerc(tempTag))
                {
                    BuildTroopBar(troop, troops[troop].ToString()).InitTroop(tempTag, TagEnum.NULL, ec, ec.pm.GetTroopLevel(tempTag), ec.GetNation(), false);
                }
                else
                {
                    BuildTroopBar(troop, troops[troop].ToString()).InitSpell(troop, TagEnum.NULL, ec);
                }
            }
        }
        else if (ec.GetTagComponent().HasTag(TagEnum.mercenary_camp))
        {
            troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_mercenaries");

            Dictionary<string, int> mercenaries = new Dictionary<string, int>();
            foreach (TagEnum merc in Main.GetInstance().troopMgr.GetActiveMercenaries().Keys)
            {
                // A mercenary camp lists only the active mercenaries it has a recipe for. The
                // level-1 sprite name is the key and is converted back to a tag with
                // Tag.GetTagFromString for InitTroop, so that name must parse as the mercenary
                // tag.
                if (ec.GetMercenaryRecipe(merc) == null)
                {
                    continue;
                }
                string mercSprite = Util.GetUnitSpriteName(merc, 1, string.Empty);
                mercenaries[mercSprite] = Main.GetInstance().troopMgr.GetActiveMercenaries()[merc];
            }

            ResetTroopBar();
            foreach (var merc in mercenaries.Keys)
            {
                BuildTroopBar(merc, mercenaries[merc].ToString()).InitTroop(Tag.GetTagFromString(merc), TagEnum.NULL, ec, TroopConfig.GetUpgradeLevel(Tag.GetTagFromString(merc)), TagEnum.DEFAULT, false);
            }
        }
		else if ((ec.GetTagComponent().HasTag(TagEnum.alliance_gate) || ec.GetTagComponent().HasTag(TagEnum.town_hall)) && Main.GetInstance().pm.HasDonatedTroops2())
		{
			troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_deploy_donated");
			
			Dictionary<string, int> troops = new Dictionary<string, int>();
			Dictionary<string, TroopModel> troopTypes = new Dictionary<string, TroopModel>();
			List<TroopModel> donatedTroops = Main.GetInstance().pm.GetDonatedTroops2();
			foreach (TroopModel model in donatedTroops)
			{
				string troopSprite = Util.GetUnitSpriteName(model.troopType, model.level, model.nation.ToString().ToLower());
				if (troops.ContainsKey(troopSprite))
				{
					troops[troopSprite]++;
				}
				else
				{
					troops[troopSprite] = 1;
				}
				troopTypes[troopSprite] = model;
			}
			ResetTroopBar();
			foreach (var troop in troops.Keys)
			{
				BuildTroopBar(troop, troops[troop].ToString()).InitTroopModel(troopTypes[troop], TagEnum.NULL, ec);
			}
		}
		else if (ec.HasTag(TagEnum.coalition)) {
			BuildCoalitionTroopBar(ec);
		}

        // Simple wonders use Util.FillWonderInfo for their rows. Everything else asks the entity
        // for its own rows, passing the simple flag.
        ResetInfoBars();
        if (simple && ec.GetTagComponent().HasTag(TagEnum.wonder))
        {
            BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, Util.FillWonderInfo(ec.pm, ec.entityId));
        }
        else
        {
            BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, ec.GetInfoBarDataList(false, simple));
        }

		// Only wonders and coalitions get the more-info button, keyed by the entity tag.
		if (ec.GetTagComponent().HasTag(TagEnum.wonder) || ec.HasTag(TagEnum.coalition)) {
			m_moreInfoTag = Tag.GetStringFromTag(ec.entityId);
			moreInfoWin.SetActive(true);
		}
	}

	/// <summary>
	/// Handles three cases. Boost blessings are read from entity config. The German victory bonus
	/// and the broken peace treaty bonus use fixed localised texts and a single built row each.
	/// </summary>
	public void SetBlessing(TagEnum blessing, int level, bool showBlessingBonus) {
		m_entityType = blessing;
		ResetInfoWindow();

		if (blessing != TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED &&
		    blessing != TagEnum.PEACE_TREATY_CANCEL_ATTACK_BONUS) {
		    // Boost Blessings
			EntityConfig config = EntityConfig.Get(blessing);

			titleLabel.text = Util.GetDisplayName(blessing);
			descriptionLabel.text = config.descriptionHelperConfig.GetDescription();
			
			iconSprite.gameObject.SetActive(true);
			iconSprite.SetUISpriteNameUsingXmlId(blessing.ToString());
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);

			BoostHelperConfig boostHelperConfig = config.boostHelperConfig;
			// Tech bonuses are added to the bars only when the caller asks for them and the
			// blessing is not tagged as an event.
			BuildBlessingInfoBars(boostHelperConfig, blessing, level,
			    showBlessingBonus && !config.tagConfig.tags.Contains((ushort)TagEnum.@event));
		} else if (blessing == TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED) {
			titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_german_bonus");
			descriptionLabel.text =
				Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_german_bonus_description");
			iconSprite.gameObject.SetActive(true);
			iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(TagEnum.STAT_GERMAN_VICTORY_BONUS_EARNED));
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
			
			BuildTeutonicFuryInfoBar();
		} else {
			titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_broken_peace_treaty_bonus");
			descriptionLabel.text =
				Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_broken_peace_treaty_bonus_description");
			iconSprite.gameObject.SetActive(true);
			iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(TagEnum.PEACE_TREATY_CANCEL_ATTACK_BONUS));
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
			
			BuildBrokenPeaceTreatyInfoBar();
		}
	}

	/// <summary>
	/// Reads the coalition's troops for the entity's current level and picks the offensive or
	/// defensive tray title from the entity's coalition_offensive tag.
	/// </summary>
	private void BuildCoalitionTroopBar(EntityController ec) {
		EntityConfig config = EntityConfig.Get(ec.entityId);
		CoalitionHelperConfig coalitionConfig = config.coalitionHelperConfig;

		bool isOffensive = ec.HasTag(TagEnum.coalition_offensive);
		List<CoalitionTroopConfig> troops = coalitionConfig.GetTroops(ec.GetLevel());
		BuildCoalitionTroopBar(troops, ec, isOffensive);
	}

	/// <summary>
	/// Fills the troop tray with one slot per coalition troop, showing its configured amount.
	/// previousEc is passed to each slot and is null when called from a recipe.
	/// </summary>
	private void BuildCoalitionTroopBar(List<CoalitionTroopConfig> troops, EntityController previousEc = null, bool isOffensive = true) {
		if (isOffensive) {
			troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_offensive_troops");
		} else {
			troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("coalition_defensive_troops");
		}

		ResetTroopBar();
		foreach (CoalitionTroopConfig troopConfig in troops) {
			var troopSprite = Util.GetUnitSpriteName(troopConfig.type, troopConfig.level, string.Empty);
			var troopCount = troopConfig.amount.ToString();
			TagEnum troopType = troopConfig.type;
			int troopLevel = (int) troopConfig.level;
			BuildTroopBar(troopSprite, troopCount).InitTroop(troopType, TagEnum.NULL, previousEc, troopLevel, TagEnum.DEFAULT, false);
		}
	}

	/// <summary>
	/// Takes the amount of the last STAT_GERMAN_VICTORY_ATTACK_BONUS delta in the Germany nation
	/// config. An amount of 15 shows "+15%", and no matching delta shows "+0%".
	/// </summary>
	public void BuildTeutonicFuryInfoBar() {
		var infoBarData = new List<InfoBarData>();
		var content = NationConfig.Get(TagEnum.GERMANY);
		var attackResourceUnits = 0;
		
		foreach (var effect in content.nonPersistentPlayerDeltas) {
			if (effect.tag == TagEnum.STAT_GERMAN_VICTORY_ATTACK_BONUS) {
				attackResourceUnits = effect.GetAmount();
			}
		}
		
		var data = new InfoBarData();
		data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_german_attack_bonus");
		data.title = UIMarkup.bonusColor + "+" + NumericFormatter.ToDelimitedString(attackResourceUnits) + "%" + UIMarkup.endMarkup;
		data.spriteId = "icon_action_dps";
		infoBarData.Add(data);
		
		ResetInfoBars();
		BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarData);
	}

	/// <summary>
	/// Shows a range from 1 to the configured maximum, for example "~ 1-20%" when the maximum is
	/// 20.
	/// </summary>
	public void BuildBrokenPeaceTreatyInfoBar() {
		var infoBarData = new List<InfoBarData>();
		
		var attackResourceUnits = 0;
		attackResourceUnits = GlobalVars.peaceTreatyCancelBonusMax;
		
		var data = new InfoBarData();
		data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_broken_peace_treaty_attack_bonus");
		data.title = UIMarkup.bonusColor + "~ 1-" + NumericFormatter.ToDelimitedString(attackResourceUnits) + "%" + UIMarkup.endMarkup;
		data.spriteId = "icon_action_dps";
		infoBarData.Add(data);
		
		ResetInfoBars();
		BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarData);
	}

	/// <summary>
	/// Builds the rows for a boost at the given level: one row per effect, then defense uses,
	/// attack uses and duration when each is positive. With bonuses enabled, the amount bonus is
	/// the general blessing stat plus one type-specific stat for hit points, attack damage, defense
	/// or loot. A null boost config builds an empty panel.
	/// </summary>
	public void BuildBlessingInfoBars(BoostHelperConfig boostNode, TagEnum blessing, int blessingLevel, bool showBlessingBonus) {
		var infoBarData = new List<InfoBarData>();
		var amountBonus = 0;
		var durationBonus = 0;
		
		if (showBlessingBonus) {
			var pm = Main.GetInstance().pm;
			amountBonus = pm.GetTotalStat(TagEnum.TECH_BLESSING_AMOUNT);
			durationBonus = pm.GetTotalStat(TagEnum.TECH_BLESSING_DURATION);

			if (blessing == TagEnum.boost_hitpoints) {
				amountBonus += pm.GetTotalStat(TagEnum.TECH_BLESSING_FORTIFICATION_HITPOINT_BONUS);
			}
			if (blessing == TagEnum.boost_attack_damage) {
				amountBonus += pm.GetTotalStat(TagEnum.TECH_BLESSING_WEAPON_ATTACK_BONUS);
			}
			if (blessing == TagEnum.boost_defensive) {
				amountBonus += pm.GetTotalStat(TagEnum.TECH_BLESSING_TOWER_ATTACK_BONUS);
			}
			if (blessing == TagEnum.boost_attack_resources) {
				amountBonus += pm.GetTotalStat(TagEnum.TECH_BLESSING_LOOT_STEALING_BONUS);
			}
		}

		if (boostNode != null) {
			var defUse = boostNode.GetMaxDefenseUses(blessingLevel);
			var atkUse = boostNode.GetMaxAttackUses(blessingLevel);
			// Durations are configured in minutes and shown in seconds, so 30 minutes is 1800
			// seconds. A 20 percent duration bonus then gives 1800 × 120 / 100 = 2160.
			double duration = boostNode.GetDuration(blessingLevel) * 60d;
			if (showBlessingBonus && !Util.IsEventBlessing(blessing)) {
				// While a Mayan event boost entity exists, non-event blessings have their uses
				// multiplied, rounded by Convert.ToInt16, and the event's duration bonus added to
				// the percentage. For example, 3 uses with a multiplier of 2 become 6.
				if (Main.GetInstance().tagQuery.GetOne(TagEnum.event_boost_mayan) != null) {
					double mayanBonusMultiplier =
						Main.gameConfig.entities[TagEnum.event_boost_mayan].boostHelperConfig
							.GetEffect(TagEnum.event_boost_mayan_multiplier, 1).amount;
					int mayanBonusDuration =
						Main.gameConfig.entities[TagEnum.event_boost_mayan].boostHelperConfig.GetEffect(
							TagEnum.event_boost_mayan_duration, 1).amount;

					defUse = Convert.ToInt16(mayanBonusMultiplier * defUse);
					atkUse = Convert.ToInt16(mayanBonusMultiplier * atkUse);
					durationBonus = (durationBonus + mayanBonusDuration); 
				}

				duration = (duration * (100 + durationBonus) / 100d);
			}
			
			// Event blessings add the config's default duration in minutes, converted to seconds,
			// instead of receiving percentage bonuses.
			if (Util.IsEventBlessing(blessing)) {
				duration += boostNode.defaultDuration*60d;
			}
		
			var effects = boostNode.GetEffects(blessingLevel);
			foreach (var effect in effects) {
				var data = new InfoBarData();
				data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(effect.effectTitle);
				var percent = effect.isPercent ? "%" : string.Empty;
				// Forest defenders, when the player has tank defenders, show the amount minus a
				// global reduction, with no bonus and no percent sign.
				if (effect.type == TagEnum.boost_forest_defenders && Util.HasTankDefenders(Main.GetInstance().pm)){
					var fixedAmount = effect.amount - GlobalVars.GetDefenderBlessingTankReduction();
					data.title = "+" + fixedAmount.ToString();
				} else if (effect.type == TagEnum.event_boost_turkey_spawn_rate) {
					data.title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(effect.effectDesc), effect.min, effect.max);
				} else if (effect.type == TagEnum.event_boost_wolf_spawn_rate) {
					// Wolf spawn bounds are divided by 60 and truncated, so 90 and 150 are passed
					// to the format as 1 and 2.
					data.title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(effect.effectDesc), (int)(effect.min * (1f / 60f)), (int)(effect.max * (1f / 60f)));
				} else if (effect.type == TagEnum.boost_attack_healing) {
					// Healing is scaled by the amount bonus and divided by the rate in seconds.
					// For example, 50 with a 20 bonus and a rate of 2 shows "+30".
					data.title = "+" +
					             ((int) ((float) effect.amount * (float) (100 + amountBonus) / 100f / boostNode.rateInSecs)).ToString() + percent;
				} else if (effect.type == TagEnum.boost_town_center_instant_upgrade) {
					// An amount of 1 shows the localised instant text, and any other amount leaves
					// the title empty.
					if (effect.amount == 1) {
						data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_time_instant");
					} else {
						data.title = string.Empty;
					}
				} else if (effect.type == TagEnum.TECH_UPGRADE_COST_REDUCTION || effect.type == TagEnum.boost_upgrade_cost_reduction_no_level_1) {
					// Cost reductions are shown with a minus sign. Other effects use a plus sign,
					// so 25 with a 20 bonus becomes "-30%" or "+30%" when the effect is a
					// percentage.
					data.title = "-" + ((int) ((float) effect.amount * (float) (100 + amountBonus) / 100f)).ToString() + percent;
				} else {
					data.title = "+" + ((int) ((float) effect.amount * (float) (100 + amountBonus) / 100f)).ToString() + percent;
				}
				data.max = 1;
				data.current = 0;
				data.spriteId = effect.effectSpriteID;

				infoBarData.Add(data);
			}
			
			if (defUse > 0) {
				var data = new InfoBarData();
				data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_defense_uses");
				data.title = defUse.ToString();
				data.spriteId = "icon_action_defense_uses";
				
				infoBarData.Add(data);
			}
			
			if (atkUse > 0) {
				var data = new InfoBarData();
				data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_uses");
				data.title = atkUse.ToString();
				data.spriteId = "icon_action_defense_uses";
				
				infoBarData.Add(data);
			}
			
			if (duration > 0) {
				var data = new InfoBarData();
				data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
				data.title = UIMarkup.GetTimeString(duration);
				data.spriteId = "icon_action_duration";
				
				infoBarData.Add(data);
			}
		}

		ResetInfoBars();
		BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarData);
	}

	/// <summary>
	/// Shows a spell at the given level with its icon, strength and weakness texts and tactic bars.
	/// The upgrade button appears only for war academy tactics shown at the player's current level
	/// that have research available.
	/// </summary>
	public void SetSpell(TagEnum spellType, int spellLevel) {
		m_entityType = spellType;
		ResetInfoWindow();

		titleLabel.text = SpellMgr.instance.GetDisplayName(spellType);
		tacticStrengthTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_strength_title");
		tacticWeaknessTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_weakness_title");
		tacticStrengthDesc.text = SpellConfig.Get(spellType).GetDamageBonusDesc();
		tacticWeaknessDesc.text = SpellConfig.Get(spellType).GetWeaknessDesc();

		iconSprite.gameObject.SetActive(true);
		string spellIconName = Util.GetSpellSpriteName(spellType, spellLevel);
		iconSprite.SetUISpriteNameUsingXmlId(spellIconName);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);

		descriptionLabel.text = SpellConfig.Get(spellType).GetDescription();
		// set info bars
		BuildSpellInfoBars(spellType, spellLevel);
		
		var isActiveSpell = Main.GetInstance().pm.GetSpellLevel(spellType) == spellLevel;
		
		if (Util.IsWarAcademyTactic(spellType) && isActiveSpell && ResearchUtils.IsResearchAvailableForUnit(spellType))
		{
			EnableUpgradeButton(spellType);
		}
	}

	/// <summary>
	/// Builds the tactic rows: build time and radius, space, then rows for each effect at the given
	/// level. It then shows them in the tactic panel using the duo row template.
	/// </summary>
	public void BuildSpellInfoBars(TagEnum spellType, int spellLevel) {
		SpellConfig config = SpellConfig.Get(spellType);
		
		List<InfoBarData> infoBarDataList = new List<InfoBarData>();
		
		// Troop-dealing spells and recursive-cast spells skip the build time and radius rows. A
		// build time under 1 reads as instant and is coloured when a build time boost is active.
		if (config.particleName != TagEnum.spell_specialdealtroops && !config.recursiveCast)
		{
			InfoBarData data;
			
			// build time and radius don't apply to troop spawn dispensers
			data = new InfoBarData();
			data.max = 1;
			data.current = 0;
			
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_build_time");
			string buildTime = string.Empty;
			if (SpellMgr.instance.GetBuildTime(spellType) < 1)
			{
				buildTime = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_time_instant");
			} 
			else
			{
				buildTime = UIMarkup.GetTimeString(SpellMgr.instance.GetBuildTime(spellType));
			}

            if (SpellMgr.instance.HasBuildTimeBoost())
			{
				data.title = UIMarkup.bonusColor + buildTime + UIMarkup.endMarkup;
			}
			else
			{
				data.title = buildTime;
			}
			
			data.spriteId = "icon_action_build_time";
			infoBarDataList.Add(data);
			
			data = new InfoBarData();
			data.max = 1;
			data.current = 0;
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_radius");
			// A radius above 1 is shown as a number, and anything else reads as single target.
			if (config.radius > 1)
			{
				data.spriteId = "icon_action_radius";
				data.title = NumericFormatter.ToDelimitedString(config.radius);	
			} 
			else
			{
				data.spriteId = "icon_action_single_target";
				data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_single_target");
			}
			
			infoBarDataList.Add(data);
		}
		
		// Cap-exempt spells take no tactic space, so they show no space row.
		if (!config.capExempt)
		{
			InfoBarData data;
			data = new InfoBarData();
			data.max = 1;
			data.current = 0;
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("tactics_space");
			data.spriteId = "icon_troops_capacity";
			data.title = config.popValue.ToString();
			infoBarDataList.Add(data);
		}
		bool onlyShowFirstDuration = false;
		int numSpeedBoostsAdded = 0;
		bool onlyShowFirstSpeedBoost = false;
		int numDurationsAdded = 0;
		// The radial rally spell shows only its first duration row and first speed row.
		// addDuration and addSpeedBoost count what they add through the captured counters and skip
		// later rows; other spells add every row.
		if (config.name == TagEnum.trade_radial_rally)
		{
			onlyShowFirstDuration = true;
			onlyShowFirstSpeedBoost = true;
		}
		Action<InfoBarData> addSpeedBoost = (data) =>
		{
			if (!onlyShowFirstSpeedBoost || numSpeedBoostsAdded < 1)
			{
				infoBarDataList.Add(data);
				numSpeedBoostsAdded++;
			}
		};
		Action<InfoBarData> addDuration = (data) =>
		{
			if (!onlyShowFirstDuration || numDurationsAdded < 1)
			{
				infoBarDataList.Add(data);
				numDurationsAdded++;
			}
		};
		foreach(SpellEffectConfig effectConfig in config.GetSpellLevel(spellLevel).effects)
		{
			float techBonus = SpellConfig.GetDamageBonus(spellType);
			// The tech bonus scales the effect amount as a percentage, so 100 with a 20 bonus
			// gives 120. The multiplier row then shows 120 × 1.5 = 180 for a multiplier of 1.5.
			float amount = effectConfig.amount * ((100f + techBonus) / 100f);
			float damageMultiplierAmount = effectConfig.damageMultiplierAmount;
			float amountXMultiplier = amount * damageMultiplierAmount;
			// Convert amounts add the convert bonus directly and are not scaled by the damage tech
			// bonus.
			float amountWithConvertBonus = effectConfig.amount + SpellConfig.GetConvertBonus(spellType);
			
			float techDurationBonus = SpellConfig.GetDurationBonus(spellType, true);
			// Duration-type effects keep their time in the amount field. It is scaled by the
			// duration tech bonus, so 10 with a 50 bonus gives 15.
			float durationDuration = effectConfig.amount * ((100f + techDurationBonus) / 100f);

			float techAssaultRallyBonusMultiplier = SpellConfig.GetAssaultRallyBonusMultiplier(spellType);
			// Only the part of the speed bonus above 1 is multiplied. A speed bonus of 1.3 with a
			// multiplier of 2 gives 1.6, shown as "60%".
			float techAssaultRallyBonus = (effectConfig.speedBonus - 1f) * techAssaultRallyBonusMultiplier + 1f;
			switch (effectConfig.type)
			{
			case "damage":
			{
				InfoBarData damage;
				damage = new InfoBarData();
				damage.max = 1;
				damage.current = 0;
				
				damage.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage");
				damage.title = NumericFormatter.ToDelimitedString(amount);
				damage.spriteId = "icon_action_damage";
				infoBarDataList.Add(damage);
				if (damageMultiplierAmount > 0f)
				{
					InfoBarData damageMultiplier;
					damageMultiplier = new InfoBarData();
					damageMultiplier.max = 1;
					damageMultiplier.current = 0;
					damageMultiplier.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(effectConfig.GetDamageMultiplierDesc());
					damageMultiplier.title = NumericFormatter.ToDelimitedString(amountXMultiplier);
					damageMultiplier.spriteId = "icon_action_damage";
					infoBarDataList.Add(damageMultiplier);
				}
			}
				break;

			case "heal":
			{
				InfoBarData heal;
				heal = new InfoBarData();
				heal.max = 1;
				heal.current = 0;
				
				heal.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_heals");
				heal.title = NumericFormatter.ToDelimitedString((float)amount);
				heal.spriteId = "icon_action_heals";
				infoBarDataList.Add(heal);
			}
				break;

			case "convert":
			{
				InfoBarData amtUnits;
				amtUnits = new InfoBarData();
				amtUnits.max = 1;
				amtUnits.current = 0;
				
				amtUnits.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_convert");
				amtUnits.title = amountWithConvertBonus.ToString();
				amtUnits.spriteId = "icon_action_summons";
				infoBarDataList.Add(amtUnits);
				
				InfoBarData attackSpeed;
				attackSpeed = new InfoBarData();
				attackSpeed.max = 1;
				attackSpeed.current = 0;
				
				attackSpeed.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_speed_reduction");
				attackSpeed.title = NumericFormatter.ToDelimitedString(effectConfig.attackSpeedBonus * 100f) + "%";
				attackSpeed.spriteId = "icon_action_damage";
				infoBarDataList.Add(attackSpeed);
				
				InfoBarData damageTarget;
				damageTarget = new InfoBarData();
				damageTarget.max = 1;
				damageTarget.current = 0;
				
				damageTarget.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_takes_damage");
				damageTarget.title = NumericFormatter.ToDelimitedString(effectConfig.damageBonus * 100f) + "%";
				damageTarget.spriteId = "icon_action_damage";
				infoBarDataList.Add(damageTarget);
			}
				break;

			case "summon":
				// Summon effects with listed troops show one row per troop from the parallel key,
				// amount, nation and level lists. Otherwise a single row shows the amount and the
				// troop type description.
				if (effectConfig.summonedTroopKeys.Count > 0)
				{
					for(int i = 0; i < effectConfig.summonedTroopKeys.Count; i++)
					{
						InfoBarData summonList;
						summonList = new InfoBarData();
						summonList.max = 1;
						summonList.current = 0;
						
						summonList.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_summons");
						TagEnum summonKey = effectConfig.summonedTroopKeys[i];
						int summonValue = effectConfig.summonedTroopAmounts[i].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);
						TagEnum summonNation = effectConfig.summonedTroopNations[i];
						int summonLevel = effectConfig.summonedTroopLevels[i].Get(ref SpellEffectConfig.spellEffectConfigCoefficients);
                        summonList.title = NumericFormatter.ToDelimitedString(summonValue) + " " + TroopConfig.GetDisplayName(summonKey, summonNation, summonLevel);
						summonList.spriteId = "icon_action_summons";
						infoBarDataList.Add(summonList);
					}
				}
				else
				{
					InfoBarData amountSummon;
					amountSummon = new InfoBarData();
					amountSummon.max = 1;
					amountSummon.current = 0;

					amountSummon.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_summons");
					amountSummon.title = NumericFormatter.ToDelimitedString(effectConfig.amount) + " " + Tag.GetTagDescription(effectConfig.troopType);
					amountSummon.spriteId = "icon_action_summons";
					infoBarDataList.Add(amountSummon);
				}
				
				break;

			// Invulnerable and empower share these rows. The attack speed row shows one minus the
			// bonus, so 0.75 reads "25%".
			case "invulnerable":
			case "empower":
			{
				InfoBarData damageBoost;
				damageBoost = new InfoBarData();
				damageBoost.max = 1;
				damageBoost.current = 0;
				
				damageBoost.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage_boost");
				damageBoost.title = NumericFormatter.ToDelimitedString(effectConfig.damageBonus * 100f) + "%";
				damageBoost.spriteId = "icon_action_damage";
				infoBarDataList.Add(damageBoost);
				
				InfoBarData attackSpeedBoostReduction;
				attackSpeedBoostReduction = new InfoBarData();
				attackSpeedBoostReduction.max = 1;
				attackSpeedBoostReduction.current = 0;
				
				attackSpeedBoostReduction.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_speed_boost_reduction");
				attackSpeedBoostReduction.title = NumericFormatter.ToDelimitedString((1f-effectConfig.attackSpeedBonus) * 100f) + "%";
				attackSpeedBoostReduction.spriteId = "icon_action_damage";
				infoBarDataList.Add(attackSpeedBoostReduction);
				
				InfoBarData duration;
				duration = new InfoBarData();
				duration.max = 1;
				duration.current = 0;
				
				duration.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
				duration.title = UIMarkup.GetRoundedTimeString(durationDuration);
				duration.spriteId = "icon_action_duration";
				addDuration(duration);
			}
				break;
			// Halt and lockdown add their duration directly instead of through addDuration, so the
			// radial rally limit does not apply to them.
			case "halt_defender_production":
			case "lockdown":
			{
				InfoBarData duration;
				duration = new InfoBarData();
				duration.max = 1;
				duration.current = 0;
				
				duration.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
				duration.title = UIMarkup.GetRoundedTimeString(durationDuration);
				duration.spriteId = "icon_action_duration";
				infoBarDataList.Add(duration);
			}
				break;

			case "protection":
			{
				InfoBarData protection;
				protection = new InfoBarData();
				protection.max = 1;
				protection.current = 0;
				
				protection.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_protection");
				protection.title = NumericFormatter.ToDelimitedString(effectConfig.damageBonus * 100f) + "%";
				protection.spriteId = "icon_action_protection";
				infoBarDataList.Add(protection);
				
				InfoBarData duration;
				duration = new InfoBarData();
				duration.max = 1;
				duration.current = 0;
				
				duration.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
				duration.title = UIMarkup.GetRoundedTimeString(durationDuration);
				duration.spriteId = "icon_action_duration";
				addDuration(duration);
				
			}
				break;

			case "speed_boost":
			{
				InfoBarData duration;
				duration = new InfoBarData();
				duration.max = 1;
				duration.current = 0;
				duration.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
				duration.title = UIMarkup.GetRoundedTimeString(durationDuration);
				duration.spriteId = "icon_action_duration";
				addDuration(duration);
				
				InfoBarData speed;
				speed = new InfoBarData();
				speed.max = 1;
				speed.current = 0;
				speed.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_boost_speed");
				speed.title = NumericFormatter.ToDelimitedString((techAssaultRallyBonus - 1) * 100f) + "%";
				speed.spriteId = "icon_action_duration";
				addSpeedBoost(speed);

			}
				break;

			case "spell_marker":

				// Heal markers show the tech-scaled amount as a percentage. Decoy markers show the
				// decoy count and the total decoy health with bonuses.
				if (effectConfig.markerType == TagEnum.heal)
				{
					InfoBarData heal;
					heal = new InfoBarData();
					heal.max = 1;
					heal.current = 0;
					heal.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_heals");
					heal.title = NumericFormatter.ToDelimitedString(amount) + "%";
					heal.spriteId = "icon_action_heals";
					infoBarDataList.Add(heal);
				}
				if (effectConfig.markerType == TagEnum.trade_decoy) 
				{
					InfoBarData decoyAmount;
					decoyAmount = new InfoBarData();
					decoyAmount.max = 1;
					decoyAmount.current = 0;
					decoyAmount.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_decoy_amount");
					decoyAmount.title = NumericFormatter.ToDelimitedString(effectConfig.amount);
					decoyAmount.spriteId = "icon_action_wave_size";
					infoBarDataList.Add(decoyAmount);

					InfoBarData decoyHealthAmount;
					decoyHealthAmount = new InfoBarData();
					decoyHealthAmount.max = 1;
					decoyHealthAmount.current = 0;
					decoyHealthAmount.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_decoy_health");
					decoyHealthAmount.title = NumericFormatter.ToDelimitedString(SpellConfig.GetTotalDecoyHealthAmountWithBonus(spellLevel));
					decoyHealthAmount.spriteId = "statHealth"; 
					infoBarDataList.Add(decoyHealthAmount);
				}
				
				if (effectConfig.markerType == TagEnum.heal || effectConfig.markerType == TagEnum.trade_decoy)
				{
					// Marker durations use the effect's duration field with the marker type's own
					// duration bonus. The pulse interval is shown unscaled.
					float techDurBonus = SpellConfig.GetDurationBonus(effectConfig.markerType, false);
					float durMult = effectConfig.duration * ((100f+techDurBonus)/100f);
					InfoBarData duration;
					duration = new InfoBarData();
					duration.max = 1;
					duration.current = 0;
					duration.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
					duration.title = UIMarkup.GetRoundedTimeString(durMult);
					duration.spriteId = "icon_action_duration";
					addDuration(duration);
					
					InfoBarData pulse;
					pulse = new InfoBarData();
					pulse.max = 1;
					pulse.current = 0;
					
					pulse.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_pulse");
					
					pulse.title = UIMarkup.GetTimeString(effectConfig.pulse);
					pulse.spriteId = "icon_action_pulse";
					infoBarDataList.Add(pulse);
				}
				break;
			case "missile_launch":
			{
				// Missile damage is scaled by the missile silo tech stat as a percentage, so 1000
				// with a stat of 10 shows 1100. The missile count comes from the player's
				// NUM_MISSILES stat.
				float techMissileDamageBonus = (100f + Main.GetInstance().pm.GetTotalStat(TagEnum.TECH_OFFENSIVE_MISSILE_SILO_DAMAGE_BONUS)) / 100f;
				InfoBarData damageRadius;
				damageRadius = new InfoBarData();
				damageRadius.max = 1;
				damageRadius.current = 0;
				
				damageRadius.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_radius");
				damageRadius.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_single_target");
				damageRadius.spriteId = "icon_action_radius";
				infoBarDataList.Add(damageRadius);
				
				InfoBarData damage;
				damage = new InfoBarData();
				damage.max = 1;
				damage.current = 0;
				
				damage.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_damage");
				damage.title = NumericFormatter.ToDelimitedString(effectConfig.amount * techMissileDamageBonus);
				damage.spriteId = "icon_action_damage";
				infoBarDataList.Add(damage);
				
				InfoBarData damageType;
				damageType = new InfoBarData();
				damageType.max = 1;
				damageType.current = 0;
				damageType.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_damage_type");
				damageType.title =  Main.GetInstance().miscMessagesMgr.GetWithLoc("cannon_info_damage_type_area");
				damageType.spriteId = "icon_action_disp_spells";
				infoBarDataList.Add(damageType);

				InfoBarData missileAmount;
				int techMissileAmount = Main.GetInstance().pm.GetTotalStat(TagEnum.NUM_MISSILES);
				missileAmount = new InfoBarData();
				missileAmount.max = 1;
				missileAmount.current = 0;
				missileAmount.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_num_missiles");
				missileAmount.title = NumericFormatter.ToDelimitedString(techMissileAmount);
				missileAmount.spriteId = "icon_action_missile";
				infoBarDataList.Add(missileAmount);
			}
				break;
			}
		}

		ResetInfoBars();
		BuildInfoBars(tacticStatTopPanel, tacticInfoBarGrid, duoInfoBar, infoBarDataList);
	}

	/// <summary>
	/// Shows an army marker. Donated troops, the mercenary army, the terracotta army and troop
	/// spells each fill the icon, description, troop tray and bars in their own way. Any other
	/// marker only gets a title and an empty icon.
	/// </summary>
	public void SetArmyMarker(TagEnum markerType)
	{
		m_entityType = markerType;
		ResetInfoWindow();
		
		titleLabel.text = Tag.GetTagDescription(markerType);
		if (Util.IsStrongholdSpell(markerType))
		{
			titleLabel.text += " " + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troop_spell_level"), 
				Util.GetTroopSpellLevel(markerType));
		}

		iconSprite.gameObject.SetActive(true);

		// Donated troops use the alliance crest and group identical donated models by sprite name
		// into counted slots. The cap row comes from BuildDonatedTroopsInfoBars.
		if (markerType == TagEnum.donated_troops)
		{
			ResetTroopBar();
			iconSprite.SetUISpriteNameUsingXmlId(Main.GetInstance().pm.GetAllianceCrestSprite());
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
			descriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_donated_troops");
			troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troops");
			Dictionary<string, int> troops = new Dictionary<string, int>();
			Dictionary<string, TroopModel> troopTypes = new Dictionary<string, TroopModel>();
			List<TroopModel> donatedTroops = Main.GetInstance().pm.GetDonatedTroops2();
			foreach (TroopModel model in donatedTroops)
			{
				string troopSprite = Util.GetUnitSpriteName(model.troopType, model.level, model.nation.ToString().ToLower());
				if (troops.ContainsKey(troopSprite))
				{
					troops[troopSprite]++;
				}
				else
				{
					troops[troopSprite] = 1;
				}
				troopTypes[troopSprite] = model;
			}
			//the null in init troop model is the object used to redirect to helps/ infowins from this build bar
			foreach (var troop in troops.Keys)
			{
				BuildTroopBar(troop, troops[troop].ToString()).InitTroopModel(troopTypes[troop], markerType);
			}
			
			BuildDonatedTroopsInfoBars();
		}

        else if (markerType == TagEnum.mercenary_army)
        {
            iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(markerType));
            WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
            descriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_mercenary_army");

            troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_mercenaries");

            Dictionary<string, int> mercenaries = new Dictionary<string, int>();
            // Unlike the mercenary camp view, every active mercenary is listed, each with one tray
            // slot and one bar row keyed by its level-1 sprite name.
            foreach (TagEnum merc in Main.GetInstance().troopMgr.GetActiveMercenaries().Keys)
            {
                string mercSprite = Util.GetUnitSpriteName(merc, 1, string.Empty);
                mercenaries[mercSprite] = Main.GetInstance().troopMgr.GetActiveMercenaries()[merc];
            }

            ResetInfoBars();
            ResetTroopBar();

            List<InfoBarData> infoBarDataList = new List<InfoBarData>();
            foreach (var merc in mercenaries.Keys)
            {
                BuildTroopBar(merc, mercenaries[merc].ToString()).InitTroop(Tag.GetTagFromString(merc), markerType, null, TroopConfig.GetUpgradeLevel(Tag.GetTagFromString(merc)), TagEnum.DEFAULT, false);
                DefineMercArmyInfoBars(merc, mercenaries, infoBarDataList);
            }

            BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarDataList);
        }
		else if (markerType == TagEnum.wonder_summon_terracottaarmy) {
			iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(markerType));
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
			descriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_terra_cotta_army");
			
			troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troops");

			// The terracotta army always lists soldiers and archers, using counts taken from the
			// player's terracotta stats.
			Dictionary<TagEnum, int> troops = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
			troops[TagEnum.soldier] = Main.GetInstance().pm.GetTotalStat(TagEnum.terra_cotta_soldier);
			troops[TagEnum.archer] = Main.GetInstance().pm.GetTotalStat(TagEnum.terra_cotta_archer);
			
			ResetInfoBars();
			ResetTroopBar();
			
			List<InfoBarData> infoBarDataList = new List<InfoBarData>();
			foreach (TagEnum troop in troops.Keys)
			{
				string spriteName = Util.GetUnitSpriteName(troop, Main.GetInstance().pm.GetTroopLevel(troop), string.Empty);
				BuildTroopBar(spriteName, troops[troop].ToString()).InitTroop(troop, markerType, null, TroopConfig.GetUpgradeLevel(troop), Main.GetInstance().pm.GetNation(), false);
				DefineTerraCottaArmyInfoBars(troop, troops[troop], infoBarDataList);
			}
			
			BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarDataList);
		}
        else if (Util.IsTroopSpell(markerType))
        {
            // Some troop spells show the first summoned troop's sprite in the flag container
            // instead of the spell icon.
            if (Util.ShouldShowTroopFlagContainer(markerType))
            {
                troopFlagContainer.SetActive(true);
                iconSprite.gameObject.SetActive(false);
                SpellEffectConfig config = SpellConfig.GetSummonTroopEffect(markerType);
                string troopSpriteName = Util.GetUnitSpriteName(config.summonedTroopKeys[0], config.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(config.summonedTroopNations[0]));
                troopSprite.SetUISpriteNameUsingXmlId(troopSpriteName);
                WinMgr.MakePixelPerfectTimesPercent(troopSprite, 1.4f);
            }
            else
            {
                troopFlagContainer.SetActive(false);
                iconSprite.gameObject.SetActive(true);
                iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(markerType));
                WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
            }

            descriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_summon_army");
            troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troops");
            ResetInfoBars();
            ResetTroopBar();

            List<InfoBarData> infoBarDataList = new List<InfoBarData>();
            SpellConfig config2 = SpellConfig.Get(markerType);
            int playerSpellLevel = Main.GetInstance().pm.GetSpellLevel(markerType);

            // Stronghold spells get an age row first. Summons are then read from the player's
            // current level of the spell.
            if (Util.IsStrongholdSpell(markerType))
            {
                DefineArmyLevelInfoBar(Util.GetTroopSpellLevel(markerType), infoBarDataList);
            }

            foreach (SpellEffectConfig effectConfig in config2.GetSpellLevel(playerSpellLevel).effects)
            {
                int summonKeyCount = 0;
                // summonKeyCount indexes the parallel level, amount and nation lists in step with
                // the key list.
                foreach (TagEnum summonKey in effectConfig.summonedTroopKeys)
                {
                    string spriteName = Util.GetUnitSpriteName(summonKey, effectConfig.summonedTroopLevels[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(effectConfig.summonedTroopNations[summonKeyCount]));
                    BuildTroopBar(spriteName, effectConfig.summonedTroopAmounts[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients).ToString()).
					InitTroop(summonKey, markerType, null,
					          effectConfig.summonedTroopLevels[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients),
					          effectConfig.summonedTroopNations[summonKeyCount], false);
                    DefineSummonArmyInfoBars(summonKey, effectConfig.summonedTroopAmounts[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients),
					                         effectConfig.summonedTroopLevels[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients),
					                         effectConfig.summonedTroopNations[summonKeyCount], infoBarDataList);
                    summonKeyCount++;
                }
            }

            BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarDataList);
        }
	}

    private void DefineTerraCottaArmyInfoBars(TagEnum key, int amount, List<InfoBarData> infoBarDataList) {
        InfoBarData data;
        
        data = new InfoBarData();
        data.max = 1;
        data.current = 0;
        data.subtitle = TroopConfig.GetDisplayName(key);
        data.title = amount.ToString();
        data.spriteId = "icon_action_troop_type_a";
        infoBarDataList.Add(data);
    }

    /// <summary>
    /// Maps a troop spell level to an age key: level 2 gives "age_6", levels above 2 give "age_" +
    /// (level + 4), such as "age_7" for level 3, and anything else gives "age_4".
    /// </summary>
    private void DefineArmyLevelInfoBar(int level, List<InfoBarData> infoBarDataList)
    {
        string age = Main.GetInstance().miscMessagesMgr.GetWithLoc("age_4");
        if (level == 2)
        {
            age = Main.GetInstance().miscMessagesMgr.GetWithLoc("age_6");
        }
        else if (level > 2)
        {
            age = Main.GetInstance().miscMessagesMgr.GetWithLoc("age_" + (level + 4));
        }
        InfoBarData data;

        data = new InfoBarData();
        data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troop_age");
        data.title = String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_summon_army_age"), age);
        data.spriteId = "icon_action_defender_type";
        infoBarDataList.Add(data);
    }

    private void DefineSummonArmyInfoBars(TagEnum key, int amount, int level, TagEnum nation, List<InfoBarData> infoBarDataList) {
        InfoBarData data;
        
        data = new InfoBarData();
        data.max = 1;
        data.current = 0;
        data.subtitle = TroopConfig.GetDisplayName(key, nation, level);
        data.title = amount.ToString();
        data.spriteId = "icon_action_troop_type_b";
        infoBarDataList.Add(data);
    }

    /// <summary>
    /// The key is the mercenary's sprite name. It is turned back into a tag for the display name
    /// and used as-is to read the count.
    /// </summary>
    private void DefineMercArmyInfoBars(String key, Dictionary<string,int> mercenaries, List<InfoBarData> infoBarDataList) 
    {
        InfoBarData data;

        data = new InfoBarData();
        data.max = 1;
        data.current = 0;
        TagEnum keyTag = Tag.GetTagFromString(key);
        data.subtitle = TroopConfig.GetDisplayName(keyTag);
        data.title = mercenaries[key].ToString();
        data.spriteId = "icon_action_troop_type_b";
        infoBarDataList.Add(data);
    }

	private void BuildDonatedTroopsInfoBars()
	{
		List<InfoBarData> infoBarDataList = new List<InfoBarData>();
		InfoBarData data;
	
		// The cap is the DONATE stat plus the extra donation cap, and no row is added when it is 0
		// or less. Current and max are both set to that sum.
		int donateCap = Main.GetInstance().pm.GetTotalStat(TagEnum.DONATE) + Main.GetInstance().pm.GetExtraDonationCap();
		if (donateCap > 0)
		{
			data = new InfoBarData();
			data.current = donateCap;
			data.max = Main.GetInstance().pm.GetTotalStat(TagEnum.DONATE) + Main.GetInstance().pm.GetExtraDonationCap();
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_donate_capacity");
			data.title = donateCap.ToString();
			data.spriteId = "icon_action_donate_capacity";
			infoBarDataList.Add(data);
		}

		ResetInfoBars();
		BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarDataList);
	}
		
	/// <summary>
	/// Shows a library tech with its flavour text and five tier rows. The icon is tilted and moved
	/// next to the tech book, and ResetInfoWindow undoes that on the next call.
	/// </summary>
	public void SetTech(EntityController library, TechConfig tech)
	{
		ResetInfoWindow();
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_title") + tech.GetDisplayName();
		descriptionLabel.text = tech.GetFlavorText();
		BuildTechInfoBars(library, tech.id);
		iconSprite.gameObject.SetActive(true);
		techBook.SetActive(true);
		iconSprite.SetUISpriteNameUsingXmlId(tech.id);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
		iconSprite.transform.localRotation = Quaternion.Euler(20f,-30f,0f);
		iconSprite.transform.localPosition = new Vector3(120f, 9f, 0f);
    }

	/// <summary>
	/// Reads five tiers from the library: the id itself and the id with "_02" through "_05", so "x"
	/// also loads "x_02". All five must exist. Each row's subtitle is the localised tier title with
	/// the tier number.
	/// </summary>
	private void BuildTechInfoBars(EntityController library, string techId)
	{
        TechConfig tech = library.GetTech(techId);
        TechConfig tech2 = library.GetTech(techId + "_02");
        TechConfig tech3 = library.GetTech(techId + "_03");
        TechConfig tech4 = library.GetTech(techId + "_04");
        TechConfig tech5 = library.GetTech(techId + "_05");
		List<InfoBarData> infoBarDataList = new List<InfoBarData>();

		InfoBarData data;

		data = new InfoBarData();
		// A max of -1 is set on every tier row, next to an empty change amount.
		data.max = -1;
		data.current = 0;
		data.changedAmount = string.Empty;
		data.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), "1");
		data.title = tech.GetFormattedDescriptionText();
		data.spriteId = "icon_action_tech_bonus";
		infoBarDataList.Add(data);

		data = new InfoBarData();
		data.max = -1;
		data.current = 0;
		data.changedAmount = string.Empty;
		data.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), "2");
		data.title = tech2.GetFormattedDescriptionText();
		data.spriteId = "icon_action_tech_bonus";
		infoBarDataList.Add(data);

		data = new InfoBarData();
		data.max = -1;
		data.current = 0;
		data.changedAmount = string.Empty;
		data.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), "3");
		data.title = tech3.GetFormattedDescriptionText();
		data.spriteId = "icon_action_tech_bonus";
		infoBarDataList.Add(data);

		data = new InfoBarData();
		data.max = -1;
		data.current = 0;
		data.changedAmount = string.Empty;
		data.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), "4");
		data.title = tech4.GetFormattedDescriptionText();
		data.spriteId = "icon_action_tech_bonus";
		infoBarDataList.Add(data);

		data = new InfoBarData();
		data.max = -1;
		data.current = 0;
		data.changedAmount = string.Empty;
		data.subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), "5");
		data.title = tech5.GetFormattedDescriptionText();
		data.spriteId = "icon_action_tech_bonus";
		infoBarDataList.Add(data);

		ResetInfoBars();
		BuildInfoBars(techTopPanel, techInfoBarGrid, techInfoBar, infoBarDataList);
	}

	/// <summary>
	/// Shows a recipe by its first output's icon. ResetInfoWindow does not touch descriptionLabel,
	/// so the description is written only by BuildRecipeInfoBars, when an output has boost or
	/// coalition config.
	/// </summary>
	public void SetRecipe(RecipeConfig recipe)
	{
		ResetInfoWindow();
		titleLabel.text = LocMgr.instance.Get(recipe.displayNameID);

		if (recipe.outputs.Count > 0) {
			iconSprite.gameObject.SetActive(true);
			iconSprite.SetUISpriteNameUsingXmlId(recipe.outputs[0].tag.ToString());
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
		}

		m_moreInfoTag = string.Empty;
		moreInfoWin.SetActive(false);
		
		BuildRecipeInfoBars(recipe.outputs);
	}

	/// <summary>
	/// For each output, boost configs add one level-1 row, picked in order as duration, then
	/// defense uses, then attack uses, plus one "+amount%" row per effect. Coalition configs add
	/// their visible effects at the player's coalition level and fill the troop tray. With several
	/// outputs the rows accumulate and the last matching output sets the description.
	/// </summary>
	public void BuildRecipeInfoBars(List<DeltaConfig> outputs)
	{
		List<InfoBarData> infoBarDataList = new List<InfoBarData>();
		
		foreach (DeltaConfig output in outputs)
		{
			EntityConfig outputConfig = EntityConfig.Get(output.tag);
			BoostHelperConfig boostHelperConfig = outputConfig.boostHelperConfig;
			if (boostHelperConfig != null)
			{
				//set description is here because our output is the item that becomes the consumable item
				descriptionLabel.text = outputConfig.descriptionHelperConfig.GetDescription();
				InfoBarData data;
				
				data = new InfoBarData();
				double duration = (double)boostHelperConfig.GetDuration(1) * 60d;
				int defUse = boostHelperConfig.GetMaxDefenseUses(1);
				int atkUse = boostHelperConfig.GetMaxAttackUses(1);
				data.max = 1;
				data.current = 0;
				
				if (duration > 0)
				{
					data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_duration");
					data.title = UIMarkup.GetTimeString(duration);
					data.spriteId = "icon_action_duration";
				} 
				else if (defUse > 0)
				{
					data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_defense_uses");
					data.title = defUse.ToString();
					data.spriteId = "icon_action_defense_uses";
				}
				else 
				{
					data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_attack_uses");
					data.title = atkUse.ToString();
					data.spriteId = "icon_action_defense_uses";
				}

				infoBarDataList.Add(data);
				
				var effects = boostHelperConfig.GetEffects(1);
				foreach (var effect in effects) {
					var moar = new InfoBarData();
					moar.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_boost_amount");
					var amount = effect.amount;
					moar.title = "+" + amount.ToString() + "%";
					moar.max = 1;
					moar.current = 0;
					moar.spriteId = "icon_action_boost_amount";
					infoBarDataList.Add(moar);
				}
			}
			
			CoalitionHelperConfig coalitionConfig = outputConfig.coalitionHelperConfig;
			if (coalitionConfig != null) {
				//set description is here because our output is the item that becomes the consumable item
				descriptionLabel.text = outputConfig.descriptionHelperConfig.GetDescription();

				var level = Main.GetInstance().pm.GetCoalitionLevel(output.tag);
				var effects = coalitionConfig.GetEffects(level);
				foreach (var effect in effects) {
					if (effect.shouldShow) {
						var moar = new InfoBarData();
						moar.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(effect.effectTitle);
						var percentage = effect.isPercent ? "%" : string.Empty;
						var amount = effect.GetCoalitionBoostedAmount(Main.GetInstance().pm);
						moar.title = "+" + amount.ToString() + percentage;
						moar.spriteId = effect.effectSpriteID;
						moar.max = 1;
						moar.current = 0;
						infoBarDataList.Add(moar);
					}
				}

				var isOffensive = outputConfig.tagConfig.tags.Contains((ushort)TagEnum.coalition_offensive);
				var troops = coalitionConfig.GetTroops(level);
				BuildCoalitionTroopBar(troops, null, isOffensive);
			}
		}

		ResetInfoBars();
		BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarDataList);
	}

	/// <summary>
	/// Shows a gift by size and stores onClose for OnDisable. When no config exists for the size,
	/// nothing but the reset happens and no callback is stored.
	/// </summary>
	public void SetGift(int size, Action onClose)
	{
		ResetInfoWindow();
		
		AllianceGiftConfig config = AllianceGiftConfig.GetGiftBySize(size);
		if (config != null)
		{
            m_onClose = onClose;
            
            titleLabel.text = config.GetDisplayName();

			descriptionLabel.text = config.GetDescription();

			BuildGiftInfoBars(config);
			
			iconSprite.gameObject.SetActive(true);
			iconSprite.SetUISpriteNameUsingXmlId("alliance_gift_" + size);
			WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
			iconSprite.transform.localRotation = Quaternion.Euler(0f,0f,0f);
			iconSprite.transform.localPosition = new Vector3(94f, 9f, 0f);
        }
	}

	/// <summary>
	/// A single row shows the reward count range, for example "5-20" from the lowest minimum and
	/// the highest maximum, each formatted with delimiters.
	/// </summary>
	void BuildGiftInfoBars(AllianceGiftConfig gift)
	{
		List<InfoBarData> infoBarDataList = new List<InfoBarData>();
		InfoBarData data;

		data = new InfoBarData();
		int minRewardCount = AllianceGiftConfig.GetLowestRewardMinCount(gift);
		int maxRewardCount = AllianceGiftConfig.GetHighestRewardMaxCount(gift);
		
		string giftText = NumericFormatter.ToDelimitedString(minRewardCount) + "-" + NumericFormatter.ToDelimitedString(maxRewardCount);

		data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("campaign_rewards");
		data.title = giftText;
		data.spriteId = "icon_action_gift";
		infoBarDataList.Add(data);
		
		ResetInfoBars();
		BuildInfoBars(statTopPanel, soloInfoBarGrid, soloInfoBar, infoBarDataList);
	}
	
	/// <summary>
	/// Returns the key set by the last Set call, or an empty string after ResetInfoWindow when that
	/// call set none.
	/// </summary>
	public string GetMoreInfoKey()
	{
		return m_moreInfoTag;
	}

	// Overrides the back-button action so it can go back to the un-simple win
	public void SetInfoWinCloseOverride(TagEnum overrideTag, EntityController overrideEC, bool simple, int overrideLevel, bool wasDonateWin, List<TagEnum> donateTactics, Action<TagEnum> donateAction)
	{
		m_overrideTag = overrideTag;
		m_overrideEC = overrideEC;
		m_simple = simple;
		m_overrideLevel = overrideLevel;
        m_wasDonateWin = wasDonateWin;
        m_donateTactics = donateTactics;
        m_donateAction = donateAction;
	}

	/// <summary>
	/// Redraws the window after an upgrade. A matching spell is shown at its new level. A coalition
	/// whose first troop is the shown troop redraws that troop at the coalition level and also sets
	/// that level on the entity stored as close override. A matching troop is redrawn at the
	/// player's level.
	/// </summary>
	public void OnEntityUpgradeStateChanged(TagEnum upgradedType)
	{
		if (Util.IsSpell(upgradedType) && upgradedType == m_entityType)
		{
			int level = Main.GetInstance().pm.GetSpellLevel(upgradedType);
			SetSpell(upgradedType, level);
		}
		else if (Util.IsCoalition(upgradedType)) {
			CoalitionHelperConfig coalition = EntityConfig.Get(upgradedType).coalitionHelperConfig;
			var level = Main.GetInstance().pm.GetCoalitionLevel(upgradedType);

			List<CoalitionTroopConfig> troops = coalition.GetCoalitionTroops(level);
			if (troops.Count > 0 && m_entityType == troops[0].type) {
				// this is the id of the coalition troop present in the existing infowin
				TroopConfig troop = TroopConfig.Get(m_entityType);
				SetTroopNode(troop, level);
				m_overrideEC.SetLevel(level);
			}
		}
		else if (Util.IsTroop(upgradedType) && upgradedType == m_entityType)
		{
			TroopConfig troop = TroopConfig.Get(upgradedType);
			SetTroopNode(troop);
		}
	}

    /// <summary>
    /// Shows a donatable troop spell in the donate container, with summoned troops in the donate
    /// grid and bar rows in the donate panel. The tactics list and donate callback are kept so back
    /// and next can page through them.
    /// </summary>
    public void SetDonateArmyMarker(TagEnum markerType, List<TagEnum> allTactics, Action<TagEnum> donateAction)
    {
        m_entityType = markerType;
        ResetInfoWindow();

        //save information so the previous and next works
        m_donateAction = donateAction;
        m_donateTactics = allTactics;

        //intentionally does not clear the back button action from donate troop win
        
        infoWinContainer.SetActive(false);
        donateInfoWinContainer.SetActive(true);
        
		donateTitleLabel.text = Tag.GetTagDescription(markerType) + " " + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troop_spell_level"), 
			Util.GetTroopSpellLevel(markerType));
        
        iconSprite.gameObject.SetActive(true);
        iconSprite.SetUISpriteNameUsingXmlId(Tag.GetStringFromTag(markerType));
        WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.5f);
        donateDescriptionLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_summon_army");
        troopTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_troops");
        ResetInfoBars();
        List<InfoBarData> infoBarDataList = new List<InfoBarData>();
        SpellConfig config2 = SpellConfig.Get(markerType);
        int playerSpellLevel = Main.GetInstance().pm.GetSpellLevel(markerType);
        
        DefineArmyLevelInfoBar(Util.GetTroopSpellLevel(markerType), infoBarDataList);
        
        foreach (SpellEffectConfig effectConfig in config2.GetSpellLevel(playerSpellLevel).effects)
        {
            // Slots go to the donate grid through BuildDonateTroopBar. Each slot's InitTroop also
            // receives the tactics list and callback.
            Util.DestroyChildren(donateTroopsGrid.gameObject, true, 0);
            int summonKeyCount = 0;
            foreach (TagEnum summonKey in effectConfig.summonedTroopKeys)
            {
                string spriteName = Util.GetUnitSpriteName(summonKey, effectConfig.summonedTroopLevels[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(effectConfig.summonedTroopNations[summonKeyCount]));
                BuildDonateTroopBar(spriteName, effectConfig.summonedTroopAmounts[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients).ToString()).
				InitTroop(summonKey, markerType, null,
				          effectConfig.summonedTroopLevels[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients),
				          effectConfig.summonedTroopNations[summonKeyCount], false, 1, true, allTactics, donateAction);
                DefineSummonArmyInfoBars(summonKey, effectConfig.summonedTroopAmounts[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients),
				                         effectConfig.summonedTroopLevels[summonKeyCount].Get(ref SpellEffectConfig.spellEffectConfigCoefficients),
				                         effectConfig.summonedTroopNations[summonKeyCount], infoBarDataList);
                summonKeyCount++;
            }
        }
        BuildInfoBars(donateStatTopPanel, donateInfoBarGrid, donateInfoBar, infoBarDataList);
        
        //assign button actions
        UIEventListener.Get(backButton).onClick = delegate(GameObject go)
        {
            // Paging needs at least two tactics. Going back or forward moves to the nearest
            // donatable tactic and redraws the window with it.
            if (m_donateTactics.Count > 1)
            {
                //go to previous useful action
                bool isIncrement = false;
                TagEnum previousMarkerType = GetNextMarkerType(markerType, isIncrement);
                SetDonateArmyMarker(previousMarkerType, m_donateTactics, m_donateAction);
            }
        };
        UIEventListener.Get(nextButton).onClick = delegate(GameObject go)
        {
            if (m_donateTactics.Count > 1)
            {
                //go to next useful action
                bool isIncrement = true;
                TagEnum nextMarkerType = GetNextMarkerType(markerType, isIncrement);
                SetDonateArmyMarker(nextMarkerType, m_donateTactics, m_donateAction);
            }
        };
        // Cancel replays the close override, then hides the info window.
        UIEventListener.Get(donateCancelButton).onClick = delegate(GameObject go)
        {
            ButtonCloseDetailsWin();
            WinMgr.GetInstance().HideInfoWin();
        };
        // Donate replays the close override, runs the stored callback with this marker type, and
        // hides the info window. ButtonCloseDetailsWin keeps m_donateAction set, which this order
        // relies on.
        UIEventListener.Get(donateButton).onClick = delegate(GameObject go)
        {
            ButtonCloseDetailsWin();
            m_donateAction(markerType);
            WinMgr.GetInstance().HideInfoWin();
        };
    }

    /// <summary>
    /// Steps from the marker's index with wraparound and skips tactics the donate window cannot
    /// donate. With [A, B, C] starting at A and going forward, if B is not donatable and C is, it
    /// returns C. If none is donatable it arrives back at A's index and returns A.
    /// </summary>
    private TagEnum GetNextMarkerType(TagEnum markerType, bool isIncrement)
    {
        int previousIndex = m_donateTactics.IndexOf(markerType);
        int nextIndex = GetIndex(previousIndex, isIncrement);
        while (!WinMgr.GetInstance().worldWarDonateTroopsWin.CanDonateTroopSpell(m_donateTactics[nextIndex]))
        {
            nextIndex = GetIndex(nextIndex, isIncrement);
            if (nextIndex == previousIndex)
            {
                break;
            }
        }
        TagEnum nextMarkerType = m_donateTactics[nextIndex];
        return nextMarkerType;
    }

    /// <summary>
    /// Wraps at both ends: with 3 tactics, moving forward from 2 gives 0 and moving back from 0
    /// gives 2.
    /// </summary>
    private int GetIndex(int currentIndex, bool isIncrement)
    {
        if (isIncrement)
        {
            return (currentIndex == m_donateTactics.Count - 1) ? 0 : currentIndex + 1;
        }
        else
        {
            return (currentIndex == 0) ? m_donateTactics.Count - 1 : currentIndex - 1;
        }
    }

    /// <summary>
    /// Builds a slot like BuildTroopBar but in the donate grid and scroll view. The amount label is
    /// always left visible.
    /// </summary>
    private InfoWinTroopController BuildDonateTroopBar(string spriteName, string amount)
    {
        GameObject go = NGUITools.AddChild(donateTroopsGrid.gameObject, donateTroopSlot);
        go.SetActive(true);
        NGUITools.SetActive(go, true);
        go.transform.Find("FrontSprite").GetComponent<UISprite>().SetUISpriteNameUsingXmlId(spriteName);
        WinMgr.MakePixelPerfectTimesPercent(go.transform.Find("FrontSprite").GetComponent<UISprite>(), 1f);
        Transform amountTransform = go.transform.Find("AmountLabel");
        amountTransform.GetComponent<UILabel>().text = amount;
        donateTroopsGrid.Reposition();
        donateTroopScroll.ResetPosition();
        return go.GetComponent<InfoWinTroopController>();
    }

    /// <summary>
    /// Shows the upgrade button and replaces its click handler with one that opens research for
    /// this type. ResetInfoWindow hides the button again on the next Set call.
    /// </summary>
    private void EnableUpgradeButton(TagEnum type)
    {
        upgradeButton.SetActive(true);
        UIEventListener.Get(upgradeButton).onClick = delegate(GameObject go)
        {
            ResearchUtils.OpenResearchWinForUnit(type);
        };
    }
	
}
