using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI that hangs over one entity: its progress bar, picks, selected-info window, building
/// spinner, health and ammo bars. Everything is parented under two anchor objects that ride on the
/// entity, so it moves with it.
/// </summary>
public class Overlay : MonoBehaviour
{
	public GameObject progressBar;
	public GameObject selectedInfoWin;

	private TagEnum m_progressBarType = TagEnum.progress_bar_default;
	private GameObject m_overlayTopAnchor;
	private GameObject m_overlayTopAnchorAmmo;
	private GameObject m_buildingSpinner;

	private GameObject GetTopAnchor()
	{
		if (m_overlayTopAnchor == null)
		{
			m_overlayTopAnchor = CreateAnchor("overlay_top_anchor");
		}
		return m_overlayTopAnchor;
	}

	private GameObject GetTopAnchorAmmo()
	{
		if (m_overlayTopAnchorAmmo == null)
		{
			m_overlayTopAnchorAmmo = CreateAnchor("overlay_top_anchor_ammo");
		}
		return m_overlayTopAnchorAmmo;
	}

	private GameObject CreateAnchor(string anchorName)
	{
		GameObject anchor = new GameObject(anchorName);
		anchor.transform.parent = transform;
		anchor.transform.localPosition = Vector3.zero;
		anchor.transform.localScale = Vector3.one;
		return anchor;
	}

	private void AttachTo(GameObject anchor, GameObject child)
	{
		Vector3 localPosition = child.transform.localPosition;
		child.transform.parent = anchor.transform;
		child.transform.localScale = Vector3.one;
		// Each prefab keeps its own offset above the entity.
		child.transform.localPosition = localPosition;
	}

	public void addOverlayTopAnchor(GameObject child)
	{
		AttachTo(GetTopAnchor(), child);
	}

	public void addOverlayTopAnchorAmmo(GameObject child)
	{
		AttachTo(GetTopAnchorAmmo(), child);
	}

	public void addGuitarPick(GameObject guitarPick)
	{
		AttachTo(GetTopAnchor(), guitarPick);
	}

	public void addSelectedInfoWin(GameObject infoWin)
	{
		selectedInfoWin = infoWin;
		AttachTo(GetTopAnchor(), infoWin);
	}

	#region Progress bar
	/// <summary>
	/// Showing a bar of another type swaps the current bar for one of that type; hiding gives the
	/// bar back to its pool.
	/// </summary>
	public void SetProgressBarActive(bool visibility, TagEnum type = TagEnum.progress_bar_default)
	{
		if (visibility)
		{
			if (progressBar != null && m_progressBarType != type)
			{
				DismissProgressBar();
			}
			if (progressBar == null)
			{
				progressBar = GameObjectFactory.CreateProgressBar(type);
				m_progressBarType = type;
				addOverlayTopAnchor(progressBar);
			}
			progressBar.SetActive(true);
		}
		else
		{
			DismissProgressBar();
		}
	}

	private void DismissProgressBar()
	{
		if (progressBar != null)
		{
			GameObjectFactory.DissmissProgressBar(m_progressBarType, progressBar);
			progressBar = null;
		}
	}

	private ProgressBarController GetProgressBarController()
	{
		return progressBar == null ? null : progressBar.GetComponent<ProgressBarController>();
	}

	public void UpdateProgressBarSlider(float value)
	{
		ProgressBarController controller = GetProgressBarController();
		if (controller != null)
		{
			controller.SetSlider(value);
		}
	}

	public void UpdateProgressBarText(string text)
	{
		ProgressBarController controller = GetProgressBarController();
		if (controller != null)
		{
			controller.SetText(text);
		}
	}

	public void SetProgressBarIcon(string spriteName, string spriteChild)
	{
		ProgressBarController controller = GetProgressBarController();
		if (controller != null)
		{
			controller.SetIcon(spriteName, spriteChild);
		}
	}

	/// <summary>
	/// Shows how many citizens are working on the entity's job.
	/// </summary>
	public void SetProgressBarWorkers(EntityController ec)
	{
		ProgressBarController controller = GetProgressBarController();
		if (controller != null)
		{
			List<EntityController> workers = Main.GetInstance().citizenManager.GetCitizensOnJob(ec);
			controller.SetWorkers(workers == null ? 0 : workers.Count);
		}
	}
	#endregion

	#region Selected info
	public void ShowSelectedInfoWin(EntityController ec)
	{
		if (selectedInfoWin == null)
		{
			selectedInfoWin = Object.Instantiate(WinMgr.uiPrefabFactory.selectedInfoWin) as GameObject;
		}
		SelectedInfoWinController controller = selectedInfoWin.GetComponent<SelectedInfoWinController>();
		controller.SetEntity(ec);
		controller.FadeIn();
	}

	public void HideSelectedInfoWin()
	{
		if (selectedInfoWin == null || !selectedInfoWin.activeSelf)
		{
			return;
		}
		selectedInfoWin.GetComponent<SelectedInfoWinController>().FadeOut(null);
	}
	#endregion

	#region Building spinner
	/// <summary>
	/// Shown while a server request for this entity (a speed-up) is in flight.
	/// </summary>
	public void ShowBuildingSpinner()
	{
		if (m_buildingSpinner == null)
		{
			m_buildingSpinner = Object.Instantiate(WinMgr.uiPrefabFactory.buildingSpinner) as GameObject;
			addOverlayTopAnchor(m_buildingSpinner);
		}
		m_buildingSpinner.SetActive(true);
	}

	public void HideBuildingSpinner()
	{
		if (m_buildingSpinner != null)
		{
			m_buildingSpinner.SetActive(false);
		}
	}
	#endregion

	/// <summary>
	/// Clears everything shown for the entity, so a pooled entity comes back bare.
	/// </summary>
	public void Reset()
	{
		DismissProgressBar();
		HideSelectedInfoWin();
		HideBuildingSpinner();
	}

	public void OnRemovedFromSimulation()
	{
		Reset();
	}
}
