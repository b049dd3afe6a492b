using System;
using System.Collections.Generic;

/// <summary>
/// Bonus percent per crown package while a crown sale runs.
/// </summary>
public class CrownSaleInfoConfig
{
	public Dictionary<TagEnum, int> crownSaleInfo = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);

	public DateTime startDate;

	public DateTime endDate;

	public bool CanSeeCrownInfoSale()
	{
		DateTime now = Main.epochStart.AddSeconds(Main.getUnwarpedTime());
		return now >= startDate && now < endDate;
	}
}
