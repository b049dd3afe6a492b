/// <summary>
/// Four touch phases of a finger: placed, stationary, moved and lifted.
/// </summary>
public enum FingerState
{
	Placed,
	Stationary,
	Moved,
	Lifted
}
