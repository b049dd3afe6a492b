/*
 * Lets a player drag out a line of entities of this entity's type from an anchor, preview each
 * piece with a placement check, price the line, and then buy it or throw it away; it also holds
 * this entity's purchase-mode flags and its confirm and cancel callbacks. SetDragger starts a drag
 * with an empty bridge pool. OnMoveStart records the start position, and each OnMoving call
 * rebuilds the path through ProcessPath. CanMakeDraggablePurchase checks the object limit and the
 * cost before PurchaseBridges buys the line. m_bridgeIndex, the count of bridges in the current
 * path, is shared by pricing, purchase, the cost label and GetPreviouslyPurchasedThisUpdate.
 * CancelPurchase dismisses the previews and ends the drag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DraggablePurchaseHelper
{
    public DraggablePurchaseHelper(EntityController ec)
    {
        this.ec = ec;
    }

    public bool IsDragging() { return m_dragger; }

    public void SetDragger(Vector3 anchor)
    {
        m_dragger = true;
        m_anchor = anchor;
        // Each drag starts with an empty pool. GetBridge creates bridge entities only when they
        // are needed and reuses them across moves of the same drag.
        m_bridges = new List<EntityController>();
    }

    public void SetSelectedInfoWin(SelectedInfoWinController controller)
    {
        m_selectedInfoWinController = controller;
        // The label is set one fixed update later by a coroutine run on Main's instance, since
        // this class is not a MonoBehaviour and has no StartCoroutine of its own.
        Main.GetInstance().StartCoroutine(DelaySetCost());
    }

    private IEnumerator DelaySetCost()
    {
        yield return new WaitForFixedUpdate();

        // Passes zero bridges and a zero modifier, before any drag path exists.
        m_selectedInfoWinController.SetCostLabel(ec, 0, 0);
    }

    private IEnumerator DelaySetCost(int bridgeIndex, int modifier)
    {
        // Same one-fixed-update delay, this time with the bridge count from ProcessPath.
        yield return new WaitForFixedUpdate();

        m_selectedInfoWinController.SetCostLabel(ec, bridgeIndex, modifier);
    }

    public Vector3 GetNextAnchorPosition() { return m_nextAnchor; }

    public void OnMoveStart()
    {
        if (m_dragger)
        {
            // Both helpers are created on the first drag start and kept for later drags.
            if (m_waypointer == null)
                m_waypointer = new WaypointHelper(ec);

            if (m_targetSelector == null)
                m_targetSelector = new HomeUnitTargetSelector(ec);

            // ProcessPath reads only the z of this position, and OnMoving later replaces it with
            // the drag position.
            m_lastPosition = ec.isobody.position;
        }
    }

    public void OnMoving(Vector3 endPosition)
    {
        if (m_dragger)
        {
            m_lastPosition = endPosition;

            Vector3 v = endPosition - m_anchor;
            // Dragging back onto the anchor hides every bridge and zeroes the count, so nothing is
            // priced or bought.
            if (v == Vector3.zero)
            {
                HideBridges();
                return;
            }

            Vector3 normalized = Vector3.Normalize(v);
            // Lengthens v by one unit along its own direction, so end below lies one unit farther
            // from the anchor than the pointer.
            v += normalized;

            float theta = Mathf.Atan2(v.y, v.x);
            // The angle of v and a quarter turn are passed to Util.Clamp, and the result sets the
            // direction of the whole path.
            float snappedTheta = Util.Clamp(theta, (Mathf.PI / 2f));

            Vector3 snappedNormal = new Vector3(Mathf.Cos(snappedTheta), Mathf.Sin(snappedTheta), 0f);
            // Example: anchor (0,0,0) and pointer (3,0,0) make v (4,0,0) with theta 0. If the
            // clamp returns 0, from is (1,0,0) and end is (4,0,0) before ClampV3.
            Vector3 nextAnchor = snappedNormal + m_anchor;

            Vector3 end = new Vector3(Mathf.Cos(snappedTheta), Mathf.Sin(snappedTheta), 0f) * v.magnitude + m_anchor;
            end = Util.ClampV3(end, 1f);

            ProcessPath(nextAnchor, end);
        }
    }

    private void ProcessPath(Vector3 from, Vector3 to)
    {
        // The path is rebuilt from scratch on every move. m_placeable stays true only if no
        // counted point fails the placement check.
        m_placeable = true;
        m_bridgeIndex = 0;

        LineHelper pathHelper = LineHelper.GetOne(from, to, 1f);
        // m_nextAnchor ends as the last point the LineHelper yields, which GetNextAnchorPosition
        // returns.
        while (!pathHelper.Done())
        {
            Vector3 nextPos = pathHelper.Next();
            m_nextAnchor = nextPos;
            // m_bridgeIndex starts at 0 and grows by at most one per point, so it never exceeds
            // the pool size and GetBridge has to create at most one entity per call.
            EntityController bridge = GetBridge(m_bridgeIndex);

            // Only x and y come from the path. z comes from m_lastPosition.
            bridge.UpdatePositionAndWorldGrid(new Vector3(nextPos.x, nextPos.y, m_lastPosition.z));

            bool border;
            bool hasBuilding;
            bool hasWall;
            bool validBuildArea = Util.BuildingPlacementAllowed(bridge, out border, out hasBuilding, out hasWall, null);
            if (validBuildArea)
            {
                bridge.display.SetFootprintColor(Color.green);
            }
            else
            {
                // A wall point blocked by a border, a building or a wall is skipped, and so is a
                // road point on a border or on a building without a wall. The decrement cancels
                // the increment below, so the next point reuses this bridge; if this was the last
                // point, the hiding loop below hides it. Any other failure is shown red, still
                // counted, and makes the whole path unplaceable.
                if ((bridge.entityId == TagEnum.wall && (border || hasBuilding || hasWall)) ||
                    (bridge.entityId == TagEnum.road && (border || (hasBuilding && !hasWall))))
                {
                    m_bridgeIndex--;
                }
                else
                {
                    bridge.display.SetFootprintColor(Color.red);
                    m_placeable = false;
                }
            }

            m_bridgeIndex++;
        }

        // Bridges past the count are left over from a longer earlier path or from a skipped last
        // point. They are hidden rather than destroyed so later moves can reuse them.
        for (int i = m_bridgeIndex; i < m_bridges.Count; i++)
        {
            m_bridges[i].display.SetMoveMode(false);
            m_bridges[i].display.Hide();
        }

        if (m_selectedInfoWinController != null)
        {
            // The count passed here includes red bridges.
            Main.GetInstance().StartCoroutine(DelaySetCost(m_bridgeIndex, 0));
        }
    }

    private EntityController GetBridge(int index)
    {
        // index is at most Count, so this branch adds exactly the one missing entity at position
        // index.
        if ((m_bridges.Count - 1) < index)
        {
            EntityController ec = GameObjectFactory.CreateEntityByConfig(this.ec.entityId, Main.GetInstance().pm);
            ec.gameObject.SetActive(true);
            ec.StartPurchaseMode();

            if (Tag.HasTag(ec, TagEnum.road))
            {
                // Roads take the level stored under road_level in pm's attributes. Int32.Parse
                // throws if that value is not an integer.
                if (Main.GetInstance().pm.attribs.attribs.ContainsKey("road_level"))
                {
                    ec.SetLevel(Int32.Parse(Main.GetInstance().pm.attribs.attribs["road_level"]));
                }
            }

            ec.display.FullFrontal();

            ec.UpdateDisplay(false);
            m_bridges.Add(ec);
        }

        // Reused bridges are switched back to move mode and shown again, undoing HideBridges or
        // the hiding loop in ProcessPath.
        m_bridges[index].display.SetMoveMode(true);
        m_bridges[index].display.Show();
        return m_bridges[index];
    }

    private void ClearBridges()
    {
        foreach (EntityController ec in m_bridges)
        {
            // Only bridges whose display reports a negative z-depth offset are ended and
            // dismissed. The rest are left as they are.
            if (ec.display.GetZDepthOffset() < 0)
            {
                ec.display.EndFullFrontal();
                ec.display.SetMoveMode(false);
                ec.display.Show();
                GameObjectFactory.DismissObject(ec, true);
            }
        }
    }

    private void HideBridges()
    {
        // Zeroing the count makes pricing, purchase and GetPreviouslyPurchasedThisUpdate all treat
        // the path as empty.
        m_bridgeIndex = 0;

        foreach (EntityController ec in m_bridges)
        {
            ec.display.SetMoveMode(false);
            ec.display.Hide();
        }
    }

    private void PurchaseBridges()
    {
        // Every purchase and dismissal runs inside one DeferSavePlayerStateObject scope, which is
        // disposed even if a step throws.
        using (new DeferSavePlayerStateObject())
        {
            int i = 0;
            List<EntityController> entities = new List<EntityController>();
            // Only the first m_bridgeIndex bridges are bought. CanMakeDraggablePurchase calls this
            // only when none of those bridges is red or there are none at all.
            while (i < m_bridgeIndex)
            {
                EntityController ec = m_bridges[i];
                ec.display.EndFullFrontal();
                ec.display.SetMoveMode(false);
                ec.display.Show();

                // A non-negative result is taken as the level of a stash item. The bridge then
                // completes from the stash and, unless it is a road, takes that level; roads keep
                // the level set in GetBridge.
                int level = Main.GetInstance().pm.RemoveFromStash(ec.name);
                if (level >= 0)
                {
                    ec.OnCompletePurchase(true, i, false, 0, false, true);
                    if (!Tag.HasTag(ec, TagEnum.road))
                    {
                        ec.SetLevel(level);
                    }
                }
                else
                {
                    ec.OnCompletePurchase(false, i, false, m_bridgeIndex, false, true);
                }

                entities.Add(ec);
                i++;
            }

            // All bought bridges are inserted in one call, under the owner id of the first bridge.
            if (entities.Count > 0)
            {
                Main.GetInstance().InsertEntitiesOfPlayer(entities[0].pm.id, entities);
            }

            i = m_bridgeIndex;
            // Pool entries past the count are dismissed the same way ClearBridges does it, but
            // without its z-depth check.
            while (i < m_bridges.Count)
            {
                EntityController ec = m_bridges[i];
                ec.display.EndFullFrontal();
                ec.display.SetMoveMode(false);
                ec.display.Show();
                GameObjectFactory.DismissObject(ec, true);
                i++;
            }
        }
    }

    private void EndDragger()
    {
        m_dragger = false;
        m_placeable = false;
        // With m_dragger false, every method that reads m_bridges skips that code, so the null
        // list is never touched.
        m_bridges = null;
    }

    public HashSet<Vector3> GetPreviouslyPurchasedThisUpdate()
    {
        // Holds the positions of the bridges counted in the current path. It is empty when not
        // dragging or after a drag back onto the anchor.
        HashSet<Vector3> positions = new HashSet<Vector3>();

        if (m_dragger)
        {
            for (int i = 0; i < m_bridgeIndex; i++)
            {
                positions.Add(m_bridges[i].isobody.position);
            }
        }

        return positions;
    }

    public string CanMakeDraggablePurchase(ConfirmationOverlay overlay)
    {
        // Returns null when not dragging or after buying. Returns string.Empty after opening the
        // resource popup, and a localized message when the line can't be bought.
        if (m_dragger)
        {
            if (m_placeable || m_bridgeIndex == 0)
            {
                int maxBase = 0;
                if (ec.entityId == TagEnum.wall)
                {
                    maxBase = Main.GetInstance().tagQuery.Get(TagEnum.gate_base).Count;
                    maxBase += Main.GetInstance().tagQuery.Get(TagEnum.bastion).Count;
                }

                int sameCount = Main.GetInstance().tagQuery.Get(ec.entityId).Count - maxBase;
                int initialStockpileCost = Main.GetInstance().pm.GetStashCount(ec.name);
                int maxNumBuildables = Main.GetInstance().pm.GetTotalMaxStat(ec.entityId);
                bool shouldUseRamping = MarketItemConfig.HasRampingCosts(ec.entityId);
                // With ramping, the currency comes from the price entry at the current count, and
                // every ramped price is compared against that one resource.
                TagEnum costTypeS = shouldUseRamping 
                                        ? MarketItemConfig.GetRampingCost(ec.entityId, sameCount).tag
                                        : ec.GetCostType();
                int newCount = sameCount + m_bridgeIndex;
                // Stashed items are used first and cost nothing, so only the excess over the stash
                // count is paid for. Zero or a negative value means every bridge comes from the
                // stash.
                int newBuildables = m_bridgeIndex - initialStockpileCost;
                int playerCostTypeResource = Main.GetInstance().pm.GetTotalStat(costTypeS);

                int cost = 0;

                if (shouldUseRamping)
                {
                    // Ramping adds the price at each new total position, from the first paid item
                    // up to newCount. Example: sameCount 10, three bridges and one stashed give
                    // newCount 13 and newBuildables 2, so the prices at positions 12 and 13 are
                    // added.
                    while (newBuildables > 0)
                    {
                        cost += MarketItemConfig.GetRampingCost(ec.entityId, newCount - newBuildables + 1).GetAmount();
                        newBuildables--;
                    }
                }
                else
                {
                    if (newBuildables > 0)
                    {
                        cost = newBuildables * ec.GetCostAmount();
                    }
                }

                // The limit check comes before the cost check. Over the limit, a negative age
                // requirement reports the hard object limit; otherwise the message names the age
                // that raises the limit.
                if (newCount > maxNumBuildables)
                {
                    int age = Util.GetAgeRequirement(ec.entityId, m_bridgeIndex, false);
                    if (age < 0)
                    {
                        return UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_object_limit");
                    }

                    return UIMarkup.errorColor + string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_requires_age"), Age.GetAgeName(age));
                }
                else if (cost > playerCostTypeResource)
                {
                    // Opens a popup to buy only the shortfall, passing the overlay's confirmation
                    // action, and returns an empty string rather than null.
                    WinMgr.GetInstance().ShowResourceBuyPopup(cost - playerCostTypeResource, costTypeS, string.Empty, ec.name, 1, overlay.GetConfirmationAction());

                    return string.Empty;
                }
                else
                {
                    PurchaseBridges();
                }
            }
            else
            {
                return Main.GetInstance().miscMessagesMgr.GetWithLoc("global_cant_place");
            }
        }

        return null;
    }

    public void Select()
    {
        // Runs only after SetConfirmationAction has been called and before RemovePurchaser clears
        // the prepurchase flag.
        if (m_prepurchase && m_confirmAction != null)
        {
            m_purchaser.SetMultidropPurchase(this.ec);
            m_confirmAction();
        }
    }

    public bool IsPurchaseMode() { return m_purchaseMode; }
    public bool IsPrepurchase() { return m_prepurchase; }

    public void StartPurchaseMode()
    {
        m_purchaseMode = true;

        if (m_selectedInfoWinController != null)
        {
            m_selectedInfoWinController.SetLevelLabel(this.ec);
        }
    }

    public void EndPurchaseMode()
    {
        m_purchaseMode = false;

        if (m_selectedInfoWinController != null)
        {
            m_selectedInfoWinController.SetLevelLabel(this.ec);
        }
    }

    public void CancelPurchase()
    {
        if (m_dragger)
        {
            ClearBridges();
            EndDragger();
        }

        // The cancel callback runs only while purchase mode is on, before EndPurchaseMode turns it
        // off.
        if (m_purchaseMode && m_cancelAction != null)
            m_cancelAction();

        Main.GetInstance().GameInput.SetMoveHappened(false);
        EndPurchaseMode();
    }

    public void SetPurchaser(ItemPurchaser purchaser)
    {
        m_purchaser = purchaser;
        // Turns purchase mode on without the level-label refresh that StartPurchaseMode does.
        m_purchaseMode = true;
    }

    public void RemovePurchaser()
    {
        m_prepurchase = false;
        m_purchaser = null;
        this.ec.display.SetAlphaMode(false);
    }

    public void SetConfirmationAction(Action action)
    {
        m_prepurchase = true;
        m_confirmAction = action;
        // Alpha mode stays on until RemovePurchaser turns it off.
        this.ec.display.SetAlphaMode(true);
    }

    public void SetCancelAction(Action action)
    {
        m_cancelAction = action;
    }

    public void OnCompletePurchase(bool fromStash)
    {
        m_prepurchase = false;
        EndPurchaseMode();
    }

    public void StartInventoryClaim()
    {
        m_fromInventory = true;
    }

    public void FinishInventoryClaim()
    {
        m_fromInventory = false;
    }

    public bool IsFromInventory()
    {
        return m_fromInventory;
    }

    private bool m_prepurchase;
    private ItemPurchaser m_purchaser;
    private Action m_confirmAction;
    private Action m_cancelAction;
    private bool m_purchaseMode;
    private bool m_fromInventory;

    private bool m_dragger;
    private Vector3 m_anchor;
    private Vector3 m_nextAnchor;
    private Vector3 m_lastPosition;
    private bool m_placeable;
    /// <summary>
    /// The count of bridges in the current path, red ones included. Pool entries below it are shown
    /// and the rest are hidden.
    /// </summary>
    private int m_bridgeIndex;
    /// <summary>
    /// SetDragger creates this list and EndDragger sets it to null.
    /// </summary>
    private List<EntityController> m_bridges;
    private SelectedInfoWinController m_selectedInfoWinController;
    private WaypointHelper m_waypointer;
    private HomeUnitTargetSelector m_targetSelector;

    private EntityController ec;
}
