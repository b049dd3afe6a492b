/*
 * Lists the recipes of one mercenary camp. Init runs once to hide the row template, set up slides
 * and wire the close button. SetEntity rebuilds the rows for a given camp. UpdateUI refreshes the
 * rows of the camp set last.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mercenary camp's window: one row per mercenary recipe of the camp.
/// </summary>
public class MercWinController : TrainSlideWinController
{
	public UILabel titleLabel;
	public GameObject closeButton;
	public UIGrid grid;
	public GameObject collectionRow;

	private List<CollectionRowController> m_rowControllers = new List<CollectionRowController>();

	public void Init()
	{
		Util.Parent(collectionRow, gameObject);
		NGUITools.SetActive(collectionRow, false);
		InitSlides();
		UIEventListener.Get(closeButton).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("merc_win_close");
			WinMgr.GetInstance().HideMercWin();
		};
	}

	public void SetEntity(EntityController mercCamp)
	{
		titleLabel.text = mercCamp.GetDisplayName();

		// The old rows are destroyed and the list cleared first, so UpdateUI never reaches rows of
		// a camp shown before.
		Util.DestroyChildren(grid.gameObject, false, 0);
		m_rowControllers.Clear();
		foreach (RecipeConfig rc in mercCamp.GetRecipes())
		{
			GameObject row = NGUITools.AddChild(grid.gameObject, collectionRow);
			row.SetActive(true);
			CollectionRowController c = row.GetComponent<CollectionRowController>();
			// Rows sort by the level that unlocks them.
			c.name = rc.minLevel.ToString();
			m_rowControllers.Add(c);
			c.Init(mercCamp, rc, this);
		}
		// The grid is laid out at once rather than on a later frame, so the new rows appear in
		// place immediately.
		grid.Reposition();
	}

	public void UpdateUI()
	{
		foreach (CollectionRowController c in m_rowControllers)
		{
			c.UpdateUI();
		}
	}
}
