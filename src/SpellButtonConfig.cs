/*
 * Holds a spell button's click callback and a fixed display name.
 */
using UnityEngine;
using System;

public class SpellButtonConfig
{
    public Action OnClick;

    public SpellButtonConfig()
    {
    }

    public string GetDisplayName()
    {
        return "Decimate";
    }
}
