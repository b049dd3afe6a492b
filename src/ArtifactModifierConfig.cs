/*
 * Describes one artifact stat modifier: its tag, id, math type, base amount, growth rate, sprite
 * and display name. IsNegative, GetPrefix and GetSuffix derive the sign and unit shown beside a
 * value from the math type. GetManyByXml loads every modifier node into a dictionary keyed by
 * modifierId.
 */
using System.Collections.Generic;

public class ArtifactModifierConfig {

    public TagEnum tag;
    
    public int modifierId;
    
    /// <summary>
    /// The enum names are matched case-insensitively against the XML "mathType" text.
    /// </summary>
    public enum MathType {
        flat_add,
        flat_subtract,
        percent_add,
        percent_subtract
    }
    public MathType mathType;

    public float baseAmount;
    public float growthRate;
    public string spriteName;
    public string displayName;

    private LocID displayNameID;

    public ArtifactModifierConfig () {
    }

    public string GetDisplayName () {
        string str = LocMgr.instance.Get(displayNameID);
        return str;
    }

    public bool IsNegative () {
        return mathType == MathType.percent_subtract || mathType == MathType.flat_subtract;
    }

    /// <summary>
    /// For example, percent_subtract gives "-" and "%", and flat_add gives "+" and no suffix, so a
    /// value would read "+5" or "-5%".
    /// </summary>
    public string GetPrefix () {
        string prefix = "+";
        if (IsNegative()) {
            prefix = "-";
        }
        return prefix;
    }

    public string GetSuffix () {
        string suffix = "%";
        if (mathType == MathType.flat_add || mathType == MathType.flat_subtract) {
            suffix = string.Empty;
        }
        return suffix;
    }

    public static ArtifactModifierConfig GetByXml (BXmlNode node) {
        ArtifactModifierConfig artifactModifier = new ArtifactModifierConfig();

        artifactModifier.tag = Util.BXmlTagEnumNoEdit(node, "tag");
        artifactModifier.modifierId = Util.BXmlInt(node, "modifierId");

        artifactModifier.baseAmount = Util.BXmlFloat(node, "baseAmount");
        artifactModifier.growthRate = Util.BXmlFloat(node, "growthRate");

        // An absent or empty mathType falls back to percent_add. Any text that is not an enum name
        // makes Enum.Parse throw.
        string mathTypeString = Util.BXmlString(node, "mathType", string.Empty);
        if (mathTypeString != string.Empty) {
            artifactModifier.mathType = (MathType)System.Enum.Parse(typeof(MathType), mathTypeString, true);
        } else {
            artifactModifier.mathType = MathType.percent_add;
        }

        artifactModifier.spriteName = Util.BXmlString(node, "spriteName", string.Empty);

        artifactModifier.displayName = Util.BXmlString(node, "displayName", string.Empty);
        artifactModifier.displayNameID = Util.BXmlLocID(node, "displayName", "displayNameID");

        return artifactModifier;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if two nodes share a modifierId, so every id must be
    /// unique.
    /// </summary>
    public static Dictionary<int, ArtifactModifierConfig> GetManyByXml (BXmlNodeIterator nodes) {
        Dictionary<int, ArtifactModifierConfig> configs = new Dictionary<int, ArtifactModifierConfig>();
        foreach (BXmlNode node in nodes) {
            ArtifactModifierConfig config = ArtifactModifierConfig.GetByXml(node);
            configs.Add(config.modifierId, config);
        }
        return configs;
    }
}
