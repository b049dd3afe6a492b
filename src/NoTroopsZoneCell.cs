/*
 * Picks one of four border sprites for a no-troops zone cell from which of its four diagonal
 * neighbours are also in the zone, and orients it by sprite scale. Awake creates all four sprites
 * inactive under one shared display object. UpdateImage hides them all, then activates exactly one
 * through Activate, which records it in current.
 */
using UnityEngine;

public class NoTroopsZoneCell : MonoBehaviour
{
    public GameObject display;
    /// <summary>
    /// The sprite activated by the latest UpdateImage call; Reset does not clear it.
    /// </summary>
    public GameObject current;

    private GameObject m_interior;
    private GameObject m_edge;
    private GameObject m_cornerV;
    private GameObject m_cornerH;

    public NoTroopsZoneCell()
    {

    }

    void Awake() 
    {
        display = new GameObject("display");
        m_interior = GameObjectFactory.createSpriteByConfig("no_troops_border_interior");
        m_interior.SetActive(false);
        Util.Parent(m_interior, display);

        m_edge = GameObjectFactory.createSpriteByConfig("no_troops_border_edge");
        m_edge.SetActive(false);
        Util.Parent(m_edge, display);
        
        m_cornerV = GameObjectFactory.createSpriteByConfig("no_troops_border_cornerV");
        m_cornerV.SetActive(false);
        Util.Parent(m_cornerV, display);

        m_cornerH = GameObjectFactory.createSpriteByConfig("no_troops_border_cornerH");
        m_cornerH.SetActive(false);
        Util.Parent(m_cornerH, display);
    }

    /// <summary>
    /// Activates the sprite and records it as current; callers hide the others first.
    /// </summary>
    private void Activate(GameObject go) {
        go.SetActive(true);
        current = go;
    }

    /// <summary>
    /// Hides all four but leaves their scales, so a branch that sets no scale shows the sprite with
    /// whatever scale it was last given.
    /// </summary>
    private void Reset()
    {
        m_interior.SetActive(false);
        m_edge.SetActive(false);
        m_cornerH.SetActive(false);
        m_cornerV.SetActive(false);
    }

    /// <summary>
    /// Each flag tells whether the neighbour in that direction is in the zone. All sixteen
    /// combinations have a branch, so one sprite is always shown afterwards. Example: ne false with
    /// the other three true gives the edge sprite at scale (1, -1, 1).
    /// </summary>
    public void UpdateImage(bool ne, bool nw, bool sw, bool se) 
    {
        Reset();

        if (ne && nw && sw && se)
        {
            // Simply show the interior graphic since we're surrounded
            Activate(m_interior);
            m_interior.GetComponent<tk2dSprite>().scale = new Vector3(1, 1, 1);
        }
        else if (!ne && nw && sw && se)
        {
            // We're the East edge
            Activate(m_edge);
            // The one edge image covers four orientations through sign flips: West (1, 1), East
            // (1, -1), South (-1, 1), North (-1, -1).
            m_edge.GetComponent<tk2dSprite>().scale = new Vector3(1, -1, 1);
        }
        else if (ne && !nw && sw && se)
        {
            // We're the North edge
            Activate(m_edge);
            m_edge.GetComponent<tk2dSprite>().scale = new Vector3(-1, -1, 1);
        }
        else if (!ne && !nw && sw && se)
        {
            // We're a western vertical corner
            Activate(m_cornerV);
            // The vertical corner is used as drawn for the west corner and flipped in y for the
            // south cap.
            m_cornerV.GetComponent<tk2dSprite>().scale = new Vector3(1, 1, 1);
        }
        else if (ne && nw && !sw && se)
        {
            // We're the South edge
            Activate(m_edge);
            m_edge.GetComponent<tk2dSprite>().scale = new Vector3(-1, 1, 1);
        }
        else if (!ne && nw && !sw && se)
        {
            // We're interior
            Activate(m_interior);

        }
        else if (ne && !nw && !sw && se)
        {
            // We're a W cap
            Activate(m_cornerH);
            // The horizontal corner is flipped in x for the W cap and used as drawn for the E cap.
            m_cornerH.GetComponent<tk2dSprite>().scale = new Vector3(-1, 1, 1);

        }
        else if (!ne && !nw && !sw && se)
        {
            // We're interior
            Activate(m_interior);
        }
        else if (ne && nw && sw && !se)
        {
            // We're the West edge
            Activate(m_edge);
            m_edge.GetComponent<tk2dSprite>().scale = new Vector3(1, 1, 1);
        }
        else if (!ne && nw && sw && !se)
        {
            // We're an E cap
            Activate(m_cornerH);
            m_cornerH.GetComponent<tk2dSprite>().scale = new Vector3(1, 1, 1);
        }
        else if (ne && !nw && sw && !se)
        {
            // We are an interior cell
            Activate(m_interior);
        }
        else if (!ne && !nw && sw && !se)
        {
            // We are an interior cell
            Activate(m_interior);
        }
        else if (ne && nw && !sw && !se)
        {
            // We're a S vertical cap
            Activate(m_cornerV);
            m_cornerV.GetComponent<tk2dSprite>().scale = new Vector3(1, -1, 1);
        }
        else if (!ne && nw && !sw && !se)
        {
            // We are an interior cell
            Activate(m_interior);
        }
        else if (ne && !nw && !sw && !se)
        {
            // We are an interior cell
            Activate(m_interior);
        }
        else if (!ne && !nw && !sw && !se)
        {
            // We are an interior cell
            Activate(m_interior);
        }
    }
}
