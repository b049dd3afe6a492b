/*
 * An arrow sprite that passes clicks on itself to an ItemPurchaser, handing over the arrow so the
 * purchaser can read its direction.
 */
using UnityEngine;
using Holoville.HOTween;

public class MultidropArrow
{
    public GameObject arrow;
    private ItemPurchaser m_purchaser;
    private InputHandler m_handler;

    public Direction direction;

    public enum Direction {
        NE, NW, SE, SW
    }

    /// <summary>
    /// A plain object, not a component: the constructor sets up the arrow's sprite, collider and
    /// click handler.
    /// </summary>
    public MultidropArrow(Direction dir, ItemPurchaser purchaser) 
    {
        if (dir == Direction.NE || dir == Direction.NW) {
            arrow = GameObjectFactory.createSpriteByConfig("multidropArrowUp");
        } else {
            arrow = GameObjectFactory.createSpriteByConfig("multidropArrowDown");
        }

        HOTween.Kill(arrow.GetComponent<tk2dSprite>());
        HOTween.Kill(arrow.transform);

        // The 75 by 75 collider is added only when the sprite lacks one, so clicks can reach it.
        if (arrow.GetComponent<BoxCollider>() == null) {
            BoxCollider collider = arrow.AddComponent<BoxCollider>();
            collider.size = new Vector3(75f, 75f);
        }

        // NE and SE are mirrored. The enum order here (NE, NW, SE, SW) differs from
        // MovableArrow.Direction, so numeric values do not match between the two.
        if (dir == Direction.NE || dir == Direction.SE) {
            arrow.GetComponent<tk2dSprite>().scale = new Vector3(-1f, 1f, 1f);
        } else {
            arrow.GetComponent<tk2dSprite>().scale = new Vector3(1f, 1f, 1f);
        }

        // Reuses an InputHandler already on the sprite and overwrites its click action.
        if ((m_handler = arrow.GetComponent<InputHandler>()) == null) {
            m_handler = arrow.AddComponent<InputHandler>();
        }

        m_handler.OnClickAction = OnClickHandler;
        m_purchaser = purchaser;
        direction = dir;
    }

    private void OnClickHandler() {
        m_purchaser.OnArrowClicked(this);
    }
}
