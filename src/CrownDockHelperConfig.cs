/// <summary>
/// Empty class with no fields or methods, so it holds no settings.
/// </summary>
public class CrownDockHelperConfig
{
}
