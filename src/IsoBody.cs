using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An entity's body in the iso world: where it stands (the centre of its footprint), its size,
/// speed and facing. A building keeps one position per base layout (normal and world war); the
/// active layout's is the one shown. The body also keeps the entity in the world grid: a building
/// blocks its cells once it is in the simulation, a unit is listed in the cell it stands on.
/// </summary>
public class IsoBody : MonoBehaviour
{
	// Seconds a drag tween takes to reach the finger.
	private const float TWEEN_TIME = 0.1f;

	public Vector3 box = Vector3.one;
	public float speed;
	public float fallSpeed;
	public float touchExtraPadding;
	public float touchExtraCornerRadius;
	public float touchUpOffset;

	public Vector3 direction = new Vector3(0f, -1f, 0f);
	public Vector3 lastDirection = new Vector3(0f, -1f, 0f);

	private Vector3 m_position;
	private EntityController m_ec;

	// One saved position per layout, and whether the entity is placed in that layout.
	private Vector3[] m_layouts;
	private bool[] m_layoutValid;
	private Vector3[] m_warLayouts;
	private bool[] m_warLayoutValid;

	private bool m_buildingInWorld = false;
	private bool m_unitInWorld = false;
	private int m_unitCellX;
	private int m_unitCellY;

	private bool m_moving = false;
	private bool m_tweening = false;
	private Vector3 m_tweenFrom;
	private Vector3 m_tweenTo;
	private float m_tweenTime;

	public EntityController ec
	{
		get
		{
			if (m_ec == null)
			{
				m_ec = GetComponent<EntityController>();
			}
			return m_ec;
		}
	}

	/// <summary>
	/// The iso position. Moving a unit moves it to its new cell of the world grid; a building's
	/// cells change only through UpdateWorldGrid (or the move code).
	/// </summary>
	public Vector3 position
	{
		get { return m_position; }
		set
		{
			m_position = value;
			transform.position = IsoTransform.iso2Screen(value);
			if (m_unitInWorld)
			{
				MoveUnitCell(value);
			}
		}
	}

	#region life cycle

	/// <summary>
	/// Takes size, speed and touch margins from the entity's config and forgets its layouts.
	/// </summary>
	public void Reset()
	{
		KillTweens();
		EntityConfig config = ec != null ? ec.c : null;
		if (config != null && config.isoBodyConfig != null)
		{
			box = config.isoBodyConfig.box;
			speed = config.isoBodyConfig.speed;
			fallSpeed = config.isoBodyConfig.fallSpeed;
			touchExtraPadding = config.isoBodyConfig.touchExtraPadding;
			touchExtraCornerRadius = config.isoBodyConfig.touchExtraCornerRadius;
			touchUpOffset = config.isoBodyConfig.touchUpOffset;
		}
		direction = new Vector3(0f, -1f, 0f);
		lastDirection = direction;
		m_moving = false;
		m_layouts = new Vector3[GlobalVars.numLayouts];
		m_layoutValid = new bool[GlobalVars.numLayouts];
		m_warLayouts = new Vector3[GlobalVars.numWorldWarLayouts];
		m_warLayoutValid = new bool[GlobalVars.numWorldWarLayouts];
	}

	/// <summary>
	/// An entity that has come into the simulation takes its place in the world grid at its
	/// first fixed step there.
	/// </summary>
	private void FixedUpdate()
	{
		if (ec == null || !ec.InSimulation || m_moving)
		{
			return;
		}
		if (IsUnit())
		{
			if (!m_unitInWorld)
			{
				AddUnitCell(m_position);
			}
		}
		else if (!m_buildingInWorld && IsGridObject())
		{
			Main.GetInstance().GetWorld().AddObjectBuilding(ec);
			m_buildingInWorld = true;
		}
	}

	private void Update()
	{
		if (!m_tweening)
		{
			return;
		}
		m_tweenTime += Time.deltaTime;
		float t = Mathf.Clamp01(m_tweenTime / TWEEN_TIME);
		position = Vector3.Lerp(m_tweenFrom, m_tweenTo, t);
		if (t >= 1f)
		{
			m_tweening = false;
		}
	}

	public void OnRemovedFromSimulation()
	{
		KillTweens();
		DestroyCollision();
		if (m_unitInWorld)
		{
			Main.GetInstance().GetWorld().RemoveUnit(m_unitCellX, m_unitCellY, ec);
			m_unitInWorld = false;
		}
	}

