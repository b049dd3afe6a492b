/*
 * Shows four directional arrow sprites around an entity and hides them again. It reuses arrow
 * objects through a static per-direction pool that every handler shares. The static ShowArrows
 * adds a handler component to the entity on first use and calls Show. Show takes any missing arrow
 * from the pool, parents it under the entity's display at the origin, then tweens it outward past
 * the entity's base bounds while fading it in. Hide fades each arrow out and returns it to the
 * pool only if Show has not been called again before the fade ends. FlushPool destroys every
 * pooled arrow's object, and Reset destroys the four held ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class MovableArrows : MonoBehaviour
{
    /// <summary>
    /// The four arrows this handler holds; each is null until Show fills it, and null again after
    /// Hide's fade completes.
    /// </summary>
    private MovableArrow arrowNW;
    private MovableArrow arrowSW;
    private MovableArrow arrowNE;
    private MovableArrow arrowSE;

    /// <summary>
    /// Duration in seconds of the slide and fade tweens in Show and of the fades in Hide.
    /// </summary>
    public float speed = 0.25f;
    /// <summary>
    /// Local z given to every arrow, both in Init and as the tween target, so all arrows sit at one
    /// depth.
    /// </summary>
    public static float LAYER = 300f;

    /// <summary>
    /// Set by Show and cleared by Hide; Hide's fade callbacks read it, so a Show during a fade-out
    /// keeps the arrow instead of pooling it.
    /// </summary>
    private bool m_showing;

    /// <summary>
    /// Keyed by direction, so an arrow only comes back for the same direction and keeps its up or
    /// down sprite; AddArrowToPool creates each queue lazily.
    /// </summary>
    private static Dictionary<MovableArrow.Direction, Queue<MovableArrow>> m_arrowPool 
        = new Dictionary<MovableArrow.Direction, Queue<MovableArrow>>();

    /// <summary>
    /// Dequeues a pooled arrow for dir if one is queued, otherwise builds a new one; either way
    /// Init then attaches it to the entity.
    /// </summary>
    private static MovableArrow GetArrowFromPool(MovableArrow.Direction dir, EntityController go) {
        MovableArrow arrow = null;

        if (m_arrowPool.ContainsKey(dir) && m_arrowPool[dir].Count > 0) {
            arrow = m_arrowPool[dir].Dequeue();
        } else {
            arrow = new MovableArrow(dir);
        }

        arrow.GetArrow().SetActive(true);
        arrow.Init(dir, go);

        return arrow;
    }

    /// <summary>
    /// Detaches and deactivates the arrow before queuing it, so a pooled arrow neither follows nor
    /// renders under its previous entity.
    /// </summary>
    private static void AddArrowToPool(MovableArrow arrow) {
        if (arrow == null) return;

        MovableArrow.Direction dir = arrow.GetDirection();

        if (!m_arrowPool.ContainsKey(dir)) {
            m_arrowPool[dir] = new Queue<MovableArrow>();
        }

        arrow.GetArrow().transform.parent = null;
        arrow.GetArrow().SetActive(false);

        m_arrowPool[dir].Enqueue(arrow);
    }

    /// <summary>
    /// Adds the component only on the first call; repeated calls reuse the same handler and its
    /// arrows.
    /// </summary>
    public static void ShowArrows(EntityController go) {
        MovableArrows arrowHandler = go.GetComponent<MovableArrows>();

        if (arrowHandler == null) {
            arrowHandler = go.gameObject.AddComponent<MovableArrows>();
        }

        arrowHandler.Show(go);
    }

    /// <summary>
    /// Does nothing for an entity that never had arrows shown.
    /// </summary>
    public static void HideArrows(EntityController go) {
        MovableArrows arrowHandler = go.GetComponent<MovableArrows>();

        if (arrowHandler != null) {
            arrowHandler.Hide();
        }
    }

    void Awake() {
    }

    /// <summary>
    /// Destroys the four held arrows' objects rather than pooling them, and expects all four fields
    /// to be set, as they are after Show.
    /// </summary>
    public void Reset() 
    {
        arrowNE.Reset();
        arrowNE = null;
        arrowNW.Reset();
        arrowNW = null;
        arrowSE.Reset();
        arrowSE = null;
        arrowSW.Reset();
        arrowSW = null;
    }

    /// <summary>
    /// Resetting an arrow destroys its object, so after this the pool is empty and later requests
    /// build new arrows.
    /// </summary>
    public static void FlushPool() {
        foreach (Queue<MovableArrow> pool in m_arrowPool.Values._foreach()) {
            foreach (MovableArrow arrow in pool._foreach()) {
                arrow.Reset();
            }

            pool.Clear();
        }

        m_arrowPool.Clear();
    }

    /// <summary>
    /// An arrow still held, for instance one mid fade-out, is kept rather than drawing a second one
    /// for the same direction.
    /// </summary>
    public void Show(EntityController entity)
    {
        m_showing = true;

        // Allocate the arrows if we don't already have them
        arrowNW = (arrowNW == null ? GetArrowFromPool(MovableArrow.Direction.NW, entity) : arrowNW);
        arrowNE = (arrowNE == null ? GetArrowFromPool(MovableArrow.Direction.NE, entity) : arrowNE);
        arrowSW = (arrowSW == null ? GetArrowFromPool(MovableArrow.Direction.SW, entity) : arrowSW);
        arrowSE = (arrowSE == null ? GetArrowFromPool(MovableArrow.Direction.SE, entity) : arrowSE);

        // Each arrow ends half the base size plus 0.5 out along one iso axis. Example: a base size
        // x of 2 puts NW at iso (1.5, 0, 0) and SE at (-1.5, 0, 0) before conversion to screen
        // space; NE and SW use the y size the same way.
        Bounds bounds = entity.isobody.GetBaseBounds();

        Vector3 newPos = IsoTransform.iso2Screen(new Vector3(bounds.size.x / 2f + 0.5f, 0, 0));
        // The tween runs from the origin set by Init to this target, at the shared layer depth.
        newPos.z = LAYER;
        HOTween.To(arrowNW.GetArrow().transform, speed, new TweenParms().Prop("localPosition", newPos));
        Util.FadeIn(arrowNW.GetArrow().GetComponent<tk2dSprite>(), speed);


        newPos = IsoTransform.iso2Screen(new Vector3(0, bounds.size.y / 2f + 0.5f, 0));
        newPos.z = LAYER;
        HOTween.To(arrowNE.GetArrow().transform, speed, new TweenParms().Prop("localPosition", newPos));
        Util.FadeIn(arrowNE.GetArrow().GetComponent<tk2dSprite>(), speed);


        newPos = IsoTransform.iso2Screen(new Vector3(-bounds.size.x / 2f - 0.5f, 0, 0));
        newPos.z = LAYER;
        HOTween.To(arrowSE.GetArrow().transform, speed, new TweenParms().Prop("localPosition", newPos));
        Util.FadeIn(arrowSE.GetArrow().GetComponent<tk2dSprite>(), speed);


        newPos = IsoTransform.iso2Screen(new Vector3(0, -bounds.size.y / 2f - 0.5f, 0));
        newPos.z = LAYER;
        HOTween.To(arrowSW.GetArrow().transform, speed, new TweenParms().Prop("localPosition", newPos));
        Util.FadeIn(arrowSW.GetArrow().GetComponent<tk2dSprite>(), speed);
    }

    public void Hide()
    {
        m_showing = false;

        if (arrowNW != null) {
            // Each callback runs when its fade ends and reads the field at that moment, not at the
            // time Hide was called.
            Util.FadeOut(arrowNW.GetArrow().GetComponent<tk2dSprite>(), speed,
                delegate {
                    // If Show ran during the fade, m_showing is true again and the arrow stays
                    // attached.
                    if (!m_showing) {
                        AddArrowToPool(arrowNW);

                        arrowNW = null;
                    }

                    return;
                });
        }

        if (arrowNE != null) {
            Util.FadeOut(arrowNE.GetArrow().GetComponent<tk2dSprite>(), speed,
                delegate {
                    if (!m_showing) {
                        AddArrowToPool(arrowNE);

                        arrowNE = null;
                    }

                    return;
                });
        }

        if (arrowSE != null) {
            Util.FadeOut(arrowSE.GetArrow().GetComponent<tk2dSprite>(), speed,
                delegate {
                    if (!m_showing) {
                        AddArrowToPool(arrowSE);

                        arrowSE = null;
                    }

                    return;
                });
        }

        if (arrowSW != null) {
            Util.FadeOut(arrowSW.GetArrow().GetComponent<tk2dSprite>(), speed,
                delegate {
                    if (!m_showing) {
                        AddArrowToPool(arrowSW);

                        arrowSW = null;
                    }

                    return;
                });
        }
    }

    /// <summary>
    /// Wraps one arrow sprite object with its direction and the entity it is attached to.
    /// </summary>
    private class MovableArrow
    {
        public enum Direction {
            NE, NW, SW, SE
        }

        private GameObject arrow;
        private Direction direction;
        private EntityController parent;

        /// <summary>
        /// NE and NW get the up sprite, SW and SE the down sprite; the direction field is set
        /// later, in Init.
        /// </summary>
        public MovableArrow(Direction dir) {
            if (dir == Direction.NE || dir == Direction.NW) {
                arrow = GameObjectFactory.createSpriteByConfig("arrowUp");
            } else {
                arrow = GameObjectFactory.createSpriteByConfig("arrowDown");
            }
        }

        public GameObject GetArrow() {
            return arrow;
        }

        public Direction GetDirection() {
            return direction;
        }

        /// <summary>
        /// Kills running tweens on the sprite and transform first, so a pooled arrow's leftover
        /// fade or slide cannot override the new Show tweens.
        /// </summary>
        public void Init(Direction dir, EntityController parent) {
            HOTween.Kill(arrow.GetComponent<tk2dSprite>());
            HOTween.Kill(arrow.transform);

            arrow.SetActive(true);

            this.parent = parent;

            Util.Parent(arrow, parent.display.display);
            arrow.transform.localPosition = new Vector3(0, 0, LAYER);

            // NE and SE are mirrored with an x scale of -1; NW and SW use the sprite as drawn.
            if (dir == Direction.NW || dir == Direction.SW) {
                arrow.GetComponent<tk2dSprite>().scale = new Vector3(1f, 1f, 1f);
            } else {
                arrow.GetComponent<tk2dSprite>().scale = new Vector3(-1f, 1f, 1f);
            }
            

            direction = dir;
        }

        /// <summary>
        /// Maps the direction to a unit step in iso coordinates (NE +y, NW +x, SE -x, SW -y), which
        /// matches the axes Show uses. It then passes the entity position plus that step to DoMove.
        /// </summary>
        private void OnArrowClick()
        {
            EntityController controller = parent;

            Vector3 pos = Vector3.zero;

            switch (direction) 
            {
                case Direction.NE:
                    pos = Vector3.up;
                    break;
                case Direction.NW:
                    pos = Vector3.right;
                    break;
                case Direction.SE:
                    pos = Vector3.left;
                    break;
                case Direction.SW:
                    pos = Vector3.down;
                    break;
            }

            Main.GetInstance().inputHandler.DoMove(controller.isobody.position + pos, true, true);
        }

        /// <summary>
        /// Waits one fixed-update step before calling DoUnselect(false).
        /// </summary>
        private IEnumerator FinishMove()
        {
            yield return new WaitForFixedUpdate();

            Main.GetInstance().inputHandler.DoUnselect(false);
        }

        /// <summary>
        /// Destroys the object, so this arrow cannot be shown again and callers must drop their
        /// reference.
        /// </summary>
        public void Reset() {
            parent = null;
            GameObject.Destroy(arrow);
        }
    }
}
