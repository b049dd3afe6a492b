/*
 * Reads the artifact crafting settings from an XML node into one object. These cover inventory
 * upgrade values, a crafting recipe per artifact category, the currency box setup and the reroll
 * cost. GetByXml reads the craftConfig, craftableCategories, currencyBoxConfig and rerollConfig
 * children, and hands each category node to ArtifactCraftableCategory.GetByXml. Some costs are
 * kept as FuzzedInt values and exposed through read-only properties. Each property decodes its
 * value with the same class-wide static coefficients that its Create call used.
 */
using System.Collections.Generic;

public class ArtifactCraftingConfig {

    public int inventoryUpgradeCost;
    public int inventoryUpgradeAmount;
    // The storage cap past which no more inventory upgrades are sold.
    public int maxInventoryCap;

    public int craftMultipleAmount;
    public int newBadgeTimeMinutes;

    public List<ArtifactCraftableCategory> craftableCategories;

    private const int FAKE_RANDOM = 123456789;
    private const uint DELTA_XOR1 = 1494038101;
    private const uint DELTA_XOR2 = 1711540773;
    /// <summary>
    /// Shared by every instance of this class. GetByXml creates the currency box cost with this
    /// object and the property reads it back with the same object, both passed by ref, so the two
    /// must stay paired.
    /// </summary>
    public static FuzzingCoefficients currencyBoxCoefficients = new FuzzingCoefficients {
        random = FAKE_RANDOM,
        xor1 = DELTA_XOR1,
        xor2 = DELTA_XOR2
    };
    private FuzzedInt fuzzedCurrencyBoxCost;
    public int currencyBoxCost {
        // Decodes on every read, so callers get a plain int while the stored field holds only the
        // FuzzedInt form.
        get { return fuzzedCurrencyBoxCost.Get(ref currencyBoxCoefficients); }
    }

    public string currencyBoxLootTable;
    public string currencyBoxTitleId;
    public string currencyBoxBaseSprite;
    public string currencyBoxTopOpen;
    public string currencyBoxTopClosed;

    public int rerollCost;

    public ArtifactCraftingConfig () {

    }

    /// <summary>
    /// Scans the list in order and returns the first match, so if the XML lists a category twice
    /// the later entry is never returned. Returns null when no entry matches. Throws
    /// NullReferenceException if the list was never filled, which happens when the object comes
    /// from the bare constructor instead of GetByXml.
    /// </summary>
    public ArtifactCraftableCategory GetArtifactCraftableCategory (ArtifactCategory category) {

        for (int x = 0; x < craftableCategories.Count; x++) {
            ArtifactCraftableCategory craftableCategory = craftableCategories[x];
            if (craftableCategory.category == category) {
                return craftableCategory;
            }
        }
        return null;
    }

