/// <summary>
/// Which way a wall or gate segment runs on the iso grid.
/// </summary>
public enum WallType
{
	NW,
	NE
}
