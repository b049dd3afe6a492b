/// <summary>
/// Alliance ranks with explicit numbers, from ALLY at 0 up to LEADER at 3.
/// </summary>
public enum AllianceRank
{
    ALLY = 0,
    COUNCIL = 1,
    COLEADER = 2,
    LEADER = 3,
}
