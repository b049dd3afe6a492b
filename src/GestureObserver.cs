using UnityEngine;
using System.Collections.Generic;

/* 
 * Gesture data for client handlers
 */
public class Gesture : IEnumerable<IInput>
{
    // The current position of the gesture.
    public Vector2 Position;

    public float DeltaTime;

    // Multi-touch gestures
    public float DeltaPinch;        // Only usable if the gesture has more than 1 touch.
    public Vector2 DeltaSwipe;      // Usable for single finger gestures.

    // The backing Inputs
    public IEnumerable<IInput> Inputs;

    /// <summary>
    /// Mean of the inputs' start points. With no inputs this divides by zero and gives NaN
    /// components. While Inputs is null after Reset, it throws.
    /// </summary>
    public Vector2 OriginalPosition
    {
        get
        {
            var initialPosition = Vector2.zero;
            var c = 0;
            foreach (var input in Inputs)
            {
                initialPosition += input.OriginalPosition;
                c++;
            }

            return initialPosition / c;
        }
    }

    /// <summary>
    /// Clears the per-frame sums. Inputs stays null until an observer pass finds at least one
    /// input.
    /// </summary>
    public void Reset(float deltaTime)
    {
        Position = Vector2.zero;
        DeltaSwipe = Vector2.zero;
        DeltaPinch = 0f;
        DeltaTime = deltaTime;

        Inputs = null;
    }

    public IEnumerator<IInput> GetEnumerator()
    {
        return Inputs.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

/*
 * We generate gesture receipts each update loop.
 * This does not handle the consequences of receiving a gesture.
 */
public class GestureObserver
{
    public delegate void GestureEventHandler(Gesture gesture);

    // Singleton.
    static GestureObserver s_instance;
    readonly Gesture m_gesture;

    GestureObserver()
    {
        m_gesture = new Gesture();
    }

    public static GestureObserver Instance
    {
        get
        {
            return s_instance ?? (s_instance = new GestureObserver());
        }
    }

    /*
     * Called every update loop when there is at least one input
     */
    public static event GestureEventHandler Swiped = delegate { };
    public static event GestureEventHandler Pinched = delegate { };
    public static event GestureEventHandler Twisted = delegate { };

    public int Count
    {
        get
        {
            return FingerObserver.Instance.Count + MouseObserver.Instance.Count;
        }
    }
    public void ObserveGestures(float deltaTime, bool shouldObserveFingerGestures, bool shouldObserveMouseGestures)
    {
        using (var scope = new ScopeProfiler("GestureObserver.ObserveGestures", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {

            // Reset runs only on frames that observe something, so the last gesture's values
            // otherwise stay as they were.
            if (shouldObserveFingerGestures || shouldObserveMouseGestures)
            {
                m_gesture.Reset(deltaTime);
            }

            if (shouldObserveFingerGestures)
            {
                ObserveGestures(FingerObserver.Instance);
            }
            else if (shouldObserveMouseGestures)
            {
            }
        }
    }

    /// <summary>
    /// Sums positions and swipe deltas, then averages them. Swiped fires on every pass with at
    /// least one input; Pinched and Twisted fire only with two or more.
    /// </summary>
    void ObserveGestures<T>(IInputObserver<T> inputObserver) where T : IInput
    {
        var inputCount = inputObserver.Count;

        if (inputCount == 0)
        {
            return;
        }

        var multipleInputs = inputCount > 1;

        foreach (var input in inputObserver)
        {
            m_gesture.Position += input.Position;

            m_gesture.DeltaSwipe += input.DeltaPosition;

            // Early out if there's only a single finger (we don't need to observe pinches or twists).
            if (!multipleInputs)
            {
                break;
            }

            // DeltaPinch
            foreach (var otherInput in inputObserver)
            {
                // Skip if the same finger.
                if (input.Id == otherInput.Id)
                {
                    continue;
                }

                var currentDistance = Vector2.Distance(input.Position, otherInput.Position);
                // A zero previous distance, from two inputs that started the frame at one point,
                // makes the ratio infinite or NaN.
                var previousDistance = Vector2.Distance(input.Position - input.DeltaPosition, otherInput.Position - otherInput.DeltaPosition);

                // One ratio is added per ordered pair, so n inputs add n*(n-1) terms.
                m_gesture.DeltaPinch += (currentDistance / previousDistance);
            }
        }

        m_gesture.Inputs = inputObserver.Inputs;

        m_gesture.Position /= inputCount;
        m_gesture.DeltaSwipe /= inputCount;

        // At rest this is always 1, since n - n(n-1)/n = 1. Two fingers spreading with both ratios
        // 1.1 give 2 - 2.2/2 = 0.9. Fingers moving together push it above 1.
        m_gesture.DeltaPinch = inputCount - (m_gesture.DeltaPinch / inputCount);

        Swiped(m_gesture);

        if (multipleInputs)
        {
            Pinched(m_gesture);
            Twisted(m_gesture);
        }
    }
}
