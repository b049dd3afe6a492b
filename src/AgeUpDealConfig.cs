using System;

/// <summary>
/// The deal offered on reaching a new age: it runs targetDuration seconds from endDate being set.
/// </summary>
public class AgeUpDealConfig
{
	public DateTime endDate;

	public double targetDuration;
}
