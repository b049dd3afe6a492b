using UnityEngine;

/// <summary>
/// Debug window of the combat test: shows which test config it was set up with.
/// </summary>
public class CombatTestWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel configLabel;

	private BXmlNode m_config;

	public void Init(BXmlNode config)
	{
		m_config = config;
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("combat_test_title");
		configLabel.text = m_config.Name;
	}
}