	/// <summary>
	/// Takes a building out of the world grid (it no longer blocks paths).
	/// </summary>
	public void DestroyCollision()
	{
		if (m_buildingInWorld)
		{
			Main.GetInstance().GetWorld().RemoveObjectBuilding(ec);
			m_buildingInWorld = false;
		}
	}

	#endregion

	#region position

	/// <summary>
	/// Moves the entity's place in the world grid to a new position. The position itself is set
	/// by the caller (ForcePosition2 or the position).
	/// </summary>
	public void UpdateWorldGrid(Vector3 newPosition)
	{
		World world = Main.GetInstance().GetWorld();
		if (m_unitInWorld)
		{
			MoveUnitCell(newPosition);
		}
		if (m_buildingInWorld)
		{
			world.RemoveObjectBuilding(ec);
			world.StartObjectBuilding(ec, newPosition);
			world.CompleteObjectBuilding(ec, newPosition);
		}
	}

	public void UpdatePositionAndWorldGrid(Vector3 newPosition)
	{
		UpdateWorldGrid(newPosition);
		position = newPosition;
	}

	/// <summary>
	/// Puts the body at a position at once, stopping any tween.
	/// </summary>
	public void ForcePosition2(Vector3 newPosition)
	{
		KillTweens();
		position = newPosition;
	}

	/// <summary>
	/// Slides the body to a position over a short time (dragging a building).
	/// </summary>
	public void TweenToPosition(Vector3 newPosition)
	{
		m_tweenFrom = m_position;
		m_tweenTo = newPosition;
		m_tweenTime = 0f;
		m_tweening = true;
	}

	public void KillTweens()
	{
		m_tweening = false;
	}

	public void OnMoveStart()
	{
		m_moving = true;
	}

	public void OnMoveComplete()
	{
		KillTweens();
		m_moving = false;
		MarkPositionSafeForPersistence();
	}

	public void LookAt(EntityController target)
	{
		if (target == null || target.isobody == null)
		{
			return;
		}
		Vector3 delta = target.isobody.position - m_position;
		delta.z = 0f;
		if (delta.sqrMagnitude > 0f)
		{
			lastDirection = direction;
			direction = delta.normalized;
		}
	}

	/// <summary>
	/// The box the entity takes, standing on its position.
	/// </summary>
	public Bounds GetBounds()
	{
		return new Bounds(m_position + new Vector3(0f, 0f, box.z * 0.5f), box);
	}

	/// <summary>
	/// The entity's footprint on the ground.
	/// </summary>
	public Bounds GetBaseBounds()
	{
		return new Bounds(m_position, new Vector3(box.x, box.y, 0f));
	}

	#endregion

	#region layouts

	/// <summary>
	/// Keeps the current position as the entity's place in the active layout, so it is saved.
	/// </summary>
	public void MarkPositionSafeForPersistence()
	{
		EnsureLayouts();
		int layout = ActiveLayout();
		if (GlobalVars.useWorldWarLayout)
		{
			m_warLayouts[layout] = m_position;
			m_warLayoutValid[layout] = true;
		}
		else
		{
			m_layouts[layout] = m_position;
			m_layoutValid[layout] = true;
		}
	}

	/// <summary>
	/// Whether the entity is placed in the active layout.
	/// </summary>
	public bool IsPositionValid()
	{
		EnsureLayouts();
		int layout = ActiveLayout();
		return GlobalVars.useWorldWarLayout ? m_warLayoutValid[layout] : m_layoutValid[layout];
	}

	public bool IsLayoutValid(int layout)
	{
		EnsureLayouts();
		return layout >= 0 && layout < m_layoutValid.Length && m_layoutValid[layout];
	}

	public bool IsWarLayoutValid(int layout)
	{
		EnsureLayouts();
		return layout >= 0 && layout < m_warLayoutValid.Length && m_warLayoutValid[layout];
	}

	/// <summary>
	/// Units go with their camp; only placed objects keep a place per layout.
	/// </summary>
	public bool IsValidMultiLayout()
	{
		return !IsUnit();
	}

