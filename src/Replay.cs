/// <summary>
/// A recorded battle: who fought, its summary for the lists, where its data blob is kept and,
/// once fetched, the data itself.
/// </summary>
public class Replay
{
	public string m_replayUrl = string.Empty;

	public PlayerID attacker = new PlayerID();

	public PlayerID defender = new PlayerID();

	public ReplaySummary summary = new ReplaySummary();

	public ReplayData data = new ReplayData();

	// The attack history of the recorded battle; when set, the replay's results are checked
	// against it at the end.
	public AttackHistoryData terminalAHDForValidation;
}
