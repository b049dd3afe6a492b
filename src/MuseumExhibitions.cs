/*
 * Loads museum wing names and artifact exhibitions from XML. Exhibitions are grouped by wing and
 * then by artifact category. Each exhibition is an ordered list of the museum level required to
 * unlock each of its slots. The query methods return defaults for an unknown wing, category or
 * slot instead of throwing: an empty string, a new empty dictionary, 0 or 1.
 */
using System.Collections.Generic;

public class MuseumExhibitionsConfig {

    /// <summary>
    /// The wing to category to exhibition nesting means each wing can hold at most one exhibition
    /// per category.
    /// </summary>
    private Dictionary<MuseumWing, Dictionary<ArtifactCategory, MuseumExhibitionConfig>> exhibitions;

    private Dictionary<MuseumWing, LocID> wingDisplayNames;

    //Used for both wings and exhibits so we only need to dig through wings once to find no missing artifact exhibitions.
    public Dictionary<MuseumWing, List<ArtifactCategory>> categories;

    public MuseumExhibitionsConfig () {

    }

    public static MuseumExhibitionsConfig GetByXml (BXmlNode node) {
        MuseumExhibitionsConfig exhibitionsConfig = new MuseumExhibitionsConfig();

        exhibitionsConfig.wingDisplayNames = new Dictionary<MuseumWing, LocID>();

        // A repeated wing enum makes Add throw ArgumentException.
        foreach (BXmlNode wingNode in node.FindChild("wings").FindChildren("wing")) {
            MuseumWing wing = (MuseumWing)System.Enum.Parse(typeof(MuseumWing), Util.BXmlString(wingNode, "enum", string.Empty), true);
            LocID displayName = Util.BXmlLocID(wingNode, "displayName", "displayNameID");

            exhibitionsConfig.wingDisplayNames.Add(wing, displayName);
        }


        exhibitionsConfig.exhibitions = new Dictionary<MuseumWing, Dictionary<ArtifactCategory, MuseumExhibitionConfig>>();
        exhibitionsConfig.categories = new Dictionary<MuseumWing, List<ArtifactCategory>>();
        foreach (BXmlNode exhibitionNode in node.FindChild("exhibitions").FindChildren("exhibition")) {
            MuseumExhibitionConfig exhibitionConfig = MuseumExhibitionConfig.GetByXml(exhibitionNode);

            // The first exhibition seen for a wing creates both the inner dictionary and the
            // category list, keeping the two maps keyed alike.
            if (!exhibitionsConfig.exhibitions.ContainsKey(exhibitionConfig.museumWing)) {
                exhibitionsConfig.exhibitions.Add(exhibitionConfig.museumWing, new Dictionary<ArtifactCategory, MuseumExhibitionConfig>());
                exhibitionsConfig.categories.Add(exhibitionConfig.museumWing, new List<ArtifactCategory>());
            }

            // A second exhibition for the same wing and category throws here, before the category
            // list is appended.
            exhibitionsConfig.exhibitions[exhibitionConfig.museumWing].Add(exhibitionConfig.category, exhibitionConfig);
            exhibitionsConfig.categories[exhibitionConfig.museumWing].Add(exhibitionConfig.category);
        }

        return exhibitionsConfig;
    }

    public string GetDisplayNameForWing (MuseumWing wing) {
        if (wingDisplayNames.ContainsKey(wing)) {
            LocID lockey = wingDisplayNames[wing];
            return LocMgr.instance.Get(lockey);
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the stored inner dictionary itself, so callers that change it change the config. An
    /// unknown wing gets a fresh empty dictionary on each call.
    /// </summary>
    public Dictionary<ArtifactCategory, MuseumExhibitionConfig> GetAllExhibitsForWing (MuseumWing museumWing) {
        if (exhibitions.ContainsKey(museumWing)) {
            return exhibitions[museumWing];
        }
        return new Dictionary<ArtifactCategory, MuseumExhibitionConfig>();
    }

    /// <summary>
    /// Counts every slot whatever its level requirement, and returns 0 for an unknown wing or
    /// category.
    /// </summary>
    public int GetNumExhibits (ArtifactCategory category, MuseumWing museumWing) {
        int numExhibits = 0;
        if (exhibitions.ContainsKey(museumWing)) {
            if (exhibitions[museumWing].ContainsKey(category)) {
                numExhibits = exhibitions[museumWing][category].museumReqs.Count;
            }
        }
        return numExhibits;
    }

    /// <summary>
    /// Counts slots whose requirement is above startingMuseumLevel and at or below museumLevel. For
    /// requirements [1, 3, 5] at level 4, the result is 2 with the default start of 0, and 1 with a
    /// start of 1.
    /// </summary>
    public int GetNumExhibitsAvailable (ArtifactCategory category, MuseumWing museumWing, int museumLevel, int startingMuseumLevel = 0) {

        int numExhibits = 0;

        Dictionary<ArtifactCategory, MuseumExhibitionConfig> exhibitionDictionary = GetAllExhibitsForWing(museumWing);

        if (exhibitionDictionary.ContainsKey(category)) {

            List<int> museumReqs = exhibitionDictionary[category].museumReqs;
            for (int i = 0; i < museumReqs.Count; i++) {
                if (museumReqs[i] <= museumLevel && museumReqs[i] > startingMuseumLevel) {
                    numExhibits++;
                }
            }
        }

        return numExhibits;
    }

    /// <summary>
    /// Falls back to level 1 when the wing or category is unknown or the slot is past the end. A
    /// negative slot still indexes the list and throws ArgumentOutOfRangeException.
    /// </summary>
    public int GetMuseumReq (ArtifactCategory category, int slot, MuseumWing museumWing) {
        int museumReq = 1;
        if (exhibitions.ContainsKey(museumWing)) {
            if (exhibitions[museumWing].ContainsKey(category)) {
                MuseumExhibitionConfig exhibit = exhibitions[museumWing][category];
                if (slot < exhibit.museumReqs.Count) {
                    museumReq = exhibit.museumReqs[slot];
                }
            }
        }
        return museumReq;
    }
}

public class MuseumExhibitionConfig {
    public ArtifactCategory category;
    public List<int> museumReqs;
    public MuseumWing museumWing;

    public MuseumExhibitionConfig () {

    }
    public static MuseumExhibitionConfig GetByXml (BXmlNode node) {
        MuseumExhibitionConfig exhibitionConfig = new MuseumExhibitionConfig();

        string museumWingKey = Util.BXmlString(node, "wing", string.Empty);
        exhibitionConfig.museumWing = (MuseumWing)System.Enum.Parse(typeof(MuseumWing), museumWingKey, true);

        exhibitionConfig.category = (ArtifactCategory)System.Enum.Parse(typeof(ArtifactCategory), Util.BXmlString(node, "category", string.Empty), true);

        exhibitionConfig.museumReqs = new List<int>();
        // Slot nodes are read in XML order, and that order becomes the slot index used by
        // GetMuseumReq.
        foreach (BXmlNode slotNode in node.FindChildren("slot")) {
            // A slot without museumReq gets 0. GetNumExhibitsAvailable never counts such a slot at
            // the default start level of 0, because 0 > 0 is false.
            int museumReq = Util.BXmlInt(slotNode, "museumReq", 0);
            exhibitionConfig.museumReqs.Add(museumReq);
        }

        return exhibitionConfig;
    }
}
