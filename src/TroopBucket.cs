/// <summary>
/// A number of troops of one type, as queued in a troop factory.
/// </summary>
public class TroopBucket
{
	private TagEnum m_type;
	private int m_count;

	public TroopBucket(TagEnum type, int count)
	{
		m_type = type;
		m_count = count;
	}

	public TagEnum Type
	{
		get { return m_type; }
	}

	public int Count
	{
		get { return m_count; }
	}

	/// <summary>
	/// The housing space the bucket takes: one troop's queue cost at the player's level times the
	/// count.
	/// </summary>
	public int Population
	{
		get { return TroopConfig.GetQueueCost(m_type, Main.GetInstance().pm.GetTroopLevel(m_type)) * m_count; }
	}
}
