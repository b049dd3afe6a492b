/// <summary>
/// The challenge a clan runs as a team. The clan holds one from its creation; nothing is read from
/// it yet.
/// </summary>
public class TeamChallenge
{
}
