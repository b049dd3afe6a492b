/*
 * Fills a modal info window for a trade good or a museum resource with a title, an icon, a
 * description and a scrolling list of rows, one per recipe or upgrade that uses the item. Init
 * must run first: it moves the two row templates under this window, hides them, sets the cost
 * caption and wires modal closing. SetTradeItem and SetMuseumItem each clear the grid, rebuild the
 * rows and reset the scroll view. OnEnable and OnDisable keep the window manager's open-window
 * list in step with visibility.
 */
using System;
using UnityEngine;

public class InfoWinTradeItemController : MonoBehaviour
{
	public UILabel titleLabel;

	public tkUISprite iconSprite;

	public GameObject closeButton;

	public UILabel bodyLabel;

	public UIGrid recipeBucket;

	public UIScrollView scrollView;

	public GameObject recipeRow;

	public GameObject museumRecipeRow;

	public UILabel useLabel;

	public UILabel costLabel;

	/// <summary>
	/// Holds the rows built by the most recent Set call and is replaced on each call.
	/// </summary>
	System.Collections.Generic.List<InfoWinTradeItemRecipeController> m_rowControllers;

	public void Init()
	{
		// The templates are reparented to this window, so they sit outside the grid whose children
		// the Set methods destroy.
		Util.Parent(recipeRow.gameObject, gameObject);
		recipeRow.gameObject.SetActive(false);
		Util.Parent(museumRecipeRow.gameObject, gameObject);
		museumRecipeRow.gameObject.SetActive(false);
		costLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("trade_item_cost");
		WinMgr.ModalInitHelper(gameObject, closeButton);
	}

	public void SetTradeItem(TagEnum collectibleName)
	{
		CollectibleConfig config = CollectibleConfig.Get(collectibleName);
		titleLabel.text = config.GetDisplayName();
		useLabel.gameObject.SetActive(true);
		costLabel.gameObject.SetActive(true);
		// National trade goods get the coalition usage text, and all other collectibles get the
		// generic one.
		if (GlobalVars.nationalTradeGoodTypes.Contains(collectibleName)) {
			useLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("trade_item_use_coalition");
		} else {
			useLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("trade_item_use");
		}
		iconSprite.gameObject.SetActive(true);
		iconSprite.UsesTK = false;
		iconSprite.SetUISpriteNameUsingXmlId(config.tag.ToString());
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.3f);
		bodyLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("trade_item_helper_desc"),
			UIMarkup.GetResourceTextIcon(config.tag), config.GetDescription());
		// Old rows are destroyed before rebuilding, so repeated calls do not stack rows.
		Util.DestroyChildren(recipeBucket.gameObject, false, 0);
		m_rowControllers = new System.Collections.Generic.List<InfoWinTradeItemRecipeController>();
		System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<TagEnum, RecipeConfig>> recipesContaining = Util.GetRecipesContaining(collectibleName);
		foreach (System.Collections.Generic.KeyValuePair<TagEnum, RecipeConfig> pair in recipesContaining) {
			// Recipes whose tag string contains "event" are skipped. Each remaining pair becomes a
			// row cloned from recipeRow and initialised with the recipe and its source tag.
			if (!Tag.GetStringFromTag(pair.Key).Contains("event")) {
				GameObject gameObject = NGUITools.AddChild(recipeBucket.gameObject, recipeRow);
				gameObject.SetActive(true);
				InfoWinTradeItemRecipeController component = gameObject.GetComponent<InfoWinTradeItemRecipeController>();
				m_rowControllers.Add(component);
				component.Init(pair.Value, pair.Key);
			}
		}
		recipeBucket.repositionNow = true;
		scrollView.ResetPosition();
	}

	public void SetMuseumItem(TagEnum tag)
	{
		titleLabel.text = UIMarkup.GetResourceTextName(tag);
		useLabel.gameObject.SetActive(false);
		costLabel.gameObject.SetActive(false);
		iconSprite.gameObject.SetActive(true);
		iconSprite.UsesTK = false;
		iconSprite.SetUISpriteNameUsingXmlId(UIMarkup.GetResourceXmlId(tag));
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 1.3f);
		// The key is built from the lowercased tag string, so a tag named ABC gives hud_abc_help.
		// The branches below may then replace this text.
		bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_" + Tag.GetStringFromTag(tag).ToLower() + "_help");
		Util.DestroyChildren(recipeBucket.gameObject, false, 0);
		m_rowControllers = new System.Collections.Generic.List<InfoWinTradeItemRecipeController>();
		if (tag == TagEnum.MYSTERIOUS_FRAGMENT) {
			bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_mysterious_fragment_recipe_help");
			GameObject gameObject = NGUITools.AddChild(recipeBucket.gameObject, recipeRow);
			gameObject.SetActive(true);
			InfoWinTradeItemRecipeController component = gameObject.GetComponent<InfoWinTradeItemRecipeController>();
			m_rowControllers.Add(component);
			component.InitMysteriousFragments();
		} else if (tag == TagEnum.ARTIFACT_LEVELUP1) {
			bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_artifact_levelup1_help");
			// Builds one row per level step. With a max level of 4 this makes rows for levels 1, 2
			// and 3, each showing the cost of going from that level to the next.
			for (int level = 1; level < Main.gameConfig.artifactLevelingConfig.GetMaxLevel(); level++) {
				GameObject gameObject = NGUITools.AddChild(recipeBucket.gameObject, recipeRow);
				gameObject.SetActive(true);
				InfoWinTradeItemRecipeController component = gameObject.GetComponent<InfoWinTradeItemRecipeController>();
				m_rowControllers.Add(component);
				component.InitArtifactLevelUp(level);
			}
		} else {
			bodyLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("hud_" + Tag.GetStringFromTag(tag).ToLower() + "_help");
			// Every other resource gets one museumRecipeRow for each artifact quality whose
			// upgrade uses the tag, except TATTERED.
			System.Collections.Generic.Dictionary<ArtifactQuality, ArtifactUpgradingConfig> artifactUpgradesContaining = Util.GetArtifactUpgradesContaining(tag);
			foreach (var pair in artifactUpgradesContaining) {
				if (pair.Key == ArtifactQuality.TATTERED) {
					continue;
				}
				GameObject gameObject = NGUITools.AddChild(recipeBucket.gameObject, museumRecipeRow);
				gameObject.SetActive(true);
				InfoWinTradeItemRecipeController component = gameObject.GetComponent<InfoWinTradeItemRecipeController>();
				m_rowControllers.Add(component);
				component.InitArtifactUpgrade(pair.Key, pair.Value);
			}
		}
		recipeBucket.repositionNow = true;
		scrollView.ResetPosition();
	}

	void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}

	void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
}
