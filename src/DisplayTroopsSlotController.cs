/*
 * Drives one slot of the army display, holding a troop or spell's name, type, level, nation and
 * count and drawing its sprite and count label. A panel click either opens an info window or
 * toggles the slot's info/remove bubble. The bubble's remove button changes game state through
 * troop camps, the spell inventory, mercenary camps or the stronghold. The setters and flag
 * properties must be set before UpdateUI and UpdateSprite, which read them. After each removal the
 * slot tells the owning window which remove panel to keep open, then calls the window's
 * UpdateAllUI to rebuild every slot.
 */
using System;
using UnityEngine;

public class DisplayTroopsSlotController : MonoBehaviour
{
    /// <summary>
    /// UpdateSprite checks these flags in the order donated, mercenary army, spell, with plain
    /// troops as the fallback.
    /// </summary>
    public bool IsSpell { get; set; }

    public bool ShowTroopFlag { get; set; }

    public bool IsDonatedTroops { get; set; }

    public bool IsMercenaryArmy { get; set; }

    public UISprite m_frontSprite;
    public UILabel m_titleLabel;
    public UILabel m_countLabel;
    public UISprite m_textBackSprite;
    public GameObject panelButton;
    public GameObject infoRemoveBubble;
    public GameObject infoButton;
    public GameObject removeButton;
    public GameObject loadingSnake;

    // flags
    public UISprite troopSprite;
    public GameObject flagTroopContainer;

    private string m_name;
    private string m_spellSpriteName;
    private TagEnum m_type;
    private int m_level;
    private TagEnum m_nation;
    private int m_count;

    /// <summary>
    /// Set only when the slot has an infoRemoveBubble, so Update null-checks it before use.
    /// </summary>
    private ButtonRepeater m_removeRepeater;
    private DisplayTroopsWinController dtwc;

    /// <summary>
    /// Closes the bubble so the slot is not shown with a stale open bubble when enabled again.
    /// </summary>
    private void OnDisable()
    {
        if (infoRemoveBubble != null)
        {
            infoRemoveBubble.SetActive(false);
        }
    }

    /// <summary>
    /// Clears all state to the empty slot. The info and remove buttons, dtwc and the repeater are
    /// wired only when a bubble exists, so removal paths assume that bubble is present.
    /// </summary>
    public void Init()
    {
        if (!m_frontSprite || !m_titleLabel || !m_countLabel)
        {
            Debug.LogError("The code is looking for a UIElement that it can't find.");
        }
        m_name = null;
        m_spellSpriteName = null;
        m_type = TagEnum.NULL;
        m_level = 0;
        m_nation = TagEnum.NULL;
        m_count = 0;

        UIEventListener.Get(panelButton).onClick = delegate(GameObject go) {
            // An empty slot has type NULL and ignores clicks.
            if (m_type == TagEnum.NULL)
            {
                return;
            }
            if (m_type == TagEnum.spell)
            {
                TagEnum spellTag = Tag.GetTagFromString(m_name);
                SpellConfig spellConfig = SpellConfig.Get(spellTag);
                // Without a bubble, or for cap-exempt spells that are not stronghold spells, the
                // click skips the bubble and opens an info window directly.
                if (infoRemoveBubble == null || (spellConfig.capExempt && !spellConfig.strongholdSpell))
                {
                    // Spells whose name contains "summon" open the army marker window; other
                    // spells open the spell window at the player's current level.
                    if (m_name.Contains("summon"))
                    {
                        WinMgr.GetInstance().ShowArmyMarkerInfoWin(spellTag);
                    }
                    else
                    {
						int spellLevel = Main.GetInstance().pm.GetSpellLevel(spellTag);
						WinMgr.GetInstance().ShowSpellInfoWin(spellTag, spellLevel); 
                    }
                }
                else
                {
                    infoRemoveBubble.SetActive(!infoRemoveBubble.activeSelf);
                }
            }
            else if (m_type == TagEnum.mercenary_army)
            {
                if (infoRemoveBubble == null)
                {
                    WinMgr.GetInstance().ShowArmyMarkerInfoWin(m_type);
                }
                else
                {
                    infoRemoveBubble.SetActive(!infoRemoveBubble.activeSelf);
                }
            }
            else if (m_type == TagEnum.donated_troops)
            {
                WinMgr.GetInstance().ShowArmyMarkerInfoWin(m_type);
            }
            else
            {
                // Single battle units open troop info directly unless they are stronghold air
                // mercs, which use the bubble like other troops.
                if (infoRemoveBubble == null || (Util.IsSingleBattleUnit(m_type) && !Util.IsStrongholdAirMerc(m_type)))
                {
                    WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(m_type));
                }
                else
                {
                    infoRemoveBubble.SetActive(!infoRemoveBubble.activeSelf);
                }
            }
        };

