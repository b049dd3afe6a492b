/*
 * Manages the ammo bar overlay of one entity. The bar is created lazily the first time the entity
 * enters the simulation during an attack, then shown or hidden on simulation, death and ammo
 * events.
 */
using UnityEngine;

public class AmmoBarHelper
{
    public AmmoBarHelper(EntityController entityController)
    {
        ec = entityController;
    }

    private readonly EntityController ec;

    public AmmoBar ammoBar { get; set; }



    public void Show()
    {
        ammoBar.Enable();
        ammoBar.SetColor(Color.green);
        UpdateAmmo(1.0f);
    }

    public void Hide()
    {
        if (ammoBar != null)
            ammoBar.Disable();
    }

    public void OnAddedToSimulation()
    {
        // Outside the attack state no bar is created or shown, so ammoBar can stay null. Hide and
        // UpdateAmmo check for null for that reason.
        if (Main.GetInstance().IsInAttackState())
        {
            if (ammoBar == null)
            {
                ammoBar = AmmoBar.InstantiateAmmoBar();

                // The new bar is attached to the entity's top ammo anchor once. Later re-entries
                // reuse it and only call Show.
                ec.GetOverlayComponent().addOverlayTopAnchorAmmo(ammoBar.gameObject);
                Show();
            }
            else
            {
                Show();
            }
        }
    }

    public void OnRemovedFromSimulation()
    {
        Hide();
    }

    public void OnKilled()
    {
        Hide();
    }

    public void UpdateAmmo(float percentage)
    {
        if (ammoBar != null)
        {
            ammoBar.SetPercentage(percentage);
        }

        // An empty bar hides itself. A later Show resets it to green and full.
        if (percentage <= 0)
        {
            Hide();
        }
    }
}
