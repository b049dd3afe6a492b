/*
 * Exposes per-screen UI scale factors and an optional offset pair for one entity. Each getter
 * reads the current config through Config() on every call, so nothing is cached and config changes
 * show up on the next read.
 */
using UnityEngine;

public class TKUIScaleHelper
{
    public TKUIScaleHelper(EntityController ec)
    {
        this.ec = ec;
    }

    public TKUIScaleHelperConfig Config()
    {
        return ec.c.tkUIScaleHelperConfig;
    }

    public float GetAdvisorScale()
    {
        return Config().advisorScale;
    }

    public float GetInfoScale()
    {
        return Config().infoScale;
    }

    public float GetInventoryScale()
    {
        return Config().inventoryScale;
    }

    public float GetRecommendationScale()
    {
        return Config().recommendScale;
    }

    public float GetMapEditorScale()
    {
        return Config().mapEditScale;
    }

    public bool UsesUIOffsets()
    {
        return Config().useOffsets;
    }

    /// <summary>
    /// Returns the configured offsets whatever UsesUIOffsets reports, because the flag is not
    /// consulted here.
    /// </summary>
    public Vector2 GetUIOffsets()
    {
        return Config().offsets;
    }

    public EntityController ec;
}
