/// <summary>
/// Marks an entity as a member of a group building: set by the group's GroupHelper, so a touch on
/// the child can be passed on to its parent.
/// </summary>
public class GroupChild
{
	public bool isChild = false;

	public EntityController parent = null;
}
