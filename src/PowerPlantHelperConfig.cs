/*
 * Parses power-plant settings from a config node: a resource cost key, a fuzzed maximum
 * defense-use count, an AoE damage percent and two per-building maps of effect tags. Each "tag"
 * child under "buildingEffects" names a building and, optionally, a normal effect and a boosted
 * effect. Both maps get an entry for every building named, even when its effects are NULL, so a
 * lookup by any listed building finds a list.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerPlantHelperConfig
{
    private const int FAKE_RANDOM = 123456789;
    private const uint DELTA_XOR1 = 3482999850u;
    private const uint DELTA_XOR2 = 2482751254u;
    
    public TagEnum resourceCostKey;
    private FuzzedInt fuzzedMaxDefenseUses;
    public float aoeDamagePercent;
    public Dictionary<TagEnum, List<TagEnum>> buildingEffects;
    public Dictionary<TagEnum, List<TagEnum>> buildingBoostedEffects;

    public static FuzzingCoefficients boostCoefficients = new FuzzingCoefficients
    {
        random = 123456789,
        xor1 = 3482999850u,
        xor2 = 2482751254u
    };

    public PowerPlantHelperConfig(BXmlNode config)
    {
        // The fuzzed field starts at 0; the maxDefenseUses setter two lines below then overwrites
        // it with the configured value.
        this.fuzzedMaxDefenseUses = FuzzedInt.Create(ref PowerPlantHelperConfig.boostCoefficients, 0);
        this.resourceCostKey = Util.BXmlTagEnumNoEdit(config, "resourceCostKey");
        this.maxDefenseUses = Util.BXmlInt(config, "maxDefenseUses", 0);
        this.aoeDamagePercent = Util.BXmlFloat(config, "AoeDamagePercent", 0.0f);
        this.buildingEffects =
            new Dictionary<TagEnum, List<TagEnum>>((IEqualityComparer<TagEnum>) TagEnumComparer.Instance);
        this.buildingBoostedEffects =
            new Dictionary<TagEnum, List<TagEnum>>((IEqualityComparer<TagEnum>) TagEnumComparer.Instance);
        // Example: two rows for building b, one with effect A and no boostedEffect and one with
        // effect B and boostedEffect C, give buildingEffects[b] = [A, B] and
        // buildingBoostedEffects[b] = [C].
        foreach (BXmlNode current in config.FindChild("buildingEffects").FindChildren("tag"))
        {
            TagEnum key = Util.BXmlTagEnumNoEdit(current, "building");
            if (!this.buildingEffects.ContainsKey(key))
                this.buildingEffects.Add(key, new List<TagEnum>());
            if (!this.buildingBoostedEffects.ContainsKey(key))
                this.buildingBoostedEffects.Add(key, new List<TagEnum>());
            TagEnum tagEnum = Util.BXmlTagEnumNoEdit(current, "effect");
            TagEnum tagEnum2 = Util.BXmlTagEnumNoEdit(current, "boostedEffect");
            if (tagEnum != TagEnum.NULL)
                this.buildingEffects[key].Add(tagEnum);
            if (tagEnum2 != TagEnum.NULL)
                this.buildingBoostedEffects[key].Add(tagEnum2);
        }
    }

    public int maxDefenseUses
    {
        get => fuzzedMaxDefenseUses.Get(ref boostCoefficients);
        set => fuzzedMaxDefenseUses = FuzzedInt.Create(ref boostCoefficients, value);
    }
}
