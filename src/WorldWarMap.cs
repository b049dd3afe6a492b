/// <summary>
/// The war map, by how many territories it has for each side.
/// </summary>
public enum WorldWarMap
{
	TEN,
	TWENTYTHREE,
	FIFTY,
	HUNDRED
}
