/// <summary>
/// Marks where the terra cotta army comes in: it lets its army out as the summoned army marker
/// does.
/// </summary>
public class TerraCottaArmyMarkerHelper : SummonArmyMarkerHelper
{
	public TerraCottaArmyMarkerHelper(EntityController ec) : base(ec)
	{
	}
}
