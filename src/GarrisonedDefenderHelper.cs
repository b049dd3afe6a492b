/*
 * Spawns, positions, animates and removes the defender entities shown inside a garrisoned
 * building, the EntityController ec. A placement table gives each defender slot a unit type and an
 * offset. The table is picked by building level and, for a fort, by how many generals are active.
 * CreateGarrisonedDefender fills slots in order, with m_defendersCreated as the next slot index
 * and m_generalsCreated as the index of the next general to spawn. OnAddedToSimulation must run
 * first because it allocates m_defenders, which several methods iterate without a null check.
 * FixedUpdate turns defenders toward the current target, or with no target gives them new random
 * facings on a cooldown, and FireProjectile chooses which defender is shown shooting.
 */
using System.Collections.Generic;
using UnityEngine;

public class GarrisonedDefenderHelper {
	private bool m_pauseUpdates = false;
	/// <summary>
	/// Slot last chosen by FireProjectile; ChangeDefenderDirections leaves this one's display state
	/// alone so its attack animation is not replaced by idle.
	/// </summary>
	private int m_attackerIndex = 0;
	/// <summary>
	/// Number of slots filled, and also the index of the next placement entry
	/// CreateGarrisonedDefender reads; it rises and falls together with m_defenders.Count.
	/// </summary>
	private int m_defendersCreated = 0;
	private List<EntityController> m_defenders;
	private double m_moveCooldown = 5.0; // how often the defenders will wander (seconds)
	private double m_lastMoveTime;
	
	private int m_maxDefenders;
	private int m_defenderLevel;

	private IsoBody m_target = null;
	private EntityController ec;
	/// <summary>
	/// Index into the generals list of the next general to spawn, so each listed general appears
	/// once.
	/// </summary>
	private int m_generalsCreated;
	
	public GarrisonedDefenderHelper(EntityController ec) {
		this.ec = ec;
	}
	
	public GarrisonedDefenderHelperConfig Config() {
		return ec.c.garrisonedDefenderHelperConfig;
	}
	
	/// <summary>
	/// Walks down from the building's level to the nearest level that has an entry, so a level
	/// without its own list reuses a lower one: at level 5 with entries only for 1 and 3, level 3's
	/// list is returned. Returns null if no level down to 1 has an entry, or for a fort with more
	/// than three generals.
	/// </summary>
	public List<EntityPlacementConfig> GetListForLevel() {
		int level = ec.GetLevel();
		if(ec.entityId == TagEnum.fort) {
			List<TagEnum> generalsList = ec.GetActiveGenerals();
			// In a world-war battle away from home the world-war generals replace the active ones,
			// which can change the count and so the table chosen.
			if(GlobalVars.worldWarEnabled && (!Main.GetInstance().IsAtPeacefulHome()) && Main.GetInstance().battleMgr.IsWorldWar()) {
				generalsList = ec.GetWorldWarGenerals();
			}
			var count = generalsList.Count;
			if(count < 2)  {
				for(; level > 0; --level) {
					if(Config().placements.ContainsKey(level)) {
						return Config().placements[level];
					}
				}
			} else if(count == 2) {
				for(; level > 0; --level) {
					if(Config().placements_2_generals.ContainsKey(level)) {
						return Config().placements_2_generals[level];
					}
				}
			} else if(count == 3) {
				for(; level > 0; --level) {
					if(Config().placements_3_generals.ContainsKey(level)) {
						return Config().placements_3_generals[level];
					}
				}
			}

		} else {
			for(; level > 0; --level) {
				if(Config().placements.ContainsKey(level)) {
					return Config().placements[level];
				}
			}
		}
		return null;
	}
		
	public void OnAddedToSimulation() {
		m_target = null;
		m_pauseUpdates = false;
		m_defendersCreated = 0;
		m_generalsCreated = 0;
		m_attackerIndex = 0;
		// Restarting the timer delays the first random turn by m_moveCooldown seconds after being
		// added.
		m_lastMoveTime = Main.getTime();

		m_defenders = new List<EntityController>();
		// The level must be set before any defender is created, because CreateGarrisonedDefender
		// gives regular troops GetDefenderLevel().
		SetDefenderLevel();
		SetMaxDefenders();
		var max = MaxDefenders();
		// No defenders are spawned while upgrading; CancelUpgrade fills the garrison later.
		if(!ec.IsUpgrading()) {
			for(int i = m_defendersCreated; i < max; i++) {
				CreateGarrisonedDefender();
			}
			IdleDefenders();
		}
	}

