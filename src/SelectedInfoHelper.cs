/*
 * Tracks whether an entity is selected and shows or hides its overlay's selected-info window to
 * match, and builds fresh info-bar lists by letting the entity controller fill them.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelectedInfoHelper
{
	private bool m_selected;
	private EntityController ec;


	public SelectedInfoHelper(EntityController ec)
	{
		this.ec = ec;
	}


	public void Reset()
	{
		// Unselecting only when selected avoids hiding a window that was never shown.
		if(m_selected)
		{
			Unselect();
		}
	}
	

	public bool IsSelected()
	{
		return m_selected;
	}


	public void Select()
	{
		ec.GetOverlayComponent().ShowSelectedInfoWin(ec);

		m_selected = true;
	}


	public void Unselect()
	{
		m_selected = false;

		ec.GetOverlayComponent().HideSelectedInfoWin();
	}


	public List<InfoBarData> GetInfoBarDataList(bool includeBonuses=false, bool simple=false)
	{
		List<InfoBarData> d = new List<InfoBarData>();

		ec.FillInfoBarDataList(d, includeBonuses, simple);

		return d;
	}
	
	
	public List<InfoBarData> GetNextLevelDataList()
	{
		List<InfoBarData> d = new List<InfoBarData>();

		ec.FillNextLevelDataList(d);

		return d;
	}
}
