/*
 * Shows the exhibit slots of one museum category and wing so the player can choose which exhibited
 * artifact the given artifact replaces. Show records that artifact, tints the curtain and toggles
 * the war container by wing, then reuses a pool of MuseumExhibitSlotController rows, creating more
 * only when more slots are needed than were ever built. ChooseArtifact performs the swap through
 * the save manager. m_requestInFlight blocks repeat taps until the save callback closes the window
 * and passes the artifact on to the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ArtifactSwapWinController : MonoBehaviour
{
	public GameObject closeButton;
	public UILabel titleLabel;
	public ArtifactInventorySlotController originalArtifact;
	public UIScrollView scrollView;
	public UIGrid artifactGrid;
	public GameObject artifactSlot;
	/// <summary>
	/// Pool of slot rows kept across Show calls; rows beyond the current exhibit count stay
	/// inactive.
	/// </summary>
	private List<MuseumExhibitSlotController> m_controllers;
	public UISprite curtainLeft;
	[SerializeField] private ColorSet m_curtainColorSet;
	public MuseumExhibitionBuffsWinController buffsWin;
	public GameObject wwContainer;
	private Artifact m_selectedArtifact;
	private ArtifactCategory m_category;
	private bool m_requestInFlight;
	private Action<Artifact> m_onComplete;

	public void Init()
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifacts");

		m_requestInFlight = false;
		m_controllers = new List<MuseumExhibitSlotController>();
		buffsWin.Init();

		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("artifact_swap_close_click");
			WinMgr.GetInstance().HideArtifactSwapWin();
		};
	}

	public void Show(Artifact original, ArtifactCategory category, MuseumWing museumWing, Action<Artifact> onComplete)
	{
		// Every pooled row is hidden first, so rows left over from a category with more exhibits
		// don't stay visible.
		foreach (var controller in m_controllers)
		{
			controller.gameObject.SetActive(false);
		}

		m_category = category;
		m_onComplete = onComplete;
		m_selectedArtifact = original;
		wwContainer.SetActive(museumWing == MuseumWing.WAR);
		originalArtifact.Init(original, false, this);
		curtainLeft.color = museumWing == MuseumWing.PEACE ? (Color)m_curtainColorSet.peaceCurtainColor : (Color)m_curtainColorSet.wwCurtainColor;
		var museumController = Main.GetInstance().tagQuery.GetOne(TagEnum.museum);
		var activeArtifacts = museumController.pm.sm.GetActiveArtifacts(museumWing, m_category, ArtifactRegion.ALL);

		int numArtifacts = Main.gameConfig.museumExhibitionsConfig.GetNumExhibits(m_category, museumWing);
		for (int i = 0; i < numArtifacts; i++)
		{
			MuseumExhibitSlotController controller;
			// Grows the pool by one row; the controller is then read back from the list so both
			// cases share the code below. Example: with a pool of 3 and 5 exhibits, rows are
			// created for i = 3 and 4.
			if (i >= m_controllers.Count)
			{
				GameObject go = NGUITools.AddChild(artifactGrid.gameObject, artifactSlot);
				controller = go.GetComponent<MuseumExhibitSlotController>();
				controller.Init();
				m_controllers.Add(controller);
			}
			controller = m_controllers[i];
			controller.gameObject.SetActive(true);

			// Occupied slots get this window as their owner; empty slots past the active count get
			// null for both the artifact and the owner.
			if (i < activeArtifacts.Count)
			{
				controller.Show(activeArtifacts[i], m_category, museumWing, museumController, i, m_selectedArtifact, this);
			}
			else
			{
				controller.Show(null, m_category, museumWing, museumController, i, m_selectedArtifact, null);
			}
		}
		// Scrolling is enabled only when there are more than two exhibits.
		scrollView.enabled = numArtifacts > 2;
		artifactGrid.repositionNow = true;
	}

	/// <summary>
	/// The argument is the exhibited artifact being replaced, and m_selectedArtifact, set in Show,
	/// is the one put in its place. The success flag is not read: once the save returns, the window
	/// closes and the callback runs.
	/// </summary>
	public void ChooseArtifact(Artifact originalArtifact)
	{
		// Prevent tapping much faster than UI updates
		if (m_requestInFlight) return;
		m_requestInFlight = true;

		WinMgr.GetInstance().ShowSavingAnimation();
		Main.GetInstance().pm.sm.AssignArtifact(m_selectedArtifact, originalArtifact, delegate(bool success)
		{
			if (m_selectedArtifact != null)
			{
				Analytics.GetEvent<MuseumEquipEvent>().Unequip(originalArtifact);
			}
			Analytics.GetEvent<MuseumEquipEvent>().Equip(m_selectedArtifact);

			WinMgr.GetInstance().HideSavingAnimation();
			m_requestInFlight = false;
			WinMgr.GetInstance().HideArtifactSwapWin();
			if (m_onComplete != null) m_onComplete(m_selectedArtifact);
		}, true);
	}

	public void ShowBuff(Artifact artifact)
	{
		buffsWin.gameObject.SetActive(true);
		buffsWin.Show(artifact);
	}

	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(this.gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
	}

	/// <summary>
	/// Serialized so both curtain colors can be set in the inspector; both default to white.
	/// </summary>
	[Serializable]
	private class ColorSet
	{
		public Color wwCurtainColor = Color.white;
		public Color peaceCurtainColor = Color.white;
	}
}
