/// <summary>
/// Holds no state or behavior; its only member is an empty constructor.
/// </summary>
public class DirectionalSpriteAnimationHelper
{
	public DirectionalSpriteAnimationHelper()
	{
	}
}
