/*
 * Enumerable group of T inputs, with a count and deltaTime-driven observe calls.
 */
using UnityEngine;
using System.Collections.Generic;

public interface IInputObserver<T> : IEnumerable<T> where T: IInput
{
    int Count { get; }
    bool ShouldObserve(float deltaTime);
    void Observe(float deltaTime);
    IEnumerable<IInput> Inputs { get; }
}