	/// <summary>
	/// Moves the body to its place in the active layout; false when it has none there.
	/// </summary>
	public bool UpdateActiveLayout()
	{
		if (!IsPositionValid())
		{
			return false;
		}
		int layout = ActiveLayout();
		Vector3 target = GlobalVars.useWorldWarLayout ? m_warLayouts[layout] : m_layouts[layout];
		UpdateWorldGrid(target);
		ForcePosition2(target);
		return true;
	}

	/// <summary>
	/// Puts the body back at its saved place in the active layout.
	/// </summary>
	public void ResetPosition()
	{
		if (IsPositionValid())
		{
			int layout = ActiveLayout();
			ForcePosition2(GlobalVars.useWorldWarLayout ? m_warLayouts[layout] : m_layouts[layout]);
		}
	}

	/// <summary>
	/// Places the entity where it stands now in every layout.
	/// </summary>
	public void SyncLayouts()
	{
		EnsureLayouts();
		for (int i = 0; i < m_layouts.Length; i++)
		{
			m_layouts[i] = m_position;
			m_layoutValid[i] = true;
		}
		for (int i = 0; i < m_warLayouts.Length; i++)
		{
			m_warLayouts[i] = m_position;
			m_warLayoutValid[i] = true;
		}
	}

	/// <summary>
	/// A newly placed entity stands only in the active layout: every other layout has it
	/// unplaced.
	/// </summary>
	public void SetInvalidLayouts()
	{
		EnsureLayouts();
		for (int i = 0; i < m_layouts.Length; i++)
		{
			m_layoutValid[i] = false;
		}
		for (int i = 0; i < m_warLayouts.Length; i++)
		{
			m_warLayoutValid[i] = false;
		}
		MarkPositionSafeForPersistence();
	}

	public void InvalidateLayout(int layout, bool isToWorldWar = false)
	{
		EnsureLayouts();
		if (isToWorldWar)
		{
			if (layout >= 0 && layout < m_warLayoutValid.Length) m_warLayoutValid[layout] = false;
		}
		else if (layout >= 0 && layout < m_layoutValid.Length)
		{
			m_layoutValid[layout] = false;
		}
	}

	public void CopyLayout(int fromIndex, int toIndex, bool fromIsWorldWar, bool toIsWorldWar)
	{
		EnsureLayouts();
		Vector3 from = fromIsWorldWar ? m_warLayouts[fromIndex] : m_layouts[fromIndex];
		bool valid = fromIsWorldWar ? m_warLayoutValid[fromIndex] : m_layoutValid[fromIndex];
		if (toIsWorldWar)
		{
			m_warLayouts[toIndex] = from;
			m_warLayoutValid[toIndex] = valid;
		}
		else
		{
			m_layouts[toIndex] = from;
			m_layoutValid[toIndex] = valid;
		}
	}

	/// <summary>
	/// The normal layouts then the world war layouts; an unplaced one is given as the entity's
	/// current position with z = -1.
	/// </summary>
	public List<Vector3> GetLayoutPositions()
	{
		EnsureLayouts();
		List<Vector3> positions = new List<Vector3>();
		for (int i = 0; i < m_layouts.Length; i++)
		{
			positions.Add(m_layoutValid[i] ? m_layouts[i] : new Vector3(m_position.x, m_position.y, -1f));
		}
		for (int i = 0; i < m_warLayouts.Length; i++)
		{
			positions.Add(m_warLayoutValid[i] ? m_warLayouts[i] : new Vector3(m_position.x, m_position.y, -1f));
		}
		return positions;
	}

	public void SetLayoutPositions(List<Vector3> positions)
	{
		EnsureLayouts();
		for (int i = 0; i < positions.Count; i++)
		{
			bool valid = positions[i].z >= 0f;
			if (i < m_layouts.Length)
			{
				m_layouts[i] = positions[i];
				m_layoutValid[i] = valid;
			}
			else if (i - m_layouts.Length < m_warLayouts.Length)
			{
				m_warLayouts[i - m_layouts.Length] = positions[i];
				m_warLayoutValid[i - m_layouts.Length] = valid;
			}
		}
	}

	#endregion

	#region persistence

