/*
 * Holds the resources and time needed to upgrade an artifact of a given quality. GetManyByXml
 * loads one entry per node and indexes the entries by quality.
 */
using System.Collections.Generic;

public class ArtifactUpgradingConfig {
    public ArtifactQuality quality;

    public int shardCost;

    public TagEnum rareType;
    public int rareCost;
    public TagEnum rareType2;
    public int rareCost2;

    public double timeSeconds;

    public ArtifactUpgradingConfig () {

    }

    public static ArtifactUpgradingConfig GetByXml (BXmlNode node) {
        ArtifactUpgradingConfig upgradingConfig = new ArtifactUpgradingConfig();

        // The quality key comes from the "currentState" attribute. An empty or unknown value makes
        // Enum.Parse throw.
        upgradingConfig.quality = (ArtifactQuality)System.Enum.Parse(typeof(ArtifactQuality), Util.BXmlString(node, "currentState", string.Empty), true);

        upgradingConfig.shardCost = Util.BXmlInt(node, "shardCost");

        // The XML names end in 1, while the first pair of fields has no number.
        upgradingConfig.rareType = Util.BXmlTagEnumNoEdit(node, "rareType1");
        upgradingConfig.rareCost = Util.BXmlInt(node, "rareCost1");
        upgradingConfig.rareType2 = Util.BXmlTagEnumNoEdit(node, "rareType2");
        upgradingConfig.rareCost2 = Util.BXmlInt(node, "rareCost2");

        upgradingConfig.timeSeconds = Util.BXmlDouble(node, "timeSeconds");

        return upgradingConfig;
    }

    public static Dictionary<ArtifactQuality, ArtifactUpgradingConfig> GetManyByXml (BXmlNodeIterator nodes) {
        Dictionary<ArtifactQuality, ArtifactUpgradingConfig> configs = new Dictionary<ArtifactQuality, ArtifactUpgradingConfig>();
        foreach (BXmlNode node in nodes) {
            ArtifactUpgradingConfig config = ArtifactUpgradingConfig.GetByXml(node);
            // A quality that appears twice throws ArgumentException, so there is exactly one
            // upgrade entry per quality.
            configs.Add(config.quality, config);
        }
        return configs;
    }
}
