/*
 * Draws the world's no-troops cells as one mesh of quads and controls how visible it is. Show
 * keeps the mesh on at a fixed alpha; Pulse flashes it and Update lowers alpha until it hides;
 * DelayedPulse calls Pulse after a countdown. RebuildMesh reads the cell list from Main's world
 * and has to be called again when that list changes, while Reset empties the mesh. After Show,
 * pulses are ignored until Hide.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoTroopsZoneManager : MonoBehaviour 
{
    /// <summary>
    /// While false, Pulse does nothing; Show still works.
    /// </summary>
    private static bool ENABLED = true;

    public GameObject displayObject;
    private MeshFilter m_filter;
    private MeshRenderer m_renderer;

    /// <summary>
    /// Current pulse alpha; each Pulse resets it to ALPHA_MAX.
    /// </summary>
    private float alpha = 0.2f;

    private List<Vector3> m_rebuildVerts;
    private List<int> m_rebuildIndices;

    private float m_zValue;
    private bool m_keepOn;
    private bool m_pulse;
    private float m_delay;
    private bool m_inDelay;

    /// <summary>
    /// Alpha lost per second during a pulse: from 0.2 at 0.02 per second, a pulse lasts about 10
    /// seconds.
    /// </summary>
    private const float ALPHA_DECAY_SPEED = 0.02f;
    private const float ALPHA_MAX = 0.2f;

    private void Awake()
    {
        // Evaluates to 600, the depth passed for every quad.
        m_zValue = (Vector3.forward * 600).z;

        m_filter = displayObject.GetComponent<MeshFilter>();
        m_renderer = displayObject.GetComponent<MeshRenderer>();

        m_rebuildVerts = new List<Vector3>();
        m_rebuildIndices = new List<int>();

        displayObject.SetActive(false);
    }

    public void RebuildMesh() 
    {
        if (m_filter.mesh == null) {
            m_filter.mesh = new Mesh();
        }

        // The same mesh and scratch lists are cleared and refilled on each rebuild.
        Mesh mesh = m_filter.mesh;
        mesh.Clear();
        m_rebuildVerts.Clear();
        m_rebuildIndices.Clear();

        World world = Main.GetInstance().m_world;
        List<ushort> cells = world.GetNoTroopCells();

        int numMarked = 0;

        foreach (ushort iso in cells) {
            int cellX, cellY;

            // The indices expect four vertices per cell from ConvertWorldXYToRenderQuad, so cell n
            // starts at vertex 4n. Example: the third cell (numMarked 2) uses vertices 8 to 11 and
            // adds triangles 8,9,10 and 8,10,11.
            int startIndex = numMarked * 4; 

            // Since we extract from a hash, the data will rarely (if ever) 
            // come out in the same order. 
            world.ConvertIndexToXY(iso, out cellX, out cellY);

            // Indices will lay down a quad facing us from the cameras perspective
            m_rebuildIndices.Add(startIndex + 0);
            m_rebuildIndices.Add(startIndex + 1);
            m_rebuildIndices.Add(startIndex + 2);
            
            m_rebuildIndices.Add(startIndex + 0);
            m_rebuildIndices.Add(startIndex + 2);
            m_rebuildIndices.Add(startIndex + 3);

            // Get Render Cube Points
            Vector3[] quad = world.ConvertWorldXYToRenderQuad(cellX, cellY, m_zValue);
            m_rebuildVerts.AddRange(quad);

            // For tracking which quad we should lay down
            numMarked++;
        }

        // Vertices go in before triangles, because Unity checks each triangle index against the
        // vertex count.
        mesh.vertices = m_rebuildVerts.ToArray();
        mesh.triangles = m_rebuildIndices.ToArray();
    }

    /// <summary>
    /// Update counts m_delay down by frame time and pulses once it reaches zero; a second call
    /// restarts the countdown.
    /// </summary>
    public void DelayedPulse(float delay) 
    {
        m_delay = delay;
        m_inDelay = true;
    }

    public void Show()
    {
        Color color = m_renderer.material.color;
        // Fixed at 0.25; Update leaves it alone because Show clears m_pulse.
        color.a = 0.25f;
        m_renderer.material.color = color;

        displayObject.SetActive(true);
        m_keepOn = true;
        m_pulse = false;
    }

    public void Hide()
    {
        displayObject.SetActive(false);
        m_keepOn = false;
    }

    public void Pulse()
    {
        if (!ENABLED || m_keepOn) return;

        m_pulse = true;
        alpha = ALPHA_MAX;
        displayObject.SetActive(true);
    }

    /// <summary>
    /// Leaves an empty mesh and does not change visibility or pulse state.
    /// </summary>
    public void Reset() 
    {
        if (m_filter.mesh == null) {
            m_filter.mesh = new Mesh();
        }

        Mesh mesh = m_filter.mesh;
        mesh.Clear();
        m_rebuildVerts.Clear();
        m_rebuildIndices.Clear();

        mesh.vertices = m_rebuildVerts.ToArray();
        mesh.triangles = m_rebuildIndices.ToArray();
    }

    private void Update()
    {
        if (m_inDelay)
        {
            if (m_delay > 0f)
            {
                m_delay -= Time.deltaTime;
            }
            else
            {
                Pulse();
                m_inDelay = false;
            }
        }

        if (m_pulse)
        {
            // Example: at 60 frames per second each frame removes about 0.00033, so 0.2 reaches
            // zero after about 600 frames.
            alpha -= Time.deltaTime * ALPHA_DECAY_SPEED;

            if (alpha <= 0f)
            {
                m_pulse = false;

                displayObject.SetActive(false);
            }
            else
            {
                float newAlpha = Mathf.Clamp(alpha, 0.0f, 1.0f);
                Color color = m_renderer.material.color;
                color.a = newAlpha;
                m_renderer.material.color = color;
            }
        }
    }

    /// <summary>
    /// Asks the world whether a fractional position lies in a no-troops zone.
    /// </summary>
    private bool IsMarked(float x, float y)
    {
        World world = Main.GetInstance().m_world;

        return world.IsNoTroopZoneFloat(x, y);
    }
}
