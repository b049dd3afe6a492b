using System.Collections.Generic;

/// <summary>
/// A bag of marbles drawn without putting back: a few of them are lucky, so over one bag the
/// player finds exactly that many. Draws use the battle random, so a replay (which restores the
/// bag from the attacker's saved model) draws the same marbles.
/// </summary>
public class MarbleBag
{
	private int m_bagSize;
	private int m_numLuckyMarbles;
	private int m_marblesLeft;
	private int m_luckyMarblesLeft;

	public MarbleBag(int numLuckyMarbles, int bagSize)
	{
		m_numLuckyMarbles = numLuckyMarbles;
		m_bagSize = bagSize;
		RefillBag();
	}

	public void SetBagSize(int bagSize)
	{
		m_bagSize = bagSize;
	}

	public void SetNumLuckyMarbles(int numLuckyMarbles)
	{
		m_numLuckyMarbles = numLuckyMarbles;
	}

	public void RefillBag()
	{
		m_marblesLeft = m_bagSize;
		m_luckyMarblesLeft = System.Math.Min(m_numLuckyMarbles, m_bagSize);
	}

	public bool IsBagEmpty()
	{
		return m_marblesLeft <= 0;
	}

	/// <summary>
	/// Draws one marble; true when it is a lucky one.
	/// </summary>
	public bool CheckForLuckymarble()
	{
		if (m_marblesLeft <= 0)
		{
			return false;
		}
		bool lucky = Util.RandomRangeForBattle(0, m_marblesLeft) < m_luckyMarblesLeft;
		m_marblesLeft--;
		if (lucky)
		{
			m_luckyMarblesLeft--;
		}
		return lucky;
	}

	public Dictionary<string, object> GetSaveData()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["bagSize"] = m_bagSize;
		data["numLucky"] = m_numLuckyMarbles;
		data["marblesLeft"] = m_marblesLeft;
		data["luckyLeft"] = m_luckyMarblesLeft;
		return data;
	}
}
