/*
 * Fills a panel with the unlocked buffs of one artifact. Each buff row is cloned from a hidden
 * template, and the list of rows grows as needed and is reused on later calls. Init must run
 * first: it sets up the template, the title and the close button. Show then fills the rows.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Side panel of the museum windows listing the buffs an artifact gives: one row per unlocked
/// modifier, shown without level-up or reroll buttons.
/// </summary>
public class MuseumExhibitionBuffsWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel nameLabel;
	public GameObject closeButton;
	public UIGrid modifierGrid;
	public GameObject modifierSlot;

	private List<ArtifactModifierSlotController> m_slots = new List<ArtifactModifierSlotController>();

	public void Init()
	{
		Util.Parent(modifierSlot, gameObject);
		modifierSlot.SetActive(false);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_buffs_title");
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			gameObject.SetActive(false);
		};
		// Init leaves the panel hidden, and Show does not turn it on, so the caller must activate
		// it.
		gameObject.SetActive(false);
	}

	public void Show(Artifact artifact)
	{
		nameLabel.text = artifact == null ? string.Empty : artifact.GetTitleColor() + artifact.displayName + UIMarkup.endMarkup;
		// Quality counts the unlocked modifiers, capped by how many exist: quality 3 with 5
		// modifiers gives 3 rows. A null artifact gives 0 rows, so every row is hidden.
		int unlocked = artifact == null ? 0 : Mathf.Min((int)artifact.quality, artifact.modifiers.Count);
		for (int i = 0; i < unlocked; i++)
		{
			if (i >= m_slots.Count)
			{
				GameObject slot = NGUITools.AddChild(modifierGrid.gameObject, modifierSlot);
				m_slots.Add(slot.GetComponent<ArtifactModifierSlotController>());
			}
			m_slots[i].gameObject.SetActive(true);
			m_slots[i].Init(artifact, i, false, false);
		}
		for (int i = unlocked; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		modifierGrid.repositionNow = true;
	}
}
