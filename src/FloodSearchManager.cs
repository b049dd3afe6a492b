/*
 * Collects path search requests during a frame and runs them all in one batch on the next
 * FixedUpdate, handing each request's owner a pooled FloodSearcher that reports nodes through the
 * request's callback. Request objects come from a static pool and go back to it after their turn,
 * whether or not they ran. The first Search for a movement category, while landmarks are enabled,
 * registers that category and builds its landmark set. After that, FixedUpdate computes at most
 * one landmark per call, taking turns across categories. DirtyLandmarks resets a category so its
 * landmarks are computed again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Room for optimization here. We probably don't want to support the arbitrary number of AStarSearchs
/// that we currently do. We either want to revert to a global list of raw FloodSearch objects that are explored 
/// one after the other. Or we restructure to only ever have the same num
/// </summary>
public class FloodSearchManager
{
    public enum FloodSearchCategory
    {
        BaseDefender,
        BaseAttacker,
        /// <summary>
        /// NumCategories counts the two real categories; Invalid is set explicitly to 3 and stands
        /// for "no category".
        /// </summary>
        NumCategories,
        Invalid = 3,
    };

    #region FloodSearchRequest
    private class FloodSearchRequest
    {
        public EntityController ec;
        public Action<FloodSearcher, FloodNode> OnSearchNodeFound;
        public int startWorldX, startWorldY, targetWorldX, targetWorldY;
        public FloodSearchCategory category;

        /// <summary>
        /// Set by ClearEntityRequests; a cancelled request stays queued but is skipped when the
        /// batch runs.
        /// </summary>
        public bool cancel;

        public FloodSearchRequest()
        {
        }

        public void Init(EntityController owner, EntityController target, int startWorldX, int startWorldY, int targetWorldX,
            int targetWorldY, Action<FloodSearcher, FloodNode> OnSearchNodeFound, FloodSearchCategory category,
            string sourceName)
        {
            Main main = Main.GetInstance();
            // The target must lie inside the world, otherwise this throws with the owner's entity
            // id and both targets; the check is skipped when no Main instance exists.
            if (main != null && !main.GetWorld().IsValid( targetWorldX, targetWorldY ))
            {
                var msg = string.Format("Invalid position in flood search request - [id: {0}] [current target: {1}] [next target: {2}]",
                    owner.entityId.ToString(),
                    owner.GetCurrentTarget() == null ? "no current target" : owner.GetCurrentTarget().entityId.ToString(),
                    target == null ? "no next target" : target.entityId.ToString());

                throw new Exception(msg);
            }

            this.ec = owner;
            this.OnSearchNodeFound = OnSearchNodeFound;
            this.startWorldX = startWorldX;
            this.startWorldY = startWorldY;
            this.targetWorldX = targetWorldX;
            this.targetWorldY = targetWorldY;
            this.category = category;
            this.cancel = false;
        }

        /// <summary>
        /// Clears the references so pooled requests do not keep entities or callbacks alive.
        /// </summary>
        public void Reset()
        {
            this.ec = null;
            this.OnSearchNodeFound = null;
            this.cancel = false;
        }
    }
    #endregion

    #region Member Variables
    private static SimplePool<FloodSearchRequest> m_searchRequestPool = new SimplePool<FloodSearchRequest>(
        delegate() {
            return new FloodSearchRequest();
        },
        delegate(FloodSearchRequest fsr) {
            fsr.Reset();
        });

    private static List<FloodSearchRequest> m_searchRequests = new List<FloodSearchRequest>();



    private class LandmarkUpdateData
    {
        /// <summary>
        /// Index of the next landmark to compute, from 0 up to NUM_LANDMARKS (4); reaching 4 means
        /// the category is fully computed until it is dirtied.
        /// </summary>
        public int mLandmarkUpdateIndex = -1;
        public UnitNodeCostData mCostData;

        public LandmarkUpdateData(UnitNodeCostData costData)
        {
            mLandmarkUpdateIndex = 0;
            mCostData = costData;
        }
    }

    private static Dictionary<FloodSearchCategory, LandmarkUpdateData> mLandmarkUpdateData = new Dictionary<FloodSearchCategory, LandmarkUpdateData>(2);
    /// <summary>
    /// Invalid means the next FixedUpdate starts with the first key it enumerates.
    /// </summary>
    private static FloodSearchCategory mNextUpdateCategory = FloodSearchCategory.Invalid;

    // For being able to overwrite the world by the level editor
    private static World mWorld = null;

    #endregion

    #region Static
    /// <summary>
    /// Only flags the requests; they are removed and pooled in the next FixedUpdate.
    /// </summary>
    public static void ClearEntityRequests(EntityController requester)
    {
        for (int i = 0; i < m_searchRequests.Count; i++)
        {
            if (m_searchRequests[i].ec == requester)
            {
                m_searchRequests[i].cancel = true;
            }
        }
    }

    //At the end of each FixedUpdate, pop all existing search requests and fulfill them.
    public static void Search(EntityController owner, EntityController target, int startWorldX, int startWorldY, int targetWorldX, int targetWorldY,
        Action<FloodSearcher,FloodNode> OnSearchNodeFound, FloodSearchCategory category, string sourceName)
    {
        // Landmarks are keyed by the owner's own cost category, not by the category argument,
        // which is only passed on to the request.
        UnitNodeCostData data = owner.GetUnitNodeCostData();

        if(data.mCategory != FloodSearchCategory.Invalid && !mLandmarkUpdateData.ContainsKey(data.mCategory) && FloodSearcher.LandmarksEnabled)
        {
            // Registering starts the update index at 0, so FixedUpdate computes all four landmarks
            // one by one after InitializeLandmarks has placed them.
            mLandmarkUpdateData.Add(data.mCategory, new LandmarkUpdateData(data));

            World world = mWorld != null ? mWorld : Main.GetInstance().GetWorld();

            FloodSearcher.InitializeLandmarks(world, data.mCostFunction, data.mCategory);
        }

        FloodSearchRequest request = m_searchRequestPool.Acquire();
        // If Init throws, the acquired request is neither queued nor returned to the pool.
        request.Init(owner, target, startWorldX, startWorldY, targetWorldX, targetWorldY, OnSearchNodeFound, category, sourceName);
        m_searchRequests.Add(request);
    }

    public static void Reset()
    {
        mLandmarkUpdateData.Clear();
        // Also drops every queued request without running its callback.
        m_searchRequestPool.Reset();
        m_searchRequests.Clear();
        mNextUpdateCategory = FloodSearchCategory.Invalid;
    }

    public static void SetWorld( World world )
    {
        mWorld = world;
    }

    public static void FixedUpdate()
    {
        World world = mWorld != null ? mWorld : Main.GetInstance().GetWorld();

        // Returning here leaves the queued requests in place, and they run on a later call.
        if( GlobalVars.isInBattleCompletion )
        {
            /// no searching allowed when we're playing the background animation for battle completion
            return;
        }

        int landmarksToUpdate = 1;

        // Turn-taking trace with two categories A and B, both at index 0: the first call takes A
        // as next, computes A's landmark 0 and clears next, then sets next to B and breaks because
        // the budget is 0; the second call skips A and computes B. If A is already at index 4,
        // nothing is spent on it and B is computed in the same call.
        foreach(FloodSearchCategory key in mLandmarkUpdateData.Keys)
        {
            if(mNextUpdateCategory == FloodSearchCategory.Invalid)
            {
                mNextUpdateCategory = key;
            }

            if(landmarksToUpdate == 0)
            {
                break;
                    
            }

            if(key == mNextUpdateCategory)
            {
                LandmarkUpdateData data = mLandmarkUpdateData[key];

                if(data.mLandmarkUpdateIndex < FloodSearcher.NUM_LANDMARKS)
                {
                    FloodSearcher.UpdateLandmark(world, data.mCostData.mCostFunction, key, data.mLandmarkUpdateIndex++);
                    --landmarksToUpdate;
                }

                mNextUpdateCategory = FloodSearchCategory.Invalid;
            }
        }

        //Handle the search requests
        for (int i = 0; i < m_searchRequests.Count; i++)
        {
            FloodSearchRequest request = m_searchRequests[i];
            if (!request.cancel)
            {
                FloodSearcher aSearcher = FloodSearcher.GetOne(request.ec);
                aSearcher.Search(request.startWorldX, request.startWorldY, request.targetWorldX, request.targetWorldY, request.OnSearchNodeFound );
            }
            // Every request goes back to the pool, cancelled or not, so the list can be cleared
            // afterwards.
            m_searchRequestPool.Return(request);
        }

        m_searchRequests.Clear();
    }

    public static void DirtyLandmarks(FloodSearchCategory category)
    {
        if(!mLandmarkUpdateData.ContainsKey(category))
        {
            return;
        }

        // Going back to 0 makes FixedUpdate recompute all four landmarks again, one per turn.
        mLandmarkUpdateData[category].mLandmarkUpdateIndex = 0;
        FloodSearcher.DirtyLandmarks(category);
    }

    public static void DirtyAllLandmarks()
    {
        foreach(FloodSearchCategory key in mLandmarkUpdateData.Keys)
        {
            DirtyLandmarks(key);
        }
    }
    #endregion
}
