/*
 * Manages a gate's open state and its orientation among walls. Opening is counted in m_openCount,
 * so several callers can hold the gate open, and the open art and the grid OpenGate code change
 * only when the count goes from 0 to 1 or from 1 to 0. Orientation is NE or NW, chosen from the
 * adjacent walls and shown by swapping object groups group1 and group2. Display refresh is
 * deferred through m_dirty to the next FixedUpdate, and kill or move refreshes the walls on the
 * gate's tile and the four next to it.
 */
using UnityEngine;

public class GateHelper {
	private EntityController ec;
	/// <summary>
	/// Set by UpdateDisplay, so several requests within one tick cause a single refresh.
	/// </summary>
	private bool m_dirty;
	/// <summary>
	/// Stored by OnMoveStart so OnMoveComplete can also refresh the walls around the old spot.
	/// </summary>
	private Vector3 m_moveStartLocation;
	private int m_openCount = 0;
	
	public GateHelper(EntityController ec) {
		this.ec = ec;
		IsChild = false;
	}
	
	private WallType m_wallType;
	private bool m_isChild;
	
	public bool IsChild {
		get {
			return m_isChild;
		}
		set {
			m_isChild = value;
		}
	}
	
	public WallType GetWallType() {
		return m_wallType;
	}
	

	
	public void FixedUpdate() {
		if(m_dirty) {
			m_dirty = false;
			_UpdateDisplay();
		}
	}
	
	public void Stash() {
		ec.HideGroupObjects("group2");
	}
	
	public void UpdateDisplay() {
		m_dirty = true;
	}
	

	public void ForcedUpdateDisplay() {
		_UpdateDisplay();
	}
	
	public void OnAddedToSimulation() {
		m_wallType = WallType.NW;
		UpdateGateDisplays();
		ec.display.display.SetActive(true);
	}
	
	public void OnNewWorldWakeup() {
		m_openCount = 0;
		UpdateGateDisplays();
	}
	
	public void OnKilled() {
		UpdateAllAdjacentTiles();
		UpdateDisplay();
		Main.GetInstance().RemoveFromSimulation(ec);
		FloodSearchManager.DirtyAllLandmarks();
	}
	
	public void OnMoveComplete(bool saveEntity) {
		UpdateAllAdjacentTiles(m_moveStartLocation); //old location
		UpdateAllAdjacentTiles(ec.isobody.position); // new location
		UpdateDisplay();
		if(saveEntity) {
			Main.GetInstance().UpdateEntity(ec, null);
		}
	}
	
	public void LevelUp() {
		UpdateGateDisplays();
	}
	
	private void UpdateGateDisplays() {
		if(IsGateOpen()) {
			ec.ChangeGateDisplaysToOpen();
		} else {
			ec.ChangeGateDisplaysToClose();
		}
	}
	
	public void UpdateAllAdjacentTiles() {
		UpdateAllAdjacentTiles(ec.isobody.position);
	}
	
	private void UpdateAllAdjacentTiles(Vector3 position) {
		if(position == new Vector3(100,100,100)) {
			return;
		}
		//update my own tile and the four tiles around me
		UpdateWallAt(0, 0, position);
		UpdateWallAt(1, 0, position);
		UpdateWallAt(0, 1, position);
		UpdateWallAt(-1, 0, position);
		UpdateWallAt(0, -1, position);
	}
	
	public void StartPurchaseMode() {
		OnMoveStart();
	}

	public void CancelPurchase() {
		ec.HideGroupObjects("group2");
	}

	public void OnMoveStart() {
		m_wallType = WallType.NW;
		ec.HideGroupObjects("group1");
		ec.ShowGroupObjects("group2");
		UpdateGateDisplays();
		ec.display.display.SetActive(true);
		m_moveStartLocation = ec.isobody.position;
	}
	
	/// <summary>
	/// Two calls with true raise the count to 2, and only the first opens the gate. One false
	/// leaves it open at 1, and a second false closes it. A false at count 0 keeps the count at 0
	/// but applies the closed display and grid code again.
	/// </summary>
	public void OpenGate(bool onOff) {
		Vector3 pos = ec.isobody.position;
		if(onOff) {
			m_openCount++;
			if(m_openCount == 1) {
				ec.ChangeGateDisplaysToOpen();
				Main.GetInstance ().GetWorld().SetCode(pos, World.GridCode.OpenGate, onOff);
			}
		} else {
			if(m_openCount > 0) {
				m_openCount--;
			}
			if(m_openCount == 0) {
				ec.ChangeGateDisplaysToClose();
				Main.GetInstance ().GetWorld().SetCode(pos, World.GridCode.OpenGate, onOff);
			}
		}
	}
	
