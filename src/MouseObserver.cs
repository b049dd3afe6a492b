using UnityEngine;
using System.Collections.Generic;

/*
 * Follows the mouse each update loop: its position, scroll and the buttons held down, one click
 * per held button.
 */
public class MouseObserver : IInputObserver<MouseClick>
{
    static readonly MouseButton[] s_buttons = { MouseButton.Left, MouseButton.Right, MouseButton.Middle };

    // Singleton.
    static MouseObserver s_instance;
    readonly Mouse m_mouse;

    MouseObserver()
    {
        m_mouse = new Mouse();
    }

    public static MouseObserver Instance
    {
        get
        {
            return s_instance ?? (s_instance = new MouseObserver());
        }
    }

    public static event System.Action<Mouse> Scrolled = delegate { };

    public int Count
    {
        get
        {
            return m_mouse.Clicks.Count;
        }
    }

    public IEnumerable<IInput> Inputs
    {
        get
        {
            return m_mouse.Clicks.Values;
        }
    }

    /// <summary>
    /// True with a mouse present, and while clicks are held so that their release is seen.
    /// </summary>
    public bool ShouldObserve(float deltaTime)
    {
        return Input.mousePresent || m_mouse.Clicks.Count > 0;
    }

    /// <summary>
    /// A click starts when its button goes down and is dropped the frame it is found released.
    /// </summary>
    public void Observe(float deltaTime)
    {
        Vector2 position = Input.mousePosition;

        m_mouse.DeltaPosition = position - m_mouse.Position;
        m_mouse.Position = position;
        m_mouse.DeltaTime = deltaTime;
        m_mouse.DeltaScroll = Input.mouseScrollDelta.y;
        if (m_mouse.DeltaScroll != 0f)
        {
            Scrolled(m_mouse);
        }

        foreach (var button in s_buttons)
        {
            // While touches are down the engine's mouse only mirrors a touch, which the finger
            // observer follows already.
            var held = Input.touchCount == 0 && Input.GetMouseButton((int) button);

            MouseClick click;
            if (m_mouse.Clicks.TryGetValue(button, out click))
            {
                if (held)
                {
                    click.DeltaPosition = position - click.Position;
                    click.Position = position;
                    click.DeltaTime = deltaTime;
                }
                else
                {
                    m_mouse.Clicks.Remove(button);
                }
            }
            else if (held)
            {
                click = new MouseClick(button, position);
                click.DeltaTime = deltaTime;
                m_mouse.Clicks.Add(button, click);
            }
        }
    }

    public IEnumerator<MouseClick> GetEnumerator()
    {
        return m_mouse.Clicks.Values.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
