/*
 * Holds the lookup tables used to show artifacts. It maps categories, qualities and regions to
 * localization keys, maps categories to sprites, and maps each artifact's locId to its display
 * record. GetByXml fills every table from its matching XML section. Artifacts can sit under a
 * region inside a category or directly inside a category, and both kinds are merged into one
 * dictionary. The getters index the dictionaries directly, so an unconfigured key throws
 * KeyNotFoundException. Names are localized through LocMgr at call time, not at load.
 */
using System.Collections.Generic;

public class ArtifactDisplayConfig {

    private Dictionary<ArtifactCategory, LocID> categories;
    private Dictionary<ArtifactCategory, string> categorySprites;

    private Dictionary<ArtifactQuality, LocID> qualities;

    private Dictionary<ArtifactRegion, LocID> regions;

    /// <summary>
    /// Keyed by each ArtifactDisplay's int locId field, not by a LocID.
    /// </summary>
    private Dictionary<int, ArtifactDisplay> artifacts;

    public ArtifactDisplayConfig () {

    }

    public string GetCategoryDisplayName (ArtifactCategory category) {
        // Throws KeyNotFoundException for a category the XML did not list, or if GetByXml was
        // never run.
        LocID lockey = categories[category];
        return LocMgr.instance.Get(lockey);
    }

    public string GetQualityDisplayName (ArtifactQuality quality) {
        LocID lockey = qualities[quality];
        return LocMgr.instance.Get(lockey);
    }

    public string GetRegionDisplayName (ArtifactRegion region) {
        LocID lockey = regions[region];
        return LocMgr.instance.Get(lockey);
    }

    public string GetCategorySpriteName (ArtifactCategory category) {
        return categorySprites[category];
    }

    /// <summary>
    /// The argument is the artifact's int locId as read from XML.
    /// </summary>
    public ArtifactDisplay GetArtifactDisplay (int locId) {
        return artifacts[locId];
    }

    public static ArtifactDisplayConfig GetByXml (BXmlNode node) {
        ArtifactDisplayConfig artifactDisplay = new ArtifactDisplayConfig();

        artifactDisplay.categories = new Dictionary<ArtifactCategory, LocID>();
        artifactDisplay.categorySprites = new Dictionary<ArtifactCategory, string>();
        // Display names and sprites are added together per category node, so both dictionaries
        // always have the same keys. A repeated category makes Dictionary.Add throw
        // ArgumentException.
        foreach (BXmlNode categoryNode in node.FindChild("categories").FindChildren("category")) {
            ArtifactCategory category = (ArtifactCategory)System.Enum.Parse(typeof(ArtifactCategory), Util.BXmlString(categoryNode, "enum", string.Empty), true);
            LocID displayName = Util.BXmlLocID(categoryNode, "displayName", "displayNameID");
            string sprite = Util.BXmlString(categoryNode, "spriteName", string.Empty);

            artifactDisplay.categories.Add(category, displayName);
            artifactDisplay.categorySprites.Add(category, sprite);
        }

        artifactDisplay.qualities = new Dictionary<ArtifactQuality, LocID>();
        foreach (BXmlNode qualityNode in node.FindChild("qualities").FindChildren("quality")) {
            ArtifactQuality quality = (ArtifactQuality)System.Enum.Parse(typeof(ArtifactQuality), Util.BXmlString(qualityNode, "enum", string.Empty), true);
            LocID displayName = Util.BXmlLocID(qualityNode, "displayName", "displayNameID");

            artifactDisplay.qualities.Add(quality, displayName);
        }

        artifactDisplay.regions = new Dictionary<ArtifactRegion, LocID>();
        foreach (BXmlNode regionNode in node.FindChild("regions").FindChildren("region")) {
            ArtifactRegion region = (ArtifactRegion)System.Enum.Parse(typeof(ArtifactRegion), Util.BXmlString(regionNode, "enum", string.Empty), true);
            LocID displayName = Util.BXmlLocID(regionNode, "displayName", "displayNameID");

            artifactDisplay.regions.Add(region, displayName);
        }

        artifactDisplay.artifacts = new Dictionary<int, ArtifactDisplay>();
        // Each category is walked in two passes: first artifacts nested in regions, then those
        // placed directly under the category. Region and category values are not kept on the
        // artifact. A locId repeated anywhere in the section throws on Add.
        foreach (BXmlNode categoryNode in node.FindChild("artifacts").FindChildren("category")) {

            foreach (BXmlNode regionNode in categoryNode.FindChildren("region")) {
                foreach (BXmlNode artifactNode in regionNode.FindChildren("artifact")) {
                    ArtifactDisplay artifact = ArtifactDisplay.GetByXml(artifactNode);
                    int locIdOfArtifact = artifact.locId;
                    artifactDisplay.artifacts.Add(locIdOfArtifact, artifact);
                }
            }

            foreach (BXmlNode artifactNode in categoryNode.FindChildren("artifact")) {
                ArtifactDisplay artifact = ArtifactDisplay.GetByXml(artifactNode);
                int locIdOfArtifact = artifact.locId;
                artifactDisplay.artifacts.Add(locIdOfArtifact, artifact);
            }
        }




        return artifactDisplay;
    }
}

/// <summary>
/// Display data for one artifact, loaded from a single artifact node: names, sprite, atlas and two
/// ints.
/// </summary>
public class ArtifactDisplay {

    public int locId;

    /// <summary>
    /// The public string holds the raw XML text. GetDisplayName instead resolves the private LocID
    /// through LocMgr, and the description pair works the same way.
    /// </summary>
    public string displayName;
    private LocID displayNameID;
    public string description;
    private LocID descriptionID;

    public string spriteName;
    public string atlas;

    public int cell;
    public int mode;

    public ArtifactDisplay () {

    }

    public string GetDisplayName () {
        return LocMgr.instance.Get(displayNameID);
    }

    public string GetDescription () {
        return LocMgr.instance.Get(descriptionID);
    }

    public static ArtifactDisplay GetByXml (BXmlNode node) {
        ArtifactDisplay artifactDisplay = new ArtifactDisplay();

        artifactDisplay.locId = Util.BXmlInt(node, "locId"); 

        artifactDisplay.displayName = Util.BXmlString(node, "displayName", string.Empty);
        // The same "displayName" attribute is read twice: once as raw text, and once together with
        // "displayNameID" to build the localization key.
        artifactDisplay.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");
        artifactDisplay.description = Util.BXmlString(node, "description", string.Empty);
        artifactDisplay.descriptionID = Util.BXmlLocID(node, "description", "descriptionID");

        artifactDisplay.spriteName = Util.BXmlString(node, "spriteName", string.Empty);
        artifactDisplay.atlas = Util.BXmlString(node, "atlas", string.Empty);

        artifactDisplay.cell = Util.BXmlInt(node, "cell");
        artifactDisplay.mode = Util.BXmlInt(node, "mode");

        return artifactDisplay;
    }
}
