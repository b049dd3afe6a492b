/*
 * A debug window for previewing troop units. It lists one slot per troop type, cycles the player's
 * nation, plays attack, hurt, death, walk and castle-idle animations on the barracks troops, and
 * switches their team colour. Init must run first: it creates the slot and nation lists that Show
 * and UpdateUI use, and it looks up the barracks entity that every animation button acts on. Show
 * builds the slots on its first call only. UpdateUnitPortrait records the selected troop and level
 * so the nation button can redraw that portrait after a change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitTestWinController : MonoBehaviour
{
    public GameObject armyGrid;
    public GameObject armySlot;
    public GameObject closeButton;
    public GameObject nationButton;
    public UILabel nationLabel;
    public GameObject playAttack;
    public GameObject playHurt;
    public GameObject playDeath;
    public GameObject playWalk;
    public GameObject playCastleIdle;
    public GameObject teamColorButton;
    public UILabel teamColorLabel;
    public UISprite troopSprite;

    /// <summary>
    /// Filled once by Show; ResetSelected and UpdateUI walk it.
    /// </summary>
    private List<UnitTestSlotController> m_slotControllers;
    private bool m_slotsCreated;
    /// <summary>
    /// Read from the player model on the first Show; after that it follows the nation button.
    /// </summary>
    private TagEnum m_nation;
    private List<TagEnum> m_nationKeys;
    private TagEnum m_troop;
    private int m_level;
    /// <summary>
    /// 0 means the next click applies the red (BadGuyColor) tint; 1 means the blue (GoodGuyColor)
    /// tint.
    /// </summary>
    private int m_teamColor;
    
    public void Init()
    {
        InputHandler inputHandler = closeButton.AddComponent<InputHandler>();
        inputHandler.OnClickEventCallback += delegate
        {
            WinMgr.GetInstance().SetActiveAnimated(gameObject, false);
            GlobalVars.inUnitTestMode = false;
        };

        InputHandler inputHandler2 = nationButton.AddComponent<InputHandler>();
        inputHandler2.OnClickEventCallback += delegate
        {
            // Moves to the next nation and wraps to the first when the current one is last or not
            // in the list, e.g. keys [A, B, C] with C current gives index 0, so A.
            int index;
            if (m_nationKeys.Contains(m_nation) && m_nationKeys.IndexOf(m_nation) != m_nationKeys.Count - 1)
            {
                index = m_nationKeys.IndexOf(m_nation) + 1;
            }
            else
            {
                index = 0;
            }

            m_nation = m_nationKeys[index];
            // Writes the nation back to the player model, then refreshes the labels and the shown
            // troops' art and portrait.
            Main.GetInstance().pm.SetNation(m_nation);
            UpdateUI();
            // Only entities tagged with the portrait's troop type drop their cached art and redraw
            // in the attack pose.
            IList<EntityController> entities = Main.GetInstance().tagQuery.Get(m_troop);
            foreach (EntityController entityController in entities)
            {
                entityController.InvalidateCachedArtset();
                entityController.ChangeDisplayState(TagEnum.attack);
            }

            UpdateUnitPortrait(m_troop, m_level);
        };
        // Captured by the button handlers below, so they keep acting on the first barracks found
        // when Init ran; indexing [0] needs at least one barracks to exist.
        EntityController barracksEntity = Main.GetInstance().tagQuery.Get(TagEnum.barracks)[0];

        InputHandler inputHandler3 = playAttack.AddComponent<InputHandler>();
        inputHandler3.OnClickEventCallback +=
            delegate
            {
                foreach (var barrackSquadEntityController in barracksEntity.GetTroops())
                {
                    // Inactive troop objects are skipped in this handler and in the ones below.
                    if (barrackSquadEntityController.gameObject.activeSelf)
                    {
                        AudioMgr.Play(barrackSquadEntityController, AudioClipAction.Attack);
                        barrackSquadEntityController.display.DoInteruptingAnimation(TagEnum.attack, 2f);
                    }
                }
            };

        InputHandler inputHandler4 = playHurt.AddComponent<InputHandler>();
        inputHandler4.OnClickEventCallback += delegate
        {
            foreach (var barrackSquadEntityController in barracksEntity.GetTroops())
            {
                if (barrackSquadEntityController.gameObject.activeSelf)
                {
                    AudioMgr.Play(barrackSquadEntityController, AudioClipAction.Hurt);
                    barrackSquadEntityController.display.DoInteruptingAnimation(TagEnum.attack, 2f);
                }
            }
        };

        InputHandler inputHandler5 = playDeath.AddComponent<InputHandler>();
        inputHandler5.OnClickEventCallback += delegate
        {
            foreach (var barrackSquadEntityController in barracksEntity.GetTroops())
            {
                if (barrackSquadEntityController.gameObject.activeSelf)
                {
                    AudioMgr.Play(barrackSquadEntityController, AudioClipAction.Die);
                    barrackSquadEntityController.display.DoInteruptingAnimation(TagEnum.die, 2f);
                }
            }
        };

        InputHandler inputHandler6 = playWalk.AddComponent<InputHandler>();
        inputHandler6.OnClickEventCallback += delegate
        {
            foreach (var barrackSquadEntityController in barracksEntity.GetTroops())
            {
                if (barrackSquadEntityController.gameObject.activeSelf)
                {
                    barrackSquadEntityController.display.DoInteruptingAnimation(TagEnum.walk, 4f);
                }
            }
        };

        InputHandler inputHandler7 = playCastleIdle.AddComponent<InputHandler>();
        inputHandler7.OnClickEventCallback += delegate
        {
            foreach (var barrackSquadEntityController in barracksEntity.GetTroops())
            {
                if (barrackSquadEntityController.gameObject.activeSelf)
                {
                        barrackSquadEntityController.display.DoInteruptingAnimation(TagEnum.idle_castle, 4f);
                }
            }
        };

        InputHandler inputHandler8 = teamColorButton.AddComponent<InputHandler>();
        inputHandler8.OnClickEventCallback += delegate
        {
            // Colour and label are chosen from the old value before it flips: the first click
            // tints red and shows "Red", the next tints blue and shows "Blue".
            Color teamColor = (m_teamColor == 0) ? GlobalVars.BadGuyColor : GlobalVars.GoodGuyColor;
            teamColorLabel.text = (m_teamColor == 0) ? "Red" : "Blue";
            m_teamColor = (m_teamColor == 0) ? 1 : 0;

            foreach (var barrackSquadEntityController in barracksEntity.GetTroops())
            {
                if (barrackSquadEntityController.gameObject.activeSelf)
                {
                    barrackSquadEntityController.SetEntityColor(teamColor);
                }
            }
        };
        // The slot prefab is hidden under this window and used only as a template that Show clones
        // into the grid.
        Util.Parent(armySlot, gameObject);
        armySlot.SetActive(false);
        m_slotControllers = new List<UnitTestSlotController>();
        m_nationKeys = new List<TagEnum>();
        m_nationKeys.AddRange(Util.GetNationKeys());
        m_teamColor = 0;
    }

    public void Show()
    {
        if (!m_slotsCreated)
        {
            EntityController barracksEntity = Main.GetInstance().tagQuery.Get(TagEnum.barracks)[0];
            List<TagEnum> barracksTroops = new List<TagEnum>();
            // Slot order is barracks troops, then factory, air, general and merc types, with one
            // slot per entry including repeats.
            barracksTroops.AddRange(barracksEntity.GetTroopTypes());
            barracksTroops.AddRange(GlobalVars.factoryTroopTypes);
            barracksTroops.AddRange(GlobalVars.airTroopTypes);
            barracksTroops.AddRange(GlobalVars.generalTypes);
            barracksTroops.AddRange(GlobalVars.mercTypes);

            foreach (var troopName in barracksTroops)
            {
                GameObject troopSlotNGO = NGUITools.AddChild(armyGrid, armySlot);
                // Clones of the hidden template start inactive, so each one is switched on here.
                NGUITools.SetActive(troopSlotNGO, true);
                troopSlotNGO.name = troopName.ToString();
                UnitTestSlotController slotController = troopSlotNGO.GetComponent<UnitTestSlotController>();
                slotController.Init(troopName, barracksEntity);
                m_slotControllers.Add(slotController);
            }

            UIGrid grid = armyGrid.GetComponent<UIGrid>();
            // Asks the grid to lay out the newly added children.
            grid.repositionNow = true;
            m_slotsCreated = true;
            // Taken only on the first Show, so later opens keep the nation chosen with the button.
            m_nation = Main.GetInstance().pm.GetNation();
        }

        UpdateUI();
        WinMgr.GetInstance().SetActiveAnimated(gameObject, true);
    }

    public void ResetSelected()
    {
        foreach (var slotController in m_slotControllers)
        {
            slotController.SetSelected(false);
        }
    }

    public void UpdateUI()
    {
        nationLabel.text = NationConfig.Get(m_nation).GetDisplayName();
        foreach (var slotController in m_slotControllers)
        {
            slotController.UpdateUI();
        }
    }

    /// <summary>
    /// Also stores troop and level, which the nation button passes back in to refresh the portrait.
    /// </summary>
    public void UpdateUnitPortrait(TagEnum troop, int level)
    {
        m_troop = troop;
        m_level = level;
        string spritename = Util.GetUnitSpriteName(troop, level, string.Empty);
        troopSprite.SetUISpriteNameUsingXmlId(spritename, false);
        WinMgr.MakePixelPerfectTimesPercent(troopSprite, 1.66f);
    }
}
