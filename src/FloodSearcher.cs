using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Passed to a unit's cost function to price stepping into one cell.
/// </summary>
public struct GridCostParameters
{
    public GridCostParameters(FloodNode node, bool isDiagonal, bool isComputingLandmark)
    {
        mNode = node;
        this.isDiagonal = isDiagonal;
        this.isComputingLandmark = isComputingLandmark;
    }

    public FloodNode node
    {
        get
        {
            return mNode;
        }
    }

    public void Init(World world, FloodNode node, bool isDiagonal, bool isComputingLandmark)
    {
        mNode = node;
        this.isDiagonal = isDiagonal;
        this.isComputingLandmark = isComputingLandmark;
    }

    private FloodNode mNode;
    public bool isDiagonal;
    public bool isComputingLandmark;
}

public struct UnitNodeCostData
{
    public delegate int CostFunction(GridCostParameters gridParams);

    public UnitNodeCostData(FloodSearchManager.FloodSearchCategory category, CostFunction costFunction)
    {
        mCategory = category;
        mCostFunction = costFunction;
    }

    public FloodSearchManager.FloodSearchCategory mCategory;
    public CostFunction mCostFunction;
}

/// <summary>
/// Different flood search types come with different costs and the ability to ignore
/// certain cost factors. All of this information should be captured in FloodSearcher.
/// </summary>
public class FloodSearcher
{
    /// <summary>
    /// Landmark tables are shared by all searchers, keyed by search category.
    /// </summary>
    private static Dictionary<FloodSearchManager.FloodSearchCategory, LandmarkSet> mLandmarks = new Dictionary<FloodSearchManager.FloodSearchCategory, LandmarkSet>();

    public const int NUM_LANDMARKS = 4;

    #region Member variables
    private EntityController ec;

    private FloodGraph m_floodGraph;

    private bool m_searchFinished = true;

    private APriorityQueue m_priorityQueue;

    private Action<FloodSearcher, FloodNode> m_onSearchResultReady;

    private int m_startX, m_startY, m_endX, m_endY;

    private bool m_stopAtDestination;

    private static Stack<FloodSearcher> m_searcherPool = new Stack<FloodSearcher>();

    private static bool m_landmarksEnabled = true;

    private UnitNodeCostData m_unitData;

    #endregion

    #region Constructor
    public FloodSearcher()
    {
        m_floodGraph = global::FloodGraph.GetOne();
        m_priorityQueue = BinaryTreePriorityQueue.GetOne();
        m_unitData.mCategory = FloodSearchManager.FloodSearchCategory.Invalid;
        m_unitData.mCostFunction = null;
    }
    #endregion

    #region Static Helpers
    /// <summary>
    /// Places four landmarks where rays from the grid centre at 0, 90, 180 and 270 degrees leave a
    /// 60 by 60 box, i.e. near the middle of each edge.
    /// </summary>
    public static void InitializeLandmarks(World world, UnitNodeCostData.CostFunction costFunction, FloodSearchManager.FloodSearchCategory category)
    {
        using(ScopeProfiler profiler = new ScopeProfiler( "Initialize Landmarks", ProfileCategory.General))
        {
            if(!mLandmarks.ContainsKey(category))
            {
                mLandmarks.Add(category, new LandmarkSet());
            }

            //Create cluster of 4 landmarks
            for (int i = 0; i < FloodSearcher.NUM_LANDMARKS; ++i)
            {
                // i = 1 gives theta = PI/2, a ray straight along +y, hitting near (30, 60),
                // clamped to cell (30, 59).
                float theta = (float)i * Mathf.PI/2.0f;
                float cosX = 30.0f * Mathf.Cos(theta);
                float cosY = 30.0f * Mathf.Sin(theta);

                Bounds   worldBounds = new Bounds();
                worldBounds.center = new Vector3(30.0f, 30.0f, 0.0f);
                worldBounds.extents = new Vector3(30.0f, 30.0f, 0.1f);

                Ray worldRay = new Ray();
                worldRay.origin = worldBounds.center;
                worldRay.direction = new Vector3(cosX, cosY, 0.0f);
                worldRay.direction.Normalize();

                float t = 0.0f;
                // The ray starts inside the box, so the hit distance is taken from the exit point;
                // the hit flag is not checked.
                bool hitBounds = worldBounds.IntersectRay(worldRay, out t);

                Vector3 hitPos = worldBounds.center + (worldRay.direction * t);

                // Floor then clamp keeps exit points on the far edge (60.0) inside the 0..59 grid.
                int worldX = Mathf.Clamp((int)Mathf.Floor(hitPos.x), 0, 59);
                int worldY = Mathf.Clamp((int)Mathf.Floor(hitPos.y), 0, 59);

                mLandmarks[category].InitLandmark(worldX, worldY, i);
            }
        }
    }

    /// <summary>
    /// Forces the landmarks for a specific search category to be dirty and require calculation. This should be called whenever
    /// the world is significantly changed (object added or removed).
    /// </summary>
    /// <param name="category"></param>
    public static void DirtyLandmarks(FloodSearchManager.FloodSearchCategory category)
    {
        if(mLandmarks.ContainsKey(category))
        {
            mLandmarks[category].MarkDirty();
        }
    }

