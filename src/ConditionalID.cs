/// <summary>
/// None is last here, not 0, so an unset field reads as SalePurchased.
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
	None
}
