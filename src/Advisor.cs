/// <summary>
/// Advisor categories with None as 0, and the four states an advisor slot can be in.
/// </summary>
public enum EAdvisorCategory
{
    None,
    Economy,
    Army,
    Defenses,
    Techs
}

public enum EAdvisorSlotStatus
{
    Normal,
    NeedAgeUp,
    FullyUpgraded,
    NeedLibrary
}
