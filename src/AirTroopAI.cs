/// <summary>
/// The attack AI of an air unit that is not a helicopter. It flies and fights as the helicopter
/// does (straight over walls to a hover point within reach of its target), so it is the
/// helicopter's AI under the air unit's name.
/// </summary>
public class AirTroopAI : HeliTroopAI
{
	public AirTroopAI(TroopHelper troop, TroopAttackHelper attackHelper) : base(troop, attackHelper)
	{
	}
}
