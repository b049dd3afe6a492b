/*
 * Drives one row of the trade-item info window: a title, a reward sprite, a grid of cost slots and
 * a source label. One of four Init methods sets the row up. Init takes a real recipe and wires the
 * info button, while the three museum variants set the source to museum, hide the info button and
 * add one to three slots. Each Init hides the slot template, clones it into the grid once per cost
 * and then calls UpdateUI. UpdateUI also runs on every enable to refresh the labels and slots.
 */
using UnityEngine;

public class InfoWinTradeItemRecipeController : MonoBehaviour
{
	public UILabel titleLabel;

	public UISprite rewardSprite;

	public UIGrid grid;

	public GameObject collectionSlot;

	public GameObject[] artifactActiveStars;

	public UILabel sourceLabel;

	public GameObject infoButton;

	/// <summary>
	/// Stays null for museum rows, and UpdateUI uses that to choose between the recipe display and
	/// the museum display.
	/// </summary>
	RecipeConfig m_recipe;

	System.Collections.Generic.List<CollectionSlotController> m_slotControllers;

	/// <summary>
	/// Holds the tag of the building that supplies the recipe, or museum, and UpdateUI uses its
	/// display name in the source label.
	/// </summary>
	TagEnum m_recipeSource;

	public void Init(RecipeConfig recipe, TagEnum recipeSource)
	{
		m_recipe = recipe;
		m_recipeSource = recipeSource;
		Util.Parent(collectionSlot.gameObject, gameObject);
		collectionSlot.gameObject.SetActive(false);
		m_slotControllers = new System.Collections.Generic.List<CollectionSlotController>();
		// Only the first output is read. For a coalition output, the player's current coalition
		// level selects which inputs are shown; any other output uses level 1.
		DeltaConfig output = m_recipe.outputs[0];
		TagEnum type = output.type;
		TagEnum recipeTag = output.tag;
		int level = (type == TagEnum.COALITION) ? Main.GetInstance().pm.GetCoalitionLevel(recipeTag) : 1;
		System.Collections.Generic.List<DeltaConfig> inputs = recipe.GetInputs(level);

		foreach (DeltaConfig config in inputs) {
			GameObject slotObject = NGUITools.AddChild(grid.gameObject, collectionSlot.gameObject);
			CollectionSlotController component = slotObject.GetComponent<CollectionSlotController>();
			m_slotControllers.Add(component);
			component.Init(config);
		}
		grid.repositionNow = true;
		infoButton.SetActive(true);
		InputHandler inputHandler = infoButton.AddComponent<InputHandler>();
		inputHandler.OnClickEventCallback += delegate ()
		{
			// A mercenary output opens the troop info window for the troop named by the output
			// tag, and any other output opens the recipe info window.
			if (m_recipe.outputs[0].type == TagEnum.MERCENARY) {
				WinMgr.GetInstance().ShowTroopInfoWin(TroopConfig.Get(Tag.GetTagFromString(m_recipe.outputs[0].tag.ToString())), 0, TagEnum.NULL, false, TagEnum.NULL);
			} else {
				WinMgr.GetInstance().ShowRecipeInfoWin(m_recipe);
			}
		};
		UpdateUI();
	}

	public void InitArtifactUpgrade(ArtifactQuality quality, ArtifactUpgradingConfig upgradeConfig)
	{
		m_recipeSource = TagEnum.museum;
		Util.Parent(collectionSlot.gameObject, gameObject);
		collectionSlot.gameObject.SetActive(false);
		infoButton.SetActive(false);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_upgrade_to");
		// Lights the stars up to and including the quality's numeric value. Quality 2 lights stars
		// 0, 1 and 2 and hides the rest.
		for (int i = 0; i < artifactActiveStars.Length; ++i) {
			if (i <= (int)quality) {
				artifactActiveStars[i].SetActive(true);
			} else {
				artifactActiveStars[i].SetActive(false);
			}
		}
		m_slotControllers = new System.Collections.Generic.List<CollectionSlotController>();
		GameObject slotObject = NGUITools.AddChild(grid.gameObject, collectionSlot.gameObject);
		CollectionSlotController collectionSlotCtrl = slotObject.GetComponent<CollectionSlotController>();
		m_slotControllers.Add(collectionSlotCtrl);
		// The artifact supplies slot is always added. The two rare slots are added only when their
		// type is nonzero, which gives one to three slots.
		collectionSlotCtrl.Init(TagEnum.ARTIFACT_SUPPLIES, upgradeConfig.shardCost);
		if (upgradeConfig.rareType != 0) {
			slotObject = NGUITools.AddChild(grid.gameObject, collectionSlot.gameObject);
			collectionSlotCtrl = slotObject.GetComponent<CollectionSlotController>();
			m_slotControllers.Add(collectionSlotCtrl);
			collectionSlotCtrl.Init(upgradeConfig.rareType, upgradeConfig.rareCost);
		}
		if (upgradeConfig.rareType2 != 0) {
			slotObject = NGUITools.AddChild(grid.gameObject, collectionSlot.gameObject);
			collectionSlotCtrl = slotObject.GetComponent<CollectionSlotController>();
			m_slotControllers.Add(collectionSlotCtrl);
			collectionSlotCtrl.Init(upgradeConfig.rareType2, upgradeConfig.rareCost2);
		}
		grid.repositionNow = true;
		UpdateUI();
	}

