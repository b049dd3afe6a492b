/*
 * Supports a bastion entity and the wall pieces in its group. It reads the bastion's slow, range
 * and wall-level stats, fills info-bar entries for the UI, restyles and reconnects walls around a
 * move, and decides whether the bastion may be placed near gates. The constructor caches the
 * controller's stats object, so each getter reads that object's current value. OnMoveStart records
 * the start position, and OnMoveComplete depends on it, so the two calls must be paired in that
 * order. PlacementAllowed grows the footprint according to orientation, collects gates in that
 * area and passes each one to CanPlaceNearGate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BastionHelper
{
    private EntityController ec;
    private StatsHelper2 m_stats;
    /// <summary>
    /// Written by OnMoveStart and read by OnMoveComplete to refresh walls at the old spot. If no
    /// move was started, it keeps its default of Vector3.zero.
    /// </summary>
    private Vector3 m_moveStartLocation;

    public BastionHelper(EntityController ec)
    {
        this.ec = ec;

        m_stats = ec.m_stats;
    }

    public int GetSlow() { return m_stats.Get(TagEnum.SLOW); }
    public bool ShouldSlow() { return ec.IsDead(); }
    public float GetRange() { return m_stats.Get(TagEnum.RANGE); }
    public int GetWallLevel() { return m_stats.Get(TagEnum.LEVEL_BASTION_WALL); }

    /// <summary>
    /// If anything on the wall's array or level changes, call this to refresh the display (otherwise the intervals
    /// between updates will allow the display to 'lag' after modifications)
    /// </summary>
    public void ForcedUpdateDisplay() { ec.UpdateDisplay(true); }

    /// <summary>
    /// Both entries have current and max set to 1, so their bars always draw full and only the
    /// titles carry the numbers. A slow of 25 shows as "25%", and the range shows with no suffix.
    /// </summary>
    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
    {
        InfoBarData slows = new InfoBarData();
        slows.current = 1.0f;
        slows.max = 1.0f;
        slows.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_rubble_slows");
        slows.title = NumericFormatter.ToDelimitedString(GetSlow()) + "%";
        slows.spriteId = "icon_action_slows";
        infoBarDataList.Add(slows);

        InfoBarData range = new InfoBarData();
        range.current = 1.0f;
        range.max = 1.0f;
        range.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_rubble_range");
        range.title = NumericFormatter.ToDelimitedString(GetRange());
        range.spriteId = "icon_action_range";
        infoBarDataList.Add(range);
    }

    /// <summary>
    /// The bar runs from the current slow up to the max-level slow. The change text is set only
    /// when the next-level amount is above zero, so a zero or negative amount leaves changedAmount
    /// untouched.
    /// </summary>
    public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
    {
        int currentSlow = GetSlow();
        int nextSlow = ec.GetNextLevelAmount(TagEnum.SLOW);
        int maxSlow = ec.GetMaxLevelAmount(TagEnum.SLOW);


        InfoBarData slows = new InfoBarData();
        slows.current = currentSlow;
        slows.max = maxSlow;
        slows.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_slows");
        slows.title = NumericFormatter.ToDelimitedString(currentSlow) + "%";
       
        if (nextSlow > 0)
        {
            slows.changedAmount = nextSlow.ToString() + "%";
        }
        slows.spriteId = "icon_action_slows";
        infoBarDataList.Add(slows);
    }

    /// <summary>
    /// Only group members tagged bastion_wall switch to the "level_1_none" state while the bastion
    /// moves. Other members keep their display state.
    /// </summary>
    public void OnMoveStart()
    {
        m_moveStartLocation = ec.isobody.position;

        List<EntityController> walls = ec.GetGroupObjects();
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i].HasTag(TagEnum.bastion_wall))
            {
                walls[i].display.changeState("level_1_none");
            }
        }
    }

    /// <summary>
    /// Every group member gets OnMoveComplete, not only walls. After that, wall connections are
    /// rebuilt around the new position and then around the position saved by OnMoveStart, so walls
    /// at both places update their links.
    /// </summary>
    public void OnMoveComplete()
    {
        List<EntityController> walls = ec.GetGroupObjects();
        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].OnMoveComplete(true, false, true, true, TroopCampHelper.MethodToFormation.MOVE);
        }

        UpdateSurroundingWalls(ec.isobody.position);
        UpdateSurroundingWalls(m_moveStartLocation);
    }

    /// <summary>
    /// Takes the bastion box's tile extents at the given position, widens them by one tile on every
    /// side, and updates the wall at every tile in that rectangle. For example, extents x 10..12
    /// and y 5..7 become 9..13 and 4..8, which gives 25 tiles. The ring is included so that
    /// neighbours just outside the footprint also reconnect.
    /// </summary>
    private void UpdateSurroundingWalls(Vector3 position)
    {
        int left, right, top, bottom;
        Main.GetInstance().m_world.GetEntityExtents(position, ec.isobody.box, out left, out right, out top, out bottom);
        left--;
        top--;
        right++;
        bottom++;

        for (int y = top; y <= bottom; y++)
        {
            for (int x = left; x <= right; x++)
            {
                Util.UpdateWallAt(Util.GetGameCoordinatesOfPosition(new Vector3(x, y, 0)), GlobalVars.inMapEditorMode, TagEnum.wall);
            }
        }
    }

    public bool PlacementAllowed()
    {
        int leftCoordinate, rightCoordinate, bottomCoordinate, topCoordinate;
        Main.GetInstance().m_world.GetEntityExtents(ec.isobody.position, ec.isobody.box, out leftCoordinate, out rightCoordinate, out topCoordinate,
            out bottomCoordinate);

        // Each orientation widens three sides by one tile and leaves one side as it is. North
        // leaves the left side, south the right, east the bottom and west the top. Any other
        // orientation leaves the area unchanged.
        switch (ec.GetOrientation())
        {
            case TagEnum.n:
                rightCoordinate += 1;
                topCoordinate -= 1;
                bottomCoordinate += 1;
                break;
            case TagEnum.s:
                leftCoordinate -= 1;
                topCoordinate -= 1;
                bottomCoordinate += 1;
                break;
            case TagEnum.e:
                leftCoordinate -= 1;
                rightCoordinate += 1;
                topCoordinate -= 1;
                break;
            case TagEnum.w:
                leftCoordinate -= 1;
                rightCoordinate += 1;
                bottomCoordinate += 1;
                break;
        }

        // The using block disposes the gate list even when the loop returns false early.
        using (ReleasableList<EntityController> gates = Main.GetInstance().m_world.GetAllInSquareAreaOfType(leftCoordinate, rightCoordinate, bottomCoordinate
            , topCoordinate, TagEnum.gate_base))
        {
            foreach (EntityController gate in gates.List)
            {
                if (!CanPlaceNearGate(gate))
                {
                    return false;
                }
            }
        }
        return true;
    }


    /// <summary>
    /// For each of the gate's four neighbouring tiles, it picks an occupant in this order: a
    /// bastion_wall from this group on that tile, then the bastion itself if the tile is one of its
    /// blocked tiles, then whatever wall or gate the world reports there. Placement is refused if
    /// any occupant is a bastion, or if two perpendicular neighbours are occupied.
    /// </summary>
    private bool CanPlaceNearGate(EntityController gate)
    {
        // Blocked coordinates are tiles already, as the adjacent points below are.
        List<Vector2> blockedLocations = ec.GetBlockedCoordinates();

        Dictionary<Vector2, EntityController> walls = new Dictionary<Vector2, EntityController>();
        List<EntityController> group = ec.GetGroupObjects();
        for (int i = 0; i < group.Count; i++)
        {
            if (group[i].HasTag(TagEnum.bastion_wall))
            {
                // Wall positions are added to the bastion's position and then converted to world
                // tile coordinates, so they can match the adjacent points below. Dictionary.Add
                // throws if two walls map to the same tile.
                Vector3 wallGamePos = ec.isobody.position + group[i].isobody.position;
                walls.Add(new Vector2(Main.GetInstance().m_world.GamePosToWorldPosX(wallGamePos), Main.GetInstance().m_world.GamePosToWorldPosY(wallGamePos)), group[i]);
            }
        }
       

        EntityController eastGate, northGate, westGate, southGate;
        Vector2 eastPoint = Util.GetAdjacentPoint(1, 0, gate);
        Vector2 northPoint = Util.GetAdjacentPoint(0, 1, gate);
        Vector2 westPoint =  Util.GetAdjacentPoint(-1, 0, gate);
        Vector2 southPoint = Util.GetAdjacentPoint(0, -1, gate);

        if (walls.ContainsKey(eastPoint))
        {
            eastGate = walls[eastPoint];
        }
        else if (blockedLocations.Contains(eastPoint))
        {
            eastGate = ec;
        }
        else
        {
            eastGate = Util.GetWallOrGateOnly(gate, 1, 0);
        }
        if (walls.ContainsKey(northPoint))
        {
            northGate = walls[northPoint];
        }
        else if (blockedLocations.Contains(northPoint))
        {
            northGate = ec;
        }
        else
        {
            northGate = Util.GetWallOrGateOnly(gate, 0, 1);
        }

        if (walls.ContainsKey(westPoint))
        {
            westGate = walls[westPoint];
        }
        else if (blockedLocations.Contains(westPoint))
        {
            westGate = ec;
        }
        else
        {
            westGate = Util.GetWallOrGateOnly(gate, -1, 0);
        }

        if (walls.ContainsKey(southPoint))
        {
            southGate = walls[southPoint];
        }
        else if (blockedLocations.Contains(southPoint))
        {
            southGate = ec;
        }
        else
        {
            southGate = Util.GetWallOrGateOnly(gate, 0, -1);
        }

        bool eastGateExists = eastGate != null;
        bool northGateExists = northGate != null;
        bool westGateExists = westGate != null;
        bool southGateExists = southGate != null;
        if ((eastGateExists && eastGate.IsBastion()) || (northGateExists && northGate.IsBastion()) || (westGateExists && westGate.IsBastion()) || (southGateExists && southGate.IsBastion()))
        {
            return false;
        }
        else if (eastGateExists && northGateExists || (northGateExists && westGateExists) || (westGateExists && southGateExists) || (southGateExists && eastGateExists))
        {
            return false;
        }

        return true;
    }
}
