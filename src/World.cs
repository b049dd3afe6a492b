/*
 * Keeps a fixed-size grid of cells for the game map. Each cell holds a bit set of GridCode flags,
 * the entities occupying it, the units standing in it, the area-effect sources covering it, and a
 * reference count of no-troop zones. Init sizes the grid and Reset marks the outer border as
 * unplayable with a troop buffer ring. Buildings go through a start step, which places the entity
 * and marks StartBuilding, then a complete step, which sets blocking, wall, road and expansion
 * codes; removal undoes both. Queries collect entities into pooled lists that must be released
 * before the next Update, which reclaims them all.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class World {

	/// <summary>
	/// Corner coordinates of the playable rectangle in grid cells. Reset checks its bounds with
	/// literal numbers rather than these names.
	/// </summary>
	public const int BOTTOM_LEFT_X = 3;
	public const int BOTTOM_LEFT_Y = 57;
	public const int TOP_LEFT_X = 51;
	public const int TOP_LEFT_Y = 57;
	public const int BOTTOM_RIGHT_X = 3;
	public const int BOTTOM_RIGHT_Y = 9;
	public const int TOP_RIGHT_X = 51;
	public const int TOP_RIGHT_Y = 9;
	public const int PLAYABLE_OFFSET = 9;

	/// <summary>
	/// Width in cells of the troop buffer ring that Reset marks just outside the playable
	/// rectangle.
	/// </summary>
	public const int BUFFER = 3;

	private const int NUM_INITIAL_ENTITY_LISTS = 0;
	private const int INITIAL_ENTITY_LIST_SIZE = 40;

	/// <summary>
	/// Grid size in cells; zero until Init runs, so every loop over the grid does nothing before
	/// then.
	/// </summary>
	private int m_width;
	private int m_height;
	/// <summary>
	/// Half the grid size. Adding it to a game position, which is centred on the map middle, gives
	/// a grid position; subtracting it goes back.
	/// </summary>
	private Vector3 m_worldOffset;
	/// <summary>
	/// Per-cell OR of GridCode bits, indexed [x, y]. Written only through SetCode, which skips
	/// coordinates outside the grid.
	/// </summary>
	private int[,] m_gridCodes;
	private Vector3 m_gameCenterOffset;
	/// <summary>
	/// Per-cell entity lists and no-troop counts. GridData is a struct, so changes must go through
	/// the array element, never through a local copy.
	/// </summary>
	private GridData[,] m_gridData;
	/// <summary>
	/// Cells whose no-troop count is currently one or more, each stored as y * width + x.
	/// </summary>
	private List<ushort> m_activeNoTroopCells;
	public bool m_showDebug;
	/// <summary>
	/// Supplies the lists returned by the query methods. A list released by its owner goes back
	/// through the callback built in the constructor.
	/// </summary>
	private TrackingPool<ReleasableList<EntityController>> m_entityListPool;
	/// <summary>
	/// Scratch set that removes duplicates when one entity covers several cells. Each query copies
	/// it into a pooled list and clears it before returning, so it is empty between calls.
	/// </summary>
	private HashSet<EntityController> m_tempHashSet;
	/// <summary>
	/// Incremented by Init, Reset and every SetCode call, so any change to the grid codes changes
	/// this value.
	/// </summary>
	private int m_gridCodeChangeCount;

	public World() {
		m_width = 0;
		m_height = 0;
		m_showDebug = false;

		// The callback refers to the field, so it works even though the pool is created after this
		// lambda.
		Action<ReleasableList<EntityController>> onListRelease = (list) => m_entityListPool.Return(list);

		TrackingPool<ReleasableList<EntityController>>.Allocator allocator =
			() => new ReleasableList<EntityController>(new List<EntityController>(INITIAL_ENTITY_LIST_SIZE), onListRelease);

		// A list is emptied before reuse, so a caller never sees entities left over from an
		// earlier query.
		TrackingPool<ReleasableList<EntityController>>.Resetter resetter = (list) => list.List.Clear();

		m_entityListPool = new TrackingPool<ReleasableList<EntityController>>(allocator, resetter);
		// Zero lists are made up front; the pool allocates on demand, each list starting with room
		// for 40 entries.
		m_entityListPool.MakeAvailable(NUM_INITIAL_ENTITY_LISTS);

		m_tempHashSet = new HashSet<EntityController>();
		m_gridCodeChangeCount = 0;
	}

	public int Width {
		get { return m_width; }
	}

	public int Height {
		get { return m_height; }
	}

	public Vector2 WorldOffset {
		get { return m_worldOffset; }
	}

	public Vector3 GameCenterOffset {
		get { return m_gameCenterOffset; }
	}

	/// <summary>
	/// Fixed at 24 whatever size Init was given.
	/// </summary>
	public int GetHalfGameMapSize() {
		return 24;
	}

	/// <summary>
	/// The caller owns the returned list until it releases it or the next Update reclaims it.
	/// </summary>
	public ReleasableList<EntityController> AllocateEntiyList() {
		return m_entityListPool.Acquire();
	}

	/// <summary>
	/// Any list still out at this point is reported, then forcibly returned. Callers must not keep
	/// a query result across frames.
	/// </summary>
	public void Update() {
		if (m_entityListPool.UsedCount != 0) {
			Debug.LogError("Not all EntityLists returned");
		}

		m_entityListPool.ReturnAll();
	}

	public Vector3 GetGridWorldOffset() {
		return new Vector3(Width / 2f, Height / 2f, 0);
	}

	/// <summary>
	/// True when any bit of codeToCheckFor is set in codeBits. For a combined value such as
	/// PartialMask, one matching bit is enough.
	/// </summary>
	public static bool CheckCodeBit(int codeBits, GridCode codeToCheckFor) { return 0 < (codeBits & ((int)codeToCheckFor)); }

	public void Init(int xSize, int ySize) {
		// Cell indices are kept as ushort, so the product is checked against 65535. The check only
		// logs; initialization goes on regardless.
		if (xSize * ySize > ushort.MaxValue) {
			DBG.Log("World size is too large, you must increase the data size of the troopzone array from ushort to create worlds this large", DBG.LogSeverity.ERROR);
		}

		m_width = xSize;
		m_height = ySize;
		// Each new array replaces the old one, so any earlier grid contents and entity lists are
		// dropped.
		m_gridCodes = new int[xSize, ySize];
		m_gridCodeChangeCount++;
		m_gridData = new GridData[xSize, ySize];

		m_worldOffset = new Vector3((m_width / 2.0f), (m_height / 2.0f), 0.0f);

		// The game centre is shifted by (-3, 3) when map expansion is on, and is zero otherwise.
		if (GlobalVars.DoMapExpansion) {
			m_gameCenterOffset = new Vector3(-3f, 3.0f, 0.0f);
		} else {
			m_gameCenterOffset = new Vector3(0, 0.0f, 0.0f);
		}

		// The capacity of width * height lets every cell be listed without the list growing.
		m_activeNoTroopCells = new List<ushort>(m_width * m_height);
		// Reset creates each cell's lists, since a new GridData array holds null lists.
		this.Reset();

	}

	/// <summary>
	/// Clears every code, entity list and count, then marks the border. Rows below 9 or from 57 up,
	/// and columns below 3 or from 51 up, are Unplayable. The three cells next to the playable
	/// rectangle on each side also get BufferTroopZone: rows 6–8 and 57–59 across columns 3–50, and
	/// columns 0–2 and 51–53 across rows 6–59.
	/// </summary>
	public void Reset() {
		for (int i = 0; i < m_height; ++i) {
			for (int j = 0; j < m_width; ++j) {
				m_gridCodes[j, i] = 0;

				m_gridData[j, i].Reset();

				if (i < 9 || i >= 57 || j < 3 || j >= 51) {
					SetCode(j, i, GridCode.Unplayable, true);

					if (i < PLAYABLE_OFFSET && j >= 3 && j < 51 && i >= (9 - 3)) {
						SetCode(j, i, GridCode.BufferTroopZone, true);
					}

					if (i >= 57 && j >= 3 && j < 51 && i < (57 + 3)) {
						SetCode(j, i, GridCode.BufferTroopZone, true);
					}

					if (j >= 0 && j < 3 && i < 57 + 3 && i >= (9 - 3)) {
						SetCode(j, i, GridCode.BufferTroopZone, true);
					}

					if (j >= 51 && j < 51 + 3 && i >= (9 - 3) && i < 57 + 3) {
						SetCode(j, i, GridCode.BufferTroopZone, true);
					}

				}
			}
		}

		m_gridCodeChangeCount++;

		// All counts were just set to zero, so no cell remains active.
		m_activeNoTroopCells.Clear();
	}

	/// <summary>
	/// Returns the cell's live list, not a copy, and does no bounds check.
	/// </summary>
	public List<EntityController> GetAllUnits(int worldX, int worldY) {
		return m_gridData[worldX, worldY].Units;
	}

	/// <summary>
	/// Out-of-grid positions are ignored. A unit tagged player_troop or defender is registered with
	/// every area effect already covering the cell, so it starts receiving those effects right
	/// away.
	/// </summary>
	public void AddUnit(int x, int y, EntityController unit) {
		if (IsValid(x, y)) {
			m_gridData[x, y].Units.Add(unit);
			if (unit.HasTag(TagEnum.player_troop) || unit.HasTag(TagEnum.defender)) {
				foreach (EntityController obj in m_gridData[x, y].AoeSources) {
					Main.GetInstance().aoeManager.RegisterAoeReceiver(obj, unit);
				}
			}
		}
	}

	/// <summary>
	/// Returns whether the unit was in the cell's list. The area-effect unregistration runs for
	/// tagged units even when the unit was not found.
	/// </summary>
	public bool RemoveUnit(int x, int y, EntityController unit) {
		if (IsValid(x, y)) {
			bool removed = m_gridData[x, y].Units.Remove(unit);
			if (unit.HasTag(TagEnum.player_troop) || unit.HasTag(TagEnum.defender)) {
				foreach (EntityController obj in m_gridData[x, y].AoeSources) {
					Main.GetInstance().aoeManager.UnregisterAoeReceiver(obj, unit);
				}
			}
			return removed;
		}
		return false;
	}

	/// <summary>
	/// Marks the cell AoeZone and registers every tagged unit already in the cell. Later arrivals
	/// are registered by AddUnit. There is no bounds check on the array access.
	/// </summary>
	public void AddAoe(int x, int y, EntityController obj) {
		SetCode(x, y, World.GridCode.AoeZone, true);

		m_gridData[x, y].AoeSources.Add(obj);
		Main main = Main.GetInstance();
		foreach (EntityController unit in m_gridData[x, y].Units) {
			if (unit.HasTag(TagEnum.player_troop) || unit.HasTag(TagEnum.defender)) {
				main.aoeManager.RegisterAoeReceiver(obj, unit);
			}
		}
	}

	/// <summary>
	/// AoeZone is cleared only when the last source leaves, so overlapping effects keep the flag
	/// set.
	/// </summary>
	public void RemoveAoe(int x, int y, EntityController obj) {
		m_gridData[x, y].AoeSources.Remove(obj);
		if (m_gridData[x, y].AoeSources.Count == 0) {
			SetCode(x, y, World.GridCode.AoeZone, false);
		}
	}

	/// <summary>
	/// The unit is added to the new cell only if it was found in the old one, so a unit missing
	/// from its recorded cell is never re-inserted.
	/// </summary>
	public void MoveUnit(int oldx, int oldy, int newx, int newy, EntityController unit) {
		if (RemoveUnit(oldx, oldy, unit)) {
			AddUnit(newx, newy, unit);
		}
	}


	/// <summary>
	/// With no secondary tag, units with the primary tag are returned. With a secondary tag set,
	/// only the secondary tag decides membership. No deduplication is done; each match in the
	/// cell's list is added once per entry.
	/// </summary>
	public ReleasableList<EntityController> GetUnitsOfType(int x, int y, TagEnum primaryTagtype, TagEnum secondaryTagtype = TagEnum.NULL) {
		ReleasableList<EntityController> units = AllocateEntiyList();
		List<EntityController> index = m_gridData[x, y].Units;
		int count = index.Count;
		bool onlyPrimary = secondaryTagtype == TagEnum.NULL;
		for (int i = 0; i < count; ++i) {
			Tag unitTag = index[i].GetTagComponent();
			if ((unitTag.HasTag(primaryTagtype) && onlyPrimary) || unitTag.HasTag(secondaryTagtype)) {
				units.List.Add(index[i]);
			}
		}
		return units;
	}

	/// <summary>
	/// Collects units whose cell centre lies within radius of (x, y) by squared distance. For
	/// radius 2 around (10,10), cell (11,11) has distance² 2 and is kept, while (12,11) has 5 &gt;
	/// 4 and is skipped. A ring is formed when 0 &lt; excludeRadius &lt; radius; otherwise nothing
	/// is excluded, because the squared exclude distance stays 0. The loop bounds are clamped to
	/// the grid.
	/// </summary>
	public ReleasableList<EntityController> GetUnitsInAreaOfType(int x, int y, int radius, TagEnum tagtype, int excludeRadius = 0) {
		ReleasableList<EntityController> units = AllocateEntiyList();

		int startX = Math.Max(0, x - radius);
		int endX = Math.Min(this.Width - 1, x + radius);
		int endY = Math.Min(this.Height - 1, y + radius);
		int startY = Math.Max(0, y - radius);

		int radiusHypotenuseSquared = radius * radius;
		int excludeHypotenuseSquared = 0;

		if (excludeRadius > 0 && excludeRadius < radius) {
			excludeHypotenuseSquared = excludeRadius * excludeRadius;
		}


		for (int tempY = startY; tempY <= endY; tempY++) {
			for (int tempX = startX; tempX <= endX; tempX++) {
				int hypotenuseSquared = ((tempX - x) * (tempX - x)) + ((tempY - y) * (tempY - y));

				if (hypotenuseSquared > radiusHypotenuseSquared || (excludeRadius > 0 && hypotenuseSquared < excludeHypotenuseSquared)) {
					continue;
				}

				if (tagtype == TagEnum.NULL) {
					// With no tag filter, the whole cell is appended. Units are not deduplicated
					// here, unlike in GetAllInAreaOfType.
					units.List.AddRange(m_gridData[tempX, tempY].Units);
				} else {
					List<EntityController> index = m_gridData[tempX, tempY].Units;
					foreach (EntityController unit in index) {
						Tag unitTag = unit.GetTagComponent();
						if (unitTag.HasTag(tagtype)) {
							units.List.Add(unit);
						}
					}
				}
			}
		}
		return units;
	}

	/// <summary>
	/// The radius is rounded up, so 1.2 searches a circle of radius 2.
	/// </summary>
	public ReleasableList<EntityController> GetAllInAreaOfType(int x, int y, float radius, TagEnum tagtype) {
		return GetAllInAreaOfType(x, y, Mathf.CeilToInt(radius), tagtype);
	}

	/// <summary>
	/// Same circle test as GetUnitsInAreaOfType, but it gathers both units and placed entities. It
	/// goes through the shared set, so an entity covering several cells appears once, in no
	/// guaranteed order.
	/// </summary>
	public ReleasableList<EntityController> GetAllInAreaOfType(int x, int y, int radius, TagEnum tagtype) {
		int startX = Math.Max(0, x - radius);
		int endX = Math.Min(this.Width - 1, x + radius);
		int endY = Math.Min(this.Height - 1, y + radius);
		int startY = Math.Max(0, y - radius);
		int radiusHypotenuseSquared = radius * radius;

		for (int tempY = startY; tempY <= endY; tempY++) {
			for (int tempX = startX; tempX <= endX; tempX++) {
				int hypotenuseSquared = ((tempX - x) * (tempX - x)) + ((tempY - y) * (tempY - y));

				if (hypotenuseSquared > radiusHypotenuseSquared) {
					continue;
				}

				GridData gridData = m_gridData[tempX, tempY];

				if (tagtype == TagEnum.NULL) {
					m_tempHashSet.UnionWith(gridData.Units);
					m_tempHashSet.UnionWith(gridData.GamePieces);
				} else {
					foreach (EntityController unit in gridData.Units) {
						Tag unitTag = unit.GetTagComponent();
						if (unitTag.HasTag(tagtype)) {
							m_tempHashSet.Add(unit);
						}
					}
					foreach (EntityController build in gridData.GamePieces) {
						Tag buildTag = build.GetTagComponent();
						if (buildTag.HasTag(tagtype)) {
							m_tempHashSet.Add(build);
						}
					}
				}
			}
		}

		ReleasableList<EntityController> units = AllocateEntiyList();
		units.List.AddRange(m_tempHashSet);
		m_tempHashSet.Clear();

		return units;
	}

	/// <summary>
	/// Clamps a square of side 2 * radius + 1 to the grid, then delegates. Note the argument order:
	/// left, right, top, bottom.
	/// </summary>
	public ReleasableList<EntityController> GetAllInSquareAreaOfType(int x, int y, int radius, TagEnum tagtype) {
		int left = Math.Max(0, x - radius);
		int right = Math.Min(this.Width - 1, x + radius);
		int top = Math.Min(this.Height - 1, y + radius);
		int bottom = Math.Max(0, y - radius);

		return GetAllInSquareAreaOfType(left, right, top, bottom, tagtype);
	}

	/// <summary>
	/// Does no clamping of its own, so callers of this overload must pass coordinates inside the
	/// grid. top is the larger y and bottom the smaller one.
	/// </summary>
	public ReleasableList<EntityController> GetAllInSquareAreaOfType(int left, int right, int top, int bottom, TagEnum tagtype) {
		for (int y = bottom; y <= top; y++) {
			for (int x = left; x <= right; x++) {
				GridData gridData = m_gridData[x, y];

				if (tagtype == TagEnum.NULL) {
					m_tempHashSet.UnionWith(gridData.Units);
					m_tempHashSet.UnionWith(gridData.GamePieces);
				} else {
					foreach (EntityController unit in gridData.Units) {
						Tag unitTag = unit.GetTagComponent();
						if (unitTag.HasTag(tagtype)) {
							m_tempHashSet.Add(unit);
						}
					}
					foreach (EntityController build in gridData.GamePieces) {
						Tag buildTag = build.GetTagComponent();
						if (buildTag.HasTag(tagtype)) {
							m_tempHashSet.Add(build);
						}
					}
				}
			}
		}

		ReleasableList<EntityController> units = AllocateEntiyList();
		units.List.AddRange(m_tempHashSet);
		m_tempHashSet.Clear();

		return units;
	}

	/// <summary>
	/// Returns true and sets build when a placed entity in the cell has the tag; otherwise build is
	/// null.
	/// </summary>
	public bool TryGetOneOfType(out EntityController build, int x, int y, TagEnum tagType) {
		build = GetFirstBuildingOfType(x, y, tagType);
		return build != null;
	}

	public EntityController GetWallAt(int x, int y) {
		return GetFirstBuildingOfType(x, y, TagEnum.wall);
	}

	public EntityController GetBuildingAt(int x, int y) {
		return GetFirstBuildingOfType(x, y, TagEnum.building);
	}

	/// <summary>
	/// Entities placed in the cell with the tag; with TagEnum.NULL, all of them.
	/// </summary>
	public ReleasableList<EntityController> GetBuildsOfType(int x, int y, TagEnum tagtype) {
		ReleasableList<EntityController> builds = AllocateEntiyList();
		List<EntityController> index = m_gridData[x, y].GamePieces;
		foreach (EntityController build in index) {
			if (build.GetTagComponent().HasTag(tagtype) || tagtype == TagEnum.NULL) {
				builds.List.Add(build);
			}
		}
		return builds;
	}

	/// <summary>
	/// With TagEnum.NULL, the first placed entity is returned and excludedTag is ignored. Otherwise
	/// the first entity that has tagtype but not excludedTag is returned, in list order.
	/// </summary>
	public EntityController GetFirstBuildingOfType(int x, int y, TagEnum tagtype, TagEnum excludedTag = TagEnum.NULL) {
		int count = m_gridData[x, y].GamePieces.Count;
		if (tagtype == TagEnum.NULL)
			return count > 0 ? m_gridData[x, y].GamePieces[0] : null;

		for (int i = 0; i < count; ++i) {
			if (m_gridData[x, y].GamePieces[i].GetTagComponent().HasTag(tagtype)) {
				if (excludedTag != TagEnum.NULL && m_gridData[x, y].GamePieces[i].GetTagComponent().HasTag(excludedTag)) {
					continue;
				}
				return m_gridData[x, y].GamePieces[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Looks at the four edge-adjacent cells, not the centre cell itself. The shared set keeps an
	/// entity that touches several neighbours to a single entry.
	/// </summary>
	public ReleasableList<EntityController> GetSurroundingBuildsOfType(Vector3 pos, TagEnum tagtype) {
		int x = this.GamePosToWorldPosX(pos);
		int y = this.GamePosToWorldPosY(pos);

		GetBuildingsInDirection(tagtype, x, y, m_tempHashSet, -Vector2.right);
		GetBuildingsInDirection(tagtype, x, y, m_tempHashSet, Vector2.right);
		GetBuildingsInDirection(tagtype, x, y, m_tempHashSet, Vector2.up);
		GetBuildingsInDirection(tagtype, x, y, m_tempHashSet, -Vector2.up);

		ReleasableList<EntityController> list = AllocateEntiyList();
		list.List.AddRange(m_tempHashSet);
		m_tempHashSet.Clear();

		return list;
	}

	/// <summary>
	/// direction is a unit axis vector, so the cast gives an offset of -1, 0 or 1. A neighbour
	/// outside the grid adds nothing.
	/// </summary>
	private void GetBuildingsInDirection(TagEnum tagtype, int x, int y, HashSet<EntityController> hashset, Vector2 direction) {
		int surroundX = x + (int)direction.x;
		int surroundY = y + (int)direction.y;

		if (surroundX >= 0 && surroundX < m_width &&
		   surroundY >= 0 && surroundY < m_height) {
			if (tagtype == TagEnum.NULL) {
				hashset.UnionWith(m_gridData[surroundX, surroundY].GamePieces);
			} else {
				List<EntityController> index = m_gridData[surroundX, surroundY].GamePieces;
				foreach (EntityController build in index) {
					if (build.GetTagComponent().HasTag(tagtype) || tagtype == TagEnum.NULL) {
						hashset.Add(build);
					}
				}
			}
		}

	}

	public int GetGridCodesUnderEntityController(EntityController entityController) {
		return GetGridCodesUnderIsoBody(entityController.isobody);
	}

	public int GetGridCodesUnderIsoBody(IsoBody isobody) {
		return GetGridCodesUnderIsoBodyAtPosition(isobody, isobody.position);
	}


	/// <summary>
	/// Turns the body's bounds into a cell range by rounding both ends up. The end is exclusive in
	/// GetGridCodesInArea. For a centre x of 10.0 and an extent of 1.5, start is ceil(8.5) = 9 and
	/// end is ceil(11.5) = 12, so cells 9, 10 and 11 are read.
	/// </summary>
	public int GetGridCodesUnderIsoBodyAtPosition(IsoBody isobody, Vector3 pos) {
		//get world coordinates
		Vector3 center = Util.GetWorldCoordinatesOfPosition(pos);
		Vector3 extents = isobody.GetBounds().extents;
		int codes = 0;

		int startx = Mathf.CeilToInt(center.x - extents.x);
		int starty = Mathf.CeilToInt(center.y - extents.y);
		int endx = Mathf.CeilToInt(center.x + extents.x);
		int endy = Mathf.CeilToInt(center.y + extents.y);

		codes = GetGridCodesInArea(startx, starty, endx, endy);

		return codes;
	}

	/// <summary>
	/// ORs the codes of cells from start up to but not including end. There is no bounds check, and
	/// an empty range returns 0.
	/// </summary>
	public int GetGridCodesInArea(int startX, int startY, int endX, int endY) {
		int codes = 0;
		for (int x = startX; x < endX; x++) {
			for (int y = startY; y < endY; y++) {
				codes |= m_gridCodes[x, y];
			}
		}
		return codes;
	}

	/// <summary>
	/// Circle or ring search like GetUnitsInAreaOfType, but over placed entities only, with
	/// duplicates removed through the shared set.
	/// </summary>
	public ReleasableList<EntityController> GetBuildsInAreaofType(int x, int y, int radius, TagEnum tagtype, int excludeRadius = 0) {
		int startX = Math.Max(0, x - radius);
		int endX = Math.Min(this.Width - 1, x + radius);
		int endY = Math.Min(this.Height - 1, y + radius);
		int startY = Math.Max(0, y - radius);
		int radiusHypotenuseSquared = radius * radius;
		int excludeHypotenuseSquared = 0;

		if (excludeRadius > 0 && excludeRadius < radius) {
			excludeHypotenuseSquared = excludeRadius * excludeRadius;
		}

		for (int tempY = startY; tempY <= endY; tempY++) {
			for (int tempX = startX; tempX <= endX; tempX++) {
				int hypotenuseSquared = ((tempX - x) * (tempX - x)) + ((tempY - y) * (tempY - y));

				if (hypotenuseSquared > radiusHypotenuseSquared ||
				   (excludeRadius > 0 && hypotenuseSquared < excludeHypotenuseSquared)) {
					continue;
				}

				List<EntityController> index = m_gridData[tempX, tempY].GamePieces;
				foreach (EntityController build in index) {
					if (tagtype == TagEnum.NULL || build.GetTagComponent().HasTag(tagtype)) {
						m_tempHashSet.Add(build);
					}
				}
			}
		}

		ReleasableList<EntityController> builds = AllocateEntiyList();
		builds.List.AddRange(m_tempHashSet);
		m_tempHashSet.Clear();

		return builds;
	}

	/// <summary>
	/// Scans every cell covered by the entity's own box, inclusive on both ends, with no bounds
	/// check. Useful for finding what lies beneath a footprint.
	/// </summary>
	public ReleasableList<EntityController> GetBuildsInEntityOfType(EntityController entity, TagEnum tagtype) {
		int startx, endx, endy, starty;
		GetEntityExtents(entity, out startx, out endx, out starty, out endy);

		for (int tempY = starty; tempY <= endy; tempY++) {
			for (int tempX = startx; tempX <= endx; tempX++) {
				List<EntityController> index = m_gridData[tempX, tempY].GamePieces;
				foreach (EntityController build in index) {
					if (tagtype == TagEnum.NULL || build.GetTagComponent().HasTag(tagtype)) {
						m_tempHashSet.Add(build);
					}
				}
			}
		}

		ReleasableList<EntityController> builds = AllocateEntiyList();
		builds.List.AddRange(m_tempHashSet);
		m_tempHashSet.Clear();

		return builds;
	}

	/// <summary>
	/// Returns the first match in row order, bottom row first and left to right, or null.
	/// </summary>
	public EntityController GetFirstBuildingInEntityOfType(EntityController entity, TagEnum tagtype) {
		int startx, endx, endy, starty;
		GetEntityExtents(entity, out startx, out endx, out starty, out endy);

		for (int tempY = starty; tempY <= endy; tempY++) {
			for (int tempX = startx; tempX <= endx; tempX++) {
				List<EntityController> index = m_gridData[tempX, tempY].GamePieces;
				foreach (EntityController build in index) {
					if (tagtype == TagEnum.NULL || build.GetTagComponent().HasTag(tagtype)) {
						return build;
					}
				}
			}
		}

		return null;
	}



	/// <summary>
	/// The live list, which changes as zones are added and removed.
	/// </summary>
	public List<ushort> GetNoTroopCells() {
		return m_activeNoTroopCells;
	}

	/// <summary>
	/// The cell's live placed-entity list, not a copy.
	/// </summary>
	public List<EntityController> GetEntities(int worldX, int worldY) {
		return m_gridData[worldX, worldY].GamePieces;
	}

	public EntityController GetEntityWithComponent(int worldX, int worldY, string componentType) {
		List<EntityController> index = m_gridData[worldX, worldY].GamePieces;
		foreach (EntityController entity in index) {
			// The first placed entity that has a component of the named type, in list order.
			if (entity.GetComponent(componentType) != null) {
				return entity;
			}
		}
		return null;
	}

	public EntityController GetEntityWithTag(Vector3 isoPos, TagEnum tagType) {
		int worldX = this.GamePosToWorldPosX(isoPos);
		int worldY = this.GamePosToWorldPosY(isoPos);

		return GetEntityWithTag(worldX, worldY, tagType);
	}

	/// <summary>
	/// Unlike other tag searches here, entities without a Tag component are skipped rather than
	/// dereferenced.
	/// </summary>
	public EntityController GetEntityWithTag(int worldX, int worldY, TagEnum tagType) {
		List<EntityController> index = m_gridData[worldX, worldY].GamePieces;
		foreach (EntityController entity in index) {
			Tag entityTag = entity.GetTagComponent();
			if (entityTag != null && entityTag.HasTag(tagType)) {
				return entity;
			}
		}
		return null;
	}

	//Building Start and Complete and Add
	//Reference ADD|Complete|Place|Remove (Search for this without the lines)
	//===========================================================================
	//NON-RESOURCE BUILDINGS (Add/Remove) which involve isobody
	//===========================================================================
	/*AddObjectBuilding is where buildings are actually added to the world, first we remove it in case it's been added before, and then
	 * we add it, first we start the building, then we complete it.
	 */
	public void StartObjectBuilding(EntityController entity) {
		// Stays zero unless PlaceBuilding succeeds. The catch block therefore moves the entity to
		// the origin before placing it again, and group children are offset from this value.
		Vector3 parentPosition = Vector3.zero;

		if (entity.GetTagComponent() != null && entity.GetTagComponent().HasTag(TagEnum.path_blocker) && entity.isobody != null) {
			try {
				this.PlaceBuilding(entity);
				parentPosition = entity.isobody.position; //put this here to avoid an exception if the above method throws an exception
			} catch (Exception e) {
				DBG.Log(e.Message, DBG.LogSeverity.ERROR);
				entity.ForcePosition(parentPosition);
				this.PlaceBuilding(entity);
			}

			// StartBuilding is set over the footprint only for path blockers, because only they
			// were placed in the cell lists.
			this.SetBuildingStart(entity);
		}
		if (entity.GetTagComponent().HasTag(TagEnum.building) || entity.GetTagComponent().HasTag(TagEnum.no_troops_zone)) {
			if (!entity.GetTagComponent().HasTag(TagEnum.CTW_Environment) && !entity.GetTagComponent().HasTag(TagEnum.caravan)) {
				// Adding 2 to the box size with the same centre widens the no-troop zone by one
				// cell on each side, so a 3x3 building marks 5x5 cells.
				Vector3 expandedBox = entity.isobody.box + new Vector3(2, 2, 0);
				this.SetNoTroopZoneInArea(entity.isobody.position, expandedBox, true);
			}
		}

		//for groups
		List<EntityController> groupObjects = entity.GetGroupObjects();
		Dictionary<EntityController, Vector3> groupPositions = entity.GetGroupPositions();
		if (groupObjects != null) {
			foreach (EntityController groupEnt in groupObjects) {
				// Every group child must have an offset entry, or the dictionary lookup throws.
				Vector3 relativeOffsetFromParent = groupPositions[groupEnt];
				Vector3 actualPos = parentPosition + relativeOffsetFromParent;
				// The child uses the position overload, so its footprint follows the parent rather
				// than its own stored position.
				StartObjectBuilding(groupEnt, actualPos);
			}
		}
	}

	/******************
	 * 1. Enumerates SetCodesInArea for given dimensions
	 * 2. Enumerates SetNoTroopZoneInArea for given dimensions
	 * 3. Handles subgroups, recursive call:
	 * 		StartObjectBuilding(objectsInGroup of subgroup)
	 ******************/
	public void StartObjectBuilding(EntityController entity, Vector3 position) {
		// Same sequence as the overload above, but all grid work uses the given position instead
		// of the body's own.
		if (entity.GetTagComponent() != null && entity.GetTagComponent().HasTag(TagEnum.path_blocker) && entity.isobody != null) {
			try {
				this.PlaceBuilding(entity, position);
			} catch (Exception e) {
				DBG.Log(e.Message, DBG.LogSeverity.ERROR);
				entity.ForcePosition(Vector3.zero);
				// The fallback places the entity at its body position after forcing it to the
				// origin, not at the given position.
				this.PlaceBuilding(entity);
			}

			this.SetBuildingStart(entity);
		}

		if (entity.GetTagComponent().HasTag(TagEnum.building) || entity.GetTagComponent().HasTag(TagEnum.no_troops_zone)) {
			if (!entity.GetTagComponent().HasTag(TagEnum.CTW_Environment) && !entity.GetTagComponent().HasTag(TagEnum.caravan)) {
				Vector3 expandedBox = entity.isobody.box + new Vector3(2, 2, 0);
				this.SetNoTroopZoneInArea(position, expandedBox, true);
			}
		}

		//for groups
		List<EntityController> groupObjects = entity.GetGroupObjects();
		Dictionary<EntityController, Vector3> groupPositions = entity.GetGroupPositions();
		if (groupObjects != null) {
			foreach (EntityController groupEnt in groupObjects) {
				Vector3 relativeOffsetFromParent = groupPositions[groupEnt];
				Vector3 actualPos = position + relativeOffsetFromParent;
				StartObjectBuilding(groupEnt, actualPos);
			}
		}
	}

	//combination of start and complete
	public void AddObjectBuilding(EntityController entity) {
		// Removing first keeps a second add from leaving a duplicate entry in the cell lists or an
		// extra no-troop count. Removing something never added is harmless, since the count is
		// held at zero.
		RemoveObjectBuilding(entity);

		this.StartObjectBuilding(entity);
		this.CompleteObjectBuilding(entity);
	}

	//===========================================================================
	//RESOURCE BUILDINGS (Add/Remove) which involve specified position
	//===========================================================================


	//this is when objects actually get added to the world for non-resource buildings
	//uses current location (which will be start location)
	public void CompleteObjectBuilding(EntityController entity) {
		IsoBody body = entity.isobody;

		if (body == null) {
			DBG.Log("[CompleteObjectBuilding] body is null for entity " + entity.entityId, DBG.LogSeverity.ERROR);
			return;
		}
		// Delegates using the body's own position, so the codes line up with where
		// StartObjectBuilding placed the entity.
		CompleteObjectBuilding(entity, entity.isobody.position);
	}

	//this is when objects actually get added to the world for resource buildings
	//uses specified location
	public void CompleteObjectBuilding(EntityController entity, Vector3 position) {
		IsoBody body = entity.isobody;
		Tag tag = entity.GetTagComponent();

		if (tag == null || body == null) {
			DBG.Log("[CompleteObjectBuilding] tags or body is null for entity " + entity.entityId, DBG.LogSeverity.ERROR);
			return;
		}

		// Partial blocking is on unless the entity opts out with disable_partial_blocking.
		bool partialBlocking = !(tag.HasTag(TagEnum.disable_partial_blocking));
		if (tag.HasTag(TagEnum.path_blocker)) {
			if (tag.HasTag(TagEnum.building)) {
				// Buildings also get the Building code; other path blockers get Blocked only. Both
				// clear StartBuilding.
				SetActualBuildingComplete(position, body.box, entity.GetGridCodeExclusions(true), partialBlocking);
			} else {
				SetPathBlockerComplete(position, body.box, entity.GetGridCodeExclusions(true), partialBlocking);
			}
		}

		//expansions need the complete to make sure the StartBuilding doesn't block
		if (tag.HasTag(TagEnum.expansion)) {
			SetCodesInArea(entity, GridCode.Expansion, true);
		}

		if (tag.HasTag(TagEnum.wall)) {
			SetCodesInArea(entity, GridCode.Wall, true);

			if (entity.IsGate()) {
				// The gate codes go on the single cell under the body position, not across the
				// whole footprint, and come from the body position even when a different position
				// was passed.
				SetCode(body.position, GridCode.Gate, true);
				if (entity.IsGateOpen()) {
					SetCode(body.position, GridCode.OpenGate, true);
				}
			}
		}

		// Roads, traps and shipments all mark their footprint with Road.
		if (tag.HasTag(TagEnum.road) || tag.HasTag(TagEnum.trap) || tag.HasTag(TagEnum.shipment)) {
			SetCodesInArea(entity, GridCode.Road, true);
		}


		//for groups
		List<EntityController> groupObjects = entity.GetGroupObjects();
		Dictionary<EntityController, Vector3> groupPositions = entity.GetGroupPositions();
		// Unlike StartObjectBuilding, there is no null check on the group list here.
		foreach (EntityController groupEnt in groupObjects) {
			Vector3 relativeOffsetFromParent = groupPositions[groupEnt];
			Vector3 actualPos = position + relativeOffsetFromParent;
			CompleteObjectBuilding(groupEnt, actualPos);
		}
	}

	//===========================================================================
	//NON-RESOURCE BUILDINGS (Remove)
	//===========================================================================

	/******************
	 * for building objects, remove at current position
	 ******************/
	public void RemoveObjectBuilding(EntityController entity) {
		// Path blockers are taken out of the cell lists first. If any cell of the footprint lies
		// outside the grid, the grid codes are left untouched.
		if (entity.GetTagComponent() != null && entity.GetTagComponent().HasTag(TagEnum.path_blocker) && entity.isobody != null) {
			//if unplacing fails, dont call Remove
			bool unplaced = UnplaceBuilding(entity);
			if (unplaced) {
				IsoBody body = entity.isobody;
				// This unplaces the entity again. The second pass finds nothing to remove, because
				// cells without the entity are skipped.
				RemoveObjectBuildingFromLocation(entity, body.position);
			}
		} else {
			// An entity that was never placed only loses its no-troop zone, and its expansion
			// codes if it has the expansion tag.
			if (entity.GetTagComponent().HasTag(TagEnum.building) || entity.GetTagComponent().HasTag(TagEnum.no_troops_zone)) {
				Vector3 expandedBox = entity.isobody.box + new Vector3(2, 2, 0);
				this.SetNoTroopZoneInArea(entity.isobody.position, expandedBox, false);
			}

			if (entity.GetTagComponent().HasTag(TagEnum.expansion)) {
				RemoveObjectBuildingFromLocation(entity, entity.isobody.position);
			}
		}
	}

	/******************
	 * 1. Enumerates SetCodesInArea for given dimensions
	 * 2. Enumerates SetNoTroopZoneInArea for given dimensions
	 * 3. Handles subgroups, recursive call:
	 * 		RemoveObjectBuildingFromLocation(objectsInGroup of subgroup)
	 ******************/
	public void RemoveObjectBuildingFromLocation(EntityController entity, Vector3 position) {
		if (entity == null) {
			DBG.Log("[RemoveObjectBuildingFromLocation] entity is null", DBG.LogSeverity.ERROR);
			return;
		}
		IsoBody body = entity.isobody;
		Tag tag = entity.GetTagComponent();

		if (tag == null || body == null) {
			DBG.Log("[RemoveObjectBuildingFromLocation] tags or body is null for entity " + entity.entityId, DBG.LogSeverity.ERROR);
			return;
		}

		// Wall segments clear only the single cell at the position. Bastions fall through to the
		// full-footprint clear below.
		if (tag.HasTag(TagEnum.wall) && !tag.HasTag(TagEnum.bastion)) {
			UnplaceBuilding(entity, position);
			SetCode(position, GridCode.Blocked, false);
			SetCode(position, GridCode.Wall, false);

			if (entity.IsGate()) {
				SetCode(position, GridCode.Gate, false);
				SetCode(position, GridCode.OpenGate, false);
			}
		} else if (tag.HasTag(TagEnum.path_blocker)) {
			UnplaceBuilding(entity, position);
			// ClearBuilding also clears Unplayable, Road and every partial bit across the
			// footprint.
			ClearBuilding(position, body.box, entity.GetGridCodeExclusions(true));
		}

		if (tag.HasTag(TagEnum.expansion)) {
			SetCodesInArea(position, body.box, GridCode.Expansion, false);
			SetCodesInArea(position, body.box, GridCode.PartialExpansion, false);
		}

		// Road is cleared for road and trap tags; shipments are not included here, though
		// CompleteObjectBuilding sets Road for them.
		if (tag.HasTag(TagEnum.road) || tag.HasTag(TagEnum.trap)) {
			SetCodesInArea(entity, GridCode.Road, false);
		}
		if (tag.HasTag(TagEnum.building) || tag.HasTag(TagEnum.no_troops_zone)) {
			// The no-troop zone is released only while at the peaceful home, so elsewhere the zone
			// remains after the building is removed.
			if (Main.GetInstance().IsAtPeacefulHome()) {
				Vector3 expandedBox = body.box + new Vector3(2, 2, 0);
				this.SetNoTroopZoneInArea(position, expandedBox, false);
			}
		}

		//for groups
		List<EntityController> groupObjects = entity.GetGroupObjects();
		Dictionary<EntityController, Vector3> groupPositions = entity.GetGroupPositions();
		// Every group child must have an offset entry. Children are removed at the parent position
		// plus their offset.
		foreach (EntityController groupEnt in groupObjects) {
			Vector3 relativeOffsetFromParent = groupPositions[groupEnt];
			Vector3 actualPos = position + relativeOffsetFromParent;
			RemoveObjectBuildingFromLocation(groupEnt, actualPos);
		}
	}


	//===========================================================================
	//COMMON FUNCS
	//Reference ADD|Complete|Place|Remove (Search for this without the lines)
	//===========================================================================

	//================Add Building Funcs==========================================
	//any start-placement specific operations are done here
	//also adds this go to all the start-building grids it occupies
	private void PlaceBuilding(EntityController go) {
		// Adds the entity to each covered cell's list, except cells listed in its exclusions.
		// Exclusions hold absolute grid coordinates, since they are compared with the loop's x and
		// y. There is no bounds check, so an out-of-grid footprint throws, which the callers
		// catch.
		int startx, endx, starty, endy;
		this.GetEntityExtents(go, out startx, out endx, out starty, out endy); //check across rows
		List<Vector2> exceptions = go.GetGridCodeExclusions(true);

		for (int vertArea = starty; vertArea <= endy; vertArea++) {
			for (int horArea = startx; horArea <= endx; horArea++) {

				if (exceptions != null && exceptions.Contains(new Vector2(horArea, vertArea))) {
					continue;
				}

				m_gridData[horArea, vertArea].GamePieces.Add(go);
			}
		}
	}

	/// <summary>
	/// Same as above, but the footprint is centred on the given position instead of the body's
	/// position.
	/// </summary>
	private void PlaceBuilding(EntityController go, Vector3 position) {
		int startx, endx, starty, endy;
		this.GetEntityExtents(position, go.isobody.box, out startx, out endx, out starty, out endy); //check across rows
		List<Vector2> exceptions = go.GetGridCodeExclusions(true);

		for (int vertArea = starty; vertArea <= endy; vertArea++) {
			for (int horArea = startx; horArea <= endx; horArea++) {

				if (exceptions != null && exceptions.Contains(new Vector2(horArea, vertArea))) {
					continue;
				}

				m_gridData[horArea, vertArea].GamePieces.Add(go);
			}
		}
	}

	public void GetEntityExtents(EntityController go, out int startx, out int endx, out int starty, out int endy) {
		IsoBody body = go.isobody;
		GetEntityExtents(body.position, body.box, out startx, out endx, out starty, out endy);
	}

	/// <summary>
	/// Works out the inclusive cell range that a box covers when centred at a game position. For a
	/// grid 54 wide (offset 27), a centre x of 0 and a box width of 3, startx is 27 - 1 = 26 and
	/// endx is 28. A width of 2 gives 26 to 27. Adding fracX rounds a fractional centre to the
	/// nearest cell: 27.7 becomes 28.4 and truncates to 28.
	/// </summary>
	public void GetEntityExtents(Vector3 center, Vector3 box, out int startx, out int endx, out int starty, out int endy) {
		Vector3 offset = box * 0.5f;

		Vector3 gameCenter = center + m_worldOffset;
		float fracX = gameCenter.x - Mathf.Floor(gameCenter.x);
		float fracY = gameCenter.y - Mathf.Floor(gameCenter.y);

		startx = (int)(gameCenter.x - Mathf.Floor(offset.x) + fracX);
		endx = startx + (int)box.x - 1;

		starty = (int)(gameCenter.y - Mathf.Floor(offset.y) + fracY);
		endy = starty + (int)box.y - 1;
	}
	//==========================================================================================



	//======================Remove Building Funcs===============================================
	private bool UnplaceBuilding(EntityController go) {
		return UnplaceBuilding(go, go.isobody.position);
	}

	/// <summary>
	/// Returns false as soon as it reaches a cell outside the grid. Cells earlier in row order have
	/// already lost the entity by then. Cells that do not hold it are skipped, so repeated calls
	/// are harmless.
	/// </summary>
	private bool UnplaceBuilding(EntityController go, Vector3 position) {
		int startx, startY, endx, endY;
		this.GetEntityExtents(position, go.isobody.box, out startx, out endx, out startY, out endY); //check across rows

		for (int areavert = startY; areavert <= endY; areavert++) {
			for (int areahort = startx; areahort <= endx; areahort++) {
				if (!this.IsValid(areahort, areavert)) {
					return false;
				}

				if (!m_gridData[areahort, areavert].GamePieces.Contains(go)) {
					continue;
				}
				m_gridData[areahort, areavert].GamePieces.Remove(go);
			}
		}

		return true;
	}
	//==========================================================================================


	//===========================Call Set Codes in Area for expansion methods====================
	private void SetBuildingStart(EntityController ec) {
		SetCodesInArea(ec, World.GridCode.StartBuilding, true);
	}



	//sets blocked, partial blocked, and removes start building code at end of building addition
	//if partial blocking is enabled, then SetOuterPartialCodesInArea on edge squares which
	//	have Blocked gridcode (on the edge based on size)
	private void SetActualBuildingComplete(Vector3 gameCenter, Vector3 size, List<Vector2> gridCodeExclusions, bool doPartials = true) {
		SetCodesInArea(gameCenter, size, World.GridCode.Building, true, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.Blocked, true, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.StartBuilding, false, gridCodeExclusions);

		if (doPartials) {
			SetOuterPartialCodesInArea(gameCenter, size, gridCodeExclusions);
		}
	}

	//sets blocked, partial blocked, and removes start building code at end of building addition
	//if partial blocking is enabled, then SetOuterPartialCodesInArea on edge squares which
	//	have Blocked gridcode (on the edge based on size)
	private void SetPathBlockerComplete(Vector3 gameCenter, Vector3 size, List<Vector2> gridCodeExclusions, bool doPartials = true) {
		SetCodesInArea(gameCenter, size, World.GridCode.Blocked, true, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.StartBuilding, false, gridCodeExclusions);

		if (doPartials) {
			SetOuterPartialCodesInArea(gameCenter, size, gridCodeExclusions);
		}
	}

	/// <summary>
	/// Clears every code a placed path blocker may have set, including Unplayable, over the
	/// footprint, skipping excluded cells.
	/// </summary>
	private void ClearBuilding(Vector3 gameCenter, Vector3 size, List<Vector2> gridCodeExclusions) {
		//set off all the grid codes for the given area
		SetCodesInArea(gameCenter, size, World.GridCode.StartBuilding, false, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.Wall, false, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.Gate, false, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.OpenGate, false, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.Blocked, false, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.PartialMask, false, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.Road, false, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.Building, false, gridCodeExclusions);
		SetCodesInArea(gameCenter, size, World.GridCode.Unplayable, false, gridCodeExclusions);
	}

	/// <summary>
	/// The single-cell version of ClearBuilding, for one grid coordinate.
	/// </summary>
	private void ClearCoordinate(Vector2 coordinate) {
		//set off all the grid codes for the given area
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.StartBuilding, false);
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.Wall, false);
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.Gate, false);
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.OpenGate, false);
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.Blocked, false);
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.PartialMask, false);
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.Road, false);
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.Building, false);
		SetCode((int)coordinate.x, (int)coordinate.y, World.GridCode.Unplayable, false);
	}

	public bool IsValid(int xpos, int ypos) {
		if (xpos < 0 || ypos < 0 || xpos >= m_width || ypos >= m_height) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// A cell counts as passable when it is a road or is not blocked, and is not a wall. Blocked
	/// plus Road gives true; any Wall gives false. PartialBlocked is ignored here.
	/// </summary>
	public bool IsOpenOrPartialBlockedGridSquare(int xpos, int ypos) {
		if (!IsValid(xpos, ypos)) {
			return false;
		}

		return (HasCode(xpos, ypos, GridCode.Road) || !HasCode(xpos, ypos, GridCode.Blocked)) && !HasCode(xpos, ypos, GridCode.Wall);
	}

	/// <summary>
	/// Stricter than the check above: a cell with only PartialBlocked is not open, unless it is a
	/// road without a wall. Cells outside the grid return false.
	/// </summary>
	public bool IsCompletelyOpenGridSquare(int xpos, int ypos) {
		if (!IsValid(xpos, ypos)) {
			return false;
		}

		bool isBlocked = HasCode(xpos, ypos, GridCode.Blocked);
		bool isPartialBlocked = HasCode(xpos, ypos, GridCode.PartialBlocked);
		bool isRoad = HasCode(xpos, ypos, GridCode.Road);
		bool isWall = HasCode(xpos, ypos, GridCode.Wall);
		bool isOpenSquare = (!isBlocked && !isPartialBlocked) || (isRoad && !isWall);

		return isOpenSquare;
	}

	public void SetBlocked(int xpos, int ypos, bool onOff) {
		SetCode(xpos, ypos, GridCode.Blocked, onOff);
	}

	public bool IsRoad(int xpos, int ypos) {
		return HasCode(xpos, ypos, GridCode.Road);
	}

	public bool IsWall(int xpos, int ypos) {
		return HasCode(xpos, ypos, GridCode.Wall);
	}

	/// <summary>
	/// Indexes the array directly, so out-of-grid coordinates throw.
	/// </summary>
	public bool IsNoTroopZone(int xpos, int ypos) {
		int val = m_gridData[xpos, ypos].NoTroopZoneCount;
		return (val > 0);
	}

	public bool IsNoTroopZoneFloat(float x, float y) {
		//the numbers have to be converted into the grids numbers
		Vector3 gamePos = new Vector3(x, y, 0) + m_worldOffset;
		// The cast truncates toward zero rather than rounding, unlike GamePosToWorldPosX. A game x
		// that maps to 12.9 gives cell 12.
		int xpos = (int)gamePos.x;
		int ypos = (int)gamePos.y;

		return IsNoTroopZone(xpos, ypos);
	}

	/// <summary>
	/// Neither HasCode nor GetCodes checks bounds.
	/// </summary>
	public bool HasCode(int xpos, int ypos, GridCode code) { return ((m_gridCodes[xpos, ypos] & (int)code) > 0); }

	public int GetCodes(int xpos, int ypos) { return m_gridCodes[xpos, ypos]; }

	public void SetCode(Vector3 position, GridCode code, bool onOff) {
		Vector3 gamePos = position + m_worldOffset;
		// Floors the grid position, so the cell containing the point is chosen.
		int startx = (int)Mathf.Floor(gamePos.x);
		int starty = (int)Mathf.Floor(gamePos.y);

		SetCode(startx, starty, code, onOff);
	}

	public void SetCode(int xpos, int ypos, GridCode code, bool onOff) {
		// Out-of-grid calls are silently ignored, which lets area loops run past the edges without
		// checks.
		if (!this.IsValid(xpos, ypos)) {
			return;
		}

		if (onOff) {
			m_gridCodes[xpos, ypos] = m_gridCodes[xpos, ypos] | (int)code;
		} else {
			m_gridCodes[xpos, ypos] = m_gridCodes[xpos, ypos] & (~((int)code));
		}
		m_gridCodeChangeCount++;
	}

	/// <summary>
	/// Adding the fractional part before truncating rounds to the nearest cell. With 10.3, frac is
	/// 0.3, giving 10.6 and then 10. With 10.7, frac is 0.7, giving 11.4 and then 11.
	/// </summary>
	public int GamePosToWorldPosX(Vector3 gamePos) {
		Vector3 worldPos = gamePos + m_worldOffset;

		float fracX = worldPos.x - Mathf.Floor(worldPos.x);
		int worldPosX = (int)(worldPos.x + fracX);

		return worldPosX;
	}

	public int GamePosToWorldPosY(Vector3 gamePos) {
		Vector3 worldPos = gamePos + m_worldOffset;

		float fracY = worldPos.y - Mathf.Floor(worldPos.y);
		int worldPosY = (int)(worldPos.y + fracY);

		return worldPosY;
	}

	/// <summary>
	/// Subtracts the offset and floors x and y. The z of the result is always 0, because the
	/// fractional vector carries the whole z.
	/// </summary>
	public Vector3 WorldPosToGamePos(Vector3 gamePos) {
		Vector3 worldPos = gamePos - m_worldOffset;

		Vector3 fractional = worldPos - new Vector3(Mathf.Floor(worldPos.x), Mathf.Floor(worldPos.y));
		Vector3 result = worldPos - fractional;

		return result;
	}

	/// <summary>
	/// Floors rather than rounds, so 4.9 gives 4 and -0.5 gives -1.
	/// </summary>
	public int WorldPosToGamePosX(Vector3 gamePos) {
		Vector3 worldPos = gamePos - m_worldOffset;

		float fracX = worldPos.x - Mathf.Floor(worldPos.x);
		int worldPosX = (int)(worldPos.x - fracX);

		return worldPosX;
	}

	public int WorldPosToGamePosY(Vector3 gamePos) {
		Vector3 worldPos = gamePos - m_worldOffset;

		float fracY = worldPos.y - Mathf.Floor(worldPos.y);
		int worldPosY = (int)(worldPos.y - fracY);

		return worldPosY;
	}

	/// <summary>
	/// The single-axis form of GamePosToWorldPosX, with the same round-to-nearest behaviour.
	/// </summary>
	public int GameXToWorldPosX(float gameX) {
		float worldX = gameX + m_worldOffset.x;

		float fracX = worldX - Mathf.Floor(worldX);
		int worldPosX = (int)(worldX + fracX);

		return worldPosX;
	}

	public int GameYToWorldPosY(float gameY) {
		float worldY = gameY + m_worldOffset.y;

		float fracY = worldY - Mathf.Floor(worldY);
		int worldPosY = (int)(worldY + fracY);

		return worldPosY;
	}


	/******************
	 * Enumerates over every grid inside of and including the perimeter of the area
	 * from lower left to upper right (SW to NE). Will not add code if the coordinate is in gridCodeExclusions
	 * Will not set codes if on an invalid coordinate.
	 * 
	 * Bitflags gridCodes, so that multiple gridcodes may exist at once.
	 ******************/
	public void SetCodesInArea(Vector3 gameCenter, Vector3 size, GridCode code, bool onOff, List<Vector2> gridCodeExclusions = null) {
		int startx, endx, starty, endy;
		GetEntityExtents(gameCenter, size, out startx, out endx, out starty, out endy);

		for (int areavert = starty; areavert <= endy; areavert++) {
			for (int areahort = startx; areahort <= endx; areahort++) {
				// do not set this code if we have an exception
				if (gridCodeExclusions != null && gridCodeExclusions.Contains(new Vector2(areahort, areavert))) {
					continue;
				}
				SetCode(areahort, areavert, code, onOff);
			}
		}
	}

	/// <summary>
	/// Uses the entity's own position, box and exclusion list.
	/// </summary>
	public void SetCodesInArea(EntityController ec, GridCode code, bool onOff) {
		SetCodesInArea(ec.isobody.position, ec.isobody.box, code, onOff, ec.GetGridCodeExclusions(true));
	}

	/******************
	 * Enumerates over every grid inside of and including the perimeter of the area
	 * from lower left to upper right (SW to NE). 
	 * Will not set codes if on an invalid coordinate.
	 * Sets noTroopZoneCount by weight for each grid.
	 * Will not call SetCode unless count = 0
	 * 
	 * Decrements onOff only through 0, and making sure we only
	 * remove a NoTroop code if all elements of that coordinate
	 * return to value 0 through addition/subtraction of weights
	 ******************/
	public void ProcessTroopZonesWithNegativeWeights(EntityController ec, Vector3 size, bool onOff, int weight) {
		// With negative weights, a cell's count may stay below zero after removal, so another zone
		// must first bring it back up.
		bool negativeWeight = true;
		SetNoTroopZoneInArea(ec.isobody.position, size, onOff, weight, negativeWeight);
	}

	public void ProcessTroopZones(EntityController ec, Vector3 size, bool onOff, int weight) {
		SetNoTroopZoneInArea(ec.isobody.position, size, onOff, weight);
	}

	/// <summary>
	/// Buildings use a weight of 1, so each overlapping building adds one to the count.
	/// </summary>
	private void SetNoTroopZoneInArea(Vector3 gameCenter, Vector3 size, bool onOff) {
		SetNoTroopZoneInArea(gameCenter, size, onOff, 1);
	}

	/// <summary>
	/// Keeps a reference count per cell. The code and the active list change only when the count
	/// rises from zero or below to one or more, and when it reaches zero or below. With
	/// negativeWeight the count may stay negative, so later additions must first bring it back up.
	/// </summary>
	private void SetNoTroopZoneInArea(Vector3 gameCenter, Vector3 size, bool onOff, int weight, bool negativeWeight = false) {
		int startx, endx, starty, endy;
		GetEntityExtents(gameCenter, size, out startx, out endx, out starty, out endy);

		for (int areavert = starty; areavert <= endy; areavert++) {
			for (int areahort = startx; areahort <= endx; areahort++) {
				if (!this.IsValid(areahort, areavert)) {
					continue;
				}

				if (onOff) {
					// Example: a count of 0 plus weight 2 becomes 2 and the cell is marked. Taking
					// away 1 leaves 1, so the cell stays marked. Taking away 1 more reaches 0 and
					// the cell is cleared. With negativeWeight, 1 minus 3 stays at -2; adding 2
					// then gives 0, so the cell is not marked.
					int previousCount = m_gridData[areahort, areavert].NoTroopZoneCount;
					m_gridData[areahort, areavert].NoTroopZoneCount += weight;
					// The cell is marked when the count rises from zero or below to one or more,
					// whatever the weight.
					if (previousCount < 1 && m_gridData[areahort, areavert].NoTroopZoneCount >= 1) {
						m_activeNoTroopCells.Add(ConvertXYToIndex(areahort, areavert));
						SetCode(areahort, areavert, GridCode.NoTroopZone, true);
					}
				} else {
					m_gridData[areahort, areavert].NoTroopZoneCount -= weight;
					if (m_gridData[areahort, areavert].NoTroopZoneCount <= 0) {
						//return non negative weights to 0
						if (!negativeWeight) {
							m_gridData[areahort, areavert].NoTroopZoneCount = 0;
						}
						// List.Remove takes out one matching entry and does nothing when the cell
						// is absent. This keeps repeated removals from failing.
						m_activeNoTroopCells.Remove(ConvertXYToIndex(areahort, areavert));
						SetCode(areahort, areavert, GridCode.NoTroopZone, false);
					}
				}
			}
		}
	}

	/******************
	 * Enumerates over the edge squares of a given dimension size
	 * If the starting and ending coordinates against the world are
	 * equal in X and Y, we are dealing with a 1x1 dimension square
	 * so this function returns without doing anything.
	 * 
	 * Continues the enumeration from 0 across and 0 down, and
	 * sets the given gridcode on the x/y border of the square if at
	 * that respective location.
	 ******************/
	private void SetOuterPartialCodesInArea(Vector3 gameCenter, Vector3 size, List<Vector2> gridCodeExclusions) {
		int startx, endx, starty, endy;
		GetEntityExtents(gameCenter, size, out startx, out endx, out starty, out endy);

		if ((startx == endx) && (starty == endy)) {
			return;
		}

		for (int areavert = starty; areavert <= endy; areavert++) {
			for (int areahort = startx; areahort <= endx; areahort++) {
				// do not set this code if we have an exception
				if (gridCodeExclusions != null && gridCodeExclusions.Contains(new Vector2(areahort, areavert))) {
					continue;
				}

				if (areahort == startx) {
					SetCode(areahort, areavert, GridCode.PartialBlocked, true);
					SetCode(areahort, areavert, GridCode.PartialNegX, true);
				}
				if (areavert == starty) {
					SetCode(areahort, areavert, GridCode.PartialBlocked, true);
					SetCode(areahort, areavert, GridCode.PartialNegY, true);
				}
				if (areahort == endx) {
					SetCode(areahort, areavert, GridCode.PartialBlocked, true);
					SetCode(areahort, areavert, GridCode.PartialPosX, true);
				}
				if (areavert == endy) {
					SetCode(areahort, areavert, GridCode.PartialBlocked, true);
					SetCode(areahort, areavert, GridCode.PartialPosY, true);
				}
			}
		}
	}

	//=========================Utility functions====================
	private ushort ConvertXYToIndex(int x, int y) {
		// Row-major index. For a width of 54, cell (5, 2) gives 2 * 54 + 5 = 113. It is truncated
		// to ushort, so grids larger than 65535 cells reuse indices.
		return (ushort)(y * m_width + x);
	}

	public Vector3[] ConvertWorldXYToRenderQuad(int x, int y, float zToUse) {
		// The half-cell shift puts the quad's corners around the cell centre in game coordinates,
		// because the cell's game position sits at its centre.
		Vector3 offset = new Vector3(0.5f, 0.5f, 0);

		//Quad at the specified location
		Vector3 westVert = new Vector3(x, y, 0) - offset - m_worldOffset;
		Vector3 northVert = new Vector3(x + 1, y, 0) - offset - m_worldOffset;
		Vector3 eastVert = new Vector3(x + 1, y + 1, 0) - offset - m_worldOffset;
		Vector3 southVert = new Vector3(x, y + 1, 0) - offset - m_worldOffset;

		Vector3[] square = new Vector3[4];
		square[0] = IsoTransform.iso2Screen(westVert);
		square[1] = IsoTransform.iso2Screen(northVert);
		square[2] = IsoTransform.iso2Screen(eastVert);
		square[3] = IsoTransform.iso2Screen(southVert);

		// Every corner gets the caller's depth, whatever the screen transform returned for z.
		square[0].z = zToUse;
		square[1].z = zToUse;
		square[2].z = zToUse;
		square[3].z = zToUse;

		return square;
	}

	/// <summary>
	/// Inverse of ConvertXYToIndex: 113 with a width of 54 gives x = 113 % 54 = 5 and y = 113 / 54
	/// = 2.
	/// </summary>
	public void ConvertIndexToXY(int index, out int x, out int y) {
		x = index % m_width;
		y = index / m_width;
	}
}