	public void InitMysteriousFragments()
	{
		m_recipeSource = TagEnum.museum;
		Util.Parent(collectionSlot.gameObject, gameObject);
		collectionSlot.gameObject.SetActive(false);
		infoButton.SetActive(false);
		titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_random_artifact");
		// The single slot shows the cost of crafting a random artifact from the ALL category.
		ArtifactCraftableCategory config = Main.gameConfig.artifactCraftingConfig.GetArtifactCraftableCategory(ArtifactCategory.ALL);
		m_slotControllers = new System.Collections.Generic.List<CollectionSlotController>();
		GameObject slotObject = NGUITools.AddChild(grid.gameObject, collectionSlot.gameObject);
		CollectionSlotController component = slotObject.GetComponent<CollectionSlotController>();
		m_slotControllers.Add(component);
		component.Init(config.costKey, config.cost);
		grid.repositionNow = true;
		UpdateUI();
	}

	public void InitArtifactLevelUp(int level)
	{
		m_recipeSource = TagEnum.museum;
		Util.Parent(collectionSlot.gameObject, gameObject);
		collectionSlot.gameObject.SetActive(false);
		infoButton.SetActive(false);
		// The localized text is formatted with the current level and the next one, for example 2
		// and 3.
		titleLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_modifier_level_up"), level, level + 1);
		m_slotControllers = new System.Collections.Generic.List<CollectionSlotController>();
		GameObject slotObject = NGUITools.AddChild(grid.gameObject, collectionSlot.gameObject);
		CollectionSlotController component = slotObject.GetComponent<CollectionSlotController>();
		m_slotControllers.Add(component);
		// The slot cost is the resource cost of the next level reached from this level.
		component.Init(TagEnum.ARTIFACT_LEVELUP1, Main.gameConfig.artifactLevelingConfig.GetNextLevelResourceCost(level));
		grid.repositionNow = true;
		UpdateUI();
	}

	/// <summary>
	/// Refreshing on enable keeps the slot counts current whenever the window is shown again.
	/// </summary>
	public void OnEnable()
	{
		UpdateUI();
	}

	public void UpdateUI()
	{
		// If there is no recipe and the source is not museum, the row is left unchanged.
		if (m_recipe != null) {
			titleLabel.text = LocMgr.instance.Get(m_recipe.displayNameID);
			if (m_recipe.outputs.Count > 0) {
				rewardSprite.SetUISpriteNameUsingXmlId(m_recipe.outputs[0].tag.ToString());
				WinMgr.MakePixelPerfectTimesPercent(rewardSprite, 0.8f);
			}
			EntityConfig entityConfig = EntityConfig.Get(m_recipeSource);
			// Combines the recipe's minimum level with the source building's display name.
			sourceLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), m_recipe.minLevel, entityConfig.GetDisplayName());
			foreach (CollectionSlotController current in m_slotControllers) {
				current.UpdateUI();
			}
		} else if (m_recipeSource == TagEnum.museum) {
			rewardSprite.SetUISpriteNameUsingXmlId("action_artifacts");
			EntityConfig entityConfig = EntityConfig.Get(m_recipeSource);
			// Museum rows always show a required level of 1.
			sourceLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_building_level_required"), 1, entityConfig.GetDisplayName());
			foreach (CollectionSlotController current in m_slotControllers) {
				current.UpdateUI();
			}
		}
	}
}