    /// <summary>
    /// Recomputes one landmark at a time so the cost is spread over several fixed updates.
    /// </summary>
    public static void UpdateLandmark(World world, UnitNodeCostData.CostFunction costFunction, FloodSearchManager.FloodSearchCategory category, int landmarkIndex)
    {
        using(ScopeProfiler profiler = new ScopeProfiler( "Update Landmark", ProfileCategory.General))
        {
            LandmarkSet set = null;
            if(mLandmarks.TryGetValue(category, out set))
            {
                set.UpdateLandmark(landmarkIndex, world, costFunction);
            }
        }
    }
    #endregion

    #region Accessors
    public FloodGraph FloodGraph
    {
        get
        {
            return m_floodGraph;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Stop the generation of the current Search
    /// </summary>
    public void StopSearch()
    {
        m_searchFinished = true;
    }

    /// <summary>
    /// Done with searcher, put searcher back into a pool
    /// </summary>
    /// <param name="searcher"></param>
    public static void PutOneBack(FloodSearcher searcher)
    {
        searcher.StopSearch();
        m_searcherPool.Push(searcher);
    }

    public static void InitPool(int num)
    {
        for(int i = 0; i < num; i++)
        {
            m_searcherPool.Push(new FloodSearcher());
        }
    }

    /// <summary>
    /// Return an FloodSearch from the Pool
    /// </summary>
    /// <returns></returns>
    public static FloodSearcher GetOne(EntityController ec)
    {
        FloodSearcher searcher;

        if (m_searcherPool.Count==0)
        {
            searcher = new FloodSearcher();
        }
        else
        {
            searcher = m_searcherPool.Pop();
        }

        searcher.ec = ec;
        searcher.Reset();
        return searcher;
    }

    /// <summary>
    /// Allow engine to toggle usage of landmarked searches on/off
    /// </summary>
    public static bool LandmarksEnabled
    {
        get
        {
            return m_landmarksEnabled;
        }
        set
        {
            m_landmarksEnabled = value;

            // Enabling marks all landmarks dirty, as their tables may not reflect changes made
            // while disabled.
            if(value)
            {
                FloodSearchManager.DirtyAllLandmarks();
            }
        }
    }

    /// <summary>
    /// Setting up a new AStar search for this FloodSearch
    /// </summary>
    public void Search(int startX, int startY, int endX, int endY, Action<FloodSearcher, FloodNode> OnSearchResultReady){


        m_endX = endX;
        m_endY = endY;

        m_startX = startX;
        m_startY = startY;

        m_stopAtDestination = true;

        m_onSearchResultReady = OnSearchResultReady;

        FloodNode nodeAtDestination = m_floodGraph.GetNode(m_endX, m_endY);

        // A destination already settled by an earlier run on this searcher is reported at once
        // without searching again.
        if (nodeAtDestination.visited)
        {
            m_onSearchResultReady( this, nodeAtDestination );
        }
        else if (m_searchFinished)
        {
            StartSearch();
        }
    }

    /// <summary>
    /// Runs the whole search synchronously; the loop ends only when something sets
    /// m_searchFinished, such as the result callback calling StopSearch.
    /// </summary>
    private void StartSearch()
    {
        m_searchFinished = false;

        int x = m_startX, y = m_startY;
        FloodNode startNode = m_floodGraph.GetNode(x,y);
        startNode.costFromStart = 0;

        if ( m_stopAtDestination )
        {
            // h is only needed when heading for a target; the open-ended Search variant leaves it
            // at zero.
            startNode.costToEnd = ec.ApproximateCostToTarget( startNode, m_endX, m_endY );
        }

        m_unitData = ec.GetUnitNodeCostData();
        // The start node was reset with costFromStart int.MaxValue; setting it to 0 first keeps
        // neighbours from overwriting it.
        AddToOpen(startNode);

        LandmarkSet landmarkSet = null;

        if(LandmarksEnabled
            && m_unitData.mCategory != FloodSearchManager.FloodSearchCategory.Invalid)
        {
            mLandmarks.TryGetValue(m_unitData.mCategory, out landmarkSet);
        }

        // With no callback ending the search, an empty open queue makes Epoch report null and
        // return every pass, so the loop keeps spinning.
        while ( true )
        {
            Epoch(landmarkSet);
            if ( m_searchFinished )
            {
                return;
            }
        }
    }

    /// <summary>
    /// Setting up a new AStar search for this FloodSearch
    /// </summary>
    public void Search( Action<FloodSearcher, FloodNode> OnSearchResultReady ){

        m_stopAtDestination = false;
        m_onSearchResultReady = OnSearchResultReady;

        StartSearch();
    }

    public bool ShowDebug()
    {
        return ec.debugC==392 && Main.GetInstance().GetFixedUpdateCount()>500;
    }

    /// <summary>
    /// Reset the FloodSearch
    /// </summary>
    public void Reset()
    {
        m_searchFinished = true;
        m_stopAtDestination = false;
        m_floodGraph.Clear();
        m_priorityQueue.Clear();
        m_onSearchResultReady = null;
        m_unitData.mCategory = FloodSearchManager.FloodSearchCategory.Invalid;
        m_unitData.mCostFunction = null;
    }

    /// <summary>
    /// Do one epoch of the A Star algorithm - i.e. one consideration of the Open and Close list
    /// </summary>
    private void Epoch(LandmarkSet landmarkSet)
    {
        /// If we just finished the search then get out

        if (m_searchFinished)
        {
            return;
        }

        /// Uh-oh - the open list is empty
        if (m_priorityQueue.Count() == 0)
        {
            UnityEngine.Debug.LogError( "Problem  ent: " + ec.entityId.ToString() + " c: " + ec.debugC.ToString() + " fc: " + Main.GetInstance().GetFixedUpdateCount().ToString() );
            m_onSearchResultReady( this, null );
            return;
        }

        FloodNode bestNode = null;

        /// First, lets get the cheapest node off the open list and call it bestNode
        bestNode = GetBestFromOpen();

        /// Report bestNode and explore around it
        ExploreNode(bestNode, landmarkSet);
    }

    /// <summary>
    /// The callback runs before neighbours are expanded, so it can end the search on this node.
    /// </summary>
    private void ExploreNode(FloodNode bestNode, LandmarkSet landmarkSet)
    {
        m_onSearchResultReady( this, bestNode );

        //8 way - explore around the node
        for (int x = -1; x < 2; x++)
        {
            int exploreX = bestNode.worldX + x;

            if (exploreX < 0 || exploreX >= 60)
            continue;

            for (int y = -1; y < 2; y++)
            {
                int exploreY = bestNode.worldY + y;

                //Don't explore outside the grid
                if (exploreY < 0 || exploreY >= 60 || (x==0 && y==0))
                    continue;

                FloodNode exploreNode = m_floodGraph.GetNode(exploreX,exploreY);

                /// If we already visited it, then don't
                if ( exploreNode.visited )
                {
                    continue;
                }

                // Diagonal steps are flagged so the cost function can price them differently from
                // straight ones.
                bool isDiagonal = x!=0 && y!=0;

                int nodeCost = 0;

                /// Calculate the cost of going into exploreNode from bestNode
                GridCostParameters gridParams = new GridCostParameters(exploreNode, isDiagonal, false);
                nodeCost = m_unitData.mCostFunction(gridParams);

                // costFromStart of unreached nodes is int.MaxValue, so any finite sum here
                // improves on it; cost functions must keep sums from overflowing.
                int gCost = bestNode.costFromStart + nodeCost;

                int hCost = m_stopAtDestination ? ec.ApproximateCostToTarget( exploreNode, m_endX, m_endY ) : 0;

                //compute landmark heuristic - this should always return a higher number than the approximate cost. if so, use it
                //since it's an admissible heuristic, ie it never overestimates the actual cost between two nodes
                if(m_stopAtDestination && landmarkSet != null)
                {
                    for(int i = 0; i < FloodSearcher.NUM_LANDMARKS; ++i)
                    {
                        Landmark currLandmark = landmarkSet.GetLandmark(i);

                        if(currLandmark != null)
                        {
                            // h = min( D'(x, l) - D'(y, l) ) - our heuristic
                            int landmarkCost = currLandmark.GetCost(m_endX, m_endY) - currLandmark.GetCost(exploreNode.worldX, exploreNode.worldY);
                            // The larger of the two bounds is used, as each is meant to stay a
                            // lower bound on the true cost.
                            hCost = Mathf.Max(landmarkCost, hCost);
                        }
                    }
                }
                ///Calculate and set Estimate
                {
                    int fCost = gCost + hCost;

                    /// If this is the cheapest path to get to this node
                    if (gCost < exploreNode.costFromStart)
                    {
                        /// Update its position on the open list or add it
                        m_priorityQueue.UpdateOrAdd(exploreNode, fCost);

                        //Save the Current G Cost for Borders
                        exploreNode.costFromStart = gCost;
                        // The queue weight is f, so costToEnd holds f here, not the h it holds on
                        // the start node.
                        exploreNode.costToEnd = fCost;
                        /// Save the Node that we came from (the parent) for later generation of the real path
                        exploreNode.SetParent(bestNode);
                    }
                }
            }
        }

    }

    //Add a node to the open queue
    private void AddToOpen(FloodNode node)
    {
        m_priorityQueue.Add(node);
    }

    /// <summary>
    /// Get the cheapest node from the open queue
    /// </summary>
    private FloodNode GetBestFromOpen()
    {
        // Marked visited on pop so it is never expanded again; later cheaper paths to it are
        // ignored.
        FloodNode bestNode = m_priorityQueue.PopBest() as FloodNode;
        bestNode.visited = true;
        return bestNode;
    }

    #endregion
}
