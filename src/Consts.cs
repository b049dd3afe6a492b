/// <summary>
/// Time constants shared by the game.
/// </summary>
public static class Consts
{
	public const int SECONDS_PER_MINUTE = 60;
	public const int SECONDS_PER_HOUR = 60 * SECONDS_PER_MINUTE;
}
