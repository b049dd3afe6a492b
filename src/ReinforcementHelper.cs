/// <summary>
/// Marks where reinforcements (the coalition armies a spell calls in) come in: it lets its army out
/// as the summoned army marker does.
/// </summary>
public class ReinforcementHelper : SummonArmyMarkerHelper
{
	public ReinforcementHelper(EntityController ec) : base(ec)
	{
	}
}
