/*
 * Holds the outcome of one replayed battle: both player names, troop and resource tallies, and the
 * trophy, damage and star results. LoadObject fills the names and the three results from a keyed
 * dictionary and leaves both tallies empty.
 */
using System.Collections.Generic;

public class ReplaySummary
{
    public string attackerName;
    public string defenderName;

    public Dictionary<string, int> troopsExpended;
    public Dictionary<TagEnum, int> resourceDelta;
    public int trophyDelta;
    public int percentDamage;
    public int starsWon;

    public ReplaySummary()
    {
        troopsExpended = new Dictionary<string, int>();
        resourceDelta = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
    }

    public void LoadObject(Dictionary<string, object> data)
    {
        // A Base64 name under the "64" key wins over the plain key; if neither key exists, the
        // indexer throws KeyNotFoundException.
        if (data.ContainsKey("attackerName64"))
        {
            attackerName = Util.Base64Decode((string)data["attackerName64"]);
        }
        else
        {
            attackerName = data["attackerName"] as string;
        }

        if (data.ContainsKey("defenderName64"))
        {
            defenderName = Util.Base64Decode((string)data["defenderName64"]);
        }
        else
        {
            defenderName = data["defenderName"] as string;
        }

        // These unboxing casts throw InvalidCastException unless each value is a boxed int, so a
        // boxed long fails.
        trophyDelta = (int)data["trophyDelta"];
        percentDamage = (int)data["percentDamage"];
        starsWon = (int)data["starsWon"];
    }

    public object GetSaveObject()
    {
        return this;
    }
}
