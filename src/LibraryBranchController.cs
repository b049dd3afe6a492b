using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One branch of the library's research tree: the level it unlocks at and one leaf per tech of
/// the branch. A branch above the library's level shows locked.
/// </summary>
public class LibraryBranchController : MonoBehaviour
{
	public UILabel levelLabel;
	public GameObject lockedContainer;
	public UIGrid leafGrid;
	public GameObject leafTemplate;

	private EntityController m_library;
	private LibraryBranchConfig m_branch;
	private List<LibraryLeafController> m_leaves = new List<LibraryLeafController>();

	/// <summary>
	/// Leaves are reused when the recycled branch shows another branch config.
	/// </summary>
	public void SetBranch(EntityController library, LibraryBranchConfig branch, LibraryTreeWinController win)
	{
		m_library = library;
		m_branch = branch;
		leafTemplate.SetActive(false);
		for (int i = 0; i < branch.techs.Count; i++)
		{
			if (i >= m_leaves.Count)
			{
				GameObject leaf = NGUITools.AddChild(leafGrid.gameObject, leafTemplate);
				m_leaves.Add(leaf.GetComponent<LibraryLeafController>());
			}
			LibraryLeafController leafController = m_leaves[i];
			leafController.gameObject.SetActive(true);
			leafController.Init(win);
			leafController.SetData(library, branch.techs[i], branch.id);
		}
		for (int i = branch.techs.Count; i < m_leaves.Count; i++)
		{
			m_leaves[i].gameObject.SetActive(false);
		}
		leafGrid.repositionNow = true;
	}

	public void UpdateUI()
	{
		if (m_branch == null)
		{
			return;
		}
		levelLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("library_info_bar_title"), m_branch.level);
		lockedContainer.SetActive(m_library.GetLevel() < m_branch.level);
		for (int i = 0; i < m_branch.techs.Count && i < m_leaves.Count; i++)
		{
			m_leaves[i].UpdateUI();
		}
	}
}
