/*
 * Wraps an EntityController and switches its display to the "default" state when added to the
 * simulation.
 */
using UnityEngine;

public class DecorationHelper
{
	private EntityController ec;

	public DecorationHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void OnAddedToSimulation()
	{
		this.ec.display.changeState("default", false, true);
	}
}
