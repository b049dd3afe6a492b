using System.Globalization;

/// <summary>
/// The player's country, for the features some countries require (Japan's purchase notices and
/// age check, Korea's refund page). Taken from the device's region.
/// </summary>
public class CountryMgr
{
	private readonly string m_country;

	public CountryMgr()
	{
		try
		{
			m_country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
		}
		catch (System.ArgumentException)
		{
			m_country = string.Empty;
		}
	}

	public bool IsJapan()
	{
		return m_country == "JP";
	}

	public bool IsKorea()
	{
		return m_country == "KR";
	}
}
