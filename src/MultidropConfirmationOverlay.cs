/*
 * Routes an overlay's actions to entities: the confirm action goes to every entity in the
 * confirmation collection, and the cancel action goes to the purchase entity alone.
 */
using System;
using System.Collections.Generic;

public class MultidropConfirmationOverlay : ConfirmationOverlay
{
    private EntityController m_purchaseEntity;
    private ICollection<EntityController> m_confirmationEntities;
    private Action m_confirmAction;

    /// <summary>
    /// Init has to run before the set methods, which use both fields without null checks.
    /// </summary>
    public override void Init(EntityController purchaseEntity = null, ICollection<EntityController> confirmationEntities = null)
    {
        m_purchaseEntity = purchaseEntity;
        m_confirmationEntities = confirmationEntities;
    }

    public override System.Action GetConfirmationAction()
    {
        return m_confirmAction;
    }

    /// <summary>
    /// Setting the action pushes it to each confirmation entity at once; ApplyConfirmationAction
    /// can push it again, for example after Init replaces the collection.
    /// </summary>
    public override void SetConfirmationAction(System.Action action)
    {
        m_confirmAction = action;
        ApplyConfirmationAction();
    }

    public override void ApplyConfirmationAction() 
    {
        foreach (EntityController con in m_confirmationEntities)
        {
            con.SetConfirmationAction(m_confirmAction);
        }
    }

    public override void SetCancelAction(Action action)
    {
        m_purchaseEntity.SetCancelAction(action);
    }

    public override void Destroy()
    {
    }
}
