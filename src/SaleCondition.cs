/// <summary>
/// What kind of test each sale condition is: sale and package conditions name their sale in the
/// extra data, threshold conditions compare a value with the number the server gives, "time
/// since" conditions count a login once enough hours have passed, and reset conditions hold only
/// the latest amount.
/// </summary>
public static class SaleCondition
{
	/// <summary>
	/// Met when the named sale or package is gone.
	/// </summary>
	public static bool IsExpiration(ConditionalID id)
	{
		return id == ConditionalID.SaleExpired || id == ConditionalID.PackageExpired;
	}

	public static bool IsLastTimeSince(ConditionalID id)
	{
		return id == ConditionalID.LastLogin;
	}

	/// <summary>
	/// Progress counts only for the item the extra data names (a sale, a package, an artifact
	/// quality or modifier level, an event tier, a purchase).
	/// </summary>
	public static bool ReqExtraData(ConditionalID id)
	{
		switch (id)
		{
		case ConditionalID.SalePurchased:
		case ConditionalID.PackagePurchased:
		case ConditionalID.SaleExpired:
		case ConditionalID.PackageExpired:
		case ConditionalID.ArtifactQuality:
		case ConditionalID.ArtifactModifierLevel:
		case ConditionalID.EventTier:
		case ConditionalID.AmountPurchased:
		case ConditionalID.AmountMultiPackagePurchased:
		case ConditionalID.DollarsMultiPackagePurchased:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// The extra data is a threshold the compared value is tested against.
	/// </summary>
	public static bool ReqExtraThreshold(ConditionalID id)
	{
		return CompareLess(id) || CompareMore(id);
	}

	/// <summary>
	/// Counts when the value is at most the threshold.
	/// </summary>
	public static bool CompareLess(ConditionalID id)
	{
		return id == ConditionalID.MinCrownThreshold;
	}

	/// <summary>
	/// Counts when the value is at least the threshold.
	/// </summary>
	public static bool CompareMore(ConditionalID id)
	{
		return id == ConditionalID.BuildingUpgradeLength || id == ConditionalID.ResearchUpgradeLength;
	}

	public static bool ReqReset(ConditionalID id)
	{
		return id == ConditionalID.BuildingWall;
	}
}
