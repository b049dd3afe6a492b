using System.Collections.Generic;

/// <summary>
/// One tier of a step-up sale, as the server sends it: its items, the featured one (a chest or a
/// tag), the banner, the struck-out old price and how many times it may be bought (-1: no limit).
/// </summary>
public class SaleConfig
{
	public List<SaleItem> saleItems = new List<SaleItem>();

	public string highlightedTag = string.Empty;

	public string highlightedChest = string.Empty;

	public string bannerText = string.Empty;

	public int oldAmount;

	public int purchaseLimitCount = -1;
}
