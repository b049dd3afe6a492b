/// <summary>
/// The defending AI of a plain soldier: the extended defensive soldier's behaviour, whose burst,
/// multi-attack and dual-attack parts stay off for a troop without those tags. Converted back to
/// the attacking side it becomes a plain soldier (or a commando).
/// </summary>
public class DefensiveSoldierTroopAI : DefensiveSoldierTroopExtendedAI
{
	private TroopHelper m_troop;
	private TroopAttackHelper m_attackHelper;

	public DefensiveSoldierTroopAI(TroopHelper troop, TroopAttackHelper attackHelper) : base(troop, attackHelper)
	{
		m_troop = troop;
		m_attackHelper = attackHelper;
	}

	public new TroopAI GetConvertAI()
	{
		if (m_troop.ec.HasTag(TagEnum.uses_commando_AI))
		{
			return new CommandoTroopAI(m_troop, m_attackHelper);
		}
		return new SoldierTroopAI(m_troop, m_attackHelper);
	}
}
