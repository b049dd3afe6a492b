/*
 * Loads one daily currency offer per XML node, each with a weekday, amount, cost, currency tag and
 * sprite. GetManyByXml sorts the offers by weekday. GetCurrentDailyCurrency then uses the login
 * day number directly as a list index. That index only picks the right offer when the list holds
 * exactly one entry per day, starting from Sunday.
 */
using System;
using System.Collections.Generic;

public class ArtifactDailyCurrencyConfig {

    public DayOfWeek day;
    
    private const int FAKE_RANDOM = 123456789;
    private const uint DELTA_XOR1 = 4153826759;
    private const uint DELTA_XOR2 = 3090467178;
    /// <summary>
    /// Shared by every daily offer. Amount and cost are both encoded and decoded with this one
    /// static object.
    /// </summary>
    public static FuzzingCoefficients dailyCoefficients = new FuzzingCoefficients {
        random = FAKE_RANDOM,
        xor1 = DELTA_XOR1,
        xor2 = DELTA_XOR2
    };
    
    private FuzzedInt fuzzedAmount;
    public int amount {
        get { return fuzzedAmount.Get(ref dailyCoefficients); }
    }
    private FuzzedInt fuzzedCost;
    public int cost {
        get { return fuzzedCost.Get(ref dailyCoefficients); }
    }

    public TagEnum currency;
    public string spriteName;

    public ArtifactDailyCurrencyConfig () {

    }

    public static ArtifactDailyCurrencyConfig GetByXml (BXmlNode node) {
        ArtifactDailyCurrencyConfig dailyCurrency = new ArtifactDailyCurrencyConfig();

        // The int is cast straight to DayOfWeek (Sunday is 0 through Saturday is 6). Nothing
        // checks the range, so 9 yields an undefined enum value.
        dailyCurrency.day = (DayOfWeek)Util.BXmlInt(node, "day");

        dailyCurrency.fuzzedAmount = FuzzedInt.Create(ref dailyCoefficients, Util.BXmlInt(node, "amount"));
        dailyCurrency.fuzzedCost = FuzzedInt.Create(ref dailyCoefficients, Util.BXmlInt(node, "cost"));

        dailyCurrency.currency = Util.BXmlTagEnumNoEdit(node, "currency");
        dailyCurrency.spriteName = Util.BXmlString(node, "spriteName", string.Empty);
        
        return dailyCurrency;
    }

    public static List<ArtifactDailyCurrencyConfig> GetManyByXml (BXmlNodeIterator nodes) {
        List<ArtifactDailyCurrencyConfig> configs = new List<ArtifactDailyCurrencyConfig>();
        foreach (BXmlNode node in nodes) {
            configs.Add(ArtifactDailyCurrencyConfig.GetByXml(node));
        }
        // Sorts ascending by day so that list position matches day number. List.Sort is not
        // stable, so duplicate days can end up in either order.
        configs.Sort(delegate (ArtifactDailyCurrencyConfig x, ArtifactDailyCurrencyConfig y) {
            return x.day.CompareTo(y.day);
        });
        return configs;
    }

    /// <summary>
    /// With day 3, returns the fourth sorted entry, which is Wednesday only if all seven days are
    /// configured. Returns null when the day number is negative or past the end of the list.
    /// </summary>
    public static ArtifactDailyCurrencyConfig GetCurrentDailyCurrency () {
        int day = Main.GetInstance().pm.sm.GetDayOfWeekOnLogin();
        if ((day < Main.gameConfig.artifactDailyCurrencyConfigs.Count) && (day >= 0)) {
            return Main.gameConfig.artifactDailyCurrencyConfigs[day];
        }
        return null;
    }
}
