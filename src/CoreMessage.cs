using System;

/// <summary>
/// The fields every chat message carries, whatever its kind: id, room (alliance), sender, time,
/// kind and language.
/// </summary>
public class CoreMessage
{
	public enum Type
	{
		TROOP_REQUEST,
		SPEED_UP_REQUEST,
		REPLAY,
		CHALLENGE_BASE_ENTRY,
		LEFT_MESSAGE,
		ALLIANCE_MESSAGE,
	}

	public string id;
	public int roomId;
	public int messangerId;
	public double time;
	public Type type;
	public string language;

	public CoreMessage()
	{
	}
}