        if (infoRemoveBubble != null)
        {
            dtwc = WinMgr.GetInstance().GetDisplayTroopsWin();

            UIEventListener.Get(infoButton).onClick = delegate(GameObject go) {
                DoInfoButton();
            };

            m_removeRepeater = removeButton.GetComponent<ButtonRepeater>();
            UIEventListener.Get(removeButton).onClick = delegate(GameObject go) {
                // A plain click removes only while the repeater is idle, so it does not add an
                // extra removal on top of the hold-repeat removals done in Update.
                if (!m_removeRepeater.IsActive())
                {
                    TryRemove();
                }
            };
        }
    }

    /// <summary>
    /// While the remove button is held, each tick the repeater reports ready registers a click and
    /// removes one more. Mercenary armies are excluded because their removal opens a confirmation
    /// popup.
    /// </summary>
    private void Update()
    {
        if (RailsMgr.Instance.CanHoldRepeatClick() && m_removeRepeater != null && m_removeRepeater.IsClickReady() && m_type != TagEnum.mercenary_army)
        {
            m_removeRepeater.RegisterClick();
            TryRemove();
        }
    }

    /// <summary>
    /// Stronghold air mercs are deactivated through the stronghold. Other troops are removed one at
    /// a time from the first troop camp holding that type, marking the camp updated and the troop
    /// manager dirty.
    /// </summary>
    private void TryToRemoveTroop()
    {
        if (Util.IsStrongholdAirMerc(m_type))
        {
            DeactiveTroopSpell(m_type);
        }
        else
        {
            bool gotOne = false;
            var troopCamps = Main.GetInstance().tagQuery.Get(TagEnum.troop_camp);
            foreach (EntityController controller in troopCamps)
            {
                if (controller.HasTroop(m_type))
                {
                    controller.RemoveTroop(m_type);
                    Main.GetInstance().UpdateEntity(controller);
                    Main.GetInstance().troopMgr.SetDirty();
                    gotOne = true;
                    if (WinMgr.GetInstance().IsBattlePrepWinActive())
                    {
                        WinMgr.GetInstance().battlePrep.isDirty = true;
                    }
                    // m_count is the count before this removal: with 2, one remains and the panel
                    // stays open for this type; with 1, none remain, so the panel is cleared and
                    // the repeat stops.
                    if (m_count > 1)
                    {
                        dtwc.KeepRemovePanelOpen(m_type);
                    }
                    else
                    {
                        dtwc.KeepRemovePanelOpen(TagEnum.NULL);
                        m_removeRepeater.Reset();
                    }
                    break;
                }
            }
            // No camp held the type, so the repeater is reset to stop repeated attempts.
            if (!gotOne)
            {
                m_removeRepeater.Reset();
            }
        }
    }

    /// <summary>
    /// Converts the slot name to a spell tag. Stronghold spells are deactivated through the
    /// stronghold; others are taken from the player model's inventory. In both cases the player
    /// model is then saved.
    /// </summary>
    private void TryToRemoveSpell()
    {
        TagEnum spellTaqEnum = Tag.GetTagFromString(m_name);
        if (Util.IsStrongholdSpell(spellTaqEnum))
        {
            DeactiveTroopSpell(spellTaqEnum);
        }
        else
        {
            Main.GetInstance().pm.RemoveSpell(spellTaqEnum);
        }
        Main.GetInstance().SavePlayerModel();
        Main.GetInstance().troopMgr.SetDirty();
        if (WinMgr.GetInstance().IsBattlePrepWinActive())
        {
            WinMgr.GetInstance().battlePrep.isDirty = true;
        }
        // Same rule as troops, e.g. a count of 3 keeps the panel open, while a count of 1 clears
        // it and resets the repeater.
        if (m_count > 1)
        {
            dtwc.KeepRemovePanelOpen(spellTaqEnum);
        }
        else
        {
            dtwc.KeepRemovePanelOpen(TagEnum.NULL);
            m_removeRepeater.Reset();
        }
    }

    /// <summary>
    /// Asks for confirmation first; on OK every mercenary camp is emptied at once rather than one
    /// troop at a time.
    /// </summary>
    private void TryToRemoveMercenary()
    {
        WinMgr.GetInstance().ShowOkCancelPopup(
            Main.GetInstance().miscMessagesMgr.GetWithLoc("remove_mercs_title"),
            Main.GetInstance().miscMessagesMgr.GetWithLoc("remove_mercs_body"),
            delegate
            {
                var mercCamps = Main.GetInstance().tagQuery.Get(TagEnum.mercenary_camp);
                foreach (EntityController controller in mercCamps)
                {
                    controller.RemoveAllTroops();
                    Main.GetInstance().UpdateEntity(controller);
                }
                Main.GetInstance().troopMgr.SetDirty();
                if (WinMgr.GetInstance().IsBattlePrepWinActive())
                {
                    WinMgr.GetInstance().battlePrep.isDirty = true;
                }
                dtwc.KeepRemovePanelOpen(TagEnum.NULL);
                m_removeRepeater.Reset();
            }
        );
    }

    /// <summary>
    /// Does nothing without a stronghold. While an earlier stronghold request is in flight, it
    /// shows a wait message instead of sending another. Otherwise the loading indicator stays
    /// visible until the deactivation callback runs.
    /// </summary>
    private void DeactiveTroopSpell(TagEnum spellType)
    {
        EntityController strongholdController = Main.GetInstance().tagQuery.GetOne(TagEnum.stronghold);
        if (strongholdController != null)
        {
            if (TroopSpellContainerHelper.requestInFlight)
            {
                GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("settings_please_wait"));
            }
            else
            {
                if (loadingSnake != null)
                {
                    loadingSnake.SetActive(true);
                }
                strongholdController.DeactivateTroopSpell(spellType, delegate
                {
                    if (loadingSnake != null)
                    {
                        loadingSnake.SetActive(false);
                    }
                    if (WinMgr.GetInstance().IsTrainTroopSpellWinActive())
                    {
                        WinMgr.GetInstance().trainTroopSpellsWin.UpdateCapacityLabel();
                    }
                });
            }
        }
    }

    /// <summary>
    /// The name also decides whether the slot counts as enabled, and null clears it. The spell
    /// sprite name is computed here from the current IsSpell and ShowTroopFlag values, so those
    /// flags must be set before this call.
    /// </summary>
    public void SetTagAndLabelName(string inName)
    {
        m_name = inName;
        SetSpellSpriteName(inName);
    }

    private void SetSpellSpriteName(string inName)
    {
        if (inName == null) return;
        if (!IsSpell) return;

        TagEnum spellTagType = Tag.GetTagFromString(inName);
        int spellLevel = Main.GetInstance().pm.GetSpellLevel(spellTagType);

        if (ShowTroopFlag)
        {
            // The banner uses the first summoned troop's key, level and nation.
            SpellEffectConfig sec = SpellConfig.GetSummonTroopEffect(spellTagType);
            m_spellSpriteName = Util.GetUnitSpriteName(sec.summonedTroopKeys[0], sec.summonedTroopLevels[0].Get(ref SpellEffectConfig.spellEffectConfigCoefficients), Tag.GetStringFromTag(sec.summonedTroopNations[0]));
        }
        else
        {
            m_spellSpriteName = Util.GetSpellSpriteName(spellTagType, spellLevel);
        }
    } 

    public void SetType(TagEnum type)
    {
        m_type = type;
    }

    public void SetLevel(int level)
    {
        m_level = level;
    }

    public void SetNation(TagEnum nation)
    {
        m_nation = nation;
    }

    public void SetCount(int count)
    {
        m_count = count;
    }

    public int GetCount()
    {
        return m_count;
    }

    public string GetName()
    {
        return m_name;
    }

    public TagEnum GetTagType()
    {
        return m_type;
    }

    /// <summary>
    /// A slot is enabled exactly when it has a name.
    /// </summary>
    public bool GetIsEnabled()
    {
        return (m_name != null);
    }

    private void OnClick()
    {
        UpdateUI();
    }

    public void UpdateUI()
    {
        bool isEnabled = GetIsEnabled();
        // Troop-flag spells hide the front sprite and show the banner container instead. Other
        // slots show the front sprite when enabled, drawn full white when the count is above 0 and
        // half grey at 0.
        if (ShowTroopFlag)
        {
            m_frontSprite.gameObject.SetActive(false);
            flagTroopContainer.SetActive(true);
        }
        else
        {
            m_frontSprite.gameObject.SetActive(isEnabled);
            flagTroopContainer.SetActive(false);
            
            bool highlight = m_count > 0;
            m_frontSprite.color = (highlight) ? new Color(1f, 1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f, 1f);
        }

        // The title label is always hidden, though its text is still set below.
        m_titleLabel.gameObject.SetActive(false);

        // Recursive-cast spells never show a count or its backing sprite.
        if (IsSpell)
        {
            SpellConfig sc = SpellConfig.Get(Tag.GetTagFromString(m_name));
            m_countLabel.gameObject.SetActive(!sc.recursiveCast && isEnabled);
            m_textBackSprite.gameObject.SetActive(!sc.recursiveCast && isEnabled);
        }
        else
        {
            m_countLabel.gameObject.SetActive(isEnabled);
            m_textBackSprite.gameObject.SetActive(isEnabled);
        }
        

        if (infoRemoveBubble != null && !isEnabled)
        {
            infoRemoveBubble.SetActive(false);
        }

        m_titleLabel.text = m_name;
        UpdateCount();
        UpdateSprite();
    }

    public void UpdateCount()
    {
        // For example, a count of 3 shows as "[x]3".
        m_countLabel.text = "[x]" + m_count;
    }
    
    public void UpdateSprite()
    {
        // An unnamed slot keeps whatever sprite it last had; UpdateUI hides it instead.
        if (m_name != null)
        {
            if (IsDonatedTroops)
            {
                m_frontSprite.SetUISpriteNameUsingXmlId(Main.GetInstance().pm.GetAllianceCrestSprite());
                WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 1.2f);
            }
            else if (IsMercenaryArmy)
            {
                m_frontSprite.SetUISpriteNameUsingXmlId("mercenary_army");
                WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 1.2f);
            }
            else if (IsSpell)
            {
                if (ShowTroopFlag)
                {
                    troopSprite.SetUISpriteNameUsingXmlId(m_spellSpriteName);
                    WinMgr.MakePixelPerfectTimesPercent(troopSprite, 0.8f);
                }
                else
                {
                    m_frontSprite.SetUISpriteNameUsingXmlId(m_spellSpriteName);
                    WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 1.2f);
                }
            }
            else
            {
                // For troops, a missing nation is taken from the player. A level of 0 sets the
                // type from the name and uses the player's level for that type, so a level of 0
                // also overwrites m_type.
                if (m_nation == TagEnum.NULL)
                {
                    m_nation = Main.GetInstance().pm.GetNation();
                }
                if (m_level == 0)
                {
                    m_type = Tag.GetTagFromString(m_name);
                    m_level = Main.GetInstance().pm.GetTroopLevel(m_type);
                }
                string spriteName = Util.GetUnitSpriteName(m_type, m_level, Tag.GetStringFromTag(m_nation));
                m_frontSprite.SetUISpriteNameUsingXmlId(spriteName);
                WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 1.2f);
            }
        }
    }

    /// <summary>
    /// Redoes only visibility and pixel-perfect sizing from the current flags, leaving text and
    /// sprite names unchanged. A troop-flag slot shows its troop sprite only when enabled.
    /// </summary>
    public void RepositionRefresh()
    {
        // clear these first to not setActive too many times
        m_frontSprite.gameObject.SetActive(false);
        flagTroopContainer.SetActive(false);
        m_countLabel.gameObject.SetActive(false);
        m_textBackSprite.gameObject.SetActive(false);

        bool isEnabled = GetIsEnabled();
        if (ShowTroopFlag)
        {
            flagTroopContainer.SetActive(true);
            troopSprite.gameObject.SetActive(isEnabled);


            WinMgr.MakePixelPerfectTimesPercent(troopSprite, 0.8f);
        }
        else
        {
            m_frontSprite.gameObject.SetActive(isEnabled);


            WinMgr.MakePixelPerfectTimesPercent(m_frontSprite, 1.2f);
        }

        if (IsSpell)
        {
            SpellConfig sc = SpellConfig.Get(Tag.GetTagFromString(m_name));
            m_countLabel.gameObject.SetActive(!sc.recursiveCast && isEnabled);
            m_textBackSprite.gameObject.SetActive(!sc.recursiveCast && isEnabled);
        }
        else
        {
            m_countLabel.gameObject.SetActive(isEnabled);
            m_textBackSprite.gameObject.SetActive(isEnabled);
        }
    }

    /// <summary>
    /// Routes like the panel click but without the bubble conditions. Any type other than spell or
    /// mercenary army goes to the troop info window.
    /// </summary>
    private void DoInfoButton()
    {
        if (m_type == TagEnum.spell)
        {
            TagEnum spellTag = Tag.GetTagFromString(m_name);
            if (m_name.Contains("summon"))
            {
                WinMgr.GetInstance().ShowArmyMarkerInfoWin(spellTag);
            }
            else
            {
				int spellLevel = Main.GetInstance().pm.GetSpellLevel(spellTag);
				WinMgr.GetInstance().ShowSpellInfoWin(spellTag, spellLevel);
            }
        }
        else if (m_type == TagEnum.mercenary_army)
        {
            WinMgr.GetInstance().ShowArmyMarkerInfoWin(m_type);
        }
        else
        {
			WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(m_type));
        }
    }

    /// <summary>
    /// The window refresh runs at once, even for mercenaries, whose removal only happens later when
    /// the popup is confirmed. That path marks the troop manager dirty, so the window's Update
    /// rebuilds again afterward.
    /// </summary>
    private void TryRemove()
    {
        if (m_type == TagEnum.spell)
        {
            TryToRemoveSpell();
        }
        else if (m_type == TagEnum.mercenary_army)
        {
            TryToRemoveMercenary();
        }
        else
        {
            TryToRemoveTroop();
        }
        dtwc.UpdateAllUI();
    }
}
