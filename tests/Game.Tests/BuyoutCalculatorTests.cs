/*
 * Pins BuyoutCalculator's gem prices at a few points for skipped time and bought resources, and
 * checks that larger amounts cost more.
 */
using Core.Enums;
using Xunit;

public class BuyoutCalculatorTests
{
	[Fact]
	public void SkippingTimeOrBuyingResourcesCostsGemsThatGrowWithTheAmount()
	{
		Assert.Equal(0, BuyoutCalculator.ConvertTimeToGems(0));
		Assert.Equal(1, BuyoutCalculator.ConvertTimeToGems(1));
		// Only three time prices are fixed: 0 seconds is free, 1 second costs 1 gem and an hour
		// costs 20; longer times are only checked to cost more.
		Assert.Equal(20, BuyoutCalculator.ConvertTimeToGems(3600));
		Assert.True(BuyoutCalculator.ConvertTimeToGems(7200) > BuyoutCalculator.ConvertTimeToGems(3600));
		Assert.Equal(1, BuyoutCalculator.ConvertResourcesToGems(100, TagEnum.GOLD));
		Assert.True(BuyoutCalculator.ConvertResourcesToGems(5000, TagEnum.FOOD) < BuyoutCalculator.ConvertResourcesToGems(50000, TagEnum.FOOD));
		// Gems buy gems one for one, so 3 gems cost 3.
		Assert.Equal(3, BuyoutCalculator.ConvertResourcesToGems(3, TagEnum.GEMS));
	}
}
