/// <summary>
/// Floating debug numbers over entities, shown only while HUD logging is on.
/// </summary>
public static class DebugTextDisplay
{
	public static void FireBubbleText(string text, EntityController ec)
	{
		if (ProfileSettings.LogToHud && ec != null)
		{
			BubbleText.Fire(text, ec);
		}
	}
}
