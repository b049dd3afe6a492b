/// <summary>
/// The settings of one battle: its two sides and what kind of battle it is.
/// </summary>
public class BattleConfig
{
	public PlayerModel attackerModel;

	public PlayerModel defenderModel;

	public bool isWorldWar;

	// The friendly challenge this battle answers; null for other battles.
	public ChallengeMessage challengeMessage;

	// The battle being replayed; null outside replays.
	public BattleMgr replay;
}
