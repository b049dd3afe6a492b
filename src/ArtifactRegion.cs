/// <summary>
/// Five artifact regions numbered 0 to 4, with ALL after them.
/// </summary>
public enum ArtifactRegion
{
    MEDITERRANEAN,
    ASIA,
    AMERICAS,
    EUROPEAN,
    AFRICAN,
    ALL
}
