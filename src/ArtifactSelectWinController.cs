/*
 * Lets the player pick an artifact from a horizontally scrolling list to place into a museum
 * exhibit, or clear that exhibit. Init wires the buttons and the scroller once. Show then stores
 * the artifact being replaced, the category, the wing and the completion callback, and every
 * refresh rebuilds the candidate list through GetArtifacts. Each cell's
 * ArtifactSelectSlotController is handed this window. The select button routes to ChooseArtifact,
 * which saves through the save manager and passes the chosen artifact, or null for a removal, to
 * the callback. m_requestInFlight blocks selection changes and repeat saves until the save
 * callback returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ArtifactSelectWinController : MonoBehaviour
{
	public InfiniteHorizontalScrollingGridHelper infScroller = new InfiniteHorizontalScrollingGridHelper();
	public GameObject closeButton;
	public UILabel titleLabel;
	public GameObject artifactGrid;
	public GameObject artifactSlot;
	public GameObject selectButton;
	public UILabel selectLabel;
	public UISprite curtainLeft;
	public UISprite curtainRight;
	public MuseumExhibitionBuffsWinController buffsWin;

	private ArtifactCategory m_category;
	private Artifact m_selectedArtifact;
	private Artifact m_originalArtifact;
	private MuseumWing m_museumWing;
	private bool m_requestInFlight;
	private Action<Artifact> m_onComplete;

	/// <summary>
	/// Passed to the scroller in InitInfScroller as its buffer size, together with cellWidth.
	/// </summary>
	private int bufferSize = 6;
	public double cellWidth = 485;

	public void Init()
	{
		// Setup artifact slot
		artifactSlot.Parent(this.gameObject);
		NGUITools.SetActive(artifactSlot, false);

		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifacts");
		selectLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_select");

		m_requestInFlight = false;

		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("artifact_swap_close_click");
			WinMgr.GetInstance().HideArtifactSelectWin();
		};

		UIEventListener.Get(selectButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("artifact_swap_select_click");

			// Prevent tapping much faster than UI updates
			if (m_requestInFlight) return;

			// A null selection is the blank remove slot, so removing the current artifact asks for
			// confirmation first, with ChooseArtifact handed to the popup as its callback.
			if (m_selectedArtifact == null)
			{
				string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_unassign_artifact_title");
				string message = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_unassign_artifact_body"), m_originalArtifact.displayName);
				WinMgr.GetInstance().ShowYesNoPopup(title, message, this.ChooseArtifact);
			}
			else
			{
				this.ChooseArtifact();
			}
		};

		buffsWin.Init();

		InitInfScroller();
	}

	private void InitInfScroller()
	{
		// The list is fetched again on every activation instead of being captured, so the index
		// always matches the current filtering and order.
		infScroller.OnCellActivated =
			(int index, GameObject cellObj) => {

				List<Artifact> artifacts = GetArtifacts();
				var controller = cellObj.GetComponent<ArtifactSelectSlotController>();
				controller.Init(artifacts[index], this);
			};

		var artifacts = GetArtifacts();
		infScroller.Init(artifactGrid,
						 artifactSlot,
						 bufferSize,
						 artifacts.Count,
						 "artifactSelect",
						 this.cellWidth);
	}

	public void Show(Artifact original, ArtifactCategory category, MuseumWing museumWing, Action<Artifact> onComplete)
	{
		m_originalArtifact = original;
		m_category = category;
		m_museumWing = museumWing;
		m_onComplete = onComplete;

		var artifacts = GetArtifacts();

		// set up scroller
		infScroller.SetNumTotalCells(artifacts.Count);
		// The redraw waits for the UI, while SetSelected below also triggers an immediate
		// Update(false) through UpdateArtifacts.
		Util.WaitForUI(() => infScroller.Update(true));

		// Selects the first cell, which is the blank remove slot whenever an original artifact is
		// given. An empty list leaves nothing selected.
		SetSelected(artifacts.Count > 0 ? artifacts[0] : null);

		// show upgrade anim win if upgraded artifact
		if(Main.GetInstance().pm.sm.GetUpgradedArtifacts().Count > 0)
		{
			// Only artifacts in this list that the save manager reports as upgraded are animated;
			// the null check skips the blank slot.
			List<Artifact> upgradedArtifacts = new List<Artifact>();
			foreach(Artifact artifact in artifacts._foreach())
			{
				if(artifact != null && Main.GetInstance().pm.sm.GetUpgradedArtifacts().Contains(artifact.id))
				{
					upgradedArtifacts.Add(artifact);
				}
			}
			if(upgradedArtifacts.Count > 0)
			{
				WinMgr.GetInstance().ShowUpgradeArtifactAnimWin(upgradedArtifacts, false);
			}
		}
	}

	private List<Artifact> GetArtifacts()
	{
		List<Artifact> artifacts = Main.GetInstance().pm.sm.GetAssignableArtifacts(m_category, ArtifactRegion.ALL, m_museumWing);
		// Sorts by quality, highest first, counting an artifact that is upgrading as one step
		// higher, then by level, highest first. Example: x has quality 2 and is upgrading, and y
		// has quality 3 and is not, so both score 3; with x at level 5 and y at level 4,
		// y.level.CompareTo(x.level) is -1 and x comes first.
		artifacts.Sort (delegate(Artifact x, Artifact y) {
			int qualityY = (int)y.quality;
			if (y.IsUpgrading()) qualityY++;

			int qualityX = (int)x.quality;
			if (x.IsUpgrading()) qualityX++;

			int compare = qualityY.CompareTo(qualityX);
			if (compare == 0) compare = y.level.CompareTo(x.level);
			return compare;
		});

		// With an artifact already assigned, index 0 holds null; Show selects it by default, and a
		// null selection makes ChooseArtifact unassign.
		if (m_originalArtifact != null)
		{
			// Add Blank slot at beginning to allow removing artifact
			artifacts.Insert(0, null);
		}
		return artifacts;
	}

	public void UpdateArtifacts()
	{
		var artifacts = GetArtifacts();

		// setup scroller
		infScroller.SetNumTotalCells(artifacts.Count);
		infScroller.Update(false);
	}

	public Artifact GetSelected()
	{
		return m_selectedArtifact;
	}

	public void SetSelected(Artifact artifact)
	{
		// Ignored while a save is pending, so the selection that the save callback reports cannot
		// change under it.
		if (m_requestInFlight)
			return;

		m_selectedArtifact = artifact;

		UpdateArtifacts();
		UpdateSelectButton();
	}

	private void UpdateSelectButton()
	{
		// Only the sprites change; with an empty list the button takes its dead look.
		if (GetArtifacts().Count == 0)
		{
			selectButton.GetComponent<UIButton>().normalSprite = "ButtonDEAD";
			selectButton.GetComponent<UIButton>().hoverSprite = "ButtonDEAD";
			selectButton.GetComponent<UIButton>().pressedSprite = "ButtonDEAD";
		}
		else
		{
			selectButton.GetComponent<UIButton>().normalSprite = "ButtonGreen";
			selectButton.GetComponent<UIButton>().hoverSprite = "ButtonGreen";
			selectButton.GetComponent<UIButton>().pressedSprite = "ButtonGreenDOWN";
		}
	}

	/// <summary>
	/// A non-null selection is assigned in place of m_originalArtifact, while a null selection
	/// unassigns m_originalArtifact. An artifact that is upgrading, or that
	/// Util.IsLegendaryDuplicate flags against the original, is refused with a message, and nothing
	/// is saved.
	/// </summary>
	private void ChooseArtifact()
	{
		if (m_selectedArtifact != null)
		{
			if (m_selectedArtifact.IsUpgrading())
			{
				GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_select_confirm_upgrading"), m_selectedArtifact.displayName));
				return;
			}
			else if (Util.IsLegendaryDuplicate(m_selectedArtifact, m_originalArtifact))
			{
				GlobalMessage.Add(String.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_no_duplicates_equip"), m_selectedArtifact.displayName));
				return;
			}
		}

		if (m_selectedArtifact != null)
		{
			m_requestInFlight = true;

			WinMgr.GetInstance().ShowSavingAnimation();
			// The success flag is not read here: once the save returns, the window closes and the
			// callback receives the selection.
			Main.GetInstance().pm.sm.AssignArtifact(m_selectedArtifact, m_originalArtifact, delegate(bool success)
			{
				if (m_originalArtifact != null)
				{
					Analytics.GetEvent<MuseumEquipEvent>().Unequip(m_originalArtifact);
				}
				Analytics.GetEvent<MuseumEquipEvent>().Equip(m_selectedArtifact);

				WinMgr.GetInstance().HideSavingAnimation();
				m_requestInFlight = false;
				WinMgr.GetInstance().HideArtifactSelectWin();
				if (m_onComplete != null) m_onComplete(m_selectedArtifact);
			}, true);
		}
		else
		{
			m_requestInFlight = true;

			WinMgr.GetInstance().ShowSavingAnimation();
			// Here the windows close only on success, but the callback runs in both cases and
			// receives null, because m_selectedArtifact is null in this branch.
			Main.GetInstance().pm.sm.UnassignArtifact(m_originalArtifact, delegate(bool success)
			{
				WinMgr.GetInstance().HideSavingAnimation();
				m_requestInFlight = false;

				if (success)
				{
					Analytics.GetEvent<MuseumEquipEvent>().Unequip(m_originalArtifact);
					WinMgr.GetInstance().HideArtifactSelectWin();
					WinMgr.GetInstance().HideArtifactWin();
				}

				if (m_onComplete != null) m_onComplete(m_selectedArtifact);
			});
		}
	}

	/// <summary>
	/// Activates the shared buff panel and fills it for the given artifact.
	/// </summary>
	public void ShowBuff(Artifact artifact)
	{
		buffsWin.gameObject.SetActive(true);
		buffsWin.Show(artifact);
	}

	/// <summary>
	/// Registration with WinMgr follows the object's active state, so hiding the window also
	/// unregisters it.
	/// </summary>
	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(this.gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(this.gameObject);
	}
}