    /// <summary>
    /// The third argument to each Util call is the fallback, so a missing attribute yields 0 for
    /// numbers and an empty string for text.
    /// </summary>
    public static ArtifactCraftingConfig GetByXml (BXmlNode node) {
        ArtifactCraftingConfig craftingConfig = new ArtifactCraftingConfig();

        craftingConfig.inventoryUpgradeCost = Util.BXmlInt(node.FindChild("craftConfig"), "inventoryUpgradeCost", 0);
        craftingConfig.inventoryUpgradeAmount = Util.BXmlInt(node.FindChild("craftConfig"), "inventoryUpgradeAmount", 0);
        craftingConfig.maxInventoryCap = Util.BXmlInt(node.FindChild("craftConfig"), "maxInventoryCap", 0);
        craftingConfig.craftMultipleAmount = Util.BXmlInt(node.FindChild("craftConfig"), "craftMultipleAmount", 0);
        craftingConfig.newBadgeTimeMinutes = Util.BXmlInt(node.FindChild("craftConfig"), "newBadgeTimeMinutes", 0);

        craftingConfig.craftableCategories = new List<ArtifactCraftableCategory>();

        // Categories are appended in XML order and duplicates are kept, which sets which entry the
        // lookup above finds first.
        foreach (BXmlNode categoryNode in node.FindChild("craftableCategories").FindChildren("category")) {
            ArtifactCraftableCategory category = ArtifactCraftableCategory.GetByXml(categoryNode);
            craftingConfig.craftableCategories.Add(category);
        }

        // The XML cost is encoded once at load with the shared static coefficients. Only the
        // currencyBoxCost property decodes it.
        craftingConfig.fuzzedCurrencyBoxCost = FuzzedInt.Create(ref currencyBoxCoefficients, Util.BXmlInt(node.FindChild("currencyBoxConfig"), "cost", 0));
        craftingConfig.currencyBoxLootTable = Util.BXmlString(node.FindChild("currencyBoxConfig"), "lootTable", string.Empty);
        craftingConfig.currencyBoxTitleId = Util.BXmlString(node.FindChild("currencyBoxConfig"), "boxTitleId", string.Empty);
        craftingConfig.currencyBoxBaseSprite = Util.BXmlString(node.FindChild("currencyBoxConfig"), "boxBaseSprite", string.Empty);
        craftingConfig.currencyBoxTopOpen = Util.BXmlString(node.FindChild("currencyBoxConfig"), "boxTopOpen", string.Empty);
        craftingConfig.currencyBoxTopClosed = Util.BXmlString(node.FindChild("currencyBoxConfig"), "boxTopClosed", string.Empty);

        // Stored as a plain int, unlike the currency box cost.
        craftingConfig.rerollCost = Util.BXmlInt(node.FindChild("rerollConfig"), "cost", 0);

        return craftingConfig;
    }

}

/// <summary>
/// One craftable artifact category: what it costs and what it grants. Its gem cost and reward
/// amount are FuzzedInt values decoded with this class's own static coefficients.
/// </summary>
public class ArtifactCraftableCategory {

    private const int FAKE_RANDOM = 123456789;
    private const uint DELTA_XOR1 = 1814127439;
    private const uint DELTA_XOR2 = 2095707780;
    /// <summary>
    /// These coefficients are separate from the currency box ones, and both fuzzed fields of every
    /// category share them.
    /// </summary>
    public static FuzzingCoefficients craftCoefficients = new FuzzingCoefficients {
        random = FAKE_RANDOM,
        xor1 = DELTA_XOR1,
        xor2 = DELTA_XOR2
    };

    public ArtifactCategory category;

    public TagEnum costKey;
    public int cost;

    public TagEnum rewardKey;
    private FuzzedInt fuzzedGemCost;
    public int gemCost { 
        get { return fuzzedGemCost.Get(ref craftCoefficients); }
    }
    private FuzzedInt fuzzedRewardAmount;
    public int rewardAmount {
        get { return fuzzedRewardAmount.Get(ref craftCoefficients); }
    }
    
    public string spriteName;

    public ArtifactCraftableCategory () {
        // Gives both fuzzed fields an encoded 0 so that gemCost and rewardAmount return a value
        // even before GetByXml replaces them.
        fuzzedGemCost = FuzzedInt.Create(ref craftCoefficients, 0);
        fuzzedRewardAmount = FuzzedInt.Create(ref craftCoefficients, 0);
    }


    public static ArtifactCraftableCategory GetByXml (BXmlNode node) {
        ArtifactCraftableCategory category = new ArtifactCraftableCategory();

        // Case-insensitive parse. An empty or unknown "enum" attribute makes Enum.Parse throw,
        // which aborts loading the whole crafting config.
        category.category = (ArtifactCategory)System.Enum.Parse(typeof(ArtifactCategory), Util.BXmlString(node, "enum", string.Empty), true);

        category.costKey = Util.BXmlTagEnumNoEdit(node, "costKey");
        // The plain cost goes with costKey, while the gem cost is stored fuzzed below.
        category.cost = Util.BXmlInt(node, "cost", 0);

        category.fuzzedGemCost = FuzzedInt.Create(ref craftCoefficients, Util.BXmlInt(node, "gemCost", 0));

        category.rewardKey = Util.BXmlTagEnumNoEdit(node, "rewardKey");
        category.fuzzedRewardAmount = FuzzedInt.Create(ref craftCoefficients, Util.BXmlInt(node, "rewardAmount", 0));

        category.spriteName = Util.BXmlString(node, "spriteName", string.Empty);

        return category;
    }
}
