/*
 * Shows the attacker's food, gold and oil during a battle as labels and fill sliders that ease
 * toward the live totals. Init must supply the BattleMgr first, since every read goes through its
 * attacker model. GatherStartingInfo caches the starting amounts and maximums, then FixedUpdate
 * compares each capped live total with the shown value every physics step and advances only the
 * ones that differ. In a friendly battle the containers are hidden and FixedUpdate does nothing.
 */
using UnityEngine;
using System;

public class AttackerWinController:MonoBehaviour 
{
	public GameObject goldContainer;
	public UILabel currentGoldLabel;
	public UISlider goldSlider;
	
	public GameObject foodContainer;
	public UILabel currentFoodLabel;
	public UISlider foodSlider;
	
	public GameObject oilContainer;
	public UILabel currentOilLabel;
	public UISlider oilSlider;

	public UILabel friendlyBattleMessage;

	private BattleMgr m_stats;
	/// <summary>
	/// Multiplied by the step time to give the fraction of the remaining gap covered per step.
	/// </summary>
	private float interpolationValue = 10.0f;

	private int m_currentFood;
	private int m_maxFood;
	
	private int m_currentGold;
	private int m_maxGold;

	private int m_currentOil;
	private int m_maxOil;

	public void Init(BattleMgr stats)
	{
		m_stats = stats;
	}
	

	public void GatherStartingInfo()
	{
		if (Main.GetInstance().IsInFriendlyBattle()) 
		{
			if (friendlyBattleMessage != null)
			{
				friendlyBattleMessage.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("challenge_battle_help");
			}
			goldContainer.SetActive(false);
			foodContainer.SetActive(false);
			oilContainer.SetActive(false);
		} 
		else 
		{
			if (friendlyBattleMessage != null) 
			{
				friendlyBattleMessage.text = String.Empty;
			}

			PlayerModel attackerModel = m_stats.GetAttackerModel();
			TagEnum nation = attackerModel.GetNation();
			int age = attackerModel.GetAge();
			string prefix = String.Empty;
			
			if (nation != TagEnum.DEFAULT)
			{
				prefix = NationConfig.Get(nation).GetDisplayName() + " - ";
			}
			prefix += Age.GetAgeName(age);
			
			goldContainer.SetActive(true);
			foodContainer.SetActive(true);
			
			// These maximums are captured once and later act as caps on the targets in UpdateUI.
			m_currentFood = attackerModel.GetTotalStat(TagEnum.FOOD);
			m_maxFood = attackerModel.GetTotalMaxStat(TagEnum.FOOD);
			
			m_currentGold = GetCurrentGold();
			m_maxGold =  attackerModel.GetTotalMaxStat(TagEnum.GOLD);
			
			m_currentOil = attackerModel.GetTotalStat(TagEnum.OIL);
			m_maxOil = attackerModel.GetTotalMaxStat(TagEnum.OIL);
			
			UpdateFoodInfo(m_currentFood);
			UpdateGoldInfo(m_currentGold);
			UpdateOilInfo(m_currentOil); 
		}
	}
	
	/// <summary>
	/// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the easing rate per step is
	/// constant.
	/// </summary>
	void FixedUpdate()
	{
		if (Main.GetInstance().IsInFriendlyBattle()) 
		{
			return;
		}

		UpdateUI();
	}
	
	private void UpdateUI()
	{
		PlayerModel attackerModel = m_stats.GetAttackerModel();
		
		// Live totals above the cached maximum are shown as the maximum.
		int targetFood = Mathf.Min(m_maxFood, attackerModel.GetTotalStat(TagEnum.FOOD));
		int targetGold = Mathf.Min(m_maxGold , GetCurrentGold());
		int targetOil = Mathf.Min( m_maxOil , attackerModel.GetTotalStat(TagEnum.OIL));
		
		// Once the shown value reaches its target these checks stop any further work.
		if(targetFood != m_currentFood)
			UpdateFoodInfo(targetFood);
		
		if(targetGold != m_currentGold)
			UpdateGoldInfo(targetGold);
		
		if(targetOil != m_currentOil)
			UpdateOilInfo(targetOil);
	}
	
	private void UpdateFoodInfo(int targetFood)
	{
		// Each step moves the shown value a fraction 10 * deltaTime of the way to the target; at a
		// 0.02 s step that is 20%, so 0 to 1000 shows 200, then 360. Rounding is toward the target,
		// so a step close to the target still moves at least one unit.
		float tempFood = Mathf.Lerp(m_currentFood, targetFood, interpolationValue * Time.deltaTime);
		m_currentFood = targetFood > m_currentFood ? Mathf.CeilToInt(tempFood) : Mathf.FloorToInt(tempFood);
		
		currentFoodLabel.text = NumericFormatter.ToDelimitedString(m_currentFood);
		
		if (m_maxFood > 0)
		{
			// The slider uses the unrounded eased value, and a zero maximum leaves it unchanged
			// rather than dividing by zero.
			foodSlider.value = tempFood / m_maxFood;
		}
	}
	
	private void UpdateGoldInfo(int targetGold)
	{
		float tempGold = Mathf.Lerp(m_currentGold, targetGold, interpolationValue * Time.deltaTime);
		// Same easing and rounding toward the target as food, so gold also moves at least one unit
		// per step.
		m_currentGold = targetGold > m_currentGold ? Mathf.CeilToInt(tempGold) : Mathf.FloorToInt(tempGold);
		
		currentGoldLabel.text = NumericFormatter.ToDelimitedString(m_currentGold);
		
		if (m_maxGold > 0)
		{
			goldSlider.value = tempGold / m_maxGold;
		}
	}
	
	private void UpdateOilInfo(int targetOil)
	{  

		// The oil container is toggled on every call; while hidden, m_currentOil is not advanced,
		// so UpdateUI keeps calling this each step as long as the target differs.
		if (!Util.ShouldShowOil())
		{
			if(oilContainer.activeSelf)
				oilContainer.gameObject.SetActive(false);
		}
		else
		{
			if(!oilContainer.activeSelf)
				oilContainer.gameObject.SetActive(true);
			
			float tempOil = Mathf.Lerp(m_currentOil, targetOil, interpolationValue * Time.deltaTime);
			m_currentOil = targetOil > m_currentOil ? Mathf.CeilToInt(tempOil) : Mathf.FloorToInt(tempOil);
			
			currentOilLabel.text = NumericFormatter.ToDelimitedString(m_currentOil);
			
			if (m_maxOil > 0)
			{
				oilSlider.value = tempOil / m_maxOil;
			}
		}
	}
	
	/// <summary>
	/// Reads the gold total from the attacker model held by the BattleMgr.
	/// </summary>
	private int GetCurrentGold()
	{
		PlayerModel attackerModel = m_stats.GetAttackerModel();
		
		int defenderCurrentGold = attackerModel.GetTotalStat(TagEnum.GOLD);
		return defenderCurrentGold;
	}

}
