/// <summary>
/// Where an entity of the given type stands, offset from the entity that places it.
/// </summary>
public class EntityPlacementConfig
{
	public TagEnum type;

	public float xOffset;

	public float yOffset;

	public float zOffset;

	public EntityPlacementConfig(TagEnum type, float xOffset, float yOffset, float zOffset)
	{
		this.type = type;
		this.xOffset = xOffset;
		this.yOffset = yOffset;
		this.zOffset = zOffset;
	}
}
