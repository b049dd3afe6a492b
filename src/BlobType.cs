/// <summary>
/// Blob type numbers start at 1, so a zero value matches no named type.
/// </summary>
public enum BlobType
{
	WORLD = 1,
	INVENTORY = 2,
	CAMPAIGN = 3,
	NATION = 4,
	ACHIEVEMENTS = 5,
	ENTITIES = 6,
	COMPONENTS = 7,
	PLAYERATTRIBS = 8
}
