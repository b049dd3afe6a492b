/*
 * Keeps one currency amount, stored through FuzzedInt with shared coefficients, plus a flag that
 * lets local simulated changes win over the next value passed to Set.
 */
using UnityEngine;

public class CurrencyInfo
{
	public TagEnum tag;
	private FuzzedInt m_amount;
	private bool m_dirty;
	private const int FAKE_RANDOM = 123456789;
	private const uint XOR1 = 3739633536u;
	private const uint XOR2 = 796495404u;
	public static FuzzingCoefficients currencyCoefficients = new FuzzingCoefficients
	{
		random = FAKE_RANDOM,
		xor1 = XOR1,
		xor2 = XOR2
	};
	public int amount
	{
		get
		{
			return this.m_amount.Get(ref CurrencyInfo.currencyCoefficients);
		}
		private set
		{
			this.m_amount = FuzzedInt.Create(ref CurrencyInfo.currencyCoefficients, value);
		}
	}
	public CurrencyInfo()
	{
		this.tag = TagEnum.NULL;
		this.amount = 0;
		this.m_dirty = false;
	}
	public bool IsDirty()
	{
		return this.m_dirty;
	}
	public void SimAdd(int value)
	{
		this.amount += value;
		this.m_dirty = true;
	}
	public void SimSub(int value)
	{
		this.amount -= value;
		this.m_dirty = true;
	}
	/// <summary>
	/// If SimAdd or SimSub ran since the last Set, this call keeps the simulated amount and only
	/// clears the flag. For example, at 100, SimAdd(20) gives 120, Set(110) leaves 120, and a
	/// second Set(110) gives 110.
	/// </summary>
	public void Set(int value)
	{
		if (this.m_dirty)
		{
			this.m_dirty = false;
			return;
		}
		this.amount = value;
	}
}
