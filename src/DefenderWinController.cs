using UnityEngine;

/// <summary>
/// Shows the defender's food, gold and oil still to be looted during a fight.
/// </summary>
public class DefenderWinController : MonoBehaviour
{
	public UILabel availableLootLabel;

	public GameObject goldContainer;
	public UILabel goldLabel;
	public GameObject foodContainer;
	public UILabel foodLabel;
	public GameObject oilContainer;
	public UILabel oilLabel;

	private BattleMgr m_stats;
	private int m_gold = -1;
	private int m_food = -1;
	private int m_oil = -1;

	public void Init(BattleMgr stats)
	{
		m_stats = stats;
	}

	/// <summary>
	/// Must run after Init. Oil is shown only where the game shows oil.
	/// </summary>
	public void GatherStartingInfo()
	{
		goldContainer.SetActive(true);
		foodContainer.SetActive(true);
		oilContainer.SetActive(Util.ShouldShowOil());
		m_gold = m_food = m_oil = -1;
		UpdateUI();
	}

	void FixedUpdate()
	{
		if (m_stats != null)
		{
			UpdateUI();
		}
	}

	private void UpdateUI()
	{
		int gold = m_stats.GetResource(TagEnum.GOLD);
		int food = m_stats.GetResource(TagEnum.FOOD);
		int oil = m_stats.GetResource(TagEnum.OIL);
		if (gold != m_gold)
		{
			m_gold = gold;
			goldLabel.text = NumericFormatter.ToDelimitedString(gold);
		}
		if (food != m_food)
		{
			m_food = food;
			foodLabel.text = NumericFormatter.ToDelimitedString(food);
		}
		if (oil != m_oil)
		{
			m_oil = oil;
			oilLabel.text = NumericFormatter.ToDelimitedString(oil);
		}
	}
}
