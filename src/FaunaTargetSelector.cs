/*
 * Finds a grid path for an animal with a pooled FloodSearcher and returns it as a list of game
 * positions. Search converts start and target to world grid cells, borrows a searcher and runs it
 * with EvaluatePathToPosition. When that callback gets the target cell, it searches again from the
 * start to that node, and OnPathFoundWithNoWall turns the node chain into positions. SearchDone
 * stops the search, returns the searcher to the pool and invokes the stored callback, which holds
 * only one pending request at a time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FaunaTargetSelector
{
    private Action<EntityController, List<Vector3>> m_onComplete;
    private readonly World m_world;

    public EntityController ec;
    private Vector3 m_targetWorldPosition;
    private Vector3 m_startWorldPosition;
    private Vector3 m_fromPosition;

    private FloodSearcher m_searcher;

    public FaunaTargetSelector(EntityController ec)
    {
        this.ec = ec;
        m_world = Main.GetInstance().GetWorld();
    }

    public void Search(Vector3 fromPosition, Vector3 toPosition, Action<EntityController, List<Vector3>> OnComplete)
    {
        Search(fromPosition, toPosition, OnComplete, false);
    }

    public void Search(Vector3 fromPosition, Vector3 toPosition, Action<EntityController, List<Vector3>> OnComplete, bool forceTarget)
    {
        m_onComplete = OnComplete;

        m_fromPosition = fromPosition;

        m_targetWorldPosition = Util.GetWorldCoordinatesOfPosition(toPosition);
        m_startWorldPosition = Util.GetWorldCoordinatesOfPosition(m_fromPosition);

        var searcher = FloodSearcher.GetOne(ec);

        // Cell coordinates are truncated to ints, so positions inside the same cell produce the
        // same search.
        searcher.Search(
            (int)m_startWorldPosition.x, (int)m_startWorldPosition.y,
            (int)m_targetWorldPosition.x, (int)m_targetWorldPosition.y,
            EvaluatePathToPosition);
    }

    public void Reset()
    {
        m_onComplete = null;
    }

    private void EvaluatePathToPosition(FloodSearcher searcher, FloodNode node)
    {
        // The searcher is kept so SearchDone can stop it and return it to the pool.
        m_searcher = searcher;
        // Reached what we were looking for
        if (node.worldX == (int)m_targetWorldPosition.x && node.worldY == (int)m_targetWorldPosition.y)
        {
            m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y,
                (int)node.worldX, (int)node.worldY, OnPathFoundWithNoWall);
        }
    }

    private void OnPathFoundWithNoWall(FloodSearcher searcher, FloodNode targetNode)
    {
        var posList = new List<Vector3>();

        var nodes = new List<FloodNode>();
        // Walks parent links from the target back to the start, then reverses the list so it runs
        // from start to target.
        for (var node = targetNode; node != null; node = node.GetParent(searcher))
            nodes.Add(node);
        nodes.Reverse();

        foreach (var n in nodes)
        {
            var xyz = Util.WorldToGame((int)n.worldX, (int)n.worldY);
            // For partial nodes, the offset from GetPositionOffset is added to x and y to
            // re-center the waypoint; zero offsets leave the point unchanged.
            if (n.partial == true)
            {
                // when fauna reaches partial, its target is not centered sometimes
                float offsetx = 0.0f;
                float offsety = 0.0f;
                Util.GetPositionOffset((int)n.worldX, (int)n.worldY, out offsetx, out offsety);
                if (offsetx != 0.0f || offsety != 0.0f)
                {
                    xyz.x += offsetx;
                    xyz.y += offsety;
                }
            }
            posList.Add(xyz);
        }

        SearchDone(null, posList);
    }

    /// <summary>
    /// Base ground cost is 200. Partial expansion halves it to 100, expansion triples it to 600,
    /// and gates, walls and buildings raise it to 100000. The checks run in that order, so a cell
    /// with several flags takes the first match. Diagonal steps multiply by 1.1423 and truncate,
    /// e.g. 200 becomes 228.
    /// </summary>
    public int GetFloodSearchGridCost(GridCostParameters gridParams)
    {
        int codes = m_world.GetCodes(gridParams.node.worldX, gridParams.node.worldY);
        int cost = 200;

        if(World.CheckCodeBit(codes, World.GridCode.PartialExpansion ))
        {
            cost = cost >> 1;
        }
        else if(World.CheckCodeBit(codes, World.GridCode.Expansion ))
        {
            cost = cost * 3;
        }
        else if(World.CheckCodeBit(codes, World.GridCode.Gate))
        {
            cost = cost * 500;
        }
        else if(World.CheckCodeBit(codes, World.GridCode.Wall))
        {
            cost = cost * 500;
        }
        else if(World.CheckCodeBit(codes, World.GridCode.Building))
        {
            cost = cost * 500;
        }
        else
        {
            // keep the base cost on the ground
            cost = cost;
        }

        // we want to encourage the animal to find the shortest path to target, so:
        if (gridParams.isDiagonal)
        {
            cost = (int)(cost * 1.1423f);
        }

        return cost;
    }

    private void SearchDone(EntityController target, List<Vector3> path)
    {
        // The searcher is stopped and returned to the pool before the callback runs. Every call
        // from the path handler passes a null target.
        m_searcher.StopSearch();
        FloodSearcher.PutOneBack(m_searcher);
        m_searcher = null;

        if (m_onComplete != null)
        {
            m_onComplete(target, path);
        }
    }
}
