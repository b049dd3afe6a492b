using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Confirm/cancel control shown while an entity is being placed. Each kind of overlay decides
/// where the confirm and cancel actions go.
/// </summary>
public abstract class ConfirmationOverlay : MonoBehaviour
{
	public abstract void Init(EntityController purchaseEntity = null, ICollection<EntityController> confirmationEntities = null);

	public abstract Action GetConfirmationAction();

	public abstract void SetConfirmationAction(Action action);

	/// <summary>
	/// Hands the stored confirmation action on again; overlays that apply it at once need nothing.
	/// </summary>
	public virtual void ApplyConfirmationAction()
	{
	}

	public abstract void SetCancelAction(Action action);

	/// <summary>
	/// Overlays without a cancel button of their own ignore this.
	/// </summary>
	public virtual void SetCancelVisibility(bool onoff)
	{
	}

	public abstract void Destroy();
}
