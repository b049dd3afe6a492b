/*
 * Holds an entity's UI scale factors for six panels, plus an optional screen offset, all parsed
 * from an XML node. The static getters find an entity's config through EntityConfig.Get and return
 * its parsed scale. When either the entity config or its scale config is null, they return the
 * matching default instead, so any entity id yields a usable number.
 */
using UnityEngine;

public class TKUIScaleHelperConfig
{
	public TKUIScaleHelperConfig(BXmlNode node)
	{
		this.advisorScale = Util.BXmlFloat(node, "advisor", TKUIScaleHelperConfig.ADVISOR_SCALE);
		this.infoScale = Util.BXmlFloat(node, "info", TKUIScaleHelperConfig.INFO_SCALE);
		// The inventory and map-edit defaults are the literal 1f, not INVENTORY_SCALE or
		// MAP_EDITOR_SCALE, so changing those constants does not change parsing.
		this.inventoryScale = Util.BXmlFloat(node, "inventory", 1f);
		this.recommendScale = Util.BXmlFloat(node, "recommend", TKUIScaleHelperConfig.RECOMMENDATION_SCALE);
		this.showMeScale = Util.BXmlFloat(node, "showme", TKUIScaleHelperConfig.SHOW_ME_SCALE);
		this.mapEditScale = Util.BXmlFloat(node, "mapEdit", 1f);
		// The position attributes are read only when useOffsets is true; otherwise offsets keeps
		// its default zero vector.
		this.useOffsets = Util.BXmlBool(node, "useOffsets", false);
		if (this.useOffsets)
		{
			float x = Util.BXmlFloat(node, "positionX", 0f);
			float y = Util.BXmlFloat(node, "positionY", 0f);
			this.offsets = new Vector2(x, y);
		}
	}

	/// <summary>
	/// Example: an entity whose config has a null tkUIScaleHelperConfig gets ADVISOR_SCALE, which
	/// is 0.75.
	/// </summary>
	public static float GetAdvisorScale(TagEnum entityId)
	{
		EntityConfig entityConfig = EntityConfig.Get(entityId);
		if (entityConfig != null && entityConfig.tkUIScaleHelperConfig != null)
		{
			return entityConfig.tkUIScaleHelperConfig.advisorScale;
		}
		return TKUIScaleHelperConfig.ADVISOR_SCALE;
	}

	public static float GetInfoScale(TagEnum entityId)
	{
		EntityConfig entityConfig = EntityConfig.Get(entityId);
		if (entityConfig != null && entityConfig.tkUIScaleHelperConfig != null)
		{
			return entityConfig.tkUIScaleHelperConfig.infoScale;
		}
		return TKUIScaleHelperConfig.INFO_SCALE;
	}

	/// <summary>
	/// The fallback is the literal 1f rather than INVENTORY_SCALE; the two values are currently
	/// equal.
	/// </summary>
	public static float GetInventoryScale(TagEnum entityId)
	{
		EntityConfig entityConfig = EntityConfig.Get(entityId);
		if (entityConfig != null && entityConfig.tkUIScaleHelperConfig != null)
		{
			return entityConfig.tkUIScaleHelperConfig.inventoryScale;
		}
		return 1f;
	}

	public static float GetRecommendationScale(TagEnum entityId)
	{
		EntityConfig entityConfig = EntityConfig.Get(entityId);
		if (entityConfig != null && entityConfig.tkUIScaleHelperConfig != null)
		{
			return entityConfig.tkUIScaleHelperConfig.recommendScale;
		}
		return TKUIScaleHelperConfig.RECOMMENDATION_SCALE;
	}

	public static float GetShowMeScale(TagEnum entityId)
	{
		EntityConfig entityConfig = EntityConfig.Get(entityId);
		if (entityConfig != null && entityConfig.tkUIScaleHelperConfig != null)
		{
			return entityConfig.tkUIScaleHelperConfig.showMeScale;
		}
		return TKUIScaleHelperConfig.SHOW_ME_SCALE;
	}

	/// <summary>
	/// The fallback is the literal 1f rather than MAP_EDITOR_SCALE; the two values are currently
	/// equal.
	/// </summary>
	public static float GetMapEditorScale(TagEnum entityId)
	{
		EntityConfig entityConfig = EntityConfig.Get(entityId);
		if (entityConfig != null && entityConfig.tkUIScaleHelperConfig != null)
		{
			return entityConfig.tkUIScaleHelperConfig.mapEditScale;
		}
		return 1f;
	}

	public float advisorScale;

	public float infoScale;

	public float inventoryScale;

	public float recommendScale;

	public float showMeScale;

	public float mapEditScale;

	public bool useOffsets;

	public Vector2 offsets;

	/// <summary>
	/// ADVISOR, INFO, RECOMMENDATION and SHOW_ME each serve both as the parse default and as the
	/// getter fallback, so editing one of them changes both paths.
	/// </summary>
	public const float ADVISOR_SCALE = 0.75f;

	public const float INFO_SCALE = 1.5f;

	public const float INVENTORY_SCALE = 1f;

	public const float RECOMMENDATION_SCALE = 0.75f;

	public const float MAP_EDITOR_SCALE = 1f;

	public const float SHOW_ME_SCALE = 0.7f;
}
