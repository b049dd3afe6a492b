/*
 * Carries the outcome of a target search, namely the chosen target, an optional original non-wall
 * target, a path of points and the gates on it, and recycles instances through a static
 * TrackingPool. Each GetOne overload acquires an instance, fills the fields it was given and
 * returns it; Release or Dispose hands it back, and the pool's reset delegate clears it through
 * Reset. path and gatesOnPath are read-only views created once over private lists, so they show
 * whatever the lists hold now, including after the instance is returned and reused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Variables = System.Collections.Generic.Dictionary<string, object>;

public class TargetSelectorSearchResult : IDisposable
{
    /// <summary>
    /// Protected, so outside code gets instances only through GetOne.
    /// </summary>
    protected TargetSelectorSearchResult()
    {
        this.internalPath = new List<Vector3>();
        this.internalGatesOnPath = new List<EntityController>();
        // AsReadOnly wraps rather than copies, so later Clear or AddRange calls on the internal
        // lists show through these properties.
        this.path = internalPath.AsReadOnly();
        this.gatesOnPath = internalGatesOnPath.AsReadOnly();
    }

    public EntityController originalNonWallTarget
    {
        get;
        protected set;
    }

    public EntityController target
    {
        get;
        protected set;
    }
   
    public ReadOnlyCollection<Vector3> path 
    { 
        get;
        protected set;
    }
    
    public ReadOnlyCollection<EntityController> gatesOnPath
    {
        get;
        protected set; 
    }

    private List<Vector3> internalPath;
    private List<EntityController> internalGatesOnPath;
    
    /// <summary>
    /// Lets a using block return the result to the pool at its end.
    /// </summary>
    public void Dispose ()
    {
        Release();
    }
    
    /// <summary>
    /// A caller holding its own path or gatesOnPath reference after this call can see those
    /// contents cleared or replaced once the instance is acquired again.
    /// </summary>
    public void Release ()
    {
        m_pool.Return(this);
    }
    
    /// <summary>
    /// Clears targets and empties both lists while keeping the same list objects, so the read-only
    /// views stay valid.
    /// </summary>
    public void Reset ()
    {
        originalNonWallTarget = null;
        target = null;
        internalPath.Clear();
        internalGatesOnPath.Clear();
    }

    #region Pool

    private static TrackingPool<TargetSelectorSearchResult> m_pool = 
        new TrackingPool<TargetSelectorSearchResult>(
            () => new TargetSelectorSearchResult(), 
            (TargetSelectorSearchResult result) => { result.Reset(); } 
        );

    public static TargetSelectorSearchResult GetOne()
    {
        // Logs an error when the pool's UsedCount is above one before acquiring; acquisition still
        // goes ahead.
        if (m_pool.UsedCount > 1) {
            DBG.Log("TargetSelectorSearchResult leaked", DBG.LogSeverity.ERROR);
        }

        return m_pool.Acquire();
    }

    public static TargetSelectorSearchResult GetOne(EntityController target)
    {
        if (m_pool.UsedCount > 1) {
            DBG.Log("TargetSelectorSearchResult leaked", DBG.LogSeverity.ERROR);
        }

        TargetSelectorSearchResult result = m_pool.Acquire();
        result.target = target;
        return result;
    }

    public static TargetSelectorSearchResult GetOne(EntityController target, Vector3 location)
    {
        if (m_pool.UsedCount > 1) {
            DBG.Log("TargetSelectorSearchResult leaked", DBG.LogSeverity.ERROR);
        }

        TargetSelectorSearchResult result = m_pool.Acquire();
        result.target = target;
        // The single location becomes a one-point path; gatesOnPath stays empty.
        result.internalPath.Add(location);
        return result;
    }

    public static TargetSelectorSearchResult GetOne(EntityController target, IEnumerable<Vector3> path, IEnumerable<EntityController> gates)
    {
        if (m_pool.UsedCount > 1) {
            DBG.Log("TargetSelectorSearchResult leaked", DBG.LogSeverity.ERROR);
        }

        TargetSelectorSearchResult result = m_pool.Acquire();
        result.target = target;
        // AddRange enumerates the given sequences at this point, so later changes to them do not
        // reach the result.
        result.internalPath.AddRange(path);
        result.internalGatesOnPath.AddRange(gates);
        return result;
    }

    public static TargetSelectorSearchResult GetOne(EntityController originalNonWallTarget, EntityController target, IEnumerable<Vector3> path, IEnumerable<EntityController> gates)
    {
        if (m_pool.UsedCount > 1) {
            DBG.Log("TargetSelectorSearchResult leaked", DBG.LogSeverity.ERROR);
        }

        TargetSelectorSearchResult result = m_pool.Acquire();
        result.originalNonWallTarget = originalNonWallTarget;
        result.target = target;
        result.internalPath.AddRange(path);
        result.internalGatesOnPath.AddRange(gates);
        return result;
    }
    #endregion
}
