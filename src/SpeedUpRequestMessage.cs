/// <summary>
/// A chat message asking the alliance to speed up one of the sender's buildings (entity). It is shown,
/// kept and compared as the alliance's other chat messages (AllianceMessage).
/// </summary>
public class SpeedUpRequestMessage : AllianceMessage
{
	public string entity;
}
