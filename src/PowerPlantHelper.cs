/*
 * Adds power-plant behaviour to one EntityController: a range circle and road-buff highlight while
 * selected, splash damage to nearby buildings on death, and a paid boost that changes its stats
 * and art. DoBoost is reached from the action icon. It charges the configured resource, sets
 * m_isBoosted and counts the first defense use. UpdateDefenseUses counts later uses and drops the
 * boost at the configured maximum. m_isBoosted decides which stats GetPowerPlantDamageBoost and
 * the info bar read, and GetSaveObject/LoadObject persist both boost fields. InitOnceOnCreateNew
 * must run before Select or Unselect, because both use the graphic it creates.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Holoville.HOTween;

/**
 * Adds to an EntityController things like a specific buff that a building gives 
 */
public class PowerPlantHelper
{
	/// <summary>
	/// Owning entity; config, stats, level and the player model are all read through it.
	/// </summary>
	private EntityController ec;
	private GameObject m_rangeRadiusGraphic;
	private bool m_isBoosted = false;
	/// <summary>
	/// Counts uses since the boost began, starting at 1 from DoBoost; RemovePowerPlantBoost resets
	/// it to 0.
	/// </summary>
	private int m_defenseUses = 0;
	
	public PowerPlantHelper(EntityController ec) 
	{
		this.ec = ec;
	}
	
	//
	// Config data
	//
	private PowerPlantHelperConfig Config()
	{
		return ec.c.powerPlantHelperConfig;
	}

	public void InitOnceOnCreateNew()
	{
		// The circle starts hidden and only Select shows it; until this runs the field is null.
		m_rangeRadiusGraphic = Util.AttachRangeRadiusToGameObject(ec);
		m_rangeRadiusGraphic.SetActive(false);
	}
	
	/**
	 * Draws a range circle 
	 */
	public void Select()
	{
		// Starts tiny so the tween grows the circle out over 0.25s to range / 3.5, e.g. a range of
		// 7 gives a final scale of 2.
		m_rangeRadiusGraphic.transform.localScale = new UnityEngine.Vector3(0.1f, 0.1f, 1);
		HOTween.To(m_rangeRadiusGraphic.transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(this.GetRange() / 3.5f,this.GetRange() / 3.5f,1)));			
		m_rangeRadiusGraphic.SetActive(true);
		
