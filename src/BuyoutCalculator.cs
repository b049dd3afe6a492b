using System;
using Core.Enums;

/// <summary>
/// What it costs in gems to skip waiting or to buy missing resources: interpolated between fixed
/// points, so a minute costs 1 gem, an hour 20, a day 260, a week 1000; 100 gold, food or oil cost
/// 1 gem, a million 600.
/// </summary>
public static class BuyoutCalculator
{
	private static readonly double[] TIME_SECONDS = { 0, 60, 3600, 86400, 604800 };
	private static readonly double[] TIME_GEMS = { 0, 1, 20, 260, 1000 };
	private static readonly double[] RESOURCE_AMOUNTS = { 0, 100, 1000, 10000, 100000, 1000000, 10000000 };
	private static readonly double[] RESOURCE_GEMS = { 0, 1, 5, 25, 125, 600, 3000 };

	/// <summary>
	/// With roundUp (the default) any part of a gem costs a whole gem; without, it is rounded.
	/// </summary>
	public static int ConvertTimeToGems(double seconds, bool roundUp = true)
	{
		if (seconds <= 0)
		{
			return 0;
		}
		return Round(Interpolate(seconds, TIME_SECONDS, TIME_GEMS), roundUp);
	}

	/// <summary>
	/// Gold, food and oil go by the resource scale; any other resource costs a gem per unit.
	/// </summary>
	public static int ConvertResourcesToGems(int amount, TagEnum resourceType)
	{
		if (amount <= 0)
		{
			return 0;
		}
		if (resourceType != TagEnum.GOLD && resourceType != TagEnum.FOOD && resourceType != TagEnum.OIL)
		{
			return amount;
		}
		return Round(Interpolate(amount, RESOURCE_AMOUNTS, RESOURCE_GEMS), true);
	}

	private static int Round(double gems, bool roundUp)
	{
		return Math.Max(1, (int)(roundUp ? Math.Ceiling(gems) : Math.Round(gems)));
	}

	/// <summary>
	/// Linear between the points; past the last one, it goes on at the last slope.
	/// </summary>
	private static double Interpolate(double x, double[] xs, double[] ys)
	{
		int i = 1;
		while (i < xs.Length - 1 && x > xs[i])
		{
			i++;
		}
		return ys[i - 1] + (x - xs[i - 1]) * (ys[i] - ys[i - 1]) / (xs[i] - xs[i - 1]);
	}
}
