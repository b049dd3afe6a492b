/*
 * Per-frame mouse state: position, movement, time step and scroll, with active clicks keyed by
 * button, starting empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mouse
{
    public Mouse()
    {
        Clicks = new Dictionary<MouseButton, MouseClick>();
    }

    public Vector2 Position { get; set; }
    public Vector2 DeltaPosition { get; set; }
    public float DeltaTime { get; set; }
    public float DeltaScroll { get; set; }
    public Dictionary<MouseButton, MouseClick> Clicks { get; private set; }

}
