using UnityEngine;

/// <summary>
/// The battle's running damage readout: the percent of the defender's base destroyed so far.
/// </summary>
public class DamagePercentWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel damageLabel;
	public UISlider damageSlider;

	private BattleMgr m_battleMgr;
	private int m_shownPercent = -1;

	public void Init(BattleMgr battleMgr)
	{
		m_battleMgr = battleMgr;
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("battle_damage_label");
	}

	/// <summary>
	/// Shows the current damage at once, so a reopened readout does not start from the last battle.
	/// </summary>
	public void OnOpen()
	{
		m_shownPercent = -1;
		UpdateUI();
	}

	void Update()
	{
		if (m_battleMgr != null)
		{
			UpdateUI();
		}
	}

	private void UpdateUI()
	{
		int percent = m_battleMgr.GetDamagePercent();
		if (percent == m_shownPercent)
		{
			return;
		}
		m_shownPercent = percent;
		damageLabel.text = percent.ToString() + "%";
		if (damageSlider != null)
		{
			damageSlider.value = Mathf.Clamp01(percent / 100f);
		}
	}
}
