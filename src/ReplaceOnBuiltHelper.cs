/// <summary>
/// A building that turns into another once built: on a soft reset (after its construction) it is
/// swapped for its config's replaceType entity at the same spot.
/// </summary>
public class ReplaceOnBuiltHelper
{
	private EntityController ec;

	public ReplaceOnBuiltHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public ReplaceOnBuiltHelperConfig Config()
	{
		return ec.c.replaceOnBuiltHelperConfig;
	}

	public void OnSoftReset()
	{
		if (ec.GetLevel() <= 0 || Config().replaceType == TagEnum.NULL || !ec.InSimulation)
		{
			return;
		}
		EntityController replacement = GameObjectFactory.CreateEntityByConfig(Config().replaceType, ec.pm);
		replacement.UpdatePositionAndWorldGrid(ec.isobody.position);
		Main.GetInstance().DeleteGameObject(ec);
		Main.GetInstance().RemoveFromSimulation(ec);
		Main.GetInstance().AddToSimulation(replacement);
		Main.GetInstance().UpdateEntity(replacement);
	}
}
