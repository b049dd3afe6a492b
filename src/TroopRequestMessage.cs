/// <summary>
/// A chat message asking the alliance for troops; userID is the player who asked. It is shown, kept
/// and compared as the alliance's other chat messages (AllianceMessage).
/// </summary>
public class TroopRequestMessage : AllianceMessage
{
	public int userID;
}
