using System;
using System.Collections.Generic;

/// <summary>
/// A trading building's recipes: each turns its inputs for the building's level into its outputs
/// after its delivery time, from the recipe's minLevel on. Outputs that are mercenaries join the
/// building's troops, blessings the player's boosts; the rest go to the player. Deliveries wait
/// in order in one queue.
/// </summary>
public class TradeHelper
{
	private EntityController ec;

	private List<string> m_queue = new List<string>();

	private double m_frontStartTime;

	public TradeHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public TradeHelperConfig Config()
	{
		return ec.c.tradeHelperConfig;
	}

	public void Reset()
	{
		m_queue.Clear();
		m_frontStartTime = 0;
	}

	public List<RecipeConfig> GetRecipes()
	{
		return Config().recipes;
	}

	public RecipeConfig GetRecipe(string name)
	{
		foreach (RecipeConfig recipe in Config().recipes)
		{
			if (recipe.name == name)
			{
				return recipe;
			}
		}
		return null;
	}

	public string GetRecipeDisplayName(string recipeName)
	{
		RecipeConfig recipe = GetRecipe(recipeName);
		return recipe != null ? LocMgr.instance.Get(recipe.displayNameID) : string.Empty;
	}

	public int GetTradeLevelRequirement(string recipeName)
	{
		RecipeConfig recipe = GetRecipe(recipeName);
		return recipe != null ? recipe.minLevel : 0;
	}

	private static bool IsMercenary(DeltaConfig output)
	{
		return output.type == TagEnum.MERCENARY;
	}

	/// <summary>
	/// The kind of a recipe is the type of its first output (COALITION, MERCENARY, ...).
	/// </summary>
	public TagEnum GetRecipeType(string recipeName)
	{
		RecipeConfig recipe = GetRecipe(recipeName);
		return recipe != null && recipe.outputs.Count > 0 ? recipe.outputs[0].type : TagEnum.NULL;
	}

	public TagEnum GetRecipeOutput(string recipeName)
	{
		RecipeConfig recipe = GetRecipe(recipeName);
		return recipe != null && recipe.outputs.Count > 0 ? recipe.outputs[0].tag : TagEnum.NULL;
	}

	/// <summary>
	/// The troop a mercenary recipe gives, or NULL for any other recipe.
	/// </summary>
	public TagEnum GetMercenaryName(string recipeName)
	{
		return GetRecipeType(recipeName) == TagEnum.MERCENARY ? GetRecipeOutput(recipeName) : TagEnum.NULL;
	}

	/// <summary>
	/// The mercenary troops the recipes give, each once, in recipe order.
	/// </summary>
	public List<TagEnum> GetMercenaryTypes()
	{
		List<TagEnum> types = new List<TagEnum>();
		foreach (RecipeConfig recipe in Config().recipes)
		{
			foreach (DeltaConfig output in recipe.outputs)
			{
				if (!types.Contains(output.tag) && IsMercenary(output))
				{
					types.Add(output.tag);
				}
			}
		}
		return types;
	}

	/// <summary>
	/// The mercenary population still waiting in the delivery queue.
	/// </summary>
	public int GetQueuedMercenaryCount()
	{
		int count = 0;
		foreach (string name in m_queue)
		{
			foreach (DeltaConfig output in GetRecipe(name).outputs)
			{
				if (IsMercenary(output))
				{
					count += TroopConfig.GetMercenaryCost(output.tag, TroopConfig.GetUpgradeLevel(output.tag)) * output.GetAmount();
				}
			}
		}
		return count;
	}

	/// <summary>
	/// The inputs a recipe takes at the building's level (the last listed level past the end).
	/// </summary>
	public List<DeltaConfig> GetInputs(RecipeConfig recipe)
	{
		if (recipe.inputs.Length == 0)
		{
			return new List<DeltaConfig>();
		}
		int index = Math.Min(Math.Max(ec.GetLevel(), 1), recipe.inputs.Length) - 1;
		return recipe.inputs[index] ?? new List<DeltaConfig>();
	}

