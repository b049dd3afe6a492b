/// <summary>
/// One row of an info bar list: the bar fills current/max, title is the value text, subtitle the
/// stat name, changedAmount the next-level change shown beside the value.
/// </summary>
public class InfoBarData
{
	public string title = string.Empty;
	public string subtitle = string.Empty;
	public string reqtitle = string.Empty;
	public string spriteId = string.Empty;
	public string changedAmount = string.Empty;
	public float current;
	public float max;
	/// <summary>
	/// 1 hides the change text and its arrow.
	/// </summary>
	public byte hideChange;
	/// <summary>
	/// 1 shows the change in the error colour, as a loss.
	/// </summary>
	public byte negativeChange;
}
