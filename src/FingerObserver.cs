using UnityEngine;
using System.Collections.Generic;

/*
 * Follows the touches on screen each update loop and tells the client handlers when a finger is
 * placed, held (still or moving) or lifted.
 */
public class FingerObserver : IInputObserver<Finger>
{
    public delegate void FingerEventHandler(IInput finger);

    // Singleton.
    static FingerObserver s_instance;

    // In the order the fingers were placed. A lifted finger stays one frame, so the handlers of its
    // lift still count it.
    readonly List<Finger> m_fingers = new List<Finger>();
    readonly List<Finger> m_placedFingers = new List<Finger>();

    FingerObserver()
    {
    }

    public static FingerObserver Instance
    {
        get
        {
            return s_instance ?? (s_instance = new FingerObserver());
        }
    }

    public static event FingerEventHandler FingerPlaced = delegate { };
    public static event FingerEventHandler FingerActive = delegate { };
    public static event FingerEventHandler FingerLifted = delegate { };

    public int Count
    {
        get
        {
            return m_fingers.Count;
        }
    }

    public IEnumerable<IInput> Inputs
    {
        get
        {
            return m_fingers;
        }
    }

    /// <summary>
    /// True while there are touches, and for the pass that drops the fingers lifted last.
    /// </summary>
    public bool ShouldObserve(float deltaTime)
    {
        return Input.touchCount > 0 || m_fingers.Count > 0;
    }

    /// <summary>
    /// Brings every finger up to this frame's touches first, then raises FingerPlaced for new
    /// fingers, FingerActive for held ones and FingerLifted for ended ones.
    /// </summary>
    public void Observe(float deltaTime)
    {
        m_fingers.RemoveAll(finger => finger.State == FingerState.Lifted);
        m_placedFingers.Clear();

        var touches = Input.touches;
        var seenIds = new HashSet<int>();

        foreach (var touch in touches)
        {
            var finger = Find(touch.fingerId);
            if (finger == null)
            {
                finger = new Finger(touch);
                m_fingers.Add(finger);
                m_placedFingers.Add(finger);
            }

            finger.Update(touch, deltaTime);
            seenIds.Add(finger.Id);
        }

        // A touch that vanished without an end phase still lifts its finger.
        foreach (var finger in m_fingers)
        {
            if (!seenIds.Contains(finger.Id))
            {
                finger.Lift(deltaTime);
            }
        }

        for (var i = 0; i < m_fingers.Count; i++)
        {
            var finger = m_fingers[i];

            if (m_placedFingers.Contains(finger))
            {
                FingerPlaced(finger);
            }

            if (finger.State == FingerState.Lifted)
            {
                FingerLifted(finger);
            }
            else if (finger.State != FingerState.Placed)
            {
                FingerActive(finger);
            }
        }
    }

    Finger Find(int id)
    {
        foreach (var finger in m_fingers)
        {
            if (finger.Id == id)
            {
                return finger;
            }
        }

        return null;
    }

    public IEnumerator<Finger> GetEnumerator()
    {
        return m_fingers.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
