/*
 * Reads a troop-zone helper's size, weight and two flags from a config node, with missing values
 * defaulting to 0 and false.
 */
using UnityEngine;

public class TroopZoneHelperConfig
{
    public int size;
    public bool isAddingNoTroopZone;
    public bool isVisibleObject;
    public int weight;

    public TroopZoneHelperConfig(BXmlNode config)
    {
        size = Util.BXmlInt(config, "size", 0);
        isAddingNoTroopZone = Util.BXmlBool(config, "isAddingNoTroopZone", false);
        isVisibleObject = Util.BXmlBool(config, "isVisibleObject", false);
        weight = Util.BXmlInt(config, "weight", 0);
    }
}
