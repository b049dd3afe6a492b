/// <summary>
/// Delivers the store purchase described by the entity's purchasedResourceHelperConfig. For fill
/// packages GiveResource sets the amount to fillPercent of the room below the maximum, e.g. (10000
/// - 4000) * 0.5 = 3000. For variable packages the amount comes from the FuzzedInt set by the
/// constructor or SetBuyRemaining, and both kinds are priced in gems. A CASH cost skips granting
/// and charging: only the _purchased stat is credited, plus paid-gem stats with any crown-sale
/// bonus percent on gem packs. Other costs grant the resource, update lifetime quest stats, place
/// any building from the camera position, then charge. Saving waits on isWorldFinishedPopulating.
/// </summary>
public class PurchasedResourceHelper
{
	private EntityController ec;
	private FuzzedInt variableAmount;

	public PurchasedResourceHelper(EntityController ec)
	{
		this.ec = ec;
		variableAmount = FuzzedInt.Create(ref PurchasedResourceHelperConfig.purchasedResourceCoefficient);
	}

	public int GetStoreId()
	{
		return ec.c.purchasedResourceHelperConfig.GetStoreId();
	}

	public bool IsFillResource()
	{
		return ec.c.purchasedResourceHelperConfig.fillResource;
	}
	
	public TagEnum GetResourceKey()
	{
		return ec.c.purchasedResourceHelperConfig.resourceKey;
	}
	
	public int GetResourceAmount()
	{
		return ec.c.purchasedResourceHelperConfig.amount;
	}
	
	public TagEnum GetCostType()
	{
		return ec.c.purchasedResourceHelperConfig.costType;
	}
	
	public int GetCostAmount()
	{
		return ec.c.purchasedResourceHelperConfig.costAmount;
	}
	
	public TagEnum GetBuildingType()
	{
		return ec.c.purchasedResourceHelperConfig.building;
	}

	public void SetBuyRemaining(int amount)
	{
		if (Util.IsVariablePackage(ec.entityId))
		{
			variableAmount = FuzzedInt.Create(ref PurchasedResourceHelperConfig.purchasedResourceCoefficient, amount);
		}

	}

	public void GiveResource()
	{
		bool isJPIAP = false;
		
		PurchasedResourceHelperConfig config = ec.c.purchasedResourceHelperConfig;
		
		if (config.costType == TagEnum.CASH)
		{
			isJPIAP = true;
		}
		
		// Handle resource giving
		if (config.resourceKey != TagEnum.NONE)
		{
			if (config.fillResource)
			{
				config.amount = (int)((Main.GetInstance().pm.GetMaxResourceQuantity(config.resourceKey) - Main.GetInstance().pm.GetTotalStat(config.resourceKey)) * config.fillPercent);
				config.costType = TagEnum.GEMS;
				config.costAmount = BuyoutCalculator.ConvertResourcesToGems(config.amount, config.resourceKey);
			}

			if (Util.IsVariablePackage(ec.entityId))
			{
				config.costType = TagEnum.GEMS;
				config.amount = variableAmount.Get(ref PurchasedResourceHelperConfig.purchasedResourceCoefficient);
				config.costAmount = BuyoutCalculator.ConvertResourcesToGems(config.amount, config.resourceKey);
			}

			int amount = config.amount;
			int paidCrownAmount = 0;
			if (!isJPIAP)
			{
				int totalResources = ec.pm.GetTotalStat(config.costType);
				int totalMaxResources = ec.pm.GetTotalMaxStat(config.costType);

				Analytics.Platform.SpendEvent("buy", "resource", string.Empty, config.costType, config.costAmount, Tag.GetStringFromTag(config.resourceKey), 0, config.amount, totalResources, totalMaxResources);

				if(config.costType == TagEnum.GEMS)
				{
					paidCrownAmount = Main.GetInstance().IncrementPaidResourceTotal(config.resourceKey, config.costAmount, config.amount);
				}
			}
			else
			{
				amount = 0;
				paidCrownAmount = config.amount;

				//double sale
				if(config.resourceKey == TagEnum.GEMS)
				{
					var tag = Tag.GetTagFromString(ec.name);
					var crownSaleInfoConfig = Main.gameConfig.crownSaleInfoConfig;
					bool isInCrownSale = 	crownSaleInfoConfig != null && 
											crownSaleInfoConfig.crownSaleInfo.ContainsKey(tag) && 
											crownSaleInfoConfig.CanSeeCrownInfoSale();

					if (isInCrownSale)
					{
						int bonusPercentage = crownSaleInfoConfig.crownSaleInfo[tag];
						paidCrownAmount += (int)(paidCrownAmount * bonusPercentage / 100);
					}					
				}
			}

			//Analytics Buy
			int currentStat = ec.pm.GetTotalStat(config.resourceKey);
			int maxStat = ec.pm.GetTotalStat(config.resourceKey);

			Analytics.Platform.EarnEvent("buy", "purchase", string.Empty, config.resourceKey, amount, 0, 0, 0, 0, ec.name, 0, paidCrownAmount, 0, currentStat, maxStat);
			
			ec.pm.SimAdd(Tag.GetTagFromString(config.resourceKey + "_purchased"), config.amount);
			if (config.resourceKey == TagEnum.GEMS)
			{
				ec.pm.SimAdd(TagEnum.PAID_GEMS, paidCrownAmount);
				ec.pm.SimAdd(TagEnum.PAID_JP_GEMS, config.paidCrownAmount);
			}
			
			if (!isJPIAP)
			{
				ec.pm.SimAdd(config.resourceKey, config.amount);
				if (config.resourceKey == TagEnum.GOLD)
				{
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_gold, config.amount);
					//collect food, gold or oil
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, config.amount);
				}
			
				if (config.resourceKey == TagEnum.FOOD)
				{
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_food, config.amount);
					//collect food, gold or oil
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, config.amount);
				}
				if (config.resourceKey == TagEnum.OIL)
				{
					//collect food, gold or oil
					QuestMgr.AddLifetimeStat(TagEnum.event_collect_food_gold_oil, config.amount * GlobalVars.EVENT_OIL_COLLECT_MULTIPLIER);
				}

				GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("purchasedresource_purchased"), NumericFormatter.ToDelimitedString(config.amount), UIMarkup.GetResourceTextIcon(config.resourceKey)));
			}
		}
	
		// Handle building giving
		if (config.building != TagEnum.NONE && !isJPIAP)
		{
			EntityController building = GameObjectFactory.CreateEntityByConfig(config.building, ec.pm);
			UnityEngine.Vector3 startPos;
			Util.FindCanPlaceSpot(building, out startPos, Util.GetCameraIsoPosition());
			building.ForcePosition(startPos);
			Main.GetInstance().InsertEntity(building);
			building.OnCompletePurchase(false, 0, true);
			GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("purchasedresource_building"), building.GetDisplayName()));
		}
		
		// Handle paying for it
		if (!isJPIAP)
		{
			if (config.costType == TagEnum.GEMS)
			{
				ec.pm.DeductCrowns(config.resourceKey, config.amount, config.costAmount);
			}
			else
			{
				ec.pm.SimSubtract(config.costType, config.costAmount);
			}
		}

		if (GlobalVars.isWorldFinishedPopulating)
		{
			// Save
			Main.GetInstance().SavePlayerState();
		}
	}

}