	public Dictionary<string, object> GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["x"] = m_position.x;
		data["y"] = m_position.y;
		data["z"] = m_position.z;
		List<object> layouts = new List<object>();
		foreach (Vector3 p in GetLayoutPositions())
		{
			layouts.Add(new List<object> { p.x, p.y, p.z });
		}
		data["layouts"] = layouts;
		return data;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}
		Vector3 loaded = new Vector3(GetFloat(data, "x"), GetFloat(data, "y"), GetFloat(data, "z"));
		object value;
		if (data.TryGetValue("layouts", out value) && value is IEnumerable)
		{
			List<Vector3> positions = new List<Vector3>();
			foreach (object item in (IEnumerable)value)
			{
				List<float> xyz = new List<float>();
				foreach (object f in (IEnumerable)item)
				{
					xyz.Add(System.Convert.ToSingle(f));
				}
				positions.Add(new Vector3(xyz[0], xyz[1], xyz[2]));
			}
			SetLayoutPositions(positions);
		}
		else
		{
			m_position = loaded;
			MarkPositionSafeForPersistence();
		}
		if (IsPositionValid())
		{
			int layout = ActiveLayout();
			loaded = GlobalVars.useWorldWarLayout ? m_warLayouts[layout] : m_layouts[layout];
		}
		ForcePosition2(loaded);
	}

	#endregion

	private static float GetFloat(Dictionary<string, object> data, string key)
	{
		object value;
		return data.TryGetValue(key, out value) ? System.Convert.ToSingle(value) : 0f;
	}

	private void EnsureLayouts()
	{
		if (m_layouts == null || m_layouts.Length != GlobalVars.numLayouts || m_warLayouts.Length != GlobalVars.numWorldWarLayouts)
		{
			Vector3[] layouts = new Vector3[GlobalVars.numLayouts];
			bool[] valid = new bool[GlobalVars.numLayouts];
			Vector3[] warLayouts = new Vector3[GlobalVars.numWorldWarLayouts];
			bool[] warValid = new bool[GlobalVars.numWorldWarLayouts];
			if (m_layouts != null)
			{
				System.Array.Copy(m_layouts, layouts, Mathf.Min(m_layouts.Length, layouts.Length));
				System.Array.Copy(m_layoutValid, valid, Mathf.Min(m_layoutValid.Length, valid.Length));
				System.Array.Copy(m_warLayouts, warLayouts, Mathf.Min(m_warLayouts.Length, warLayouts.Length));
				System.Array.Copy(m_warLayoutValid, warValid, Mathf.Min(m_warLayoutValid.Length, warValid.Length));
			}
			m_layouts = layouts;
			m_layoutValid = valid;
			m_warLayouts = warLayouts;
			m_warLayoutValid = warValid;
		}
	}

	private int ActiveLayout()
	{
		PlayerModel pm = ec != null ? ec.pm : null;
		int layout = pm != null ? pm.GetActiveBaseLayout() : 0;
		int count = GlobalVars.useWorldWarLayout ? m_warLayouts.Length : m_layouts.Length;
		return Mathf.Clamp(layout, 0, Mathf.Max(0, count - 1));
	}

	private bool IsUnit()
	{
		EntityController e = ec;
		return e != null && !e.HasTag(TagEnum.path_blocker) &&
			(e.HasTag(TagEnum.unit) || e.HasTag(TagEnum.troop) || e.HasTag(TagEnum.player_troop) || e.HasTag(TagEnum.defender));
	}

	private bool IsGridObject()
	{
		EntityController e = ec;
		return e.HasTag(TagEnum.path_blocker) || e.HasTag(TagEnum.building) || e.HasTag(TagEnum.no_troops_zone) || e.HasTag(TagEnum.expansion);
	}

	private void AddUnitCell(Vector3 pos)
	{
		World world = Main.GetInstance().GetWorld();
		m_unitCellX = world.GamePosToWorldPosX(pos);
		m_unitCellY = world.GamePosToWorldPosY(pos);
		world.AddUnit(m_unitCellX, m_unitCellY, ec);
		m_unitInWorld = true;
	}

	private void MoveUnitCell(Vector3 pos)
	{
		World world = Main.GetInstance().GetWorld();
		int x = world.GamePosToWorldPosX(pos);
		int y = world.GamePosToWorldPosY(pos);
		if (x == m_unitCellX && y == m_unitCellY)
		{
			return;
		}
		world.MoveUnit(m_unitCellX, m_unitCellY, x, y, ec);
		m_unitCellX = x;
		m_unitCellY = y;
	}
}
