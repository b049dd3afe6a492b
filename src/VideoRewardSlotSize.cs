/// <summary>
/// Layout of a reward in a daily video slot: one reward fills the slot (Large), two share it
/// (Medium), more are listed small.
/// </summary>
public enum VideoRewardSlotSize
{
	Small,
	Medium,
	Large,
}
