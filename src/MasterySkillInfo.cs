/// <summary>
/// A university mastery skill the player has researched, at its level.
/// </summary>
public class MasterySkillInfo
{
	public int level;

	public MasterySkillInfo(int level)
	{
		this.level = level;
	}
}
