/*
 * Builds a small menu of sort buttons for the artifact inventory and passes the chosen sort code
 * to it. Each button stores a code in m_sort, and ApplySort hands that code to the inventory
 * window, hides this menu, and refreshes the inventory UI and list. Newest (1, 2), quality (3, 4)
 * and level (5, 6) each use a pair of codes, and tapping the same button again toggles within its
 * pair. Category (7) and war (8) each have a single code.
 */
using UnityEngine;

public class ArtifactSortMenuWinController : MonoBehaviour
{
	public UIScrollView scrollView;
	public UIGrid grid;
	public GameObject buttonSlot;

	/// <summary>
	/// 0 means no button has been pressed yet; Init resets it, so each toggle pair starts from its
	/// first code.
	/// </summary>
	private int m_sort;
	private ArtifactInventoryWinController m_inventoryWin;

	public void Init(ArtifactInventoryWinController inventoryWin)
	{
		m_inventoryWin = inventoryWin;
		buttonSlot.SetActive(false);
		m_sort = 0;

		GameObject button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_newest");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("artifact_sort_create_time_click");
			// Example: from 0 or any other code a tap gives 1, a second tap gives 2, and a third
			// gives 1 again.
			if (m_sort == 1)
			{
				m_sort = 2;
			}
			else
			{
				m_sort = 1;
			}

			ApplySort();
		};

		button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_quality");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("artifact_sort_quality_click");
			if (m_sort == 3)
			{
				m_sort = 4;
			}
			else
			{
				m_sort = 3;
			}

			ApplySort();
		};

		button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_level");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("artifact_sort_level_click");
			if (m_sort == 5)
			{
				m_sort = 6;
			}
			else
			{
				m_sort = 5;
			}

			ApplySort();
		};

		button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_category");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("artifact_sort_category_click");
			m_sort = 7;
			ApplySort();
		};

		button = NGUITools.AddChild(grid.gameObject, buttonSlot);
		button.transform.Find("TitleLabel").GetComponent<UILabel>().text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_war");
		NGUITools.SetActive(button, true);
		UIEventListener.Get(button).onClick = delegate(GameObject go)
		{
			DBG.AddEventHistory("artifact_sort_war_click");
			m_sort = 8;
			ApplySort();
		};
		
		// The buttons are added at runtime, so the grid is laid out and the scroll view reset only
		// after all five exist.
		grid.repositionNow = true;
		grid.Reposition();
		scrollView.ResetPosition();
	}
	
	private void ApplySort()
	{
		// The code is set before the refresh calls so UpdateUI and UpdateArtifacts see the new
		// sort; the menu hides first.
		m_inventoryWin.SetSort(m_sort);
		this.gameObject.SetActive(false);
		m_inventoryWin.UpdateUI();
		m_inventoryWin.UpdateArtifacts();
	}
	
	/// <summary>
	/// SetActive(false) in ApplySort triggers OnDisable, which unregisters the menu from WinMgr.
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
