/*
 * Keeps a list of selected troops and a cursor that, after each update, points one past the troop
 * being shown. UpdateUI reads m_troops at m_currentIndex, and callers then advance the cursor.
 * Clicks wrap the cursor and change the game's selection, and FixedUpdate refreshes the health bar
 * of the shown troop. Init must run before OnOpen because it creates the list and the health bar.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Selected TROOP Win controller.
/// Shows the icon and health of the current troop and cycles through the listed troops on click.
/// </summary>

public class SelectedTroopWinController : MonoBehaviour 
{
	public UISprite frontSprite;
	public UISprite backSprite;
	
	private HealthBar m_healthBar;
	private List<EntityController> m_troops;
	private GameInputArbitrator m_inputHandler;
	private int m_currentIndex;
	private EntityController m_currentTroop;
	private const string NO_SELECTION_SPRITE = "cancel";

	public void Init()
	{
		m_troops = new List<EntityController>();

		m_healthBar = new HealthBar(transform.Find("HealthBar").gameObject);
	}

	public void OnOpen()
	{
		m_troops.Clear();

		m_inputHandler = Main.GetInstance().inputHandler;

		m_healthBar.Disable();
		frontSprite.spriteName = NO_SELECTION_SPRITE;
		frontSprite.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		backSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.0f);
	}

	public void AddTroopToSelectedList(EntityController troop)
	{
		m_troops.Add(troop);
		// The new troop is shown at once, then the cursor moves past it so the next click wraps
		// back to the start.
		m_currentIndex = (m_troops.Count - 1);
		UpdateUI();
		m_currentIndex++;
	}

	public void RemoveTroopFromSelectedList(EntityController troop)
	{
		m_troops.Remove(troop);
		// After a removal, the troop at the cursor is shown without changing the selection. An
		// empty list returns to the no-selection look.
		GetNextTroop(false);
	}

	private void GetNextTroop(bool select)
	{
		if(m_troops != null &&
		   m_troops.Count > 0)
		{
			// The cursor wraps: with 3 troops and an index of 3, it resets to 0.
			if(m_currentIndex >= m_troops.Count)
			{
				m_currentIndex = 0;
			}

			if(select)
			{
				SelectTroop();
			}

			UpdateUI();
			m_currentIndex++;
		}
		else
		{
			UpdateUI();
		}
	}

	private void OnClick()
	{
		GetNextTroop(true);
	}

	private void SelectTroop()
	{
		m_inputHandler.ChangeSelection(m_troops[m_currentIndex]);
	}

	private void FixedUpdate()
	{
		if(m_currentTroop != null)
		{
			m_healthBar.SetHealthPercentage(m_currentTroop.GetHealth()/m_currentTroop.GetMaxHealth());
		}
	}
	
	private void UpdateUI()
	{
		if(m_troops.Count > 0)
		{
			m_healthBar.Enable();

			m_currentTroop = m_troops[m_currentIndex];
			frontSprite.color = new Color(1.0f, 1.0f,  1.0f, 1.0f);
			backSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

			// The camera is recentred on each troop as it is shown.
			Util.CenterCameraOnIsoPosition(m_currentTroop.isobody.position, delegate(){});
			frontSprite.SetUISpriteNameUsingXmlId(m_currentTroop.name);
		}
		else
		{
			m_healthBar.Disable();

			m_currentTroop = null;
			frontSprite.spriteName = NO_SELECTION_SPRITE;
			frontSprite.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
			backSprite.color = new Color(0.5f, 0.5f, 0.5f, 0.0f);
		}
	}
}
