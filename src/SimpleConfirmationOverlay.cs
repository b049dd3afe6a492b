/*
 * Creates a placement-confirmation view from a UI prefab and routes its confirm and cancel button
 * clicks to actions the caller supplies. Init must run before any setter, because the setters
 * dereference m_viewController. Destroy removes the instantiated view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SimpleConfirmationOverlay : ConfirmationOverlay
{
    private PlacementConfirmationController m_viewController;
    private GameObject mainController;

    private System.Action m_confirmAction;

    public override void Init(EntityController purchaseEntity = null, ICollection<EntityController> confirmationEntities = null)
    {
        // Later Init calls create no second view, and purchaseEntity and confirmationEntities are
        // ignored.
        if (m_viewController == null)
        {
            GameObject prefab = GameObject.Instantiate( WinMgr.GetInstance().uiPrefabs.confirmationPlacement );
            mainController = prefab;
            prefab.SetActive( true );
            m_viewController = prefab.GetComponent<PlacementConfirmationController>();

            // Attach the view to the confirmation overlay's top anchor
            gameObject.GetComponent<Overlay>().addOverlayTopAnchor(prefab.gameObject);
            gameObject.SetActive(true);
        }
    }

    public override System.Action GetConfirmationAction() { return m_confirmAction; }
    public override void SetConfirmationAction(System.Action action)
    {
        m_confirmAction = action;
        // Each call replaces the button's onClick handler, so only the most recent action fires;
        // the clicked GameObject is ignored.
        m_viewController.ConfirmationButton.onClick = delegate(GameObject go )
        {
            action();
        };
    }
    public override void SetCancelAction(System.Action action)
    {
        m_viewController.CancelButton.onClick = delegate(GameObject go )
        {
            action();
        };
    }

    public override void SetCancelVisibility(bool onoff)
    {
        m_viewController.SetCancelVisibility(onoff);
    }

    /// <summary>
    /// Destroys only the instantiated view, not this overlay's own GameObject.
    /// </summary>
    public override void Destroy()
    {
        GameObject.Destroy( mainController.gameObject );
    }
}
