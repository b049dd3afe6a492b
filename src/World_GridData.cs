/*
 * Defines the bit flags stored per cell in the world grid and the per-cell record of occupants and
 * no-troop counts that World reads and updates.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This file partial implements the grid data to the World class
/// </summary>
public partial class World {
	/// <summary>
	/// Flag values combine with OR in a cell. PartialMask covers PartialBlocked and all four
	/// direction bits, so one clear removes them together.
	/// </summary>
	public enum GridCode {
		// DO NOT CHANGE THESE NUMBERS
		Blocked = 0x1,
		PartialBlocked = 0x2,
		Road = 0x4,

		Wall = 0x8,
		StartBuilding = 0x10,
		Expansion = 0x20,
		Gate = 0x40,
		OpenGate = 0x80,
		Building = 0x100,
		NoTroopZone = 0x200,
		Unplayable = (1 << 10),
		PartialExpansion = (1 << 11),
		PartialPosX = (1 << 12),
		PartialPosY = (1 << 13),
		PartialNegX = (1 << 14),
		PartialNegY = (1 << 15),
		PartialMask = PartialBlocked | PartialPosX | PartialPosY | PartialNegX | PartialNegY,
		Traced = (1 << 16),
		BufferTroopZone = (1 << 17),
		AoeZone = (1 << 18)
	}

	/// <summary>
	/// Held by value in the grid array. Reset must be called on the array element; the lists are
	/// shared references, so a copy can still read them.
	/// </summary>
	private struct GridData {
		public int NoTroopZoneCount;
		public List<EntityController> GamePieces;
		public List<EntityController> Units;
		public List<EntityController> AoeSources;

		public void Reset() {
			if (GamePieces == null) {
				GamePieces = new List<EntityController>();
				Units = new List<EntityController>();
				AoeSources = new List<EntityController>();
			} else {
				GamePieces.Clear();
				Units.Clear();
				AoeSources.Clear();
			}
			NoTroopZoneCount = 0;
		}
	}
}
