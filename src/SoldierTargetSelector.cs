/*
 * Chooses an attack target for one troop and computes a grid path to it, returning the outcome
 * through a callback. A public entry point picks a target and a strategy, default or battering
 * ram. The strategy sets a matching node evaluator and grid cost function. The flood search then
 * calls back into the evaluator, which may run the search again toward a nearer node, a wall in
 * the way or a new target. Once a path with no blocking wall is found, its nodes are walked from
 * the start to build waypoints and a gate list, and SearchDone releases the searcher and fires the
 * stored callback. The current target, the forcing flags and the ignore list live in fields shared
 * across these chained callbacks, so a new search on the same instance overwrites the state of one
 * in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SoldierTargetSelector {

    /// <summary>
    /// Stored by each search start and invoked by SearchDone. Reset clears it, so a later
    /// SearchDone reports to nobody.
    /// </summary>
    Action<TargetSelectorSearchResult> m_onComplete = null;
    const string profilerName = "SoldierTargetSelector";

    World m_world;

    public TroopHelper troop;
    public EntityController ec;

    /// <summary>
    /// Target grid cell from GetWorldCoordinatesOfPosition. Evaluators compare node.worldX and
    /// node.worldY against its truncated x and y.
    /// </summary>
    private Vector3 m_targetWorldPosition;
    /// <summary>
    /// Grid cell every search and every later pass starts from. The entity overloads may have moved
    /// it off a wall cell first.
    /// </summary>
    private Vector3 m_startWorldPosition;
    private Vector3 m_fromPosition;
    private bool m_isSearching;
    /// <summary>
    /// Searcher handed in by the latest evaluator callback. SearchDone stops it, hands it to
    /// PutOneBack and nulls this field, so it is only set while a search is running.
    /// </summary>
    FloodSearcher m_searcher;

    /// <summary>
    /// When true, the default evaluator accepts a moving target only at the target cell, and
    /// accepts a wall node when that wall is the target itself.
    /// </summary>
    private bool m_forceTarget = false;
    /// <summary>
    /// Used by the battering ram only. It holds targets already reached without crossing a wall;
    /// they are excluded from its next preferred pick and serve as a fallback when nothing else is
    /// picked. Reset empties it.
    /// </summary>
    private List<EntityController> m_buildingsToIgnore;

    /// <summary>
    /// Strategy delegate called for every node through EvaluatePathToNewTarget. It is null until a
    /// strategy or FindPathToTarget assigns it, and calling it while null throws
    /// NullReferenceException.
    /// </summary>
    private Action<FloodSearcher, FloodNode> EvaluatePathToNewTargetCall;

    private bool m_forceFinalPosition = false;
    private Vector3 m_finalPosition;

    /// <summary>
    /// Cost function of the current strategy, called through GetFloodSearchGridCost.
    /// </summary>
    private Func<GridCostParameters, int> GetFloodSearchGridCostCall;

    /// <summary>
    /// Holds the target that was replaced when a wall on the path became the new target. It is
    /// returned in the result next to the wall, so the caller gets both.
    /// </summary>
    private EntityController m_originalNonWallTarget;
    /// <summary>
    /// Current target of the search chain. Evaluators switch it to walls or to other buildings
    /// while the search runs.
    /// </summary>
    private EntityController m_possibleNextTarget;

    /// <summary>
    /// Distance to the current target, measured when the target was set. GetWallOrGateCost reads
    /// it, and the value 1 makes its distance factor 1.
    /// </summary>
    private float m_possibleNextTargetDistance = 1f;

    /// <summary>
    /// Static and shared by every instance: after the first severe log from any selector, the wall
    /// checks log nothing more.
    /// </summary>
    public static bool splunkSent = false;

    /// <summary>
    /// Static count of crash-triggered Resets across all instances. Once it reaches 20, the default
    /// wall check stops resetting and delivers the path it has.
    /// </summary>
    public static int resetCount = 0;


    /// <summary>
    /// Captures the world and the troop's entity once. No strategy is set here, so a strategy must
    /// be chosen before the first search.
    /// </summary>
    public SoldierTargetSelector(TroopHelper troop) {
        m_world = Main.GetInstance().GetWorld();
        this.troop = troop;
        this.ec = troop.ec;
        m_buildingsToIgnore = new List<EntityController>();
    }

    public bool IsSearching() {
        return m_isSearching;
    }

    /// <summary>
    /// Ram pairing: its evaluator diverts to buildings met on the way, and its cost function makes
    /// a wall cheaper as more attackers share it.
    /// </summary>
    public void UseBatteringRamStrategy() {
        EvaluatePathToNewTargetCall = EvaluatePathToNewTarget_BatteringRam;
        GetFloodSearchGridCostCall = GetFloodSearchGridCost_BatteringRam;

    }

    public void UseDefaultStrategy() {
        EvaluatePathToNewTargetCall = EvaluatePathToNewTarget_Default;
        GetFloodSearchGridCostCall = GetFloodSearchGridCost_Default;
    }

    /// <summary>
    /// Picks a target and starts the path search. When no target can be picked at all, no search
    /// starts and OnComplete is never called.
    /// </summary>
    public void Search(Action<TargetSelectorSearchResult> OnComplete) {

        EntityController nextTarget = null;

        // A preferred target of defender skips preferred picking entirely, which leaves only the
        // generic PickTarget fallback below.
        if (troop.preferredTarget != TagEnum.defender) {

            // Dual-attack troops pass both of their tags as a list, with TagEnum.none as the
            // single tag.
            if (troop.HasDualAttack()) {

                List<TagEnum> toAttackTags = new List<TagEnum>();
                toAttackTags.Add(troop.preferredTarget);
                toAttackTags.Add(troop.dualTargetOnly);

                nextTarget = Util.PickPreferredTarget(troop.ec, null, TagEnum.none, toAttackTags, troop.preferredTargetAttackRange);
            }
            else {
                nextTarget = Util.PickPreferredTarget(troop.ec, null, troop.preferredTarget, null, troop.preferredTargetAttackRange);
            }
        }

        if (nextTarget != null) {

            // The ram strategy is chosen only for a preferred target picked by a ram that has not
            // yet used its skill. The generic fallback always uses the default strategy.
            if (ec.IsBatteringRam() && !ec.HasUsedBatteringRamSkill()) {
                UseBatteringRamStrategy();
            }
            else {
                UseDefaultStrategy();
            }

            FindTargetAndPath(nextTarget, OnComplete);
        }
        else {
            nextTarget = Util.PickTarget(troop.ec);
            if (nextTarget != null) {
                UseDefaultStrategy();
                FindTargetAndPath(nextTarget, OnComplete);
            }
        }
    }

    /// <summary>
    /// Works like Search, but tries the super preferred tag first and then the preferred tag, both
    /// skipping toIgnore. The generic PickTarget fallback does not receive toIgnore.
    /// </summary>
    public void SearchSuperPreferred(List<EntityController> toIgnore, Action<TargetSelectorSearchResult> OnComplete) {

        EntityController nextTarget = null;
        if (troop.superPreferredTarget != TagEnum.defender) {
            nextTarget = Util.PickPreferredTarget(troop.ec, toIgnore, troop.superPreferredTarget, null, troop.superPreferredTargetAttackRange);
        }

        if (nextTarget == null && troop.preferredTarget != TagEnum.defender) {
            nextTarget = Util.PickPreferredTarget(troop.ec, toIgnore, troop.preferredTarget, null, troop.preferredTargetAttackRange);
        }

        if (nextTarget != null) {

            if (ec.IsBatteringRam() && !ec.HasUsedBatteringRamSkill()) {
                UseBatteringRamStrategy();
            }
            else {
                UseDefaultStrategy();
            }

            FindTargetAndPath(nextTarget, OnComplete);
        }
        else {

            nextTarget = Util.PickTarget(troop.ec);

            if (nextTarget != null) {
                UseDefaultStrategy();
                FindTargetAndPath(nextTarget, OnComplete);
            }
        }
    }

    /// <summary>
    /// Common start for target searches. It stores the callback, marks the search as running,
    /// converts both positions to grid cells and queues a flood search whose node callback is
    /// EvaluatePathToNewTarget, so the strategy delegate must already be set.
    /// </summary>
    private void FindTargetAndPath(Vector3 fromPosition, Vector3 toPosition, Action<TargetSelectorSearchResult> OnComplete) {

        m_onComplete = OnComplete;
        m_isSearching = true;

        m_fromPosition = fromPosition;

        m_targetWorldPosition = Util.GetWorldCoordinatesOfPosition(toPosition);
        m_startWorldPosition = Util.GetWorldCoordinatesOfPosition(m_fromPosition);

        // A start cell outside the grid returns before any search is queued, and no callback fires
        // for this request.
        if (!m_world.IsValid((int)m_startWorldPosition.x, (int)m_startWorldPosition.y)) {
            return;
        }

        int startCodes = m_world.GetCodes((int)m_startWorldPosition.x, (int)m_startWorldPosition.y);
        // A unit standing on a wall cell searches from the square FindClosestNonDiagonalGridSquare
        // returns instead. Every later pass reuses this start.
        if (World.CheckCodeBit(startCodes, World.GridCode.Wall)) {
            m_startWorldPosition = Util.FindClosestNonDiagonalGridSquare(this.ec, m_startWorldPosition);
        }

        FloodSearchManager.Search(ec, null, (int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)m_targetWorldPosition.x, (int)m_targetWorldPosition.y, EvaluatePathToNewTarget, FloodSearchManager.FloodSearchCategory.BaseAttacker, profilerName);
    }

    /// <summary>
    /// Searches for a given entity with whichever strategy was set last. A moving target turns on
    /// m_forceTarget, so once the default evaluator has done its range checks it waits for the
    /// target cell.
    /// </summary>
    public void FindTargetAndPath(EntityController target, Action<TargetSelectorSearchResult> OnComplete) {

        m_forceFinalPosition = false;

        SetupPossibleNextTarget(target);

        if (target.Moves()) {
            m_forceTarget = true;
        }
        else {
            m_forceTarget = false;
        }

        FindTargetAndPath(ec.isobody.position, target.isobody.position, OnComplete);
    }

    /// <summary>
    /// Records the target and its distance from this unit: centre to centre for a moving target, to
    /// the object boundary for a static one. A null target keeps the previous distance.
    /// </summary>
    void SetupPossibleNextTarget(EntityController nextTarget) {

        this.m_possibleNextTarget = nextTarget;

        if (m_possibleNextTarget != null) {
            if (m_possibleNextTarget.Moves()) {
                m_possibleNextTargetDistance = Vector3.Distance(m_possibleNextTarget.isobody.position, ec.isobody.position);
            }
            else {
                m_possibleNextTargetDistance = Util.GetDistanceFromObjectBoundry(m_possibleNextTarget, ec);
            }
        }
    }

    /// <summary>
    /// Same as the entity overload, but it always uses the default strategy and forces the target
    /// even when it is static. This lets a wall target be accepted at its wall node.
    /// </summary>
    public void FindPathToTarget(EntityController target, Action<TargetSelectorSearchResult> OnComplete) {
        EvaluatePathToNewTargetCall = EvaluatePathToNewTarget_Default;
        GetFloodSearchGridCostCall = GetFloodSearchGridCost_Default;

        SetupPossibleNextTarget(target);
        m_forceTarget = true;

        FindTargetAndPath(troop.ec.isobody.position, target.isobody.position, OnComplete);
    }

    /// <summary>
    /// Paths to a bare position with no target. The distance of 1 keeps GetWallOrGateCost's
    /// distance factor at 1, and m_forceFinalPosition makes the last waypoint the exact requested
    /// point.
    /// </summary>
    public void FindPath(Vector3 toPosition, Action<TargetSelectorSearchResult> OnComplete) {
        EvaluatePathToNewTargetCall = EvaluatePathToNewTarget_Default;
        GetFloodSearchGridCostCall = GetFloodSearchGridCost_Default;

        m_possibleNextTargetDistance = 1f;
        m_possibleNextTarget = null;

        m_forceFinalPosition = false;
        m_onComplete = OnComplete;
        m_isSearching = true;
        m_fromPosition = ec.isobody.position;

        m_finalPosition = toPosition;
        m_forceFinalPosition = true;

        m_targetWorldPosition = Util.GetWorldCoordinatesOfPosition(toPosition);
        m_startWorldPosition = Util.GetWorldCoordinatesOfPosition(m_fromPosition);
        // Calls EvaluatePathToPosition directly instead of the strategy delegate, and skips the
        // wall-cell start adjustment of the target overloads.
        FloodSearchManager.Search(ec, null, (int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)m_targetWorldPosition.x, (int)m_targetWorldPosition.y, EvaluatePathToPosition, FloodSearchManager.FloodSearchCategory.BaseAttacker, profilerName);
    }

    /// <summary>
    /// Abandons any search: drops the flood requests queued for this entity and clears the target,
    /// callback, flags and ignore list. No result is delivered for the abandoned request.
    /// </summary>
    public void Reset() {
        m_possibleNextTargetDistance = 1f;
        m_buildingsToIgnore.Clear();

        m_forceFinalPosition = false;

        FloodSearchManager.ClearEntityRequests(ec);

        m_possibleNextTarget = null;
        m_originalNonWallTarget = null;

        m_isSearching = false;
        m_onComplete = null;
        m_forceTarget = false;
    }

    /// <summary>
    /// Waits for the node at the target cell, then runs the search again from the start to that
    /// node with the wall check, so walls on the way become targets along the path.
    /// </summary>
    private void EvaluatePathToPosition(FloodSearcher searcher, FloodNode node) {

        m_searcher = searcher;

        if (node.worldX == (int)m_targetWorldPosition.x && node.worldY == (int)m_targetWorldPosition.y) {
            m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)node.worldX, (int)node.worldY, EvaluateIfWallOnPath_Default);
        }
    }

    /// <summary>
    /// Gives the flood search one fixed method, while the strategy delegate behind it can change
    /// between searches.
    /// </summary>
    private void EvaluatePathToNewTarget(FloodSearcher searcher, FloodNode node) {
        EvaluatePathToNewTargetCall(searcher, node);
    }

    /// <summary>
    /// Active only when the global flag is on and no replay is running; otherwise it returns false
    /// and the caller carries on. A null searcher or null object logs an error and ends the battle,
    /// and the return value true tells the caller to stop handling this node.
    /// </summary>
    private bool TargetSelectorNullCheckFail(FloodSearcher searcher, System.Object obj, string misc) {
        if (GlobalVars.ENABLE_TARGET_SELECTOR_NULL_CHECK_FAIL && Main.GetInstance().IsInReplay() == false) {
            if (searcher == null) {
                DBG.Log("NULL CHECK FAIL (forcing battle end): <searcher>", DBG.LogSeverity.ERROR);
                Main.GetInstance().battleMgr.FinishBattle(true);
                return true;
            }
            if (obj == null) {
                DBG.Log("NULL CHECK FAIL (forcing battle end): " + misc, DBG.LogSeverity.ERROR);
                searcher.StopSearch();
                Main.GetInstance().battleMgr.FinishBattle(true);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ram evaluator. It ends with an empty result when either unit is dead or no path exists. On
    /// reaching a non-wall building cell, it either switches to that building or confirms the
    /// current target and checks the path for walls.
    /// </summary>
    private void EvaluatePathToNewTarget_BatteringRam(FloodSearcher searcher, FloodNode node) {
        m_searcher = searcher;

        if (TargetSelectorNullCheckFail(searcher, m_searcher, "searcher")) {
            return;
        }

        if (TargetSelectorNullCheckFail(searcher, ec, "ec")) {
            return;
        }

        if (ec.IsDead()) {
            using (var result = TargetSelectorSearchResult.GetOne()) {
                SearchDone(result);
            }
            return;
        }

        if (TargetSelectorNullCheckFail(searcher, m_possibleNextTarget, "m_possibleNextTarget")) {
            return;
        }

        if (m_possibleNextTarget.IsDead()) {
            using (var result = TargetSelectorSearchResult.GetOne()) {
                SearchDone(result);
            }
        }
        else {

            // A null node means the flood search found no route. The target is passed to
            // AddObjectBuilding and an empty result ends the search.
            if (node == null) {
                Debug.LogError("no path to target: " + m_possibleNextTarget.entityId.ToString());
                Main.GetInstance().GetWorld().AddObjectBuilding(m_possibleNextTarget);
                using (var result = TargetSelectorSearchResult.GetOne()) {
                    SearchDone(result);
                }
                return;
            }

            // GetFloodSearchGridCost_BatteringRam sets node.building and clears it for the
            // building that is the troop's current target.
            if (node.building && !node.wall) {

                if (TargetSelectorNullCheckFail(searcher, m_world, "world")) {
                    return;
                }


                using (var attackablesHolder = m_world.GetBuildsOfType(node.worldX, node.worldY, TagEnum.attackable)) {
                    if (TargetSelectorNullCheckFail(searcher, attackablesHolder.List, "attackables")) {
                        return;
                    }
                    for (int i = 0; i < attackablesHolder.List.Count; i++) {
                        EntityController attackable = attackablesHolder.List[i];
                        if (TargetSelectorNullCheckFail(searcher, attackable, "attackable")) {
                            return;
                        }
                        if (TargetSelectorNullCheckFail(searcher, m_buildingsToIgnore, "m_buildingsToIgnore")) {
                            return;
                        }
                        // The first attackable at the cell that is not ignored decides. A
                        // different live, static one becomes the target and the search runs again
                        // to this cell; the target itself goes on to the wall check. Dead or
                        // moving ones fall through to the next entry.
                        if (!m_buildingsToIgnore.Contains(attackable)) {
                            if (m_possibleNextTarget != attackable && !attackable.IsDead() && !attackable.Moves()) {

                                // The old target leaves the ignore list, so it can be picked again
                                // later.
                                m_buildingsToIgnore.Remove(m_possibleNextTarget);
                                SetupPossibleNextTarget(attackable);

                                m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)node.worldX, (int)node.worldY, EvaluatePathToNewTarget_BatteringRam);
                                break;
                            }
                            else if (m_possibleNextTarget == attackable) {
                                m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)node.worldX, (int)node.worldY, EvaluateIfWallOnPath_BatteringRam);
                                break;
                            }
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Default evaluator. It returns the target at once when the unit is already in range.
    /// Otherwise it waits for a suitable node and runs the search again to it with the wall check:
    /// a node in range for ranged units, the target cell for forced moving targets or caravan loot,
    /// the target's own blocked cell, or the target wall.
    /// </summary>
    private void EvaluatePathToNewTarget_Default(FloodSearcher searcher, FloodNode node) {

        m_searcher = searcher;

        if (m_possibleNextTarget.IsDead()) {
            using (var result = TargetSelectorSearchResult.GetOne()) {
                SearchDone(result);
            }
        }
        else {

            if (node == null) {
                Debug.LogError("no path to target: " + m_possibleNextTarget.entityId.ToString());
                Main.GetInstance().GetWorld().AddObjectBuilding(m_possibleNextTarget);
                using (var result = TargetSelectorSearchResult.GetOne()) {
                    SearchDone(result);
                }
                return;
            }
            float distFromTarget;
            float distFromTargetNode;
            Vector3 thisPosition = Util.V2D(ec.isobody.position);
            Vector3 targetPosition = Util.V2D(m_possibleNextTarget.isobody.position);

            // A moving target is measured centre to centre and a static one from its boundary,
            // both from the node's game position and from the unit's own position.
            if (m_possibleNextTarget.Moves()) {
                distFromTargetNode = Vector3.Distance(targetPosition, Util.WorldToGame(node.worldX, node.worldY));
                distFromTarget = Vector3.Distance(targetPosition, thisPosition);
            }
            else {
                distFromTargetNode = Util.GetDistanceFromObjectBoundry(m_possibleNextTarget, Util.WorldToGame(node.worldX, node.worldY));
                distFromTarget = Util.GetDistanceFromObjectBoundry(m_possibleNextTarget, thisPosition);
            }

            bool inRadiusWithLOS = false;

            // distFromTarget uses the unit's current position, so a unit already in range returns
            // the target with no path. Ranged units and hovering air targets skip the
            // line-of-sight test.
            if (distFromTarget < troop.attackRadius) {
                if (ec.IsRangedUnit() || m_possibleNextTarget.IsAirHoverUnit()) {
                    inRadiusWithLOS = true;
                }
                else {
                    if (Util.HasLineOfSight(ec.isobody.position, m_possibleNextTarget)) {
                        inRadiusWithLOS = true;
                    }
                }
            }

            if (inRadiusWithLOS) {

                using (var result = TargetSelectorSearchResult.GetOne(m_possibleNextTarget)) {
                    SearchDone(result);
                }
            }
            else if (ec.IsRangedUnit() && distFromTargetNode < troop.attackRadius) {
                GridCostParameters gridParams = new GridCostParameters(node, false, false);
                GetFloodSearchGridCost(gridParams);
                m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)node.worldX, (int)node.worldY, EvaluateIfWallOnPath_Default);
            }
            else if ((m_forceTarget && m_possibleNextTarget.Moves()) || m_possibleNextTarget.entityId == TagEnum.caravan_loot) {

                if ((int)m_targetWorldPosition.x == node.worldX && (int)m_targetWorldPosition.y == node.worldY) {
                    GridCostParameters gridParams = new GridCostParameters(node, false, false);
                    GetFloodSearchGridCost(gridParams);
                    m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)node.worldX, (int)node.worldY, EvaluateIfWallOnPath_Default);
                }
            }
            else if (node.blocked && !node.wall) {

                using (var attackablesHolder = m_world.GetBuildsOfType(node.worldX, node.worldY, TagEnum.attackable)) {
                    foreach (EntityController attackable in attackablesHolder.List) {
                        if (attackable.IsDead()) {
                            continue;
                        }

                        if (m_possibleNextTarget == attackable) {
                            GridCostParameters gridParams = new GridCostParameters(node, false, false);
                            GetFloodSearchGridCost(gridParams);
                            m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)node.worldX, (int)node.worldY, EvaluateIfWallOnPath_Default);
                            break;
                        }
                    }
                }
            }
            else if (m_forceTarget && node.wall) {
                using (var buildsAtPosition = m_world.GetBuildsOfType(node.worldX, node.worldY, TagEnum.wall)) {
                    foreach (EntityController wall in buildsAtPosition.List) {
                        if (wall.IsWall()) {
                            EntityController nodeWall = wall;
                            if (m_possibleNextTarget == nodeWall) {
                                m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)node.worldX, (int)node.worldY, EvaluateIfWallOnPath_Default);
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ram wall check. It walks the found path, and if walls lie beyond the start cell it switches
    /// to the last live one and searches again up to the cell before the last wall found; this
    /// repeats until a path has no wall. A wall target is then finished. A non-wall target reached
    /// with no wall in the way is put on the ignore list, and the ram moves on to the next
    /// preferred building within 15.
    /// </summary>
    private void EvaluateIfWallOnPath_BatteringRam(FloodSearcher searcher, FloodNode targetNode) {

        if (ec.IsDead()) {
            Debug.LogError("bat ram: dead");
            using (var result = TargetSelectorSearchResult.GetOne()) {
                SearchDone(result);
            }
            return;
        }

        if (m_possibleNextTarget.IsDead()) {
            using (var result = TargetSelectorSearchResult.GetOne()) {
                SearchDone(result);
            }
            return;
        }

        List<Vector3> path = new List<Vector3>();
        List<FloodNode> nodes = new List<FloodNode>();
        FloodNode n = targetNode;
        bool addedWall = false;
        FloodNode lastWallNode = null;
        // Parent links run from the target back to the start. Reversing them gives start-to-target
        // order, so index 0 is the start cell.
        while (n != null) {
            nodes.Add(n);
            n = n.GetParent(searcher);
        }
        nodes.Reverse();

        foreach (FloodNode node in nodes) {

            // The start cell is skipped even if it is a wall. The loop never breaks, so the wall
            // nearest the target wins; a dead wall still counts as found but does not become the
            // target.
            if (node.wall && nodes.IndexOf(node) != 0) {

                EntityController wall = m_world.GetFirstBuildingOfType(node.worldX, node.worldY, TagEnum.wall);
                if (wall != null) {
                    if (!wall.IsDead()) {
                        if (!m_possibleNextTarget.IsWall()) {
                            m_originalNonWallTarget = m_possibleNextTarget;
                        }

                        SetupPossibleNextTarget(wall);
                    }
                    else {
                        Debug.LogError("Dead wall target");
                    }
                    addedWall = true;
                    lastWallNode = node;
                }

            }

            Vector3 curPos = Util.WorldToGame(node.worldX, node.worldY);

            path.Add(curPos);
        }

        if (addedWall) {
            // ParentX and ParentY give the cell just before the wall on the path, so the next pass
            // ends next to the wall.
            m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)lastWallNode.ParentX, (int)lastWallNode.ParentY, EvaluateIfWallOnPath_BatteringRam);
        }
        else {

            if (m_possibleNextTarget.IsWall()) {
                m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)targetNode.worldX, (int)targetNode.worldY, OnPathFoundWithNoWall);
            }
            else {
                // A non-wall target reached with no wall in the way is ignored from now on, and
                // the next preferred building within range 15 is tried.
                m_buildingsToIgnore.Add(m_possibleNextTarget);
                SetupPossibleNextTarget(
                    Util.PickPreferredTarget(ec, m_buildingsToIgnore, troop.preferredTarget, null, 15f)
                );

                if (m_possibleNextTarget != null) {
                    Vector3 nextTargetWorldPosition = Util.GetWorldCoordinatesOfEntity(m_possibleNextTarget);
                    m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)nextTargetWorldPosition.x, (int)nextTargetWorldPosition.y, EvaluatePathToNewTarget_BatteringRam);
                }
                else {
                    // With no new pick, the ram falls back to the first building it ignored. It
                    // switches the cost function to default and restarts the searcher, while the
                    // node callback becomes EvaluatePathToNewTarget_Default directly.
                    if (m_buildingsToIgnore.Count > 0) {
                        SetupPossibleNextTarget(m_buildingsToIgnore[0]);

                        Vector3 nextTargetWorldPosition = Util.GetWorldCoordinatesOfPosition(m_possibleNextTarget.isobody.position);
                        GetFloodSearchGridCostCall = GetFloodSearchGridCost_Default;

                        m_searcher.StopSearch();
                        m_searcher.Reset();
                        m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)nextTargetWorldPosition.x, (int)nextTargetWorldPosition.y, EvaluatePathToNewTarget_Default);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Default wall check. It rebuilds the path and looks for the first live wall on it. It then
    /// either switches to that wall and searches to the cell before it, or hands the path to
    /// OnPathFoundWithNoWall. Unexpected states lead to a Reset or a best-effort result, and an
    /// exception ends the search with an empty result.
    /// </summary>
    private void EvaluateIfWallOnPath_Default(FloodSearcher searcher, FloodNode targetNode) {
        try {
            if (m_possibleNextTarget != null && m_possibleNextTarget.IsDead()) {
                using (var result = TargetSelectorSearchResult.GetOne()) {
                    SearchDone(result);
                }
                return;
            }

            List<FloodNode> nodes = new List<FloodNode>();
            FloodNode n = targetNode;
            while (n != null) {
                nodes.Add(n);
                n = n.GetParent(searcher);
            }
            nodes.Reverse();

            bool addedWall = false;
            FloodNode lastWallNode = null;

            bool sentry = false;
            bool isNextTargetGate = false;

            foreach (FloodNode node in nodes) {

                if (node == null) {
                    sentry = true;
                    continue;
                }

                // IndexOf finds the first equal entry, which for distinct nodes is the node's
                // place in start-to-target order.
                bool isFirstNode = (nodes.IndexOf(node) == 0);
                bool isLastNode = (nodes.IndexOf(node) == nodes.Count - 1);

                if (node.wall) {
                    if (isFirstNode) {
                        // A wall-flagged start cell means the unit already stands on a wall or
                        // gate. isNextTargetGate then makes the found wall the end of the path
                        // instead of a reason for another pass.
                        isNextTargetGate = true;
                    }

                    // A moving target that stands on a wall cell at the end of the path does not
                    // turn that wall into the target.
                    if (!(m_possibleNextTarget != null && m_possibleNextTarget.Moves() && isLastNode)) {
                        EntityController wall = m_world.GetWallAt(node.worldX, node.worldY);
                        if (wall != null && !wall.IsDead()) {

                            if (m_possibleNextTarget != null && !m_possibleNextTarget.IsWall()) {
                                m_originalNonWallTarget = m_possibleNextTarget;
                            }

                            SetupPossibleNextTarget(wall);

                            addedWall = true;
                            lastWallNode = node;
                            // Unlike the ram check, this one stops at the first live wall, the one
                            // nearest the start.
                            break;
                        }
                    }
                }
            }

            // Any of the checks below marks the path as unusable. Each one logs only while
            // splunkSent is still false.
            bool crashTriggered = false;

            if (sentry) {
                if (!splunkSent) {
                    DBG.Log("PathEvalWall: NULL node found when evaluating path for walls", DBG.LogSeverity.SEVERE);
                    splunkSent = true;
                }
                crashTriggered = true;
            }

            if (addedWall) {
                if (m_searcher == null) {
                    if (!splunkSent) {
                        DBG.Log("PathEvalWall: NULL searcher found when evaluating path for walls", DBG.LogSeverity.SEVERE);
                        splunkSent = true;
                    }
                    crashTriggered = true;
                }

                if (lastWallNode == null) {
                    if (!splunkSent) {
                        DBG.Log("PathEvalWall: NULL wallNode found when evaluating path for walls", DBG.LogSeverity.SEVERE);
                        splunkSent = true;
                    }
                    crashTriggered = true;
                }

                if (lastWallNode != null) {
                    // A wall node without a parent is allowed only when the start cell is
                    // wall-flagged.
                    if (!lastWallNode.HasParent) {
                        if (!isNextTargetGate) {
                            if (!splunkSent) {
                                DBG.Log("PathEvalWall: NULL wallNode.parent found when evaluating path for walls", DBG.LogSeverity.SEVERE);
                                splunkSent = true;
                            }
                            crashTriggered = true;
                        }
                    }
                }
            }

            if (crashTriggered) {
                // Healers, and any unit once 20 resets have happened across all selectors, take
                // the path as it is. Other units abandon the search through Reset, which delivers
                // no result.
                if (resetCount < 20 && !ec.HasTag(TagEnum.healer)) {
                    resetCount++;
                    Reset();
                }
                else {
                    OnPathFoundWithNoWall(searcher, targetNode);
                }
            }
            else if (addedWall) {
                // When the start is on a wall, the path ends at the found wall node and that wall
                // is the target. Otherwise the wall's parent cell becomes the new end and this
                // check runs again. m_forceFinalPosition is cleared so the requested point does
                // not replace the waypoint next to the wall.
                if (isNextTargetGate) {
                    OnPathFoundWithNoWall(searcher, lastWallNode);
                }
                else {
                    m_forceFinalPosition = false;
                    m_searcher.Search((int)m_startWorldPosition.x, (int)m_startWorldPosition.y, (int)lastWallNode.ParentX, (int)lastWallNode.ParentY, EvaluateIfWallOnPath_Default);
                }
            }
            else {
                OnPathFoundWithNoWall(searcher, targetNode);
            }
        }
        catch (Exception e) {

            // The exception is logged only while splunkSent is false. A result is sent only if a
            // search is still running and holds a searcher, because SearchDone uses m_searcher.
            if (!splunkSent) {
                splunkSent = true;
                Util.ForceSplunkLog(e.Message, true, DBG.LogSeverity.SEVERE);
            }

            if (m_isSearching && m_searcher != null) {
                using (var result = TargetSelectorSearchResult.GetOne()) {
                    SearchDone(result);
                }
            }
        }
    }

    /// <summary>
    /// Turns the final node chain into waypoints. It walks from the start, collects the gates it
    /// crosses, leaves wall cells out of the waypoints, shifts partially blocked cells by their
    /// offset, and stops after the first node from which the target is within attack radius (with
    /// line of sight for melee units).
    /// </summary>
    private void OnPathFoundWithNoWall(FloodSearcher searcher, FloodNode targetNode) {

        if (m_possibleNextTarget != null) {
            if (m_possibleNextTarget.IsDead()) {

                Debug.Log("FINISHED PATH DEAD");
                using (var result = TargetSelectorSearchResult.GetOne()) {
                    SearchDone(result);
                }
                return;
                
            }
        }

        List<Vector3> path = new List<Vector3>();
        List<EntityController> gates = new List<EntityController>();
        List<FloodNode> nodes = new List<FloodNode>();
        FloodNode n = targetNode;
        while (n != null) {
            nodes.Add(n);
            n = n.GetParent(searcher);
        }
        nodes.Reverse();

        foreach (FloodNode node in nodes) {
            Vector3 curPos = Util.WorldToGame(node.worldX, node.worldY);

            bool shouldWeBreak = false;
            if (m_possibleNextTarget != null) {

                float worldDistanceFromTargetToNode;
                if (m_possibleNextTarget.Moves()) {
                    worldDistanceFromTargetToNode = Vector3.Distance(curPos, m_possibleNextTarget.isobody.position);
                }
                else {
                    // A static target uses the x extent of its bounds as the radius for the
                    // boundary distance.
                    worldDistanceFromTargetToNode = Util.GetDistanceFromObjectBoundry(m_possibleNextTarget.GetBounds().extents.x, m_possibleNextTarget.isobody.position, curPos);
                }

                if (worldDistanceFromTargetToNode < troop.attackRadius) {

                    if (ec.IsRangedUnit()) {
                        shouldWeBreak = true;
                    }
                    else {
                        bool hasLOS;
                        if (m_possibleNextTarget.Moves()) {
                            hasLOS = Util.HasLineOfSight(curPos, m_possibleNextTarget.isobody.position);
                        }
                        else {
                            hasLOS = Util.HasLineOfSight(curPos, m_possibleNextTarget);
                        }

                        if (hasLOS) {
                            shouldWeBreak = true;
                        }
                    }
                }
            }

            // Gates are collected even when the node is also flagged as a wall and so left out of
            // the path.
            if (node.gate) {
                EntityController gate = Main.GetInstance().GetWorld().GetFirstBuildingOfType(node.worldX, node.worldY, TagEnum.gate_base);
                if (gate != null) {
                    gates.Add(gate);
                }
                else {
                    Debug.LogError("Missing gate");
                }
            }

            // A wall node adds no waypoint but can still end the walk through shouldWeBreak.
            if (!node.wall) {
                if (node.partial) {
                    float offsetX;
                    float offsetY;
                    Util.GetPositionOffset(node.worldX, node.worldY, out offsetX, out offsetY);

                    if (offsetX != 0 || offsetY != 0) {
                        curPos.x += offsetX;
                        curPos.y += offsetY;
                    }
                }
                path.Add(curPos);
            }

            // Breaking after the node has been added makes the first in-range cell the last
            // waypoint. For start A, an in-range B and then C, the path is A, B.
            if (shouldWeBreak) {
                break;
            }
        }

        // This replaces the last waypoint with the exact requested point, because the grid tile
        // only approximates it. An empty path is left as it is.
        if (m_forceFinalPosition && path.Count > 0) {
            path[path.Count - 1] = m_finalPosition;
        }

        // The result carries the replaced non-wall target, which may be null, and the current
        // target, which may be a wall. It is disposed when this using block ends, after the
        // callback has run.
        using (var result = TargetSelectorSearchResult.GetOne(m_originalNonWallTarget, m_possibleNextTarget, path, gates)) {
            SearchDone(result);
        }

    }

    /// <summary>
    /// Calls the current strategy's cost function. The default evaluator also calls it to set the
    /// flags of a chosen node.
    /// </summary>
    public int GetFloodSearchGridCost(GridCostParameters gridParams) {
        return GetFloodSearchGridCostCall(gridParams);
    }

    /// <summary>
    /// Ram costs. Expansion cells cost three times the base, and wall and gate cells get cheaper as
    /// more attackers share the wall. Other buildings cost ten times the base unless partly
    /// blocked, and the troop's current target building costs only the base.
    /// </summary>
    private int GetFloodSearchGridCost_BatteringRam(GridCostParameters gridParams) {

        int codes = m_world.GetCodes(gridParams.node.worldX, gridParams.node.worldY);
        int cost = GlobalVars.BASE_MOVE_COST;

        if (World.CheckCodeBit(codes, World.GridCode.Expansion)) {
            gridParams.node.expansion = true;
            cost *= 3;
        }
        else if (World.CheckCodeBit(codes, World.GridCode.Wall) || World.CheckCodeBit(codes, World.GridCode.Gate)) {
            EntityController wall = m_world.GetWallAt(gridParams.node.worldX, gridParams.node.worldY);
            // Integer division: 0 attackers gives ×5, 1 gives ×2, and 2 to 4 give ×1.
            cost *= (5 / (wall.wallAttackerCount + 1));
            gridParams.node.wall = true;
        }
        else if (World.CheckCodeBit(codes, World.GridCode.Building)) {
            gridParams.node.building = true;
            EntityController attackable = m_world.GetBuildingAt(gridParams.node.worldX, gridParams.node.worldY);
            if (attackable == this.troop.GetCurrentTarget()) {
                gridParams.node.building = false;
            }
            else {
                if (World.CheckCodeBit(codes, World.GridCode.PartialBlocked)) {
                    gridParams.node.partial = true;
                }
                else {
                    cost *= 10;
                }
            }
        }

        // Diagonal steps are scaled and truncated. For a cost of 10, a plain diagonal gives
        // (int)(10 × 1.1423) = 11 and a partial diagonal gives (int)(10 × 3.1423) = 31.
        if (gridParams.isDiagonal) {
            if (gridParams.node.partial) {
                cost = (int)(((float)cost) * 3.1423f);
            }
            else {
                cost = (int)(((float)cost) * 1.1423f);
            }
        }

        return cost;
    }

    /// <summary>
    /// Default costs. Blocked is flagged apart from the cost, and expansion is ×2. Gates cost only
    /// the base for sneaking units and are otherwise priced like walls, and walls go through
    /// GetWallOrGateCost. Partly blocked buildings are ×5 only for units at least 2 wide outside
    /// landmark computation, and full buildings are ×10.
    /// </summary>
    private int GetFloodSearchGridCost_Default(GridCostParameters gridParams) {

        int codes = m_world.GetCodes(gridParams.node.worldX, gridParams.node.worldY);
        int cost = GlobalVars.BASE_MOVE_COST;

        if (World.CheckCodeBit(codes, World.GridCode.Blocked)) {
            gridParams.node.blocked = true;
        }
        if (World.CheckCodeBit(codes, World.GridCode.Expansion)) {
            gridParams.node.expansion = true;
            cost *= 2;
        }
        else if (World.CheckCodeBit(codes, World.GridCode.Gate)) {
            // For sneaking units the cell is flagged as a gate and not as a wall, so the wall
            // checks never switch to it, while OnPathFoundWithNoWall still collects it as a gate.
            if (ec.DoesSneakThroughGates()) {
                gridParams.node.wall = false;
                gridParams.node.gate = true;
            }
            else {
                gridParams.node.gate = true;
                cost *= GetWallOrGateCost(gridParams.node, TagEnum.gate_base, gridParams.isComputingLandmark);
            }
        }
        else if (World.CheckCodeBit(codes, World.GridCode.Wall)) {
            cost *= GetWallOrGateCost(gridParams.node, TagEnum.wall, gridParams.isComputingLandmark);
        }
        else if (World.CheckCodeBit(codes, World.GridCode.Building)) {
            gridParams.node.building = true;
            if (World.CheckCodeBit(codes, World.GridCode.PartialBlocked)) {
                if ((ec.isobody.box.x >= 2f) && !gridParams.isComputingLandmark) {
                    cost *= 5;
                }
                gridParams.node.partial = true;
            }
            else {
                cost *= 10;
            }
        }

        if (gridParams.isDiagonal) {
            if (gridParams.node.partial) {
                // Partial diagonals double the plain factor. For a cost of 50, (int)(50 × 1.1423 ×
                // 2) = 114.
                cost = (int)(((float)cost) * 1.1423f * 2f);
            }
            else {
                cost = (int)(((float)cost) * 1.1423f);
            }
        }

        return cost;
    }

    /// <summary>
    /// Returns a cost multiplier for a wall or gate cell, or 1 if no entity of the given type is
    /// there; in that case node.wall stays as it was. A found entity flags the node as a wall, so
    /// gates also become wall nodes for the path checks.
    /// </summary>
    private int GetWallOrGateCost(FloodNode node, TagEnum type, bool isComputingLandmark) {

        EntityController wall = null;
        int cost = 1;

        if (m_world.TryGetOneOfType(out wall, node.worldX, node.worldY, type)) {

            // compensating for a problem where the AI heals troops in order to get 
            // through wall, and when they are healed they can just attack through any wall.			
            // with this compensation the cost of attacking through a wall is more similar to the cost of attacking through a single building


            float distanceComponent = 1f;

            // AI will value moving closer to the goal, even in the face of obstacles.  
            // Resulting in it breaking past some walls in many situations.  
            // Once we calculate the same path twice, it will go with the cheapest option the first time it finds a single wall.  
            // So, we add to the cost to go significantly farther away than a single building or wall.
            // If the next target is too close, we don't add to the cost.

            if (m_possibleNextTargetDistance <= 1f || isComputingLandmark) {
                distanceComponent = 1f;
            }
            else {
                // A target 16 away and a speed of 4 give 16^0.75 × √4 = 8 × 2 = 16.
                distanceComponent = Mathf.Pow(m_possibleNextTargetDistance, 0.75f) * Mathf.Sqrt(ec.isobody.speed);
            }

            float bounds = ec.IsRangedUnit() ? 10 : 5;

            float baseCost;
            if (wall.HasTag(TagEnum.bastion)) {
                baseCost = 10;
            }
            else {
                // Archers can hit walls from range, so they shouldn't mind going farther out of the way to get attack it
                baseCost = bounds * distanceComponent / (wall.wallAttackerCount + 1);
            }

            // Clamp to 15 because there is a max distance of about 151 between least and furthest away source = 1/151 ~= 0.0066225165562914
            // So more than 15ish (1/15 ~= 0.066667) would be pointless as nothing is as far away as 15
            baseCost = Math.Min(baseCost, 15f);

            // Hacky magic one-third factor to scale wall/gate's exponentially.  
            // This magic number allows troops to attack the level 1 walls in the base from inside.
            // It also allows easier access to levels 2-6 but you they will be able to find paths to wall/gate asap.
            float wallWeight = wall.GetLevel() / 3f;
            // Continuing the example: melee bounds 5 × 16 / (0 + 1) = 80, clamped to 15. A level 6
            // wall adds 2, which gives max(2, 15 + 2 − 3) = 14. The floor of 2 means a found wall
            // or gate multiplies the cost by at least 2.
            baseCost = Math.Max(2.0f, baseCost + wallWeight - 3);

            // Landmark computation ignores distance, attackers and level, and always uses a
            // multiplier of 2.
            if (isComputingLandmark) {
                baseCost = 2;
            }

            cost *= Mathf.FloorToInt(baseCost);
            node.wall = true;
        }

        return cost;
    }

    /// <summary>
    /// Ends the current search. It clears the running flag, stops the searcher and passes it to
    /// PutOneBack before calling the callback, so no searcher is held while the callback runs.
    /// m_onComplete is kept for later searches.
    /// </summary>
    void SearchDone(TargetSelectorSearchResult searchResult) {
        m_isSearching = false;

        m_searcher.StopSearch();
        FloodSearcher.PutOneBack(m_searcher);
        m_searcher = null;

        if (m_onComplete != null) {
            m_onComplete(searchResult);
        }
    }
}
