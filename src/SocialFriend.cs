/// <summary>
/// A friend from a social network, as the server reports them: game id, name, level (as XP),
/// trophies and alliance (allianceId -1 when none).
/// </summary>
public class SocialFriend
{
	public int userId;
	public string name;
	public double level;
	public int rating;
	public int allianceId = -1;
	public string allianceName = string.Empty;
}
