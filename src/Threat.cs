/*
 * Loads the threat calculation settings: warning and active thresholds, a reload animation time
 * and a ThreatType for each type tag. Each ThreatType records where its value comes from, a
 * multiplier, an optional flat amount and tags that exempt an entity. The ThreatHelperConfig
 * constructor parses the threatType children and also assigns its dictionary to a static field.
 * The static view therefore always points at the most recently constructed config.
 */
using System.Collections.Generic;


/*************************************************************** 
 * 
 * The configuration for an individual tag type. 
 * 
 * 
 ************************************************************** */

public class ThreatType {
    public enum SourceType {
        PopValue,
        MercValue,
        General,
        TroopLevel,
        Invalid
    }
    /// <summary>
    /// Stays Invalid when the "source" text is absent or matches none of the four cases below.
    /// </summary>
    public SourceType sourceType = SourceType.Invalid;

    public float multiplier;
    public float flat;
    List<TagEnum> excludeTags;

    public ThreatType () {

    }

    public static ThreatType GetFromXML (BXmlNode itemNode) {

        ThreatType tt = new ThreatType();

        tt.multiplier = Util.BXmlFloat(itemNode, "multiplier", 0);

        switch (Util.BXmlString(itemNode, "source", string.Empty)) {
            case "popValue":
                tt.sourceType = SourceType.PopValue;
                break;
            case "mercValue":
                tt.sourceType = SourceType.MercValue;
                break;
            case "troopLevel":
                tt.sourceType = SourceType.TroopLevel;
                break;
            // The XML value "max" maps to General, which is the only source that reads a flat
            // amount.
            case "max":
                tt.sourceType = SourceType.General;
                break;
        }

        if (tt.sourceType == SourceType.General) {
            tt.flat = Util.BXmlFloat(itemNode, "flat", 0);
        }

        tt.excludeTags = new List<TagEnum>();

        // Every descendant node, at any depth, contributes one tag from its "type" attribute.
        foreach (BXmlNode excNode in itemNode.AllDescendents) {
            tt.excludeTags.Add(Util.BXmlTagEnumNoEdit(excNode, "type"));
        }
        return tt;
    }

    /// <summary>
    /// True as soon as the entity has any excluded tag. An empty list always gives false.
    /// </summary>
    public bool IsExcluded (EntityController ec) {

        foreach (TagEnum tag in excludeTags) {
            if (ec.HasTag(tag)) {
                return true;
            }
        }
        return false;

    }

    public List<TagEnum> GetExcludedTags () {
        // Returns the stored list, not a copy, so changes to it affect IsExcluded.
        return excludeTags;
    }

}

/*************************************************************** 
 * 
 * The main configuration for calculation of threat. 
 * 
 * 
 ************************************************************** */

public class ThreatHelperConfig {
    /// <summary>
    /// Static, so every caller sees the dictionary from the last ThreatHelperConfig that was
    /// constructed.
    /// </summary>
    public static Dictionary<TagEnum, ThreatType> threatTypesByTagEnum;
    public Dictionary<TagEnum, ThreatType> threatLevelsByType;

    public int warningThreshold;
    public int activeThreshold;
    public float reloadAnimTime;

    public ThreatHelperConfig (BXmlNode config) {

        warningThreshold = Util.BXmlInt(config, "warningThreshold");
        activeThreshold = Util.BXmlInt(config, "activeThreshold");
        // Built with TagEnumComparer.Instance instead of the default comparer for the key type.
        threatLevelsByType = new Dictionary<TagEnum, ThreatType>(TagEnumComparer.Instance);
        reloadAnimTime = Util.BXmlFloat(config, "reloadAnimTime");


        foreach (BXmlNode threatNode in  config.FindChildren("threatType")) {
            TagEnum typeTag = Util.BXmlTagEnumNoEdit(threatNode, "type");
            ThreatType threat = ThreatType.GetFromXML(threatNode);
            // Indexer assignment, so a repeated type tag overwrites the earlier entry instead of
            // throwing.
            threatLevelsByType[typeTag] = threat;

        }

        // Assigns the same dictionary instance, not a copy, so the static and instance fields stay
        // identical.
        threatTypesByTagEnum = threatLevelsByType;

    }

}
