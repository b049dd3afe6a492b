/// <summary>
/// The entity-side name of the stats bag: the same scrambled stats as StatsHelper.
/// </summary>
public class StatsHelper2 : StatsHelper
{
}
