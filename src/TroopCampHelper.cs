/*
 * Keeps the list of troops housed at one camp entity and lays them out in a grid beside it.
 * RecalculateSpawnPosition sets a grid anchor, and Reset sets the column and row spacing, both
 * from the camp's type and bounds. GetFormationPosition turns a troop's index in the list into a
 * grid cell, so adding or removing a troop changes the slots of the troops after it. Adding or
 * donating a troop only sets a dirty flag, and FixedUpdate then moves every troop into formation
 * in one pass. Camp moves must call OnMoveStart before OnMoveComplete, which re-forms the troops
 * only if the camp's position changed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class TroopCampHelper
{
	private readonly EntityController ec;
	
	/// <summary>
	/// x is the spacing between columns and y the spacing between rows; set by Reset.
	/// </summary>
	private Vector3 m_offset;
	/// <summary>
	/// Anchor of the formation grid; recomputed when the camp is added to the simulation or
	/// finishes a move.
	/// </summary>
	private Vector3 m_spawnPosition;
	
	/// <summary>
	/// Camp position taken in OnMoveStart and compared in OnMoveComplete to detect a real move.
	/// </summary>
	private Vector3 m_startLoc;
	
	/// <summary>
	/// Order matters: a troop's index here decides its formation slot.
	/// </summary>
	private List<EntityController> m_troops;
	
	private bool m_dirty = false;
	
	public TroopCampHelper (EntityController troopCamp)
	{
		ec = troopCamp;
		m_troops = new List<EntityController>();
	}

	public void Reset()
	{
		bool isArmy = ec.entityId == TagEnum.wonder_terra_cotta_army;
		bool isAirBarracks = ec.entityId == TagEnum.air_barracks;
		bool isOilBarracks = ec.entityId == TagEnum.oil_barracks;

		m_troops.Clear();
		if ( isArmy )
		{
			// The terra cotta army uses fixed cushions not derived from its bounds; the
			// two-argument constructor leaves z at 0.
			m_offset = new Vector3( GlobalVars.TROOP_CAMP_COLUMN_CUSHION, GlobalVars.TROOP_CAMP_ROW_CUSHION );
		}
		else if( isOilBarracks )
		{
			m_offset = new Vector3((ec.GetBounds().extents.x / GlobalVars.OIL_BARRACKS_MAX_COLUMNS_PER_ROW) + GlobalVars.OIL_BARRACKS_COLUMN_CUSHION,
				GlobalVars.OIL_BARRACKS_ROW_CUSHION, 0.0f );
		}
		else if( isAirBarracks )
		{
			m_offset = new Vector3((ec.GetBounds().extents.x / GlobalVars.AIR_BARRACKS_MAX_COLUMNS_PER_ROW) + GlobalVars.AIR_BARRACKS_COLUMN_CUSHION,
				GlobalVars.AIR_BARRACKS_ROW_CUSHION, 0.0f );
		}
		else
		{
			// Column spacing is the half-width split over the maximum columns plus a cushion, e.g.
			// extents.x 3 with 6 columns and cushion 0.5 gives 1.0.
			m_offset = new Vector3((ec.GetBounds().extents.x / GlobalVars.TROOP_CAMP_MAX_COLUMNS_PER_ROW) + GlobalVars.TROOP_CAMP_COLUMN_CUSHION,
				GlobalVars.TROOP_CAMP_ROW_CUSHION, 0.0f );
		}
	}

	public void OnAddedToSimulation()
	{
		RecalculateSpawnPosition();
		Reset();
	}
	
	public void OnMoveStart()
	{
		m_startLoc = ec.isobody.position;

		if( ec.HasTag( TagEnum.air_barracks ) )
		{
			foreach( EntityController troop in m_troops )
			{
				// Hide the display if we are moving to make sure it doesn't leave any artifacts on the screen as it moves.
				troop.display.Hide();
			}
		}
	}
	
	public void OnMoveComplete(MethodToFormation method = MethodToFormation.MOVE)
	{
		if (!GlobalVars.inMapEditorMode) {
			RecalculateSpawnPosition();
	
			// Re-form only when the camp actually moved, then take the new position as the
			// reference.
			if( m_startLoc != ec.isobody.position ) {
				RebuildTroopFormation( method );
				m_startLoc = ec.isobody.position;
			}

			if( ec.HasTag( TagEnum.air_barracks )  )
			{
				foreach( EntityController troop in m_troops )
				{
					troop.display.TryShow();
				}
			}
		}
	}

	public void MoveTroopsIntoFormation( MethodToFormation method )
	{
		foreach ( EntityController t in m_troops ) 
		{
			MoveTroopToFormation(t, method);
		}
	}

	public static bool CanBeSelected()
	{
		return Main.GetInstance().IsAtPeacefulHome();
	}

	public void Select()
	{
		foreach( EntityController t in m_troops )
		{
			Vector3 formationPos = GetFormationPosition( t );
			float dist = Vector3.Distance( formationPos, t.isobody.position );
			// Only troops already standing in their slot (within 0.1) salute; troops still walking
			// are skipped.
			if( dist <= 0.1f )
			{
				t.Salute( false );
			}	
		}
	}

	public void DonateTroop( TagEnum troopType )
	{
		if( Main.GetInstance().IsAtPeacefulHome()) {
			EntityController troop = null;
			foreach( EntityController t in m_troops )
			{
				if(t.entityId == troopType )
				{
					troop = t;
					break;
				}
			}
	
			if( troop != null )
			{
				// If WalkOffMap returns true the troop is left in the simulation; either way it
				// leaves this camp's list.
				if( !Util.WalkOffMap( troop ) )
				{
					Main.GetInstance().RemoveFromSimulation( troop );
				}
				m_troops.Remove( troop );
			}
	
			// Set even when no matching troop was found; the remaining troops close the gap on the
			// next FixedUpdate.
			m_dirty = true;
		}
	}
	
	public void RemoveTroop( TagEnum troopType )
	{
		if (Main.GetInstance().IsAtPeacefulHome()) {
			EntityController troop = null;
			foreach( EntityController t in m_troops )
			{
				// Matches by object name against the enum name, not by entityId, and re-forms at
				// once instead of waiting for FixedUpdate.
				if( t.name == troopType.ToString() )
				{
					troop = t;
					break;
				}
			}

			if( troop != null )
			{
				Main.GetInstance().RemoveFromSimulation( troop );
				m_troops.Remove( troop );
				RebuildTroopFormation();
			}
		}
	}

	public void AddTroopToCamp( EntityController troop )
	{
		AddTroopToCamp( troop, true );
	}

	public void AddTroopToCamp( EntityController troop, bool autoMove )
	{
		m_troops.Add( troop );
	
		if( autoMove )
		{
			// We don't want the troops to jump on top of each other, so when they get
			// added in rapid succession, we let them all be added first before putting
			// them in formation.
			m_dirty = true;
		}
	}

	public void FixedUpdate()
	{
		if( m_dirty )
		{
			m_dirty = false;
			// One pass covers every troop added since the last tick.
			MoveTroopsIntoFormation( MethodToFormation.MOVE );
		}
	}

	public void RemoveTroopType( TagEnum type )
	{
		// Matches are collected first because removing from m_troops while enumerating it would
		// throw.
		List<EntityController> trainingDummies = new List<EntityController>();
		foreach ( EntityController troop in m_troops )
		{
			if( troop.entityId == type )
			{
				trainingDummies.Add( troop );
			}
		}
		foreach( EntityController troop in trainingDummies )
		{
			m_troops.Remove( troop );			
			Main.GetInstance().RemoveFromSimulation( troop );
		}
	}

	public void RemoveAllTroops(  )
	{
		foreach(EntityController troop in m_troops )
		{
			Main.GetInstance().RemoveFromSimulation( troop );
		}
		// Reset clears the list after every troop has been removed from the simulation.
		Reset();
	}

	public enum MethodToFormation
	{
		SNAP = 0,
		MOVE = 1,
		PATH = 2,
		/// <summary>
		/// NULL matches no case in MoveTroopToFormation, so only troops that must snap to camp get
		/// moved.
		/// </summary>
		NULL = 3,
	}

	public void MoveTroopToFormation( EntityController troop, MethodToFormation methodToFormation )
	{
		Vector3 pos = GetFormationPosition( troop );
		float dist = Vector3.Distance( pos, troop.isobody.position );
		if( dist <= 0.1f )
		{
			return;
		}
		
		// A troop that must snap overrides whatever method was requested.
		if( troop.ShouldSnapToCamp() )
		{
			methodToFormation = MethodToFormation.SNAP;
		}

		switch( methodToFormation )
		{
			case MethodToFormation.SNAP:
				troop.ForcePosition( pos );
				if( Main.GetInstance().IsAtPeacefulHome() && !troop.IsAirUnit() )
				{
					troop.ClearTroopPathHome();
				}
				break;
			case MethodToFormation.PATH:
			// PATH and MOVE behave the same here.
			case MethodToFormation.MOVE:
				troop.PathTo( pos, null );
				break;
		}
	}
	
	public List<EntityController> GetTroops()
	{
		// Returns the live list, so a caller changing it also changes the formation slots.
		return m_troops;
	}

	public void RebuildTroopFormation( MethodToFormation method = MethodToFormation.MOVE )
	{
		if  ( ScalabilityMgr.IsLowEndDevice() )
		{
			// Low-end devices, like air barracks below, turn every method except NULL into SNAP.
			if ( method != MethodToFormation.NULL )
				MoveTroopsIntoFormation( MethodToFormation.SNAP );
			else
				MoveTroopsIntoFormation( method );
		}
		else if( ec.HasTag( TagEnum.air_barracks ) )
		{
			if( method != MethodToFormation.NULL )
			{
				MoveTroopsIntoFormation( MethodToFormation.SNAP );
			}
			else
			{
				MoveTroopsIntoFormation( method );
			}
		}
		else
		{
			MoveTroopsIntoFormation( method );
		}
	}
	
	public void RecalculateSpawnPosition()
	{
		if( ec.entityId == TagEnum.wonder_terra_cotta_army )
		{
			m_spawnPosition = ec.isobody.position;
			
			// Shifts left by 0.8 of the half-width (extents.x 5 gives 4) and down by about 0.43 of
			// the half-height.
			m_spawnPosition.x -= ec.GetBounds().extents.x - ( ec.GetBounds().extents.x / 5.0f );
			
			m_spawnPosition.y -= ec.GetBounds().extents.y - ( ec.GetBounds().extents.y / 1.75f );
		}
		else if( ec.entityId == TagEnum.air_barracks )
		{
			m_spawnPosition = ec.isobody.position;
			// Other camps shift left by half the half-width, then add a per-type offset.
			m_spawnPosition.x -= ec.GetBounds().extents.x / 2.0f;
			
			m_spawnPosition += GlobalVars.AIR_BARRACKS_OFFSET;
		}
		else if( ec.entityId == TagEnum.oil_barracks )
		{
			m_spawnPosition = ec.isobody.position;
			m_spawnPosition.x -= ec.GetBounds().extents.x / 2.0f;
			
			m_spawnPosition += GlobalVars.OIL_BARRACKS_OFFSET;
		}
		else
		{
			m_spawnPosition = ec.isobody.position;
			m_spawnPosition.x -= ec.GetBounds().extents.x / 2.0f;
			
			m_spawnPosition += GlobalVars.TROOP_CAMP_OFFSET;
			
			if( ec.entityId == TagEnum.mercenary_camp )
			{
				m_spawnPosition.y += ec.GetBounds().extents.y / 2.0f;
			}
		}
	}
	
	private Vector3 GetFormationPosition( EntityController troop )
	{
		bool isArmy = ec.entityId == TagEnum.wonder_terra_cotta_army;
		bool isAirBarracks = ec.entityId == TagEnum.air_barracks;
		bool isOilBarracks = ec.entityId == TagEnum.oil_barracks;
		
		int troopIndex = m_troops.IndexOf( troop );
		int maxRows = 0;
		int maxCols = 0;
		if( isArmy )
		{
			maxCols = 4;
		}
		else if( isAirBarracks )
		{
			maxCols = GlobalVars.AIR_BARRACKS_MAX_COLUMNS_PER_ROW;
			// Index of the last row, e.g. 12 troops in rows of 5 gives (12 - 1) / 5 = 2.
			maxRows = ( m_troops.Count - 1 ) / GlobalVars.AIR_BARRACKS_MAX_COLUMNS_PER_ROW;
		}
		else if( isOilBarracks )
		{
			maxCols = GlobalVars.OIL_BARRACKS_MAX_COLUMNS_PER_ROW;
			maxRows = ( m_troops.Count - 1 ) / GlobalVars.OIL_BARRACKS_MAX_COLUMNS_PER_ROW;
		}
		else
		{
			maxCols = GlobalVars.TROOP_CAMP_MAX_COLUMNS_PER_ROW;
			maxRows = ( m_troops.Count - 1 ) / GlobalVars.TROOP_CAMP_MAX_COLUMNS_PER_ROW;
		}

		// Rows count down: with maxRows 2, index 0 lands in row 2, two row spacings below the
		// anchor, and index 11 lands in row 0 at the anchor. For the army maxRows is 0, so rows
		// grow upward: index 5 is row -1, one spacing above the anchor.
		int row = (int)maxRows - (troopIndex / maxCols);
		int col = troopIndex % maxCols;
		
		Vector3 spawnOffset = ( new Vector3( col * m_offset.x, -row * m_offset.y ) ) + m_spawnPosition;

		if( isArmy && col >= 2 )
		{
			// Army columns 2 and 3 shift right by 1.1 half-widths, splitting the four columns into
			// two pairs.
			spawnOffset.x += 1.1f * ec.GetBounds().extents.x;
		}

		return spawnOffset;
	}
}
