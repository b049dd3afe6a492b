/// <summary>
/// Carries no fields; constructing an instance sets no state at all.
/// </summary>
public class TroopSpellContainerHelperConfig
{
	public TroopSpellContainerHelperConfig()
	{
	}
}
