public static partial class Util
{
	/// <summary>
	/// Whether troops (or a spell) may be dropped at a spot: yes, not in a no-troops zone, or not at
	/// all there.
	/// </summary>
	public enum TroopDropResult
	{
		CanPlace,
		NoTroopZone,
		InvalidLocation
	}
}