	public void OnRemovedFromSimulation() {
		if(m_defenders != null){
			foreach(EntityController defender in m_defenders) {
				defender.transform.parent = null;
				defender.gameObject.SetActive(false);
				GameObjectFactory.DismissObject(defender, true);
			}
			m_defenders.Clear();
		}
		// Zeroing both counters makes the next fill start again from slot 0 and the first general.
		m_defendersCreated = 0;
		m_generalsCreated = 0;
	}

	public void OnKilled() {
		OnRemovedFromSimulation(); 
	}
	
	public void StartUpgrade() {
		OnRemovedFromSimulation();
	}
	
	/// <summary>
	/// Relies on StartUpgrade having emptied the garrison, so creation restarts at slot 0 using the
	/// max cached before the upgrade.
	/// </summary>
	public void CancelUpgrade() {
		var max = MaxDefenders();
		for(int i = m_defendersCreated; i < max; i++) {
			CreateGarrisonedDefender();
		}
		IdleDefenders();
	}
	
	/// <summary>
	/// Strongholds discard every troop first so the whole garrison is rebuilt from the new level's
	/// table. Other buildings keep their defenders: regular troops take the new level through
	/// SetDefenderLevel, and slots are added only up to the new max. Every defender is then moved
	/// to the offset at its own index in the new table.
	/// </summary>
	public void OnLevelUp() {
		if(m_defenders != null){
			if(ec.HasTag(TagEnum.stronghold)) {
				RemoveAllTroops();
			}
			SetDefenderLevel();
			SetMaxDefenders();
			var max = MaxDefenders();
			for(int i = m_defendersCreated; i < max; i++) {
				CreateGarrisonedDefender();
			}
			int at = 0;
			var entConfigList = GetListForLevel();
			if(entConfigList != null) {
				foreach(EntityPlacementConfig conf in entConfigList) {
					// The table may list more entries than there are defenders; extra entries are
					// skipped.
					if(m_defenders.Count > at) {						
						m_defenders[at].transform.localPosition = Vector3.zero;						
						m_defenders[at].ForcePosition(new Vector3(conf.xOffset, conf.yOffset, conf.zOffset));
						m_defenders[at].display.UpdateShadowPosition();
						
					}
					++at;
				}
			}
			IdleDefenders();
		}
	}
	
	public void OnMoveStart() {
		HideDefenders();
	}
	
	public void HideDefenders() {
		if(m_defenders != null){
			foreach(EntityController defender in m_defenders) {
				defender.display.Hide();
			}
		}
	}	
	public void ShowDefenders() {
		if(m_defenders != null){
			foreach(EntityController defender in m_defenders) {
				defender.display.Show();
			}
		}
	}
	public void OnMoveComplete() {
		if(!GlobalVars.inMapEditorMode) {
			ShowDefenders();
		}
	}
	/// <summary>
	/// All defenders face the target direction, and all except the current attacker are set back to
	/// idle. Generals use idle facing se in the khan building and idle_castle elsewhere.
	/// </summary>
	private void ChangeDefenderDirections(Vector3 direction) {
		
		for(int i = 0; i < m_defendersCreated; i++) {
			EntityController defender = m_defenders[i];
			defender.ForceDirection(direction);
			if(m_attackerIndex != i) {
				if(defender.HasTag(TagEnum.general)) {
					if(ec.entityId == TagEnum.khan_building) {
						defender.ChangeDisplayState(TagEnum.idle, TagEnum.se);
					} else {
						defender.ChangeDisplayState(TagEnum.idle_castle, TagEnum.NULL);
					}
				} else {
					defender.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
				}
			}
		}
	}
	
	/// <summary>
	/// Regular troops face along the building position minus a random point on the playable edge;
	/// generals only get their idle state reapplied.
	/// </summary>
	private void ChangeDefenderDirectionsRandom() {
		foreach(EntityController defender in m_defenders) {
			if(defender.HasTag(TagEnum.general)) {
				if(ec.entityId == TagEnum.khan_building) {
					defender.ChangeDisplayState(TagEnum.idle, TagEnum.se);
				} else {
					defender.ChangeDisplayState(TagEnum.idle_castle, TagEnum.NULL);
				}
			} else {
				Vector3 randomPosOnEdge = Util.GetRandomPointOnPlayableEdge();
				defender.isobody.direction = ec.isobody.position - randomPosOnEdge;
				defender.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
			}
		}
	}
	
	/// <summary>
	/// IdleDefenders then changes each defender's display state right after its cached art set is
	/// invalidated.
	/// </summary>
	public void RefreshGarrisonedDefenderArt() {
		foreach(EntityController defender in m_defenders) {
			defender.InvalidateCachedArtset();
		}
		IdleDefenders();
	}
	