	public bool IsGateOpen() {
		return m_openCount > 0;
	}
	
	/// <summary>
	/// Offsets are scaled by the gate's box size: with box (1,1) at (5,5), the call (1,0) refreshes
	/// the walls at (6,5).
	/// </summary>
	private void UpdateWallAt(int posX, int posY, Vector3 origin) {			
		Vector3 pos = origin;
		pos.x += posX * ec.isobody.box.x;
		pos.y += posY * ec.isobody.box.y;
		using (var builds = Util.GetBuildsByTagByLocation(TagEnum.wall, pos))
		{
			for (int i = 0; i < builds.List.Count; ++i)
			{
				var build = builds.List[i];
				build.UpdateDisplay(false);
			}
		}
	}
	
	/// <summary>
	/// Switches between NE, which shows group1, and NW, which shows group2.
	/// </summary>
	public void RotateGate() {
		if(m_wallType == WallType.NE) {
			m_wallType = WallType.NW;
			ec.HideGroupObjects("group1");
			ec.ShowGroupObjects("group2");
			UpdateGateDisplays();
		} else {
			m_wallType = WallType.NE;
			ec.HideGroupObjects("group2");
			ec.ShowGroupObjects("group1");
			UpdateGateDisplays();
		}
		ec.UpdateGroupPositions();
	}
	
	/// <summary>
	/// Placement is rejected if any adjacent wall other than this gate is a bastion, or if walls
	/// sit on two perpendicular sides, forming a corner. Walls on opposite sides only (the ±x pair
	/// or the ±y pair) are allowed.
	/// </summary>
	public bool PlacementAllowed() {
		EntityController eE = Util.GetAdjacentWall(ec, 1, 0, true);
		EntityController eW = Util.GetAdjacentWall(ec, 0, 1, true);
		EntityController eN = Util.GetAdjacentWall(ec, -1, 0, true);
		EntityController eS = Util.GetAdjacentWall(ec, 0, -1, true);
		
		bool bE = (eE != null && eE != this.ec);
		bool bW = (eW != null && eW != this.ec);
		bool bN = (eN != null && eN != this.ec);
		bool bS = (eS != null && eS != this.ec);
		
		bool valid = !( (bE && eE.IsBastion()) || (bW && eW.IsBastion()) || (bN && eN.IsBastion()) || (bS && eS.IsBastion()) );

		if((bE && bW) || (bW && bN) || (bN && bS) || (bS && bE))
		{
			valid = false;
		}

		return valid;
	}
	
	private void _UpdateDisplayWall() {
		// Dead gates and invalid positions are skipped, so no adjacency lookup runs for them.
		if(ec.IsDead() || !ec.isobody.IsPositionValid()) {
			return;
		}
		
		EntityController eE = Util.GetAdjacentWall(ec, 1, 0, false);
		EntityController eW = Util.GetAdjacentWall(ec, 0, 1, false);
		EntityController eN = Util.GetAdjacentWall(ec, -1, 0, false);
		EntityController eS = Util.GetAdjacentWall(ec, 0, -1, false);
		
		// A wall at x±1 makes the gate NE; otherwise it is NW, including when no wall is adjacent.
		if(eE != null || eN != null) {
			m_wallType = WallType.NE;
			ec.HideGroupObjects("group2");
			ec.ShowGroupObjects("group1");
			UpdateGateDisplays();
		} else if(eW != null || eS != null) {
			m_wallType = WallType.NW;
			ec.HideGroupObjects("group1");
			ec.ShowGroupObjects("group2");
			UpdateGateDisplays();
		} else {
			m_wallType = WallType.NW;
			ec.HideGroupObjects("group1");
			ec.ShowGroupObjects("group2");
			UpdateGateDisplays();
		}
		ec.UpdateGroupPositions();
	}
		
	
	private void _UpdateDisplay() {
		_UpdateDisplayWall();
	}
	
}
