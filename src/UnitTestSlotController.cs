/*
 * Drives one row of a unit test window and keeps a troop type, a level and a selected flag.
 * Selecting the row clears every entity tagged troop from the simulation and spawns five troops of
 * this type at the row's barracks. The level buttons then step the level between 1 and the type's
 * maximum and apply it to every live entity of this type. Init must run before any button is
 * clicked, because it creates the click handlers.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitTestSlotController : MonoBehaviour
{
    public UILabel titleLabel;
    public UILabel levelLabel;

    public GameObject increaseLevelButton;
    public GameObject decreaseLevelButton;
    public GameObject selectButton;

    TagEnum m_type;
    EntityController m_barracks;
    int m_level;
    bool m_isSelected;

    /// <summary>
    /// Each call adds a new InputHandler to each button, so calling Init again on the same slot
    /// attaches a second set of callbacks.
    /// </summary>
    public void Init(TagEnum type, EntityController barracks)
    {
        m_type = type;
        m_barracks = barracks;
        m_level = 1;
        m_isSelected = false;

        // IncreaseLevel Button
        InputHandler increaseInput = increaseLevelButton.AddComponent<InputHandler>();
        increaseInput.OnClickEventCallback += () =>
        {
            if (m_level < TroopConfig.GetMaxLevel(m_type))
            {
                m_level++;
                UpdateTroopDisplay();
                UpdateUI();
            }
        };

        // DecreaseLevel Button
        InputHandler decreaseInput = decreaseLevelButton.AddComponent<InputHandler>();
        decreaseInput.OnClickEventCallback += () =>
        {
            if (m_level > 1)
            {
                m_level--;
                UpdateTroopDisplay();
                UpdateUI();
            }
        };

        // Select Button
        InputHandler selectInput = selectButton.AddComponent<InputHandler>();
        selectInput.OnClickEventCallback += () =>
        {
            // The window's ResetSelected runs before this slot sets its own flag, so the reset
            // cannot clear this slot's selection.
            WinMgr.GetInstance().unitTestWin.ResetSelected();
            m_isSelected = true;

            //Remove all existing troops of the type from the sim
            List<EntityController> temp = new List<EntityController>();
            // The query result is copied into a new list first, so removals run over a snapshot
            // instead of the collection the query returned.
            temp.AddRange(Main.GetInstance().tagQuery.Get(TagEnum.troop));
            foreach (var troop in temp)
            {
                Main.GetInstance().RemoveFromSimulation(troop);
            }

            //Add 5 troops of selected unit
            for (int i = 0; i < 5; i++)
            {
                AddTroop();
            }

            WinMgr.GetInstance().unitTestWin.UpdateUI();
            WinMgr.GetInstance().unitTestWin.UpdateUnitPortrait(m_type, m_level);
        };
    }

    void UpdateTroopDisplay()
    {
        //Set the troop levels
        var troops = Main.GetInstance().tagQuery.Get(m_type);
        foreach (var troop in troops)
        {
            troop.SetLevel(m_level);
            troop.ChangeDisplayState(TagEnum.idle);
            troop.display.InvalidateDisplay();
        }

        WinMgr.GetInstance().unitTestWin.UpdateUnitPortrait(m_type, m_level);
    }

    public void UpdateUI()
    {
        string title = TroopConfig.GetDisplayName(m_type, m_level);
        titleLabel.text = title;

        if (m_isSelected)
        {
            selectButton.SetActive(false);
            levelLabel.gameObject.SetActive(true);
            increaseLevelButton.gameObject.SetActive(true);
            decreaseLevelButton.gameObject.SetActive(true);

            levelLabel.text = m_level.ToString();
        }
        else
        {
            selectButton.SetActive(true);
            levelLabel.gameObject.SetActive(false);
            increaseLevelButton.gameObject.SetActive(false);
            decreaseLevelButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This only stores the flag; the buttons and labels change on the next UpdateUI call.
    /// </summary>
    public void SetSelected(bool active)
    {
        m_isSelected = active;
    }

    void AddTroop()
    {
        EntityController troop = GameObjectFactory.CreateEntityByConfig(m_type, m_barracks.pm);

        troop.SetTroopHome(m_barracks);
        troop.SetLevel(m_level);
        Main.GetInstance().AddToSimulation(troop);
        troop.isobody.direction = Vector3.down;
        troop.ChangeDisplayState(TagEnum.idle);

        Vector3 location = m_barracks.isobody.position;
        // Spawned troops start one unit above the barracks position on the y axis, facing
        // Vector3.down.
        troop.ForcePosition(location + new Vector3(0, 1, 0));

        m_barracks.AddTroopToCamp(troop);
    }
}
