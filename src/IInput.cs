/*
 * Base input holding a screen position with per-frame deltas and origin data that subclasses set;
 * IsOnLayer raycasts from that position through a camera and reports whether any hit is left after
 * InputFilter.
 */
using UnityEngine;

public abstract class IInput
{
    public Vector2 Position;
    public Vector2 DeltaPosition;
    public float DeltaTime;

    public Vector2 OriginalPosition { get; protected set; }

    public double TimeOfOrigin { get; protected set; }

    public int Id { get; protected set; }

    public bool IsOnLayer(Camera camera, int layer)
    {
        using (var scope = new ScopeProfiler("IInput.IsOnLayer", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            // Turns the layer index into a one-bit mask, e.g. layer 8 gives 256.
            var layerMask = 1 << layer;

            if (camera == null)
            {
                return false;
            }

            if(_IsOnLayer(camera, layerMask))
            {
                return true;
            }

            return false;
        }
    }

    private bool _IsOnLayer(Camera camera, int layerMask)
    {
        if(RailsMgr.Instance == null)
        {
            return false;
        }

        var ray = camera.ScreenPointToRay(Position);
        // Ray length is the gap between the camera's clip planes; InputFilter may cut the hits
        // down to one or none.
        var hits = Physics.RaycastAll(ray, camera.farClipPlane - camera.nearClipPlane, layerMask);

        hits = InputFilter.ProcessRaycastHits(hits);

        return hits.Length > 0;
    }
}
