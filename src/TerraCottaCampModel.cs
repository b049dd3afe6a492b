/// <summary>
/// The terra cotta camp: at peaceful home it shows the terra cotta army while the player holds the
/// wonder's summon, and takes it away when the camp leaves the world.
/// </summary>
public class TerraCottaCampModel
{
	private EntityController ec;

	public TerraCottaCampModel(EntityController ec)
	{
		this.ec = ec;
	}

	public void Reset()
	{
		if (Main.GetInstance().IsAtPeacefulHome() && ec.pm != null && ec.pm.GetSpellCount(TagEnum.wonder_summon_terracottaarmy) > 0)
		{
			ec.AddTerraCottaArmy();
		}
		else
		{
			ec.RemoveTerraCottaArmy();
		}
	}

	public void OnRemovedFromSimulation()
	{
		ec.RemoveTerraCottaArmy();
	}
}
