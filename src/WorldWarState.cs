/// <summary>
/// Where the alliance's war stands: no war, searching for an opponent, planning day, battle day,
/// or the results of the last war.
/// </summary>
public enum WorldWarState
{
	NONE,
	SEARCHING,
	PLANNING_DAY,
	BATTLE_DAY,
	RESULTS
}
