/*
 * Builds analytics event filters from XML. GetByXml reads a node's event name and turns its rule
 * children into a map from parameter to value. GetManyByXml runs it on each node of an iterator
 * and keeps them in document order.
 */
using System.Collections.Generic;

public class AnalyticsFilterConfig
{
    public string eventType;
    public Dictionary<string, string> rules;

    public AnalyticsFilterConfig() { }
    public static AnalyticsFilterConfig GetByXml(BXmlNode node)
    {
        AnalyticsFilterConfig afc = new AnalyticsFilterConfig();
        afc.eventType = Util.BXmlString(node, "event");
        afc.rules = new Dictionary<string, string>();
        foreach (BXmlNode ruleNode in node.FindChildren("rule"))
        {
            string parameter = Util.BXmlString(ruleNode, "parameter");
            string value = Util.BXmlString(ruleNode, "value");
            // Indexer assignment means a repeated parameter keeps the value from its last rule
            // instead of throwing.
            afc.rules[parameter] = value;
        }
        return afc;
    }

    public static List<AnalyticsFilterConfig> GetManyByXml(BXmlNodeIterator nodes)
    {
        List<AnalyticsFilterConfig> afcs = new List<AnalyticsFilterConfig>();
        foreach (BXmlNode node in nodes)
        {
            AnalyticsFilterConfig afc = AnalyticsFilterConfig.GetByXml(node);
            afcs.Add(afc);
        }
        return afcs;
    }
}
