using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The skill tree of one master of the university: one node per skill with its researched level
/// against its maximum. Tapping a node opens its research in the upgrade window.
/// </summary>
public class MasteryTreeController : MonoBehaviour
{
	/// <summary>
	/// The skill last tapped in any tree, highlighted until the window is rebuilt.
	/// </summary>
	private static int s_selectedSkillId = -1;

	public UILabel masterNameLabel;
	public UIGrid nodeGrid;
	public GameObject nodeTemplate;

	private MasterConfig m_master;
	private EntityController m_university;
	private List<GameObject> m_nodes = new List<GameObject>();

	/// <summary>
	/// Clears the selection kept between openings of the window.
	/// </summary>
	public static void Reset()
	{
		s_selectedSkillId = -1;
	}

	public void SetMaster(MasterConfig master, EntityController university)
	{
		m_master = master;
		m_university = university;
		nodeTemplate.SetActive(false);
		masterNameLabel.text = master.name;

		foreach (GameObject node in m_nodes)
		{
			NGUITools.Destroy(node);
		}
		m_nodes.Clear();
		foreach (MasteryNodeConfig nodeConfig in master.nodeConfigs)
		{
			if (nodeConfig.cellCategory != MasteryNodeConfig.CellCategory.SKILL || nodeConfig.skillID == 0)
			{
				continue;
			}
			MasterySkillConfig skill = Main.gameConfig.masterySkills[nodeConfig.skillID];
			GameObject node = NGUITools.AddChild(nodeGrid.gameObject, nodeTemplate);
			node.SetActive(true);
			node.name = "Skill" + skill.id;
			UIEventListener.Get(node).onClick = delegate(GameObject go)
			{
				DBG.AddEventHistory("mastery_node_" + skill.id);
				s_selectedSkillId = skill.id;
				UpgradeWinController upgradeWin = WinMgr.GetInstance().upgradeWin;
				upgradeWin.SetMasteryNode(skill, m_university);
				WinMgr.GetInstance().SetActiveAnimated(upgradeWin.gameObject, true);
				UpdateUI();
			};
			m_nodes.Add(node);
		}
		nodeGrid.repositionNow = true;
		UpdateUI();
	}

	public void UpdateUI()
	{
		if (m_master == null)
		{
			return;
		}
		int index = 0;
		foreach (MasteryNodeConfig nodeConfig in m_master.nodeConfigs)
		{
			if (nodeConfig.cellCategory != MasteryNodeConfig.CellCategory.SKILL || nodeConfig.skillID == 0)
			{
				continue;
			}
			MasterySkillConfig skill = Main.gameConfig.masterySkills[nodeConfig.skillID];
			GameObject node = m_nodes[index++];
			node.GetComponentInChildren<UISprite>().SetUISpriteNameUsingXmlId(skill.spriteA, false);
			node.GetComponentInChildren<UILabel>().text = NumericFormatter.ToDelimitedString(m_university.GetResearchedMasterySkillLevel(skill)) + "/" + NumericFormatter.ToDelimitedString(skill.maxLevel);
			Transform selected = node.transform.Find("Selected");
			if (selected != null)
			{
				selected.gameObject.SetActive(skill.id == s_selectedSkillId);
			}
		}
	}
}
