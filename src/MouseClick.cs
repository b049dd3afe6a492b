/*
 * Press of one mouse button; Id is the button's enum value, giving each button one id.
 */
using UnityEngine;

public class MouseClick : IInput
{
    public MouseClick(MouseButton button, Vector2 position)
    {
        Button = button;

        Id = (int) button;

        OriginalPosition = position;
        Position = OriginalPosition;

        TimeOfOrigin = Main.getTime();
    }

    public MouseButton Button { get; private set; }
}
