/// <summary>
/// Holds the type, path, animation name and horizontal-flip setting of one sprite.
/// </summary>
public class SpriteConfig
{
  public SpriteType Type;
  public string Path;
  public string Animation;
  public bool ShouldFlipHorizontal;
}
