/*
 * Lists the active artifacts of one wing as exhibit rows and adds up their renown into a label.
 * Init wires the buttons and hides the row template. OnEnable and each wing change rebuild the
 * rows through UpdateUI, which grows a pool of row controllers on demand and hides the spare ones.
 * Rows are shown without a swap window, so tapping them does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The museum: the artifacts on display in the chosen wing (peace or war), with the renown they
/// add up to. The inventory button opens the artifact inventory.
/// </summary>
public class MuseumWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel renownLabel;
	public GameObject closeButton;
	public GameObject peaceWingButton;
	public GameObject warWingButton;
	public GameObject inventoryButton;
	public UIScrollView scrollView;
	public UIGrid exhibitGrid;
	public GameObject exhibitSlot;

	/// <summary>
	/// This is the wing shown on first open. It is kept while the object lives, because nothing
	/// here resets it on close.
	/// </summary>
	private MuseumWing m_wing = MuseumWing.PEACE;
	private List<Artifact> m_shown = new List<Artifact>();
	private List<MuseumExhibitSlotController> m_slots = new List<MuseumExhibitSlotController>();

	public void Init()
	{
		Util.Parent(exhibitSlot, gameObject);
		exhibitSlot.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_title");
		UIEventListener.Get(peaceWingButton).onClick = delegate(GameObject go) { SetWing(MuseumWing.PEACE); };
		UIEventListener.Get(warWingButton).onClick = delegate(GameObject go) { SetWing(MuseumWing.WAR); };
		UIEventListener.Get(inventoryButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("museum_inventory_click");
			WinMgr.GetInstance().ShowArtifactInventoryWin();
		};
	}

	void OnEnable()
	{
		UpdateUI();
	}

	private void SetWing(MuseumWing wing)
	{
		DBG.AddEventHistory("museum_wing_" + wing.ToString());
		m_wing = wing;
		UpdateUI();
		// A newly chosen wing starts scrolled back to its first exhibit.
		AutoScroll(null);
	}

	public void UpdateUI()
	{
		// Asks for every category and region, so the list holds the whole wing. The list is
		// replaced on each update.
		m_shown = Main.GetInstance().pm.sm.GetActiveArtifacts(m_wing, ArtifactCategory.ALL, ArtifactRegion.ALL);
		int renown = 0;
		for (int i = 0; i < m_shown.Count; i++)
		{
			if (i >= m_slots.Count)
			{
				GameObject slot = NGUITools.AddChild(exhibitGrid.gameObject, exhibitSlot);
				MuseumExhibitSlotController controller = slot.GetComponent<MuseumExhibitSlotController>();
				controller.Init();
				m_slots.Add(controller);
			}
			m_slots[i].gameObject.SetActive(true);
			// A null swap window hides each row's info button and makes taps on the row do
			// nothing.
			m_slots[i].Show(m_shown[i], m_shown[i].category, m_wing, null, i, null, null);
			renown += m_shown[i].renown;
		}
		for (int i = m_shown.Count; i < m_slots.Count; i++)
		{
			m_slots[i].gameObject.SetActive(false);
		}
		exhibitGrid.repositionNow = true;
		renownLabel.text = NumericFormatter.ToDelimitedString(renown);
	}

	/// <summary>
	/// Scrolls to the artifact's exhibit, or back to the start for null.
	/// </summary>
	public void AutoScroll(Artifact artifact)
	{
		scrollView.ResetPosition();
		int index = artifact == null ? -1 : m_shown.IndexOf(artifact);
		// Index 0 and a missing artifact (-1) both leave the view at the start. Index 3 with a
		// cell width of 200 moves the content 600 units left.
		if (index > 0)
		{
			scrollView.MoveRelative(new Vector3(-index * exhibitGrid.cellWidth, 0f, 0f));
		}
	}
}
