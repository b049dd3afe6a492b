/*
 * Tracks one building's hit points and derives its maximum health from level or config data,
 * player stats, nearby boost buildings, coalition, artifact and alliance modifiers. It also drives
 * fire, road-buff and death visuals and tells citizens working at the building when it moves.
 * FindHealthBonus recomputes the percentage and flat bonuses that GetMaxHealth applies.
 * GetMaxHealth caches its result only while a battle is raging, and Reset clears that cache.
 * UpdateHealth applies damage or healing, flags the alive-to-dead change and may start or stop
 * fire effects. FixedUpdate ticks the state machine built by InitOnceOnCreateNew and lets fire die
 * out some seconds after health stops changing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BuildingHelper
{
	/// <summary>
	/// This constant and COUNT_XOR2 are copied, with FAKE_RANDOM, into the static
	/// buildingCoefficients, so every BuildingHelper encodes and decodes health with the same
	/// values.
	/// </summary>
	private const uint COUNT_XOR1= 4036617803;
	
	private const uint COUNT_XOR2= 3262873369;
	
	/// <summary>
	/// Sentinel meaning "no cached maximum"; GetMaxHealth writes it back after every non-raging
	/// call, and Reset restores it.
	/// </summary>
	private const int DEFAULT_MAX_HEALTH_CACHE = int.MinValue;
	
	private int m_cachedMaxHealth = DEFAULT_MAX_HEALTH_CACHE;
	
	/// <summary>
	/// Health is kept only inside m_fuzzedHealth: reads decode it through FuzzedInt.Get and writes
	/// build a new FuzzedInt, both with the shared buildingCoefficients.
	/// </summary>
	private int m_health
	{
		get
		{
			return this.m_fuzzedHealth.Get(ref buildingCoefficients);
		}
		set
		{
			// Negative writes are stored as 0, so damage past zero (for example 50 + -80 = -30)
			// leaves 0, never a negative value.
			if(value<0)
			{
				value = 0;
			}
			
			this.m_fuzzedHealth = FuzzedInt.Create(ref buildingCoefficients, value);
		}
	}
	
	/// <summary>
	/// Fallback maximum, read by GetUnboostedMaxHealth only when the max stats report 0 health.
	/// Estates and homes take an age-based value from GlobalVars; other buildings index the config
	/// list by age.
	/// </summary>
	private int m_configMaxHealth
	{
		get
		{
			if (ec.HasTag(TagEnum.citizen_estate))
			{
				return GlobalVars.EstateHealth(ec.GetAge());
			}
			else if (ec.HasTag(TagEnum.citizen_home))
			{
				return GlobalVars.HouseHealth(ec.GetAge());
			}
			
			List<int> maxHealth = Config().configMaxHealthList;
			// An empty config list yields a maximum of 0 instead of an index error.
			if (maxHealth.Count <= 0)
			{
				return 0;
			}
			// Age is 1-based and clamped into the list, so with 5 entries age 1 reads index 0, age
			// 0 also reads index 0, and age 10 reads index 4.
			int level = Mathf.Clamp(ec.GetAge() - 1, 0, maxHealth.Count - 1);
		
			return maxHealth[level];
		}
	}
	
	/// <summary>
	/// Holds the Main.getTime() timestamp taken in FixedUpdate on the first tick after a health
	/// change; it serves as the start of the fire dissipation countdown.
	/// </summary>
	private double m_timeSinceHealthChange;

	/// <summary>
	/// Set by UpdateHealth and FillHealth and cleared by FixedUpdate, which uses it to restart the
	/// dissipation countdown.
	/// </summary>
	private bool m_healthUpdated;

	private const int FAKE_RANDOM = 123456789;
	
	/// <summary>
	/// Static and passed by ref to every FuzzedInt call, so all instances share one set of
	/// coefficients.
	/// </summary>
	public static FuzzingCoefficients buildingCoefficients = 
		new FuzzingCoefficients()
	{
		random = FAKE_RANDOM,
		xor1 = COUNT_XOR1,
		xor2 = COUNT_XOR2
	};
	
	/// <summary>
	/// State ids for m_stateMachine; InitOnceOnCreateNew registers handlers for STATE_IDLE and
	/// STATE_DESTROYED.
	/// </summary>
	static public int STATE_IDLE = 1;
	
	static public int STATE_DESTROYED = 2;
	
	static public int STATE_CLEANING_UP = 3;
	
	/// <summary>
	/// Fraction of max health below which UpdateHealth starts fire, e.g. 0.8 × 1000 = 800, so 799
	/// health ignites.
	/// </summary>
	static public float FIRE_HEALTH = 0.8f;
	
	/// <summary>
	/// Seconds without a health change after which FixedUpdate puts out a fire on a dead building,
	/// a wall, or any building at the peaceful home.
	/// </summary>
	public static float FIRE_DISSIPATE_TIME = 10f;
	
	private StateMachine2 m_stateMachine;	

	private bool m_dead= false;
	
	private EntityController ec= null;
	
	/// <summary>
	/// True only after StartFire found a particle manager; StopFire does nothing while this is
	/// false.
	/// </summary>
	private bool m_onFire;
	
	/// <summary>
	/// Set by FindHealthBonus when nearby boost buildings add any hit points; FillInfoBarDataList
	/// uses it to color the hitpoint title.
	/// </summary>
	private bool isBoosted;
	
	/// <summary>
	/// Percentage multiplier for unboosted max health; 100 means unchanged, and FindHealthBonus
	/// keeps it at least GlobalVars.MAX_DEBUFF_AMOUNT.
	/// </summary>
	private int m_healthBonus = 0;
	
	/// <summary>
	/// Flat hit points added after the percentage; FindHealthBonus sets it to a nonzero value only
	/// for town halls.
	/// </summary>
	private	int m_townHallHealthRoadBonus = 0;
	
	/// <summary>
	/// Records whether AudioMgr.Play reported success, so StopFire calls AudioMgr.Stop only for
	/// audio it started and FixedUpdate can retry playback.
	/// </summary>
	private bool isPlayingFireAudio;
	
	/// <summary>
	/// Guards StartRoadBuffMode and EndRoadBuffMode so the looped particle is started and stopped
	/// once each.
	/// </summary>
	private bool m_roadBuffMode;
	
	private FuzzedInt m_fuzzedHealth;
 
	/// <summary>
	/// The health bonus starts at 100, so until FindHealthBonus runs GetMaxHealth returns the
	/// unboosted maximum plus nothing.
	/// </summary>
	public BuildingHelper(EntityController ec)
	{
		m_fuzzedHealth = FuzzedInt.Create(ref buildingCoefficients, 0);
		
		this.ec = ec;
		m_health = 0;
		
		m_healthBonus = 100;
		
		m_townHallHealthRoadBonus = 0;
	}

	/// <summary>
	/// Reads the helper config from the owning entity's config; m_configMaxHealth depends on it for
	/// its list.
	/// </summary>
	public BuildingHelperConfig Config()
	{
		return ec.c.buildingHelperConfig;
	}
	
	/// <summary>
	/// Sets health from the entity's maximum and marks health as updated, which restarts the fire
	/// dissipation countdown on the next FixedUpdate.
	/// </summary>
	public void FillHealth()
	{
		m_healthUpdated = true;
		
		m_health = (int)ec.GetMaxHealth();
	}	
		
	public bool CanBeAttacked()
	{
		return !(IsDead());
	}

	public bool IsDead()
	{
		return m_dead;
	}
	
	public bool CanBeSelected()
	{
		return true;
	}
	
	/// <summary>
	/// Does nothing if the buff is already on or the entity's display is hidden, so a hidden
	/// building never gets the looped particle.
	/// </summary>
	public void StartRoadBuffMode(float time)
	{
		if(m_roadBuffMode || ec.display.IsHidden())
		{
			return;
		}
		
		// Town halls and roads use the road booster particle; every other building uses the
		// building buff particle. EndRoadBuffMode makes the same choice so it stops the particle
		// that was started.
		TagEnum particleConfig = (Tag.HasTag(ec, TagEnum.town_hall) || Tag.HasTag(ec, TagEnum.road))? TagEnum.boosterRoad: TagEnum.roadBuffBuilding;
		
		// Caravans with the building buff particle pass an extra true argument to
		// PlayBuffParticle.
		if(particleConfig == TagEnum.roadBuffBuilding && ec.HasTag(TagEnum.caravan))
		{
			ParticleEffectsMgr.instance.PlayBuffParticle(particleConfig, ec, true);
		}
		else
		{
			ParticleEffectsMgr.instance.PlayBuffParticle(particleConfig, ec);
		}
		
		m_roadBuffMode = true;
	}

	/// <summary>
	/// The flag is cleared before the particle is stopped, so a second call returns at once.
	/// </summary>
	public void EndRoadBuffMode()
	{
		if(!m_roadBuffMode)
		{
			return;
		}
		
		m_roadBuffMode = false;
		
		TagEnum particleConfig = (Tag.HasTag(ec, TagEnum.town_hall) || Tag.HasTag(ec, TagEnum.road))? TagEnum.boosterRoad : TagEnum.roadBuffBuilding;
		
		ParticleEffectsMgr.instance.StopLoopedParticle(particleConfig, ec);
	}
	
	/// <summary>
	/// Same as UpdateHealth with fire effects enabled.
	/// </summary>
	public void UpdateHealth(float delta) 
	{
		UpdateHealth(delta, true);
	}
	
	/// <summary>
	/// Applies a health change and reports death through m_dead, which the idle state handler then
	/// acts on.
	/// </summary>
	public void UpdateHealth(float delta, bool fireEffects)
	{
		m_healthUpdated = true;
		
		bool healthWasZeroBeforeUpdate = false;
		
		bool transitionFromAliveToDead = false;
		
		float prevHealthValue = m_health;
		
		if (m_health <= 0)
		{
			healthWasZeroBeforeUpdate = true;
		}
		
		// The delta is truncated to an int before adding, so -12.7 removes 12; the setter then
		// clamps the sum at 0.
		m_health += (int)delta;
		
		// Only a change from above 0 to 0 or below counts, so repeated damage on an already dead
		// building never re-triggers the death handling.
		transitionFromAliveToDead = ((prevHealthValue > 0) && (m_health <= 0));

		// In a real multiplayer attack, damage stats count at most the health the building had: at
		// 50 health, a hit of 80 records 50. Healing also passes the change check and is recorded
		// by its absolute value.
		if (Main.GetInstance().IsInRealMultiplayerPlayerAttack())
		{
			if (prevHealthValue != m_health)
			{
				float healthChanged = Mathf.Abs(delta);
				
				// In case the friend building's health is lower than the amount by which it's being lowered
				if (healthChanged > prevHealthValue)
				{
					healthChanged = prevHealthValue;
				}
				
				if (healthChanged > 0)
				{
					QuestMgr.AddLifetimeStat(TagEnum.event_damage_defenders_and_buildings, (int)healthChanged);
				}
			}
		}
		
		// A dying building that is an AoE source is removed from the AoE manager before m_dead is
		// set.
		if(transitionFromAliveToDead)
		{
			if(ec.IsAoeSource())
			{
				Main.GetInstance().aoeManager.UnregisterAoeSource(ec);
			}
			
			m_dead = true;
		}
		
		// Fire logic is skipped when fireEffects is false or when the building was already at 0
		// before this update.
		if(fireEffects && !healthWasZeroBeforeUpdate)
		{
			// Dropping to 0 ends any fire, and because m_dead is now set the start condition below
			// cannot pass either.
			if(m_health <= 0)
			{
				StopFire();
			}
			
			// Caravans, toll collectors and inactive game objects never ignite; the threshold uses
			// the entity's GetMaxHealth scaled by FIRE_HEALTH.
			if(!m_dead && !m_onFire && m_health < (ec.GetMaxHealth() * FIRE_HEALTH) && !ec.GetTagComponent().HasTag(TagEnum.caravan) && !ec.GetTagComponent().HasTag(TagEnum.toll_collector) && ec.gameObject.activeSelf)
			{
				StartFire();
			}
		}
	}
	
	/// <summary>
	/// Shows the same fire effect as damage fire, with no health threshold check.
	/// </summary>
	public void PlayRegenerativeFire()
	{
		StartFire();
	}
	
	public void StopRegenerativeFire()
	{
		StopFire();
	}
    
	private TagEnum GetFireParticle()
	{
		return TagEnum.fire;
	} 
    
	/// <summary>
	/// Walls never show fire; without a particle manager no effect, audio or on-fire flag is set.
	/// </summary>
	private void StartFire()
	{
		if (ec.HasTag(TagEnum.wall))
			return;

		if (ParticleEffectsMgr.instance != null)
		{
			ParticleEffectsMgr.instance.PlayBuffParticle(GetFireParticle(), ec);
			isPlayingFireAudio = AudioMgr.Play(TagEnum.building, AudioClipAction.OnFire);
			m_onFire = true;
		}

	}

	/// <summary>
	/// The wall check mirrors StartFire, and the audio stop is skipped when the start reported no
	/// audio.
	/// </summary>
	public void StopFire()
	{
		if (ec.HasTag(TagEnum.wall))
			return;

		if(m_onFire){
			ParticleEffectsMgr.instance.StopLoopedParticle(GetFireParticle(), ec);
			if(isPlayingFireAudio){
				AudioMgr.Stop(TagEnum.building, AudioClipAction.OnFire);
			}
			m_onFire = false;
			isPlayingFireAudio = false;
		}
	}
	
	/// <summary>
	/// Compares against this class's GetMaxHealth, which may return the battle-time cached value.
	/// </summary>
	public bool IsAtFullHealth()
	{
		return (m_health >= GetMaxHealth());
	}

	/// <summary>
	/// Never reports below zero.
	/// </summary>
	public float GetHealth()
	{
		return Mathf.Max(m_health,0);
	}

	/// <summary>
	/// Result = unboosted × m_healthBonus / 100 + road bonus, in integer math; e.g. 1000 × 150 /
	/// 100 + 200 = 1700. While a battle rages the first result is cached and returned without
	/// recomputation, so a later FindHealthBonus change does not show until the cache is cleared.
	/// </summary>
	public int GetMaxHealth()
	{
		using( new ScopeProfiler("BuildingHelper.GetMaxHealth") )
		{
			bool isBattleRaging = false;
			try
			{
				// If this throws, the building is treated as not raging: nothing is cached and the
				// value is recomputed.
				isBattleRaging = Main.GetInstance().battleMgr.IsBattleRaging();
			}
			catch (Exception exception)
			{
				// Unfortunately, the BattleMgr.battleType property needs to happen before some
				// of the code that references the BattleMgr.attacker property, because the value
				// of the attacker is determined by the battleType. But, that's pretty tough to
				// reorganize now, so we'll just deal with this try/catch any exception
				DBG.Log(exception.Message);
			}
			
			// We will cache the maxHealth as long as we are raging, because if it 
			// is calculated during a non-raging mode, it grabs the incorrect defender.
			// Also, it should be a safe optimization because raging.
			if (isBattleRaging && this.m_cachedMaxHealth != DEFAULT_MAX_HEALTH_CACHE)
			{
				return this.m_cachedMaxHealth;
			}
			
			int unboostedHealth = GetUnboostedMaxHealth();
			
			int maxHealth = ((unboostedHealth * m_healthBonus)/100) + m_townHallHealthRoadBonus;
			
			// Outside a raging battle the cache is reset to the sentinel, so a value from a
			// non-raging call is never reused.
			this.m_cachedMaxHealth = isBattleRaging ? 
				maxHealth : 
				int.MinValue;
			
			return maxHealth;
		}
	}
	
	/// <summary>
	/// Rebuilds m_healthBonus as a percentage starting at 100 plus every applicable stat bonus, and
	/// m_townHallHealthRoadBonus as a flat amount. It must run before GetMaxHealth to take effect,
	/// and again whenever stats, tags, nearby boosts or battle context change.
	/// </summary>
	public void FindHealthBonus()
	{
		using( new ScopeProfiler("BuildingHelper.FindHealthBonus") )
		{
			// GetTotalStat values are read as percentage points added to the 100 base, e.g. 20
			// raises the multiplier to 120.
			int health_bonus = ec.pm.GetTotalStat (TagEnum.BUILDING_HEALTH_BONUS);

			// Each tag-gated bonus is 0 for buildings without the tag, so a building may collect
			// several of them at once.
			int templeDefenseHealthBonus = ec.GetTagComponent ().HasTag (TagEnum.defensive) ? ec.pm.GetTotalStat (TagEnum.TEMPLE_DEFENSE) : 0;
			
			int connectedRoadHealthBonus = ec.m_stats.Get (TagEnum.CONNECTED_ROAD_HP);
			
			int farmHealth = ec.GetTagComponent ().HasTag (TagEnum.food_mine) ? ec.pm.GetTotalStat (TagEnum.FARM_HEALTH_BONUS) : 0;
			
			int caravanHealth = ec.GetTagComponent ().HasTag (TagEnum.caravan) ? ec.pm.GetTotalStat (TagEnum.CARAVAN_HEALTH_BONUS) : 0;

			int mill_health = ec.GetTagComponent ().HasTag (TagEnum.food_storage) ? ec.pm.GetTotalStat (TagEnum.MILL_HEALTH_BONUS) : 0;

			int market_health = ec.GetTagComponent ().HasTag (TagEnum.gold_mine) ? ec.pm.GetTotalStat (TagEnum.MARKET_HEALTH_BONUS) : 0;
			
			int storehouse_health = ec.GetTagComponent ().HasTag (TagEnum.trade_good_storage) ? ec.pm.GetTotalStat (TagEnum.STOREHOUSE_HEALTH_BONUS) : 0;
			// Castle tower hitpoints
			int castle_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.castle) ? ec.pm.GetTotalStat (TagEnum.TECH_CASTLE_HITPOINT_BONUS) : 0;
			// Ballista tower hitpoints
			int ballista_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.defender_tower_heavy) ? ec.pm.GetTotalStat (TagEnum.TECH_BALLISTA_HITPOINT_BONUS) : 0;
			// Redoubt tower hitpoints
			int redoubt_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.tower_redoubt) ? ec.pm.GetTotalStat (TagEnum.TECH_REDOUBT_HITPOINT_BONUS) : 0;
			// Archer tower hitpoints
			int archer_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.defender_tower_archer) ? ec.pm.GetTotalStat (TagEnum.TECH_TOWER_HITPOINT_BONUS) : 0;
			// Cannon tower hitpoints
			int cannon_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.cannon) ? ec.pm.GetTotalStat (TagEnum.TECH_CANNON_HITPOINT_BONUS) : 0;
			// Garrison tower hitpoints
			int garrison_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.defender_tower_soldier) ? ec.pm.GetTotalStat (TagEnum.TECH_GARRISON_HITPOINT_BONUS) : 0; 
			// Stable tower hitpoints
			int stable_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.defender_tower_cavalry) ? ec.pm.GetTotalStat (TagEnum.TECH_STABLE_HITPOINT_BONUS) : 0; 
			//Town Center Hitpoints
			int townCenter_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.town_hall) ? ec.pm.GetTotalStat (TagEnum.TECH_TOWNCENTER_HITPOINT_BONUS) : 0;
			//arsenal hitpoints
			int arsenal_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.armory) ? ec.pm.GetTotalStat (TagEnum.TECH_BLACKSMITH_HITPOINT_BONUS) : 0;		
			// temple hp
			int temple_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.temple) ? ec.pm.GetTotalStat (TagEnum.TECH_TEMPLE_HITPOINT_BONUS) : 0;
			//wall hp
			int wall_hp = ec.GetTagComponent ().HasTag (TagEnum.wall) ? ec.pm.GetTotalStat (TagEnum.TECH_WALL_HITPOINT_BONUS) : 0;
			//house
			int house_hp = ec.GetTagComponent ().HasTag (TagEnum.citizen_home) ? ec.pm.GetTotalStat (TagEnum.TECH_HOUSE_HITPOINT_BONUS) : 0;
			// forbidden city
			int forbidden_hp = ec.HasTag (TagEnum.wonder_forbidden_city) ? ec.pm.GetTotalStat (TagEnum.TECH_WONDER_TOWNCENTER_HITPOINT_BONUS) : 0;
			int factory_hp = (ec.HasTag (TagEnum.oil_barracks))?  ec.pm.GetTotalStat (TagEnum.TECH_FACTORY_BUILDING_HEALTH_BONUS): 0;
			// oil mine, oil storage hp
			bool isOilMine = ec.HasTag (TagEnum.oil_mine);

			// An oil mine collects both its own bonus and the shared oil building bonus; oil
			// storage gets only the shared one.
			int oil_mine_hp =  isOilMine ? ec.pm.GetTotalStat (TagEnum.TECH_OIL_MINE_HITPOINT_BONUS) : 0;
			bool isOilBuilding = isOilMine || ec.GetTagComponent ().HasTag (TagEnum.oil_storage);
			int oil_building_hp = isOilBuilding ?  ec.pm.GetTotalStat (TagEnum.TECH_OIL_BUILDING_HITPOINT_BONUS): 0;
			int towerSilo_hitpoint = ec.HasTag (TagEnum.tower_silo) ? ec.pm.GetTotalStat (TagEnum.TECH_TOWER_SILO_HITPOINT_BONUS) : 0;
			// elite defender tower hitpoints
			int elite_hitpoint = ec.GetTagComponent ().HasTag (TagEnum.defender_tower_elite) ? ec.pm.GetTotalStat (TagEnum.TECH_DEFENDER_TOWER_ELITE_HITPOINT_BONUS) : 0;
			// air defender tower hitpoints
            int air_hitpoint = ec.GetTagComponent().HasTag(TagEnum.tower_air) ? ec.pm.GetTotalStat(TagEnum.TECH_TOWER_AIR_HITPOINT_BONUS) : 0;
			// power plant hitpoints
            int power_hitpoint = ec.GetTagComponent().HasTag(TagEnum.power_plant) ? ec.pm.GetTotalStat(TagEnum.TECH_POWERPLANT_HITPOINT_BONUS) : 0;

			//sniper hp bonuses
			int sniper_hitpoint = (ec.HasTag(TagEnum.defender_tower_sniper)) ? ec.pm.GetTotalStat(TagEnum.TECH_SNIPER_TOWER_HEALTH_BONUS) : 0;
			
			// wonder
			int wonder_hitpoint = 0;
			
			// Only the first matching era tag in this order adds a wonder bonus.
			if (ec.HasTag (TagEnum.wonder))
			{
				if (ec.GetTagComponent ().HasTag (TagEnum.wonder_bronze))
				{
					wonder_hitpoint += ec.pm.GetTotalStat (TagEnum.TECH_BRONZE_WONDER_HITPOINT_BONUS);
				}
				else if (ec.GetTagComponent ().HasTag (TagEnum.wonder_classical))
				{
					wonder_hitpoint += ec.pm.GetTotalStat (TagEnum.TECH_CLASSICAL_WONDER_HITPOINT_BONUS);
				}
				else if (ec.GetTagComponent ().HasTag (TagEnum.wonder_gunpowder))
				{
					wonder_hitpoint += ec.pm.GetTotalStat (TagEnum.TECH_GUNPOWDER_WONDER_HITPOINT_BONUS);
				}
				else if (ec.GetTagComponent ().HasTag (TagEnum.wonder_industrial))
				{
					wonder_hitpoint += ec.pm.GetTotalStat (TagEnum.TECH_INDUSTRIAL_WONDER_HITPOINT_BONUS);
				}
				else if (ec.GetTagComponent ().HasTag (TagEnum.wonder_atomic))
				{
					wonder_hitpoint += ec.pm.GetTotalStat (TagEnum.TECH_ATOMIC_WONDER_HITPOINT_BONUS);
				}
			}
			
			// check for boost, if it is within range, set the ef
			int boost_hp = 0;
			
			// Every boost building within its own range of this building adds its amounts. Walls
			// skip the general hit-point boost but receive the wall-specific one, and storages,
			// defensive, castle and barracks buildings add their category boosts on top.
			IList<EntityController> boostEntityList = Main.GetInstance().tagQuery.Get(TagEnum.boost);
			
			foreach (EntityController boostBuilding in boostEntityList)
			{
				if (Util.AttackerRangeCheck(this.ec, boostBuilding, boostBuilding.GetRange()))
				{
					if (!ec.GetTagComponent().HasTag(TagEnum.wall))
					{
						boost_hp += boostBuilding.GetBoostAmount(TagEnum.boost_hitpoints, TagEnum.NULL);
					}
					
					if(ec.GetTagComponent().HasTag(TagEnum.food_storage) || Tag.HasTag(ec, TagEnum.market) || Tag.HasTag(ec, TagEnum.gold_storage_2) || ec.GetTagComponent().HasTag(TagEnum.trade_good_storage) || ec.GetTagComponent().HasTag(TagEnum.oil_storage))
					{
						boost_hp += boostBuilding.GetBoostAmount(TagEnum.boost_storage_hitpoints, TagEnum.NULL);
					}
					
					if(ec.GetTagComponent().HasTag(TagEnum.defensive))
					{
						boost_hp += boostBuilding.GetBoostAmount(TagEnum.boost_defense_hitpoints, TagEnum.NULL);
					}
					
					if(ec.GetTagComponent().HasTag(TagEnum.castle))
					{
						boost_hp += boostBuilding.GetBoostAmount(TagEnum.boost_castle_hitpoints, TagEnum.NULL);
					}
					
					if(ec.GetTagComponent().HasTag(TagEnum.barracks))
					{
						boost_hp += boostBuilding.GetBoostAmount(TagEnum.boost_barracks_hitpoints, TagEnum.NULL);
					}
					
					if(ec.GetTagComponent().HasTag(TagEnum.wall))
					{
						boost_hp += boostBuilding.GetBoostAmount(TagEnum.boost_wall_hitpoints, TagEnum.NULL);
					}
				}
			}
			
			// Only boost hit points decide the bonus coloring; other bonuses do not set it.
			isBoosted = boost_hp > 0 ? true : false;

			int coalitionTroopHealthBonus= 0;
			
			bool isHome= Main.GetInstance().IsAtPeacefulHome();
			
			// Coalition bonuses apply only away from the peaceful home and when Main allows
			// coalitions; they stack for each matching category.
			if(!isHome && Main.GetInstance().ShouldApplyCoalitions())
			{
				if(ec.GetTagComponent().HasTag(TagEnum.wall))
				{
					coalitionTroopHealthBonus+= 
						ec.pm.GetTotalStat(
							TagEnum.boost_coalition_wall_health);
				}
				
				if(ec.GetTagComponent().HasTag(TagEnum.defensive))
				{
					coalitionTroopHealthBonus+= 
						ec.pm.GetTotalStat(
							TagEnum.boost_coalition_defensive_building_health);
				}
				
				if(ec.GetTagComponent().HasTag(TagEnum.tower_air))
				{
					coalitionTroopHealthBonus+= 
						ec.pm.GetTotalStat(
							TagEnum.boost_coalition_air_defense_health);
				}
				
				if(ec.GetTagComponent().HasTag(TagEnum.town_hall))
				{
					coalitionTroopHealthBonus+= 
						ec.pm.GetTotalStat(
							TagEnum.boost_coalition_towncenter_health);
				}
				
				if(ec.HasTag(TagEnum.defender_tower_soldier)||
				   ec.HasTag(TagEnum.defender_tower_cavalry)||
				   ec.HasTag(TagEnum.defender_tower_elite)||
				   ec.HasTag(TagEnum.defender_tower_bazooka))
				{
					coalitionTroopHealthBonus+= 
						ec.pm.GetTotalStat(
							TagEnum.boost_coalition_defender_factory_health);
				}
			}
           	int unversityHealthBonus = GetUniversityHealthBonus();
			// Sum of all percentage bonuses; e.g. base 100 with a 20 stat bonus and a 15 boost
			// gives 135, i.e. 135% of unboosted health.
			int technologyHealthBonus = 100 + health_bonus + templeDefenseHealthBonus + connectedRoadHealthBonus + farmHealth + caravanHealth + mill_health + market_health + storehouse_health + boost_hp + ballista_hitpoint + redoubt_hitpoint + castle_hitpoint + archer_hitpoint + cannon_hitpoint + garrison_hitpoint + stable_hitpoint + townCenter_hitpoint + arsenal_hitpoint + temple_hitpoint + house_hp + wall_hp + oil_building_hp +oil_mine_hp + elite_hitpoint + air_hitpoint + power_hitpoint + forbidden_hp + coalitionTroopHealthBonus +
                unversityHealthBonus + wonder_hitpoint + sniper_hitpoint + towerSilo_hitpoint + factory_hp;

			// Technology Artifacts Upgrade
			technologyHealthBonus += (int)Util.GetArtifactHealthBonus(ec.pm, ec.entityId, ec);
			
			// Away from home, the attacker model's artifact reduction lowers the percentage; the
			// floor applied at the end keeps this from reaching zero.
			if (!Main.GetInstance().IsAtPeacefulHome())
			{
				technologyHealthBonus -= (int)Util.GetArtifactHealthReduction(Main.GetInstance().battleMgr.GetAttackerModel(), ec.entityId, ec);				
			}
			
			// add the bonus for defense health to the townhall and roads, is 0 for non townhalls/roads
			int townHallHealthRoadBonus = 0;
			int roadHealthBonus = 0;
			int roadTHBonus = 0;
			
			// Only town halls get the flat road bonus, which the tech bonus then raises by a
			// percentage: 200 with tech 25 becomes 200 + 200 × 25 / 100 = 250.
			if (ec.GetTagComponent().HasTag(TagEnum.town_hall))
			{
				townHallHealthRoadBonus += ec.pm.GetTotalStat(TagEnum.ROAD_HEALTH_BONUS);
				roadHealthBonus = townHallHealthRoadBonus;
				int roadTHTechBonus = ec.pm.GetTotalStat(TagEnum.TECH_ROAD_HEALTH_BONUS);
				roadTHBonus = roadTHTechBonus;
				
				if (roadTHTechBonus > 0)
				{
					townHallHealthRoadBonus += (int)((townHallHealthRoadBonus * roadTHTechBonus)/100);
				}
			}
			
			// World war alliance perks add two more percentages, only away from home.
			if (!isHome && Main.GetInstance().battleMgr.IsWorldWar())
			{
				technologyHealthBonus += ec.pm.GetTotalStat(TagEnum.alliance_perk_war_building_hp_and_damage);
				technologyHealthBonus += ec.pm.GetTotalStat(TagEnum.alliance_perk_war_base_building_health);
			}
			
			m_healthBonus = technologyHealthBonus;
			
			m_townHallHealthRoadBonus = townHallHealthRoadBonus;
			// Make sure we have a value so bombs won't do 0 damage
			m_healthBonus = Mathf.Max(m_healthBonus, (int)GlobalVars.MAX_DEBUFF_AMOUNT);
		}
    }
	
	/// <summary>
	/// Returns the bonus for the first matching tag in the order library, cavalry tower, soldier
	/// tower, university, so a building gets at most one of these.
	/// </summary>
	public int GetUniversityHealthBonus()
	{
		if (ec.GetTagComponent().HasTag(TagEnum.library))
		{
			return ec.pm.GetTotalStat(TagEnum.TECH_LIBRARY_HITPOINT_BONUS);
		}
		else if (ec.GetTagComponent().HasTag(TagEnum.defender_tower_cavalry))
		{
			return ec.pm.GetTotalStat(TagEnum.TECH_DEFENDER_TOWER_CAVALRY_HITPOINT_BONUS);
		}
		else if (ec.GetTagComponent().HasTag(TagEnum.defender_tower_soldier))
		{
			return ec.pm.GetTotalStat(TagEnum.TECH_DEFENDER_TOWER_SOLDIER_HITPOINT_BONUS);
		}
		else if (ec.GetTagComponent().HasTag(TagEnum.university))
		{
			return ec.pm.GetTotalStat(TagEnum.TECH_UNIVERSITY_HITPOINT_BONUS);
		}
		return 0;
	}
	
	/// <summary>
	/// Level health comes from the entity's max stats, with the config value as fallback when that
	/// is 0. Unconstructed buildings get 20% of it, e.g. 1000 becomes 200.
	/// </summary>
	public int GetUnboostedMaxHealth()
	{
		int levelHealth = ec.m_maxStats.Get (TagEnum.HEALTH);			
		if (levelHealth == 0) 
		{
			levelHealth = m_configMaxHealth;
		}
		
		if (!ec.IsConstructed())
		{
			levelHealth = (levelHealth * 20) / 100;
		}
		
		return levelHealth;
	}
	
	/// <summary>
	/// Caps the value at this class's GetMaxHealth; the health setter clamps negatives to 0.
	/// </summary>
	public void SetHealth(int val)
	{
		m_health = (int)Mathf.Min(val, GetMaxHealth());
	}
	
	/// <summary>
	/// Recomputes bonuses first so the bar shows current values, and tops up health at the peaceful
	/// home whenever it differs from the maximum.
	/// </summary>
	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList, bool includeBonuses)
	{
		FindHealthBonus();			
		
		if(Main.GetInstance().IsAtPeacefulHome() && m_health != GetMaxHealth())
		{
			FillHealth();
		}
		
		// Roads and traps get no hitpoint bar.
		if(!ec.GetTagComponent().HasTag(TagEnum.road) && !ec.GetTagComponent().HasTag(TagEnum.trap))
		{
			InfoBarData infoBarData;
			infoBarData = new InfoBarData();
			infoBarData.max = ec.GetMaxHealth();
			infoBarData.current = ec.GetHealth();
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_hitpoints");

			// Boosted buildings show their current health wrapped in the bonus color markup.
			if (isBoosted)
			{
				infoBarData.title = (UIMarkup.bonusColor + NumericFormatter.ToDelimitedString(infoBarData.current) + UIMarkup.endMarkup);
			}
			else
			{
				infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current);
			}
			
			infoBarData.spriteId = "icon_action_hitpoints";

			infoBarDataList.Add(infoBarData);
		}
		
		//add factory bonus to infoBarData List.
		if (ec.GetTagComponent().HasTag(TagEnum.oil_barracks))
        {
            // Factory troop bonuses for the current level are listed only when positive.
            int factoryHpBonus = ec.GetCurrentLevelAmount(TagEnum.FACTORY_TROOP_HEALTH_BONUS);
            int factoryAtkBonus = ec.GetCurrentLevelAmount(TagEnum.FACTORY_TROOP_ATTACK_BONUS);

            if (factoryHpBonus > 0)
            {
                InfoBarData factoryBonus;
                factoryBonus = new InfoBarData();
                factoryBonus.spriteId = "icon_action_hitpoints";
                factoryBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_factory_health_bonus");
                factoryBonus.title = "+" + NumericFormatter.ToDelimitedString(factoryHpBonus) + "%";
                infoBarDataList.Add(factoryBonus);
            }

            if (factoryAtkBonus > 0)
            {
                InfoBarData factoryBonus;
                factoryBonus = new InfoBarData();
                factoryBonus.spriteId = "icon_action_dps";
                factoryBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_factory_attack_bonus");
                factoryBonus.title = "+" + NumericFormatter.ToDelimitedString(factoryAtkBonus) + "%";
                infoBarDataList.Add(factoryBonus);
            }

			// The attack bonus entry appears only when a constructed Brandenburg Gate exists; if
			// several bonuses share the key, the last one in the list decides the amount.
			EntityController wonder = Main.GetInstance().tagQuery.GetOne(TagEnum.wonder_brandenberg_gate);

			if (wonder != null && wonder.IsConstructed())
			{
				int wonderBonusAmount = 0;

				EntityConfig config = EntityConfig.Get(TagEnum.wonder_brandenberg_gate);

				List<WonderBonus> list = config.wonderHelperConfig.wonderBonuses[TagEnum.wonder_player_stat];

				foreach (WonderBonus bonus in list)
				{
					if (bonus.key == TagEnum.FACTORY_TROOP_ATTACK_BONUS)
					{
						wonderBonusAmount = bonus.GetAmountWithTechModifier(ec.pm);
					}  
				}

				if (wonderBonusAmount > 0)
				{
					InfoBarData wonderBonus;

					wonderBonus = new InfoBarData();
					wonderBonus.spriteId = "icon_action_dps";
					wonderBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_brandenburg_gate_attack_bonus");
					wonderBonus.title = "+" + NumericFormatter.ToDelimitedString(wonderBonusAmount) + "%";
					infoBarDataList.Add(wonderBonus);
				}
			}
		}
		//add air barracks bonus to infoBarData List.
		if (ec.GetTagComponent().HasTag(TagEnum.air_barracks))
        {
            int airBarracksHP = ec.GetCurrentLevelAmount(TagEnum.AIRSTRIP_TROOP_HEALTH_BONUS);
            int airBarracksAtk = ec.GetCurrentLevelAmount(TagEnum.AIRSTRIP_TROOP_ATTACK_BONUS);

            if (airBarracksHP > 0)
            {
                InfoBarData barracksBonus;
                barracksBonus = new InfoBarData();
                barracksBonus.spriteId = "icon_action_hitpoints";
                barracksBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_airstrip_health_bonus");
                barracksBonus.title = "+" + NumericFormatter.ToDelimitedString(airBarracksHP) + "%";
                infoBarDataList.Add(barracksBonus);
            }

            if (airBarracksAtk > 0)
            {
                InfoBarData barracksBonus;
                barracksBonus = new InfoBarData();
                barracksBonus.spriteId = "icon_action_dps";
                barracksBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_airstrip_attack_bonus");
                barracksBonus.title = "+" + NumericFormatter.ToDelimitedString(airBarracksAtk) + "%";
                infoBarDataList.Add(barracksBonus);
            }

			// Same pattern for airstrips, using the Statue of Liberty's airstrip attack bonus.
			EntityController wonder = Main.GetInstance().tagQuery.GetOne(TagEnum.wonder_statue_of_liberty);

			if (wonder != null && wonder.IsConstructed())
			{
				int wonderBonusAmount = 0;

				EntityConfig config = EntityConfig.Get(TagEnum.wonder_statue_of_liberty);

				List<WonderBonus> list = config.wonderHelperConfig.wonderBonuses[TagEnum.wonder_player_stat];

				foreach (WonderBonus bonus in list)
				{
					if (bonus.key == TagEnum.AIRSTRIP_TROOP_ATTACK_BONUS)
					{
						wonderBonusAmount = bonus.GetAmountWithTechModifier(ec.pm);
					}
				}

				if (wonderBonusAmount > 0)
				{
					InfoBarData wonderBonus;

					wonderBonus = new InfoBarData();
					wonderBonus.spriteId = "icon_action_dps";
					wonderBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_statue_liberty_attack_bonus");
					wonderBonus.title = "+" + NumericFormatter.ToDelimitedString(wonderBonusAmount) + "%";
					infoBarDataList.Add(wonderBonus);
				}
			}
		}
	}
	
	/// <summary>
	/// Builds the upgrade preview: the bar's maximum is the entity's max-level health, and the
	/// next-level gain is shown only when positive.
	/// </summary>
	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		if(!ec.GetTagComponent().HasTag(TagEnum.road) && !ec.GetTagComponent().HasTag(TagEnum.trap))
		{
			InfoBarData infoBarData;
			infoBarData = new InfoBarData();
			infoBarData.max = ec.GetMaxLevelAmount(TagEnum.HEALTH);
			infoBarData.current = ec.GetHealth();
			infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_hitpoints");
			infoBarData.title = NumericFormatter.ToDelimitedString(infoBarData.current);
			
			int amount = ec.GetNextLevelAmount(TagEnum.HEALTH);
			if (amount > 0)
			{
				infoBarData.changedAmount = NumericFormatter.ToDelimitedString(amount);
			}
			infoBarData.spriteId = "icon_action_hitpoints";

			infoBarDataList.Add(infoBarData);
		}
		
		//add factory bonus to infoBarData List.
		if (ec.GetTagComponent().HasTag(TagEnum.oil_barracks))
        {
            // Factory and airstrip entries show next-level amounts and are added only when above
            // zero.
            int oilBuildingHP = ec.GetNextLevelAmount(TagEnum.FACTORY_TROOP_HEALTH_BONUS);
            int oilBuildingAtk = ec.GetNextLevelAmount(TagEnum.FACTORY_TROOP_ATTACK_BONUS);

            if (oilBuildingHP > 0)
            {
                InfoBarData factoryBonus;
                factoryBonus = new InfoBarData();
                factoryBonus.spriteId = "icon_action_hitpoints";
                factoryBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_factory_health_bonus");
                factoryBonus.title = "+" + NumericFormatter.ToDelimitedString(oilBuildingHP) + "%";
                infoBarDataList.Add(factoryBonus);
            }

            if (oilBuildingAtk > 0)
            {
                InfoBarData factoryBonus;
                factoryBonus = new InfoBarData();
                factoryBonus.spriteId = "icon_action_dps";
                factoryBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_factory_attack_bonus");
                factoryBonus.title = "+" + NumericFormatter.ToDelimitedString(oilBuildingAtk) + "%";
                infoBarDataList.Add(factoryBonus);
            }
        }

        //add air barracks bonus to infoBarData List.
        if (ec.GetTagComponent().HasTag(TagEnum.air_barracks))
        {
            int airBarracksHP = ec.GetNextLevelAmount(TagEnum.AIRSTRIP_TROOP_HEALTH_BONUS);
            int airBarracksAtk = ec.GetNextLevelAmount(TagEnum.AIRSTRIP_TROOP_ATTACK_BONUS);

            if (airBarracksHP > 0)
            {
                InfoBarData barracksBonus;
                barracksBonus = new InfoBarData();
                barracksBonus.spriteId = "icon_action_hitpoints";
                barracksBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_airstrip_health_bonus");
                barracksBonus.title = "+" + NumericFormatter.ToDelimitedString(airBarracksHP) + "%";
                infoBarDataList.Add(barracksBonus);
            }

            if (airBarracksAtk > 0)
            {
                InfoBarData barracksBonus;
                barracksBonus = new InfoBarData();
                barracksBonus.spriteId = "icon_action_dps";
                barracksBonus.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_airstrip_attack_bonus");
                barracksBonus.title = "+" + NumericFormatter.ToDelimitedString(airBarracksAtk) + "%";
                infoBarDataList.Add(barracksBonus);
            }
        }
	}
	
	/// <summary>
	/// Ticks the state machine if InitOnceOnCreateNew has built it, then handles fire dissipation.
	/// </summary>
	public void FixedUpdate() 
	{
		if (m_stateMachine != null)
		{
			m_stateMachine.Tick();
		}

		if(m_onFire)
		{
			// Dissipation applies only to dead buildings, walls, or any building at the peaceful
			// home; a live burning building in battle keeps burning.
			if(IsDead() || ec.IsWall() || Main.GetInstance().IsAtPeacefulHome())
			{
				// The first tick after a health change stamps the time, so every change pushes the
				// deadline back. With the last stamp at 100, the fire stops on the first tick
				// after 110.
				if(m_healthUpdated)
				{
					m_timeSinceHealthChange = Main.getTime();
					
					m_healthUpdated = false;
				}
				else if((m_timeSinceHealthChange + FIRE_DISSIPATE_TIME) < Main.getTime())
				{
					StopFire();
				}
				else if(!isPlayingFireAudio)
				{
					// Until the deadline passes, fire audio that is not playing is retried every
					// tick.
					isPlayingFireAudio = AudioMgr.Play(TagEnum.building, AudioClipAction.OnFire);
				}
			}
		}
	}

	// Initialize on first creation. Happens once per entity creation
	public void InitOnceOnCreateNew()
	{
		IsoBody m_isoBody = ec.isobody;
		
		// Must run before Reset, which uses the state machine without a null check.
		m_stateMachine = new StateMachine2(3);

		// The idle handler turns a death into the destroyed state with destroy particles at the
		// isobody's screen position. A regenerating entity is revived instead and stays idle.
		m_stateMachine.register(STATE_IDLE, 2, delegate() {	
			
			if(IsDead())
			{
				if(!ec.IsRegenerating())
				{
					m_stateMachine.nextState = STATE_DESTROYED;
					
					ec.FireDestroyParticles(IsoTransform.iso2Screen(m_isoBody.position), (int)m_isoBody.box.x);
				}
				else
				{
					m_dead = false;
					
					m_stateMachine.nextState = STATE_IDLE;
				}
			}
			
			return;
		});

		// The destroyed state has an empty handler, so the machine stays there until Reset forces
		// idle.
		m_stateMachine.register(STATE_DESTROYED, 0, delegate() {			
			return;
		});
	}

	/// <summary>
	/// Removes collision and the world entry and records the death with the battle manager before
	/// changing visuals.
	/// </summary>
	public void OnDeath() {

		IsoBody m_isoBody = ec.isobody;
		m_isoBody.DestroyCollision ();

		Main.GetInstance().m_world.RemoveObjectBuilding(ec);

		Main.GetInstance().battleMgr.RecordDeath(ec);

		// Caravans switch to their die display state; other buildings load the destroyed image and
		// drop the secondary display layer.
		if (ec.entityId == TagEnum.caravan) {
			ec.ChangeDisplayState (TagEnum.die, TagEnum.NULL);
		} else {
			// Any exception from the display changes is logged as severe and swallowed, so death
			// handling completes even without a destroyed image.
			try{
				// set destroyed image
				ec.display.changeState(ec.GetDestroyedState());
				
				ec.display.RemoveCurrentState("secondary");
				
				ec.ChangeDisplayState(TagEnum.die);
			}catch(Exception)
			{
				DBG.Log("No destroyed image for: " + ec.gameObject.name, DBG.LogSeverity.SEVERE);
			}
		}
	}
	
	/// <summary>
	/// Citizens working at this building pause while it moves; OnMoveComplete sends them to the new
	/// spot.
	/// </summary>
	public void OnMoveStart()
	{
		List<EntityController> citizensWaitingOnOriginalPosition = Main.GetInstance ().citizenManager.GetCitizensOnJob (ec);
		
		if(citizensWaitingOnOriginalPosition.Count>0)
		{
			foreach(EntityController citizenWaiting in citizensWaitingOnOriginalPosition)
			{
				citizenWaiting.WaitWhileJobTargetMoving();
			}
		}
	}
	
	public void OnMoveComplete(bool saveEntity, bool showMessages = true)
	{
		// Town hall connections are rechecked after every move, with messages shown only if
		// requested.
		if(Util.GetCurrentWorldTownHall()!=null)
		{
			Util.GetCurrentWorldTownHall().CheckTownHallConnections(showMessages);
		}
		
		{
			// The entity is saved only when requested and not during a building purchase.
			if (saveEntity && !GlobalVars.isPurchasingBuilding) 
			{
				Main.GetInstance().UpdateEntity(ec);
			}
			
			List<EntityController> citizensWaitingOnOriginalPosition = Main.GetInstance ().citizenManager.GetCitizensOnJob (ec);
			
			if(citizensWaitingOnOriginalPosition.Count>0)
			{
				foreach(EntityController citizenWaiting in citizensWaitingOnOriginalPosition)
				{
					citizenWaiting.RushToMovedJobTarget();
				}
			}
		}
	}
	
	/// <summary>
	/// Forces both current and next state to idle and clears the max-health cache so the next call
	/// recomputes.
	/// </summary>
	public void Reset(){
		
		this.StopFire();
		
		m_dead = false;

		m_stateMachine.nextState = m_stateMachine.currentState = STATE_IDLE;

		m_cachedMaxHealth = DEFAULT_MAX_HEALTH_CACHE;

		// With a zero delta this cannot flip m_dead or start fire; it mainly sets m_healthUpdated
		// so the dissipation countdown restarts.
		UpdateHealth(0, false);
	}
	
    /// <summary>
    /// Defender buildings take the defender color when they enter the simulation.
    /// </summary>
    public void OnAddedToSimulation()
    {
        ec.SetEntityColor(Util.GetDefenderColor());
    }
    public void OnPostAddedToSimulation()
    {
        // Bonuses are computed before SetHealth so its cap uses the boosted maximum, and
        // regeneration starts from that value.
        FindHealthBonus();
        SetHealth(ec.m_stats.Get(TagEnum.HEALTH));
        
		ec.RegenerateHealth();
    }
	
	/// <summary>
	/// Stops fire and any road buff particle when the building leaves the simulation.
	/// </summary>
	public void OnRemovedFromSimulation()
	{
		this.StopFire();
		
		EndRoadBuffMode();
	}
}