		ShowBuffEffect();
	}
	
	/**
	 * Show Buff Effect for all buildings 
	 */
	private void ShowBuffEffect()
	{
		// Collects every entity carrying any tag that is a key of buildingEffects; an entity with
		// two such tags is listed, and started, twice.
		var tempList = new List<EntityController>();
		
		foreach (var key in Config().buildingEffects.Keys)
		{
			tempList.AddRange(Main.GetInstance().tagQuery.Get(key));
		}
		
		foreach (var building in tempList)
		{
			// Only buildings inside this plant's range are highlighted, each restarted from its
			// own current playback position.
			if(Util.AttackerRangeCheck(this.ec, building, this.GetRange()))
			{
				float playbackPosition = building.GetRoadBuffModePlaybackPosition();
				building.StartRoadBuffMode(playbackPosition);
			}
		}
	}
	
	/**
	 * Hides the range circle 
	 */
	public void Unselect()
	{
		m_rangeRadiusGraphic.SetActive(false);
		HideBuffEffect();	
	}
	
	/**
	 * Hide Buff Effect for all buildings 
	 */
	private void HideBuffEffect()
	{
		// Ends buff mode on every tagged building regardless of range, so nothing stays
		// highlighted after deselection.
		var tempList = new List<EntityController>();
		
		foreach (var key in Config().buildingEffects.Keys)
		{
			tempList.AddRange(Main.GetInstance().tagQuery.Get(key));
		}
		
		foreach (var building in tempList)
		{
			building.EndRoadBuffMode();
		}
	}
	
	/**
	 * Entity has died, so apply a percentage of its max HP as damage to nearby buildings. 
	 */
	public void OnKilled()
	{
		// aoeDamagePercent is a whole percent, e.g. 25 becomes 0.25; zero or negative turns the
		// splash off.
		float percent = ec.c.powerPlantHelperConfig.aoeDamagePercent / 100.0f;
		if (percent <= 0.0f)
		{
			return;
		}
			
		// look for buildings within range		
		using( ReleasableList<EntityController> results = Util.GetEntitiesInIsoAreaOfType(ec.isobody.position, this.GetRange(), TagEnum.building) )
		{
			// apply damage to them
			foreach (EntityController building in results.List)
			{
				// Every building in range takes the full amount, e.g. max health 2000 * 0.25 = 500
				// each, with no falloff by distance.
				float damage = this.ec.GetMaxHealth() * percent;
				
				building.ApplyAttackDamage(damage, Main.GetInstance().battleMgr.GetAttackerModel());
				
				//Post battle update
				if (Main.GetInstance().ShouldSaveInBattle())
				{
					// Damaged buildings are written back only when the battle is being saved.
					Main.GetInstance().UpdateEntity(building);
				}
			}
		}
	}
	
	
	/**
	 * Controls Power plant resources flash colors
	 */
	public void UpdateSecondaryDisplay()
	{
		// While upgrading, the secondary state is left as it is.
		if (ec.IsUpgrading())
		{
			return;
		}
	
		string baseState = string.Empty;

		// Color
		if (ec.IsBoosted())
		{
			int level = ec.GetLevel();
			string artSetPrefix = NationConfig.GetBuildingArtSetPrefix(ec);
			if (!string.IsNullOrEmpty(artSetPrefix))
			{
				artSetPrefix = artSetPrefix + "_";
			}
			// With art-set prefix "x" at level 3 this gives "x_level_3_boosted"; with no prefix it
			// gives "level_3_boosted".
			baseState = artSetPrefix + "level_" + level.ToString() + "_boosted";
		}
		// If there is no boosted anim, just play the normal anim instead
		if (ec.display.HasSecondaryState(baseState))
		{
			// A missing state removes the secondary layer, so the normal animation plays.
			ec.display.ChangeSecondaryState(baseState);
		}
		else
		{
			ec.display.RemoveCurrentState("secondary");
		}
	}
	
	public int GetBaseAmount(TagEnum building, TagEnum effect)
	{
		// Returns the stat only when buildingEffects lists this effect for this building tag;
		// power_plant_damage is replaced by GetPowerPlantDamageBoost, so it follows the boost
		// state.
		if (Config().buildingEffects.ContainsKey(building) && Config().buildingEffects[building].Contains(effect))
		{
			int amount = ec.m_stats.Get(effect);
			if (effect == TagEnum.power_plant_damage)
			{
				amount = GetPowerPlantDamageBoost();
			}
			return amount;
		}
		return 0;
	}

	public int GetBoostedAmount(TagEnum building, TagEnum effect)
	{
		// Same check against buildingBoostedEffects, but the raw stat is always returned.
		if (Config().buildingBoostedEffects.ContainsKey(building) && Config().buildingBoostedEffects[building].Contains(effect))
		{
			return ec.m_stats.Get(effect);
		}
		return 0;
	}

	public float GetRange()
	{
		return ec.m_stats.Get(TagEnum.RANGE);
	}

	public bool IsBoosted()
	{
		return m_isBoosted;
	}

	/// <summary>
	/// Boosted uses the boosted stat alone; unboosted adds the tech bonus to the base, e.g. 10 + 5
	/// = 15, and the tech bonus is dropped while boosted.
	/// </summary>
	private int GetPowerPlantDamageBoost()
	{
		var amount = 0;

		if(IsBoosted())
		{
			amount += ec.m_stats.Get(TagEnum.power_plant_damage_boosted);
		}else{
			amount += ec.m_stats.Get(TagEnum.power_plant_damage);

			amount += ec.pm.GetTotalStat(TagEnum.TECH_POWERPLANT_BASE_ATTACK_BONUS);
		}
	
		return amount;
	}

	/// <summary>
	/// Appends rows in this order: defense uses (boosted only), damage percent, then max-defender
	/// rows from whichever effect table matches the boost state.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		//
		// Number of defense uses
		//
		if (IsBoosted())
		{
			InfoBarData data = new InfoBarData();
			data.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_defense_uses");
			// Shown as used over maximum, e.g. "1 / 3".
			data.title = m_defenseUses + " / " + GetMaxDefenseUses();
			data.max = GetMaxDefenseUses();
			data.current = m_defenseUses;
			data.spriteId = "icon_action_defense_uses";
			infoBarDataList.Add(data);
		}
		
		//
		// Power Plant Extra Damage
		//
		{		
			InfoBarData data = new InfoBarData();
			data.subtitle = Tag.GetTagDescription(TagEnum.defensive) + " " + Tag.GetTagDescription(TagEnum.power_plant_damage);
			int amount = GetPowerPlantDamageBoost();
			data.title = "+" + NumericFormatter.ToDelimitedString(amount) + "%";
			// Purely just for the bar fillamount property
			data.max = 1;
			data.current = 0;
			data.spriteId = "icon_action_boost_amount";
			infoBarDataList.Add(data);
		}
		
		//
		// Power Plant Extra Max Buildings
		//
		
		if (!IsBoosted())
		{
			// The unboosted table is scanned for power_plant_max_defenders and the boosted one for
			// its _boosted tag; both rows use the unboosted tag's description, so the labels
			// match.
			foreach (var entry in Config().buildingEffects)
			{
				foreach (TagEnum tag in entry.Value)
				{
					if (tag == TagEnum.power_plant_max_defenders)
					{
						InfoBarData data = new InfoBarData();
						data.subtitle = Util.GetDisplayName(entry.Key) + " " + Tag.GetTagDescription(tag);
						data.title = "+" + NumericFormatter.ToDelimitedString(ec.m_stats.Get(tag));
						// Purely just for the bar fillamount property
						data.max = 1;
						data.current = 0;
						data.spriteId = "icon_action_max_defenders";
						infoBarDataList.Add(data);
					}
				}
			}
		}
		else
		{
			foreach (var entry in Config().buildingBoostedEffects)
			{
				foreach (TagEnum tag in entry.Value)
				{
					if (tag == TagEnum.power_plant_max_defenders_boosted)
					{
						InfoBarData data = new InfoBarData();
						data.subtitle = Util.GetDisplayName(entry.Key) + " " + Tag.GetTagDescription(TagEnum.power_plant_max_defenders);
						data.title = "+" + NumericFormatter.ToDelimitedString(ec.m_stats.Get(tag));
						// Purely just for the bar fillamount property
						data.max = 1;
						data.current = 0;
						data.spriteId = "icon_action_max_defenders";
						infoBarDataList.Add(data);
					}
				}
			}
		}
		
	}

	private void DoBoost()
	{
		// Pay for it
		int patronageCost = ec.GetStats().Get(TagEnum.oil_boost_cost);
		// The cost comes from the entity's oil_boost_cost stat but is paid in
		// Config().resourceCostKey.
		int totalResources = ec.pm.GetTotalStat(Config().resourceCostKey);
		int totalMaxResources = ec.pm.GetTotalMaxStat(Config().resourceCostKey);
		
		// Analytics receives the totals read before the cost is subtracted.
		if (totalResources >= patronageCost)
		{
			m_isBoosted = true;
			m_defenseUses++;
			
			ec.pm.SimSubtract(Config().resourceCostKey, patronageCost);
			ec.UpdateSecondaryDisplay();

			Analytics.Platform.SpendEvent("buy", "building", string.Empty, Config().resourceCostKey, patronageCost, Convert.ToString(ec.entityId), ec.GetLevel(), 1, totalResources, totalMaxResources);
			
			Main.GetInstance().SavePlayerState();
		}
		else
		{
			// On a shortfall the popup asks for the difference, e.g. cost 500 with 320 held asks
			// for 180, and passes DoBoost back so the boost retries after the purchase.
			WinMgr.GetInstance().ShowResourceBuyPopup(patronageCost - totalResources, Config().resourceCostKey,  "building", ec.entityId.ToString(), ec.GetLevel(), DoBoost);
		}
	}

	private void RemovePowerPlantBoost()
	{
		m_isBoosted = false;
		m_defenseUses = 0;
		ec.UpdateSecondaryDisplay();
	}
	
	public int GetMaxDefenseUses()
	{
		return Config().maxDefenseUses;
	}
	
	public void UpdateDefenseUses()
	{
		// Uses count only while boosted, in a saved battle against a real player.
		if(m_isBoosted && Main.GetInstance().IsAttackingRealPerson() && Main.GetInstance().ShouldSaveInBattle())
		{
			m_defenseUses++;
			// A maximum of zero or less means the boost never expires. With a maximum of 3,
			// DoBoost sets 1 and two such battles reach 3 and remove it.
			if(GetMaxDefenseUses() > 0 && m_defenseUses >= GetMaxDefenseUses())
			{
				RemovePowerPlantBoost();
			}
			
			// The entity is written back whether or not the boost ended.
			Main.GetInstance().UpdateEntity(ec);
		}
	}
    
	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		// The boost action is hidden while upgrading, at level 0 or while already boosted, so
		// DoBoost can't be reached again from here mid-boost.
		if (ec.IsUpgrading() || ec.GetLevel() == 0 || m_isBoosted) return;

		ActionIconData data = new ActionIconData();
		data.id = "action_boost";
		data.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_boost");
		data.icon = "boost";
		data.costType = Config().resourceCostKey;
		data.cost = ec.GetStats().Get(TagEnum.oil_boost_cost);
		data.action = () => { DoBoost(); };
		actionIconDataList.Add(data);
	}
    
    public object GetSaveObject()
	{
		return new Dictionary<string, object>
		{
			{ "m_isBoosted", m_isBoosted },
			{ "m_defenseUses", m_defenseUses },
		};
	}
	
	public void LoadObject(object obj)
	{
		// Keys mirror GetSaveObject; a key that is absent leaves that field at its current value.
		var dict = obj as Dictionary<string, object>;
		if(dict.ContainsKey("m_isBoosted")) {m_isBoosted = Convert.ToBoolean(dict["m_isBoosted"]);}
		if(dict.ContainsKey("m_defenseUses")) {m_defenseUses = Convert.ToInt32(dict["m_defenseUses"]);}
	}
}
