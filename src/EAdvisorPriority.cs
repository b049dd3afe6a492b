/// <summary>
/// Stored as a short, with None as 0 and then Hidden, Low, Normal and High in rising order.
/// </summary>
public enum EAdvisorPriority : short
{
	None,
	Hidden,
	Low,
	Normal,
	High
}
