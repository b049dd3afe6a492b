using UnityEngine;

/// <summary>
/// The health bar over an entity in battle. The bar is made once, anchored to the overlay, shown
/// while the entity lives and hidden when it dies or leaves the map.
/// </summary>
public class HealthBarHelper
{
	private readonly EntityController ec;

	public HealthBar healthBar { get; private set; }

	public HealthBarHelper(EntityController entityController)
	{
		ec = entityController;
	}

	public void OnAddedToSimulation()
	{
		if (!Main.GetInstance().IsInAttackState())
		{
			return;
		}
		if (healthBar == null)
		{
			healthBar = HealthBar.InstantiateHealthBar();
			healthBar.Attach(ec);
		}
		healthBar.Enable();
		healthBar.UpdateColor();
		UpdateHealth();
	}

	/// <summary>
	/// Fills the bar to the entity's share of its max health.
	/// </summary>
	public void UpdateHealth()
	{
		if (healthBar == null)
		{
			return;
		}
		float maxHealth = ec.GetMaxHealth();
		healthBar.SetHealthPercentage(maxHealth > 0 ? ec.GetHealth() / maxHealth : 0f);
	}

	public void Reset()
	{
		if (healthBar != null)
		{
			healthBar.SetHealthPercentage(1f);
			healthBar.Disable();
		}
	}

	public void OnDeath()
	{
		if (healthBar != null)
		{
			healthBar.Disable();
		}
	}

	public void OnRemoveFromSimulation()
	{
		if (healthBar != null)
		{
			healthBar.Disable();
		}
	}
}