	/// <summary>
	/// The coalition recipes' inputs are read from the config, which is already current, so the
	/// caller goes on at once.
	/// </summary>
	public void GetAndUpdateCoalitionInputs(Action OnComplete)
	{
		if (OnComplete != null)
		{
			OnComplete();
		}
	}

	public bool CanCreateRecipe(string recipeName)
	{
		RecipeConfig recipe = GetRecipe(recipeName);
		if (recipe == null || ec.GetLevel() < recipe.minLevel)
		{
			return false;
		}
		foreach (DeltaConfig input in GetInputs(recipe))
		{
			if (ec.pm.GetTotalStat(input.tag) < input.GetAmount())
			{
				return false;
			}
		}
		return true;
	}

	public void StartRecipeDelivery(string recipeName)
	{
		if (!CanCreateRecipe(recipeName))
		{
			return;
		}
		foreach (DeltaConfig input in GetInputs(GetRecipe(recipeName)))
		{
			ec.pm.SimSubtract(input.tag, input.GetAmount());
		}
		if (m_queue.Count == 0)
		{
			m_frontStartTime = Main.getTime();
		}
		m_queue.Add(recipeName);
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public double GetRemainingTimeInQueue()
	{
		return m_queue.Count > 0 ? GetRecipe(m_queue[0]).deliveryTime - (Main.getTime() - m_frontStartTime) : 0;
	}

	public void FixedUpdate()
	{
		if (!Main.GetInstance().IsAtPeacefulHome())
		{
			return;
		}
		while (m_queue.Count > 0 && GetRemainingTimeInQueue() <= 0)
		{
			RecipeConfig recipe = GetRecipe(m_queue[0]);
			double finishedAt = m_frontStartTime + recipe.deliveryTime;
			m_queue.RemoveAt(0);
			Deliver(recipe);
			m_frontStartTime = finishedAt;
		}
	}

	private void Deliver(RecipeConfig recipe)
	{
		foreach (DeltaConfig output in recipe.outputs)
		{
			if (IsMercenary(output))
			{
				for (int i = 0; i < output.GetAmount(); i++)
				{
					ec.AddTroop(output.tag);
				}
			}
			else if (output.type == TagEnum.BOOST)
			{
				// A blessing joins the player's boosts, where HasBoost finds it.
				ec.pm.GiveBoost(output.tag);
			}
			else
			{
				ec.pm.SimAdd(output.tag, output.GetAmount());
			}
		}
		Main.GetInstance().UpdateEntity(ec);
		Main.GetInstance().SavePlayerState();
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.current = m_queue.Count;
		infoBarData.max = Config().recipes.Count;
		infoBarData.title = m_queue.Count.ToString();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_deliveries");
		infoBarData.spriteId = "icon_action_trade";
		infoBarData.hideChange = 1;
		infoBarDataList.Add(infoBarData);
	}

	/// <summary>
	/// Lists the recipes the next level unlocks.
	/// </summary>
	public void FillNextLevelDataList(List<InfoBarData> infoBarDataList)
	{
		int nextLevel = ec.GetLevel() + 1;
		foreach (RecipeConfig recipe in Config().recipes)
		{
			if (recipe.minLevel == nextLevel)
			{
				InfoBarData infoBarData = new InfoBarData();
				infoBarData.title = LocMgr.instance.Get(recipe.displayNameID);
				infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_sub_unlocks");
				infoBarData.spriteId = "icon_action_trade";
				infoBarData.hideChange = 1;
				infoBarDataList.Add(infoBarData);
			}
		}
	}

	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["queue"] = m_queue.ToArray();
		data["frontStartTime"] = m_frontStartTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
		return data;
	}

	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		m_queue.Clear();
		foreach (object name in data["queue"] as System.Collections.IEnumerable)
		{
			m_queue.Add(Convert.ToString(name));
		}
		m_frontStartTime = double.Parse(Convert.ToString(data["frontStartTime"], System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture);
	}
}