	private void IdleDefenders() {
		foreach(EntityController defender in m_defenders) {
			if(defender.HasTag(TagEnum.general)) {
				if(ec.entityId == TagEnum.khan_building) {
					defender.ChangeDisplayState(TagEnum.idle, TagEnum.se);
				} else {
					defender.ChangeDisplayState(TagEnum.idle_castle, TagEnum.NULL);
				}
			} else {
				defender.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
			}
		}
	}
	
	private void ChangeRandomDefenderState(TagEnum action) {
		// Guards against an attacker index left pointing past the list after defenders were
		// removed.
		if(m_defendersCreated > m_attackerIndex) {
			m_defenders[m_attackerIndex].ChangeDisplayState(action, TagEnum.NULL);
		}
	}
	
	public void FixedUpdate() {
		if(m_pauseUpdates || m_defenders == null) {
			return;
		}
		
		// With a target, directions are refreshed on every tick. Without one, a random turn
		// happens on cooldown: with 5.0 seconds and the last move at 10.0, the first tick after
		// 15.0 turns them.
		if(m_target != null) {
			ChangeDefenderDirections(m_target.position - ec.isobody.position);
		} else {
			if(Main.getTime() - m_lastMoveTime > m_moveCooldown) {
				ChangeDefenderDirectionsRandom();
				m_lastMoveTime = Main.getTime();
			}
		}
	}
	
	public void SetTarget(EntityController target) {
		if(target != null) {
			// Only the IsoBody is kept, and FixedUpdate reads its position on each tick, so facing
			// follows the target as it moves.
			m_target = target.isobody;
		} else {
			m_target = null;
		}
	}
	
	/// <summary>
	/// Draws the attacker index from 0 up to m_defendersCreated - m_generalsCreated, plays its
	/// attack state, and returns the building position plus the defender's isobody position. With 4
	/// defenders of which 1 is a general, the call is RandomRangeForBattle(0, 3). Returns
	/// Vector3.zero when there are no defenders.
	/// </summary>
	public Vector3 FireProjectile() {
		if(m_defendersCreated > 0) {
			m_attackerIndex = Util.RandomRangeForBattle(0, m_defendersCreated  - m_generalsCreated);
			ChangeRandomDefenderState(TagEnum.attack);
			Vector3 retPos = m_defenders[m_attackerIndex].isobody.position + ec.isobody.position;
			return retPos;
		}
		return Vector3.zero;
	}
	
	
	private void SetMaxDefenders() {
		// The max comes from the building's garrisoned_number stat and is cached, so a stat change
		// takes effect only on add or level up.
		m_maxDefenders = ec.GetStats().Get(TagEnum.garrisoned_number);
	}
	
	private int MaxDefenders() {
		return m_maxDefenders;
	}
	
	private void SetDefenderLevel() {
		m_defenderLevel = ec.GetStats().Get(TagEnum.garrisoned_level);
		
		if(m_defenders != null){
			foreach(EntityController defender in m_defenders) {
				// Generals keep their own troop level; only regular troops follow
				// garrisoned_level.
				if(!defender.HasTag(TagEnum.general)) {
					defender.SetLevel(m_defenderLevel);
				}
			}
		}
	}
	
	public int GetDefenderLevel() {
		return m_defenderLevel;
	}
	
	
	public void FillGarrisonWithDefenders() {
		for(int i = m_defendersCreated; i < m_maxDefenders; ++i) {
			CreateGarrisonedDefender();
		}
	}

