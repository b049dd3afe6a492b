using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How an entity looks, taken from the assets of its config's "display" node: the assets of each
/// display state (by their "state" attribute, in config order) and the assets of the layers that
/// are not a state of their own: "shadow", "general_glow" and "aura_glow" are shown over whatever
/// state is current, and the asset of a "highlight" or "disarm_highlight" layer names the glow
/// that this entity (a spy) puts on the traps it finds or disarms.
/// </summary>
public class DisplayConfig
{
	public const string LAYER_SHADOW = "shadow";
	public const string LAYER_GENERAL_GLOW = "general_glow";
	public const string LAYER_AURA_GLOW = "aura_glow";
	public const string LAYER_HIGHLIGHT = "highlight";
	public const string LAYER_DISARM_HIGHLIGHT = "disarm_highlight";

	public Dictionary<string, List<DisplayAssetConfig>> states = new Dictionary<string, List<DisplayAssetConfig>>();

	public List<DisplayAssetConfig> shadowAssets = new List<DisplayAssetConfig>();

	public List<DisplayAssetConfig> generalGlowAssets = new List<DisplayAssetConfig>();

	public List<DisplayAssetConfig> auraGlowAssets = new List<DisplayAssetConfig>();

	public bool hasGeneralGlow;

	public string highlightType;

	public string disarmHighlightType;

	/// <summary>
	/// "default" when the config has it, else "idle", else the first state listed.
	/// </summary>
	public string defaultState = "default";

	/// <summary>
	/// The nearest (smallest) depth sort offset of the entity's assets; 0 without assets.
	/// </summary>
	public float zDepthOffset;

	// Keyed by the entity config itself, so a reloaded config gets its display config anew.
	private static Dictionary<EntityConfig, DisplayConfig> s_configs = new Dictionary<EntityConfig, DisplayConfig>();

	/// <summary>
	/// One config per entity type, made on first use; an entity without a display gets an empty
	/// one.
	/// </summary>
	public static DisplayConfig Get(EntityConfig entityConfig)
	{
		if (entityConfig == null)
		{
			return new DisplayConfig();
		}
		DisplayConfig config;
		if (!s_configs.TryGetValue(entityConfig, out config))
		{
			config = GetByAssets(entityConfig.displayAssetConfigs);
			s_configs[entityConfig] = config;
		}
		return config;
	}

	public static DisplayConfig GetByAssets(List<DisplayAssetConfig> assets)
	{
		DisplayConfig config = new DisplayConfig();
		if (assets == null)
		{
			return config;
		}
		bool first = true;
		foreach (DisplayAssetConfig asset in assets)
		{
			if (first)
			{
				config.zDepthOffset = asset.depthSortOffset;
				first = false;
			}
			config.zDepthOffset = Mathf.Min(config.zDepthOffset, asset.depthSortOffset);
			switch (asset.layer)
			{
			case LAYER_SHADOW:
				config.shadowAssets.Add(asset);
				break;
			case LAYER_GENERAL_GLOW:
				config.generalGlowAssets.Add(asset);
				break;
			case LAYER_AURA_GLOW:
				config.auraGlowAssets.Add(asset);
				break;
			case LAYER_HIGHLIGHT:
				if (config.highlightType == null)
				{
					config.highlightType = asset.assetName;
				}
				break;
			case LAYER_DISARM_HIGHLIGHT:
				if (config.disarmHighlightType == null)
				{
					config.disarmHighlightType = asset.assetName;
				}
				break;
			default:
				if (!config.states.ContainsKey(asset.state))
				{
					config.states[asset.state] = new List<DisplayAssetConfig>();
				}
				config.states[asset.state].Add(asset);
				break;
			}
		}
		config.hasGeneralGlow = config.generalGlowAssets.Count > 0;
		if (config.states.ContainsKey("default"))
		{
			config.defaultState = "default";
		}
		else if (config.states.ContainsKey("idle"))
		{
			config.defaultState = "idle";
		}
		else
		{
			foreach (string state in config.states.Keys)
			{
				config.defaultState = state;
				break;
			}
		}
		return config;
	}
}
