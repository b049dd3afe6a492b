using System;
using UnityEngine;

/// <summary>
/// Static Update Delegate to update stuff like playerprefs and other static type variables since they can't subscribe on the monobehaviour update delegate.
/// Make sure the Start method is called to initialize the listeners.
/// </summary>
public static class UpdateDelegate
{
    public delegate void ElapsedTimeDelegate(double deltaTime);
    /// <summary>
    /// The empty default handlers let the events be raised without a null check, even with no
    /// subscribers.
    /// </summary>
    public static event ElapsedTimeDelegate Updated = (double a) => {};
    public static event ElapsedTimeDelegate FixedUpdated = (double a) => {};

    static UnityEngine.GameObject updater;

    /// <summary>
    /// Only the first call creates the updater object; later calls do nothing while it still
    /// exists.
    /// </summary>
    public static void Start()
    {
        if (updater == null)
        {
            updater = new GameObject("UpdateDelegate");
            var updateComponent = updater.AddComponent<UpdateDelegateComponent>();

            updateComponent.Updated = OnUpdate;
            updateComponent.FixedUpdated = OnFixedUpdate;
        }
    }

    static void OnUpdate(double deltaTime)
    {
    }

    /// <summary>
    /// Both public events are raised from FixedUpdate with the fixed step, so listeners of Updated
    /// also run at the physics rate, not once per frame.
    /// </summary>
    static void OnFixedUpdate(double deltaTime)
    {
        Updated(deltaTime);
        FixedUpdated(deltaTime);
    }
}

/// <summary>
/// Taken out as a class so it can be further extracted to a separate class.
/// </summary>
public class UpdateDelegateComponent : MonoBehaviour
{
    public System.Action<double> Updated;
    public System.Action<double> FixedUpdated;

    /// <summary>
    /// Time.deltaTime is widened to double to match the delegate signature.
    /// </summary>
    void Update()
    {
        if (Updated != null)
        {
            Updated((double)Time.deltaTime);
        }
    }

    void FixedUpdate()
    {
        if (FixedUpdated != null)
        {
            FixedUpdated((double)Time.fixedDeltaTime);
        }
    }
}
