using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Home-base behaviour: paths around the troop's building and alternates idle animations on a
/// random timer.
/// </summary>
[Serializable]
public class TroopHelper_HomeHelper : ITroopHelperHelper
{
    private TroopHelper m_troop;

    private HomeUnitTargetSelector m_targetSelector;
    private WaypointHelper m_waypointer;

    private EntityController ec;
    private float m_idleCooldown;
    private bool m_playingAnimations;
    private bool m_isMoving;
    private EntityController home;

    private Action m_onPathToComplete;


    public TroopHelper_HomeHelper(TroopHelper troop)
    {
        m_troop = troop;
        ec = m_troop.ec;
        m_waypointer = new WaypointHelper(ec);
        m_targetSelector = new HomeUnitTargetSelector(ec);
    }

    public void SetTroopHome(EntityController home)
    {
        this.home = home;
    }

    public EntityController GetTroopHome()
    {
        return home;
    }

    /// <summary>
    /// Cost for one node in the home flood search. Open ground, expansion pads, gates and partly
    /// blocked buildings cost the base cost. Solid walls and buildings cost ten times as much, so
    /// they are avoided but still reachable.
    /// </summary>
    public int GetFloodSearchGridCost(GridCostParameters gridParams)
    {
        using (var p = new ScopeProfiler("Home helper grid cost", ProfileCategory.General))
        {
            int codes = Main.GetInstance().GetWorld().GetCodes(gridParams.node.worldX, gridParams.node.worldY);
            int cost = GlobalVars.BASE_MOVE_COST;
            if (World.CheckCodeBit(codes, World.GridCode.Expansion)) // Is this a valid expansion pad
            {
                cost = cost;
            }
            else if (World.CheckCodeBit(codes, World.GridCode.Wall)) // Is this a wall segment
            {
                if (World.CheckCodeBit(codes, World.GridCode.Gate)) // Is this a gate in the wall
                {
                    cost = cost;
                    // Marks the node so the path result can list the gates it passes through.
                    gridParams.node.gate = true; // Record this for later use
                }
                else
                {
                    cost *= 10;
                }
            }
            else if (World.CheckCodeBit(codes, World.GridCode.Building)) // Is this a building
            {
                if (World.CheckCodeBit(codes, World.GridCode.PartialBlocked)) // Not fully blocked
                {
                    cost = cost;
                    gridParams.node.partial = true;
                }
                else
                {
                    cost *= 10; // Completly blocked
                }
            }

            if (gridParams.isDiagonal)
            {
                if (gridParams.node.partial)
                {
                    // A diagonal step onto a partly blocked node costs double, for example
                    // BASE_MOVE_COST 10 gives 20.
                    cost *= 2; // Diagonal move to partial block is blocked
                }
                else
                {
                    cost = cost; // Diagonal move
                }
            }
            return cost;
        }
    }

    public UnitNodeCostData GetUnitNodeCostData()
    {
        return new UnitNodeCostData(FloodSearchManager.FloodSearchCategory.BaseDefender, GetFloodSearchGridCost);
    }

    public void Reset()
    {
        m_isMoving = false;
        m_idleCooldown = Util.RandomFloatBetween(3f, 8f); //Randomize idle so objects won't animate on same frame
        m_playingAnimations = Util.RandomFloatBetween(0f, 1f) > 0.5f; //Randomize initial animation state
        m_waypointer.ClearWaypoints();
    }

    public void CancelPathing()
    {
        m_waypointer.ClearWaypoints();
        if (!ec.IsAirUnit()) {
            ec.ChangeDisplayState(TagEnum.idle);
        }
    }

    public void CancelPathingHome()
    {
        // Reset clears m_isMoving, so it is set again afterwards to keep the troop counted as
        // moving.
        Reset();
        m_isMoving = true;
        m_waypointer.SetRunning(true);
    }

    public bool CanSalute()
    {
        return ec.HasTag(TagEnum.salutes);
    }

    /// <summary>
    /// Fills newPath with the nodes of path that are not close to home, always including the 
    /// last node on the path (the target). Without a home, newPath is the path itself. 
    /// </summary>
    private void ProcessPath(List<Vector3> path, ref List<Vector3> newPath)
    {
        if (home == null)
        {
            newPath = path;
            return;
        }
        if (newPath == null)
        {
            newPath = new List<Vector3>();
        }
        else
        {
            newPath.Clear();
        }
        foreach (Vector3 node in path)
        {
            // Nodes within 2 units of the home building's edge are dropped so the troop does not
            // walk through its own building.
            if (Util.GetDistanceFromObjectBoundry(home, node) > 2f)
            {
                newPath.Add(node);
            }
        }
        newPath.Add(path[path.Count - 1]);
    }

    public void PathTo(Vector3 location, Action onComplete)
    {
        m_onPathToComplete = onComplete;
        //Search for a new path to home target
        m_targetSelector.Search(ec.isobody.position, location, (result) => {
            if (ec.currentDisplayAction == TagEnum.salute)
            {
                ec.CancelInterruptingAnimation_EndWithCurrentAction();
            }
            ec.ChangeDisplayState(TagEnum.walk);
            m_isMoving = true;
            List<Vector3> path = new List<Vector3>(result.path);
            path.Add(location);
            List<Vector3> newPath = null;
            ProcessPath(path, ref newPath);
            m_waypointer.SetAllWaypointsForPath(Util.SmoothWaypoints(newPath));
            ec.AddGatesForPath(result.gatesOnPath);
        });
    }

    public void FixedUpdate()
    {
        //Stop walking if we're there
        if (m_waypointer.IsFinalDestinationReached() && m_isMoving)
        {
            m_isMoving = false;
            ec.ChangeDisplayState(TagEnum.idle);
            ec.isobody.direction = new Vector3(0f, -1f, 0f);
            if (m_onPathToComplete != null)
            {
                Action onComplete = m_onPathToComplete;
                // Cleared before the call, so a callback that starts a new PathTo keeps its new
                // callback.
                m_onPathToComplete = null;
                onComplete();
            }
        }

        m_waypointer.Update(ec, ec.isobody.speed);

        //Idle animation randomization
        if (!m_isMoving && !ec.IsAirUnit())
        {
            // Every 3 to 8 seconds the idle troop faces down and switches between playing and
            // stopped animations.
            if (m_idleCooldown <= 0)
            {
                if (m_playingAnimations)
                {
                    ec.isobody.direction = Vector3.down;
                    ec.ChangeDisplayState(TagEnum.idle);
                    ec.display.StopAnimations();
                    m_playingAnimations = false;
                }
                else
                {
                    ec.isobody.direction = Vector3.down;
                    ec.ChangeDisplayState(TagEnum.idle);
                    ec.display.PlayAnimations();
                    m_playingAnimations = true;
                }
                m_idleCooldown = Util.RandomFloatBetween(3f, 8f); //Randomize idle so objects won't animate on same frame
            }

            m_idleCooldown -= Time.deltaTime;
        }
        else
        {
            // While moving or flying, the timer stays at zero, so the first idle step after
            // stopping switches the animation right away.
            m_idleCooldown = 0f;
        }

    }


}
