/// <summary>
/// Fills and sends an om_econ_spend call describing currency spent on a building, a vault deposit
/// or an artifact. Each public method fills the fields through three helpers in the same order:
/// SetType for action and category, SetAmounts for the split between paid and free currency, and
/// SetSource for object, level and quantity. It then adds standard player info and sends once.
/// Finally it calls Analytics.EndEvent, so the registry drops this instance and a later
/// GetEvent&lt;SpendEvent&gt; creates a new one.
/// </summary>
public class SpendEvent : AnalyticsEvent
{
	public SpendEvent() { }

	protected override string CallType
	{
		get { return "om_econ_spend"; }
	}

	private void SetType(string action, string category, string classification)
	{
		Call["action"] = action;
		Call["category"] = category;
		Call["classification"] = classification;

		// The number of available citizens is taken at the moment the type fields are set.
		Call["available_citizens"] = Main.GetInstance().citizenManager.GetNumCitizensAvailable().ToString();
	}

	/// <summary>
	/// Splits cost into a paid part, capped by the player's paid stock of that currency, and a free
	/// remainder. For example, a cost of 50 with 30 paid gems gives paid 30 and free 20, so
	/// total_amount always equals cost.
	/// </summary>
	private void SetAmounts(TagEnum currency, int cost, int walletSize, int cap)
	{
		//Paidness reflects if any of the current stock is paid
		int paidStock = 0;
		// For any currency other than gems, food, gold and oil, paidStock stays 0, so the whole
		// cost is reported as free.
		if (currency == TagEnum.GEMS)
			paidStock = Main.GetInstance().pm.GetTotalStat(TagEnum.PAID_GEMS);
		else if (currency == TagEnum.FOOD)
			paidStock = Main.GetInstance().pm.GetTotalStat(TagEnum.PAID_FOOD);
		else if (currency == TagEnum.GOLD)
			paidStock = Main.GetInstance().pm.GetTotalStat(TagEnum.PAID_GOLD);
		else if (currency == TagEnum.OIL)
			paidStock = Main.GetInstance().pm.GetTotalStat(TagEnum.PAID_OIL);

		// The clamp to zero matters for negative costs: a refund of 40 passed as -40 gives a
		// minimum of -40, raised to 0, so paid is 0 and free is -40.
		int paidAmount = System.Math.Max(0, System.Math.Min(cost, paidStock));
		int freeAmount = cost - paidAmount;

		Call["free_amount"] = freeAmount.ToString();
		Call["paid_amount"] = paidAmount.ToString();
		Call["total_amount"] = (freeAmount + paidAmount).ToString();

		Call["currency"] = Tag.GetStringFromTag(currency);

		Call["wallet_size"] = walletSize.ToString();

		Call["resource_cap"] = cap.ToString();
	}

	private void SetSource(string objectName, int objectLevel, int quantity)
	{
		Call["object"] = objectName;

		Call["object_level"] = objectLevel.ToString();

		Call["quantity"] = quantity.ToString();
	}

	/// <summary>
	/// The reported object_level is the current level plus levelDelta, so with the default it is
	/// the level being built toward.
	/// </summary>
	public void StartBuilding(EntityController ec, // The new building source, or upgrading building
			TagEnum currency, 
			int cost, // Positive
			int walletSize, int cap,
			int quantity = 1, int levelDelta = 1)
	{
		MarketItemConfig item = MarketItemConfig.GetByName(ec.entityId);
		string category = (item != null) ? item.category : string.Empty;

		// Type
		SetType("start", "building", category);
		// Amounts
		SetAmounts(currency, cost, walletSize, cap);
		// Source
		SetSource(Tag.GetStringFromTag(ec.entityId), ec.GetLevel() + levelDelta, quantity);
		// Player
		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);
		Analytics.EndEvent(this);
	}

	public void FinishBuilding(EntityController ec)
	{
		MarketItemConfig item = MarketItemConfig.GetByName(ec.entityId);
		string category = (item != null) ? item.category : string.Empty;
		// The cost is the building's current job buy-through cost, the wallet is the player's gem
		// total, and the cap is sent as 0.
		int cost = ec.GetJobBuyThroughCost();
		int walletSize = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);

		// Type
		SetType("finish", "building", category);
		// Amounts
		SetAmounts(TagEnum.GEMS, cost, walletSize, 0);
		// Source
		SetSource(Tag.GetStringFromTag(ec.entityId), ec.GetLevel() + 1, 1);
		// Player
		AddStandardPlayerInfo(Main.GetInstance().pm);
		
		Send(false, true, false);
		Analytics.EndEvent(this);
	}

	/// <summary>
	/// A refund is reported as a negative amount with a quantity of -1, at one level above the
	/// current level.
	/// </summary>
	public void CancelBuilding(EntityController ec,
			TagEnum currency,
			int refund, // Positive
			int walletSize, int cap)
	{
		MarketItemConfig item = MarketItemConfig.GetByName(ec.entityId);
		string category = (item != null) ? item.category : string.Empty;

		// Type
		SetType("start", "building", category);
		// Amounts
		SetAmounts(currency, -refund, walletSize, cap);
		// Source
		SetSource(Tag.GetStringFromTag(ec.entityId), ec.GetLevel() + 1, -1);
		// Player
		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);
		Analytics.EndEvent(this);
	}

	public void InstantUpgrade(EntityController ec, int totalCost)
	{
		MarketItemConfig item = MarketItemConfig.GetByName(ec.entityId);
		string category = (item != null) ? item.category : string.Empty;
		int walletSize = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);

		// Type
		SetType("instant_upgrade", "building", category);
		// Amounts
		SetAmounts(TagEnum.GEMS, totalCost, walletSize, 0);
		// Source
		SetSource(Tag.GetStringFromTag(ec.entityId), ec.GetLevel() + 1, 1);
		// Player
		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);
		Analytics.EndEvent(this);
	}

	public void Deposit(EntityController ec,
			TagEnum currency,
			int amount, // Positive
			int walletSize, int cap)
	{
		// Type
		SetType("deposit", "vault", string.Empty);
		// Amounts
		SetAmounts(currency, amount, walletSize, cap);
		// Source
		SetSource(Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 1);
		// Player
		AddStandardPlayerInfo(Main.GetInstance().pm);

		Send(false, true, false);
		Analytics.EndEvent(this);
	}

	public void FinishArtifactUpgrade(Artifact artifact)
	{
		// The gem cost comes from the remaining upgrade time, and the artifact quality plus one is
		// sent as object_level.
		int cost = BuyoutCalculator.ConvertTimeToGems(artifact.GetRemainingUpgradeTimeSeconds(), true);

		int walletSize = Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS);

		// Type
		SetType("finish", "artifact", "artifact");
		// Amounts
		SetAmounts(TagEnum.GEMS, cost, walletSize, 0);
		// Source
		SetSource(artifact.id.ToString(), (int)artifact.quality + 1, 1);
		// Player
		AddStandardPlayerInfo(Main.GetInstance().pm);
		
		Send(false, true, false);
		Analytics.EndEvent(this);
	}
}
