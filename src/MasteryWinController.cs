/*
 * Shows one tree per available master. Init runs once to hide the template and set up closing.
 * Each time the window is enabled the trees are rebuilt for the current university, reusing tree
 * objects made on earlier openings. UpdateUI then refreshes only the trees in use.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The university: one skill tree per available master, with the researched level of each
/// skill.
/// </summary>
public class MasteryWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public GameObject closeButton;
	public UIGrid treeGrid;
	public GameObject treeTemplate;

	private List<MasteryTreeController> m_trees = new List<MasteryTreeController>();

	public void Init()
	{
		Util.Parent(treeTemplate, gameObject);
		treeTemplate.SetActive(false);
		WinMgr.ModalInitHelper(gameObject, closeButton);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("university_title");
	}

	void OnEnable()
	{
		BuildTrees();
	}

	private void BuildTrees()
	{
		// Without a university nothing is rebuilt, and trees from an earlier opening stay as they
		// were.
		EntityController university = Main.GetInstance().tagQuery.GetOne(TagEnum.university);
		if (university == null)
		{
			return;
		}
		int index = 0;
		foreach (MasterConfig master in Main.gameConfig.masters.Values)
		{
			if (!master.available)
			{
				continue;
			}
			// New tree objects are made only when there are more available masters than ever
			// before; existing ones are reused in order.
			if (index >= m_trees.Count)
			{
				GameObject tree = NGUITools.AddChild(treeGrid.gameObject, treeTemplate);
				m_trees.Add(tree.GetComponent<MasteryTreeController>());
			}
			m_trees[index].gameObject.SetActive(true);
			m_trees[index].SetMaster(master, university);
			index++;
		}
		// Trees left over from an opening with more available masters are hidden instead of
		// destroyed.
		for (int i = index; i < m_trees.Count; i++)
		{
			m_trees[i].gameObject.SetActive(false);
		}
		treeGrid.repositionNow = true;
	}

	/// <summary>
	/// Refreshes the researched levels, as after research starts or finishes.
	/// </summary>
	public void UpdateUI()
	{
		foreach (MasteryTreeController tree in m_trees)
		{
			if (tree.gameObject.activeSelf)
			{
				tree.UpdateUI();
			}
		}
	}
}
