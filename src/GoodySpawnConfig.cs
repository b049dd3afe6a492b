/// <summary>
/// One kind of goody a spawner makes: its weight in the random pick and how many may stand at once.
/// </summary>
public class GoodySpawnConfig
{
	public TagEnum key;

	public int weight;

	public int max;
}