	/// <summary>
	/// Fills the next slot. It returns without creating anything when the garrison is full, there
	/// is no table, the table is shorter than the slot index, or a general slot has no general
	/// available. In that last case m_defendersCreated does not advance, so every later slot stays
	/// unfilled until a general is available.
	/// </summary>
	public void CreateGarrisonedDefender() {
		if(m_defendersCreated >= m_maxDefenders) {
			return;
		}
		List<EntityPlacementConfig> policy = GetListForLevel();
		if(policy == null || m_defendersCreated >= policy.Count) {
			return;
		}
		EntityPlacementConfig conf = policy[m_defendersCreated];
		
		EntityController defEnt;
		if(conf.type == TagEnum.general) {
			if(ec.entityId == TagEnum.khan_building) {
				TagEnum genId = ec.GetActiveMongolGeneral();
				// The khan building spawns its general only if the general should defend or the
				// player is at peaceful home.
				if(genId != TagEnum.NULL && (ec.ShouldGeneralDefend() || Main.GetInstance().IsAtPeacefulHome())) {
					defEnt = GameObjectFactory.CreateEntityByConfig(genId, ec.pm);
					defEnt.SetLevel(ec.pm.GetTroopLevel(genId));
					defEnt.ChangeDisplayState(TagEnum.idle, TagEnum.se);
					defEnt.display.HideGeneralGlow();
					m_generalsCreated++;
				}
				else {
					return;
				}
			} else {
				List<TagEnum> generalsList = ec.GetActiveGenerals();
				if(GlobalVars.worldWarEnabled && (!Main.GetInstance().IsAtPeacefulHome()) && Main.GetInstance().battleMgr.IsWorldWar()) {
					generalsList = ec.GetWorldWarGenerals();
				}
				// Generals are taken in list order; once every listed general exists, further
				// general slots return early.
				if(generalsList.Count > 0 && m_generalsCreated < generalsList.Count) {
					TagEnum genId = generalsList[m_generalsCreated];
					defEnt = GameObjectFactory.CreateEntityByConfig(genId, ec.pm);
					defEnt.SetLevel(ec.pm.GetTroopLevel(genId));
					defEnt.ChangeDisplayState(TagEnum.idle_castle, TagEnum.NULL);
					m_generalsCreated++;	
				} else {
					return;
				}
			}
			
			defEnt.display.ShowGeneralLevel(defEnt.pm.GetTroopLevel(defEnt.entityId));
		} else {
			defEnt = GameObjectFactory.CreateEntityByConfig(conf.type, ec.pm);
			defEnt.SetLevel(GetDefenderLevel());
		}

		// Parenting to the building's display makes the placement offsets relative to the
		// building.
		Util.Parent(defEnt.gameObject, ec.display.display);
		defEnt.transform.localPosition = Vector3.zero;
		// Colour marks the side: the good-guy colour at peaceful home, the bad-guy colour
		// otherwise.
		if(Main.GetInstance().IsAtPeacefulHome()) {
			defEnt.SetEntityColor(GlobalVars.GoodGuyColor);
		} else {
			defEnt.SetEntityColor(GlobalVars.BadGuyColor);
		}
		defEnt.gameObject.SetActive(true);
		defEnt.GarrisonDefenderInit();
		defEnt.gameObject.SetActive(true);
		m_defenders.Add(defEnt);
		defEnt.transform.localPosition = Vector3.zero;
		defEnt.ForcePosition(new Vector3(conf.xOffset, conf.yOffset, conf.zOffset));
		defEnt.display.UpdateShadowPosition();
		m_defendersCreated++;
	}


	/// <summary>
	/// Iterates over a copy so m_defenders can be changed inside the loop. Every defender whose
	/// entityId equals key is removed, and each removal lowers both counters by one.
	/// </summary>
	public void RemoveGeneral(TagEnum key) {
		if(m_defenders != null){
			EntityController ec = null;
			List<EntityController> temp = new List<EntityController>(m_defenders);
			foreach(EntityController generalEntity in temp) {
				if(generalEntity.entityId == key) {
					ec = generalEntity;
				}
				if(ec != null) {
					m_defenders.Remove(ec);
					m_defendersCreated--;
					m_generalsCreated--;
					ec.transform.parent = null;
					Main.GetInstance().RemoveFromSimulation(ec);
					ec = null;
				}
			}
		}
	}
	

	/// <summary>
	/// Same removal as RemoveGeneral, but it matches any defender tagged general.
	/// </summary>
	public void RemoveAllGenerals() {
		if(m_defenders != null){
			EntityController ec = null;
			List<EntityController> temp = new List<EntityController>(m_defenders);
			foreach(EntityController generalEntity in temp) {
				if(generalEntity.HasTag(TagEnum.general)) {
					ec = generalEntity;
				}
				if(ec != null) {
					m_defenders.Remove(ec);
					m_defendersCreated--;
					m_generalsCreated--;
					ec.transform.parent = null;
					Main.GetInstance().RemoveFromSimulation(ec);
					ec = null;
				}
			}
		}
	}

	public void RemoveAllTroops() {
		if(m_defenders != null) {
			List<EntityController> temp = new List<EntityController>(m_defenders);
			foreach(EntityController generalEntity in temp) {
				m_defenders.Remove(generalEntity);
				generalEntity.transform.parent = null;
				Main.GetInstance().RemoveFromSimulation(generalEntity);
			}
			// With both counters at zero, the next fill starts again from slot 0 and the first
			// general.
			m_defendersCreated = 0;
			m_generalsCreated = 0;
		}
	}
	
	/// <summary>
	/// Refreshes the level label of each general defender from its troop level.
	/// </summary>
	public void UpdateGeneralLevels() {
		foreach(EntityController e in m_defenders) {
			if(Util.IsGeneral(e.entityId)) {
				e.display.ShowGeneralLevel(e.pm.GetTroopLevel(e.entityId));
			}
		}
	}

}
