using UnityEngine;

/*
 * One touch on screen, followed by its finger id from the frame it is placed until the frame it
 * is lifted.
 */
public class Finger : IInput
{
    public Finger(Touch touch)
    {
        Id = touch.fingerId;

        OriginalPosition = touch.position;
        Position = OriginalPosition;
        DeltaPosition = Vector2.zero;

        TimeOfOrigin = Main.getTime();

        State = FingerState.Placed;
    }

    public FingerState State { get; private set; }

    /// <summary>
    /// Takes this frame's touch of the finger. The delta is the move since the last observed frame.
    /// </summary>
    public void Update(Touch touch, float deltaTime)
    {
        DeltaPosition = touch.position - Position;
        Position = touch.position;
        DeltaTime = deltaTime;

        switch (touch.phase)
        {
            case TouchPhase.Began:
                State = FingerState.Placed;
                break;
            case TouchPhase.Moved:
                State = FingerState.Moved;
                break;
            case TouchPhase.Stationary:
                State = FingerState.Stationary;
                break;
            default:
                State = FingerState.Lifted;
                break;
        }
    }

    /// <summary>
    /// Lifts a finger whose touch is gone without an end phase (for example when the application
    /// lost focus).
    /// </summary>
    public void Lift(float deltaTime)
    {
        DeltaPosition = Vector2.zero;
        DeltaTime = deltaTime;
        State = FingerState.Lifted;
    }
}
