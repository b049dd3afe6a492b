using System;

/// <summary>
/// Values for the analytics events: whether a currency is bought (hard) or earned (soft), and
/// the names the events carry for the BIGDB enums.
/// </summary>
public static class BIGEnums
{
	public enum HardOrSoft
	{
		Hard,
		Soft
	}

	public static string GetString(Enum value)
	{
		return value.ToString();
	}
}
