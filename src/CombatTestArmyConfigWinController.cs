using UnityEngine;

/// <summary>
/// Child of the combat test window that shows the army of the test config.
/// </summary>
public class CombatTestArmyConfigWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel armyLabel;

	public void Init(BXmlNode config)
	{
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("combat_test_army_title");
		armyLabel.text = config.Name;
	}
}
