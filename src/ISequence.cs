/*
 * Sequence contract with a Start entry point and an Update step.
 */
using UnityEngine;

public interface ISequence
{
	void Start();
	void Update();
}
