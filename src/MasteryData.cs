/// <summary>
/// The university's mastery state shared by its windows: whether a mastery request to the server
/// is still waiting for its answer (new requests wait until it came).
/// </summary>
public static class MasteryData
{
	public static bool requestInFlight;
}
