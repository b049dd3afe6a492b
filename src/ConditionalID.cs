/// <summary>
/// None is not 0, so an unset field reads as SalePurchased. The ids are saved as numbers, so the
/// ones added after None keep every earlier number.
/// </summary>
public enum ConditionalID
{
	SalePurchased,
	PackagePurchased,
	SaleExpired,
	PackageExpired,
	BadBattle,
	BadBattleWar,
	Login,
	LastLogin,
	EventTier,
	ArtifactQuality,
	ArtifactModifierLevel,
	BuildingWall,
	MinCrownThreshold,
	BuildingUpgradeLength,
	ResearchUpgradeLength,
	None,
	AmountPurchased,
	AmountMultiPackagePurchased,
	DollarsMultiPackagePurchased
}
