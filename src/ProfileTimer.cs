/// <summary>
/// Offers a named, category-tagged timer whose constructor, Stop and StopAndRestart all do nothing.
/// </summary>
public class ProfileTimer
{
	public ProfileTimer(string name, ProfileCategory profilerCategory = ProfileCategory.General, bool userEnabled = true)
	{
	}

	public void Stop()
	{
	}

	public void StopAndRestart(bool userEnabled = true)
	{
	}
}
