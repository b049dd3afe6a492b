/// <summary>
/// Pairs a tag key with a fuzzed amount and an integer level.
/// </summary>
public struct ExpeditionReward
{
	public TagEnum Key;

	public FuzzedInt Amount;

	public int Level;
}
