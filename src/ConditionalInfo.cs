/*
 * Tracks progress toward sets of server-defined conditions and decides whether every condition in
 * a set has been met. SetFromServer builds new ConditionalData targets from a server dictionary or
 * merges the data into existing ones. The two Update overloads add counts or threshold hits for a
 * condition id. They also restart the progress window when its time span or session count has run
 * out. HasMetConditionals then checks every target. All counters and the last-update time pass
 * through FuzzedInt and FuzzedLong with the one static conditionalCoefficients, and every read and
 * write here passes that same instance. GetSaveObject and LoadObject turn a string-keyed
 * dictionary of ConditionalInfo into plain lists and dictionaries and back.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// A single condition, made of its id, an optional text value, a threshold, and a current and a
/// target count. Both counts start at 0 and extraThreshold starts at -1, which the save code treats
/// as having no threshold.
/// </summary>
public class ConditionalData
{
    public ConditionalID target;
    /// <summary>
    /// Passed to PromoConfig as a sale or package id. For MinCrownThreshold it holds the marker
    /// "1", which is set when the gem total exceeds the threshold and cleared when Update counts
    /// it.
    /// </summary>
    public string extraData;

    FuzzedInt fuzzedCurrentFrequency;
    FuzzedInt fuzzedTargetFrequency;
    /// <summary>
    /// Set by SetFromServer from PromoConfig for new targets. HasMetConditionals compares it with
    /// extraData for PackageExpired.
    /// </summary>
    public string currentPackageId;
    //just for threshold conditionals
    public int extraThreshold;

    public ConditionalData ()
    {
        target = ConditionalID.None;
        extraThreshold = -1;
        fuzzedCurrentFrequency = FuzzedInt.Create(ref ConditionalInfo.conditionalCoefficients, 0);
        fuzzedTargetFrequency = FuzzedInt.Create(ref ConditionalInfo.conditionalCoefficients, 0);
    }

    /// <summary>
    /// Both counts are decoded through the shared coefficients on every access, and no plain copy
    /// is kept.
    /// </summary>
    public int currentFrequency
    {
        get
        {
            return fuzzedCurrentFrequency.Get(ref ConditionalInfo.conditionalCoefficients);
        }
    }
    public int targetFrequency
    {
        get
        {
            return fuzzedTargetFrequency.Get(ref ConditionalInfo.conditionalCoefficients);
        }
    }

    /// <summary>
    /// Replaces the target count only when a "frequency" key is present. Otherwise the previous
    /// target is kept, which is 0 for a new object. Convert.ToInt32 throws on a value it cannot
    /// convert.
    /// </summary>
    public void SetTotalFrequencyFromServer(Dictionary<string, object> data)
    {
        object value;
        if (data.TryGetValue("frequency", out value))
        {
            fuzzedTargetFrequency = FuzzedInt.Create(ref ConditionalInfo.conditionalCoefficients, Convert.ToInt32(value));
        }
    }

    public void ResetCurrentFrequency()
    {
        fuzzedCurrentFrequency = FuzzedInt.Create(ref ConditionalInfo.conditionalCoefficients, 0);
    }

    /// <summary>
    /// Builds a new FuzzedInt from the old one plus amount. A negative amount lowers the count.
    /// </summary>
    public void UpdateCurrentFrequency(int amount)
    {
        fuzzedCurrentFrequency = FuzzedInt.CreateAndAdd(ref ConditionalInfo.conditionalCoefficients, fuzzedCurrentFrequency, amount);
    }
}

/// <summary>
/// Groups the targets of one condition set with its window. The window is either a time span in
/// seconds (fulfillDuration) or a number of sessions (fulfillSessionTotalAmount). A session total
/// above 0 puts Update into session mode.
/// </summary>
public class ConditionalInfo
{
    public int fulfillDuration { get; private set; }
    public int fulfillSessionTotalAmount { get; private set; }
    public int currentFullfillSessionAmount { get; private set; }

    List<ConditionalData> targets;
    /// <summary>
    /// Start of the current window, stored as the unwarped time times 1000 and truncated to a long.
    /// GetLastTime divides by 1000 again, so 12.3456 is stored as 12345 and read back as 12.345.
    /// </summary>
    FuzzedLong fuzzedLastTime;

    const int FAKE_RANDOM = 123456789;
    const uint DELTA_XOR1 = 0x38d881b9;
    const uint DELTA_XOR2 = 0x33ad48f0;

    /// <summary>
    /// Shared by every ConditionalData and ConditionalInfo. Values created with it are also read
    /// back with it.
    /// </summary>
    public static FuzzingCoefficients conditionalCoefficients = new FuzzingCoefficients()
    {
        random = FAKE_RANDOM,
        xor1 = DELTA_XOR1,
        xor2 = DELTA_XOR2
    };

    public ConditionalInfo()
    {
        targets = new List<ConditionalData>();
        // A new object starts its window now, so a freshly built set does not count as expired.
        fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long)(Main.getUnwarpedTime() * 1000.0));
    }

    /// <summary>
    /// Combines all targets with AND, so an empty list returns true. SaleExpired passes only when
    /// its count is exactly 1 and the sale no longer exists. PackageExpired passes when the stored
    /// package id equals extraData and the package is gone. Other targets pass when the current
    /// count reaches the target, so 3 of 5 fails and 5 of 5 passes.
    /// </summary>
    public bool HasMetConditionals ()
    {
        bool metConditionals = true;

        foreach (var target in targets)
        {
            bool isExpiration = SaleCondition.IsExpiration(target.target);
            if (isExpiration)
            {
                bool hasSale = PromoConfig.HasSale(target.extraData);
                bool hasPackage = PromoConfig.HasPackage(target.extraData);
                bool hasExpiredThreshold = target.target == ConditionalID.SaleExpired;
                bool hasExpiredPackageThreshold = target.target == ConditionalID.PackageExpired;

                var packageMatch = target.currentPackageId == target.extraData;
                metConditionals &= (hasExpiredThreshold && !hasSale && target.currentFrequency == 1) || (hasExpiredPackageThreshold && packageMatch && !hasPackage);

            }
            else
            {
                metConditionals &= target.currentFrequency >= target.targetFrequency;
            }
        }

        return metConditionals;
    }

    public List<ConditionalData> GetTargets()
    {
        return targets;
    }

    //populate
    public void SetFromServer(Dictionary<string, object> data)
    {
        // trackBySession is read first because it decides where conditionDuration goes: into the
        // session total in session mode, otherwise into the duration in seconds.
        object value;
        bool trackBySession = false;

        if (data.TryGetValue("trackBySession", out value))
        {
            trackBySession = bool.Parse(value.ToString());
        }

        if (data.TryGetValue("conditionDuration", out value))
        {
            if (trackBySession)
            {
                fulfillSessionTotalAmount = int.Parse(value.ToString());
            }
            else
            {
                fulfillDuration = int.Parse(value.ToString());
            }
        }

        if (data.TryGetValue("conditions", out value))
        {
            // The conditions must arrive as a Dictionary<string, object>[]. Any other shape makes
            // the cast return null, and the list is then ignored.
            Dictionary<string, object>[] conditions = value as Dictionary<string, object>[];

            if (conditions != null)
            {
                foreach (Dictionary<string, object> condition in conditions)
                {
                    ConditionalID conditionId = ConditionalID.None;
                    string extraData = string.Empty;

                    if (condition.TryGetValue("conditionID", out value))
                    {
                        conditionId = (ConditionalID)Convert.ToInt32(value);
                    }

                    if (condition.TryGetValue("extraData", out value))
                    {
                        // In session mode a last-time-since condition carries hours in extraData
                        // and sets the window length instead, so "2" gives 7200 seconds. Its
                        // extraData local then stays empty.
                        if (trackBySession && SaleCondition.IsLastTimeSince(conditionId))
                        {
                            fulfillDuration = int.Parse(value.ToString()) * 3600;
                        }
                        else
                        {
                            extraData = value as string;
                        }
                    }

                    ConditionalData data1 = null;
                    // Entries without a conditionID are dropped.
                    if (conditionId != ConditionalID.None)
                    {
                        bool found = false;
                        // Merges into an existing target with the same id. A threshold condition
                        // matches only when the parsed threshold equals the stored one, and a
                        // threshold that fails to parse is logged but still treated as a match.
                        // Other conditions match when the stored extraData is empty or equal to
                        // the incoming value.
                        for (int i = 0; i < targets.Count; i++)
                        {
                            if (conditionId == targets[i].target)
                            {
                                if (SaleCondition.ReqExtraThreshold(conditionId))
                                {
                                    int threshold;
                                    if (int.TryParse(extraData, out threshold))
                                    {
                                        if(targets[i].extraThreshold != threshold)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        DBG.Log("[ERROR] Unable to parse out the threshold for " + conditionId.ToString() + " from " + extraData);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(targets[i].extraData) && targets[i].extraData != extraData)
                                {
                                    continue;
                                }

                                data1 = targets[i];
                                data1.SetTotalFrequencyFromServer(condition);

                                //initialising conditional persisting across sessions
                                if (targets[i].currentFrequency < 1 && SaleCondition.IsExpiration(targets[i].target) && PromoConfig.HasSale(targets[i].extraData))
                                {
                                    targets[i].UpdateCurrentFrequency(1);
                                }
                                //need to check mincrown and if we meet the threshold and it has not been updated. If we don't update it here we wouldn't know the gem threshold requirement is met
                                if (conditionId == ConditionalID.MinCrownThreshold && targets[i].extraThreshold > -1 && Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) > targets[i].extraThreshold)
                                {
                                    // Only a gem total strictly above the threshold sets the
                                    // marker: with a threshold of 100, 100 gems leaves it unset
                                    // and 101 sets it.
                                    targets[i].extraData = "1";
                                }

                                found = true;
                                // Stops at the first match, so when ids are duplicated only one
                                // target is updated per incoming condition.
                                break;
                            }
                        }

                        if (!found)
                        {
                            // With no match, a new target is built and appended.
                            data1 = new ConditionalData();
                            data1.target = conditionId;
                            if (SaleCondition.ReqExtraThreshold(conditionId)) //Get and set threshold value
                            {
                                // On failure TryParse writes 0 into extraThreshold, which replaces
                                // the -1 default.
                                if (int.TryParse(extraData, out data1.extraThreshold))
                                {
                                    if (conditionId == ConditionalID.MinCrownThreshold && Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) > data1.extraThreshold)
                                    {
                                        data1.extraData = "1";
                                    }
                                }
                                else
                                {
                                    DBG.Log("[ERROR] Unable to parse out the threshold for " + conditionId.ToString() + " from " + extraData);
                                }
                            }
                            else
                            {
                                data1.extraData = extraData;
                            }
                            data1.SetTotalFrequencyFromServer(condition);
                            // Looked up from the raw extraData, including for threshold conditions
                            // whose own extraData is not taken from it.
                            data1.currentPackageId = PromoConfig.GetCurrentPackageIdByTargetId(extraData);
                            //initialising conditional persisting across sessions
                            if (SaleCondition.IsExpiration(data1.target) && PromoConfig.HasSale(data1.extraData))
                            {
                                data1.UpdateCurrentFrequency(1);
                            }
                            targets.Add(data1);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts one session when at least one target has made progress. The break keeps it to at most
    /// one per call.
    /// </summary>
    public void UpdateFulfillSessionAmount()
    {
        foreach (var item in targets)
        {
            if (item.currentFrequency > 0)
            {
                currentFullfillSessionAmount++;
                break;
            }
        }
    }

    /// <summary>
    /// Matches by id. extraData is compared only when ReqExtraData requires it, and in that case a
    /// null or empty argument never matches.
    /// </summary>
    public bool ContainsCondition(ConditionalID conditional, string extraData)
    {
        bool reqExtraData = SaleCondition.ReqExtraData(conditional);

        foreach (var item in targets)
        {
            bool hasExtraData = !string.IsNullOrEmpty(extraData) && item.extraData == extraData;
            if (item.target == conditional && (!reqExtraData || hasExtraData))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true only for ids that need a threshold and appear in the list. Any other id returns
    /// false, even when it is present.
    /// </summary>
    public bool ContainsCondition(ConditionalID conditional)
    {
        if (SaleCondition.ReqExtraThreshold(conditional))
        {
            foreach (var item in targets)
            {
                if (item.target == conditional)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Before counting, checks whether the window has run out. In time mode that happens when the
    /// last time plus fulfillDuration is before now: last 1000, duration 3600 and now 5000 give
    /// 4600 &lt; 5000, so the window resets. In session mode it happens when the session count has
    /// reached its total, which sets that count back to zero.
    /// </summary>
    public void Update(ConditionalID id, int amount, string extraData)
    {
        bool isFullfillSession = fulfillSessionTotalAmount > 0;
        bool isMaxFullfillSessionAmount = isFullfillSession && currentFullfillSessionAmount >= fulfillSessionTotalAmount;
        bool shouldResetTimeData = !isFullfillSession && GetLastTime() + fulfillDuration < Main.getUnwarpedTime();

        if (shouldResetTimeData)
        {
            DBG.Log("Should reset time for condition: " + id.ToString());
            fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long)(Main.getUnwarpedTime() * 1000.0));
        }
        else if (isMaxFullfillSessionAmount)
        {
            currentFullfillSessionAmount = 0;
        }

        // A reset clears the count of every target, not only those matching id, and it happens
        // before the match test.
        for (int i = 0; i < targets.Count; i++)
        {
            var item = targets[i];

            if (shouldResetTimeData || isMaxFullfillSessionAmount)
            {
                item.ResetCurrentFrequency();
            }

            // Ids that need extraData also require a non-empty extraData equal to the target's.
            if (item.target != id ||
                (SaleCondition.ReqExtraData(id) && (string.IsNullOrEmpty(extraData) || item.extraData != extraData)))
            {
                continue;
            }

            bool isLastTimeSince = SaleCondition.IsLastTimeSince(item.target);
            bool isResetCounter = SaleCondition.ReqReset(item.target);

            // Last-time-since targets add amount only in session mode, and only once the duration
            // has passed since the last time. In either mode the last time is restamped to now.
            if (isLastTimeSince)
            {
                if (fulfillSessionTotalAmount > 0 && GetLastTime() + fulfillDuration < Main.getUnwarpedTime())
                {
                    item.UpdateCurrentFrequency(amount);
                }
                    
                fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long)(Main.getUnwarpedTime() * 1000.0));
            }
            else if (isResetCounter)
            {
                // Targets whose counter resets keep only the latest amount.
                item.ResetCurrentFrequency();
                item.UpdateCurrentFrequency(amount);
            }
            else
            {
                // In time mode, the first count for a target starts the window.
                if (!isFullfillSession && item.currentFrequency == 0)
                {
                    fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long)(Main.getUnwarpedTime() * 1000.0));
                }

                item.UpdateCurrentFrequency(amount);
            }
        }
    }

    /// <summary>
    /// Uses the same window reset as the other overload, then counts one hit per matching target
    /// when comparisonValue crosses extraThreshold. CompareLess ids need a value &lt;= the
    /// threshold and CompareMore ids need a value &gt;= it, so CompareMore with threshold 50 counts
    /// 60 but not 40. No extraData check is made here.
    /// </summary>
    public void Update(ConditionalID id, int comparisonValue)
    {
        bool isFullfillSession = fulfillSessionTotalAmount > 0;
        bool isMaxFullfillSessionAmount = isFullfillSession && currentFullfillSessionAmount >= fulfillSessionTotalAmount;
        bool shouldResetTimeData = !isFullfillSession && GetLastTime() + fulfillDuration < Main.getUnwarpedTime();

        if (shouldResetTimeData)
        {
            DBG.Log("Should reset time for condition: " + id.ToString());
            fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long)(Main.getUnwarpedTime() * 1000.0));
        }
        else if (isMaxFullfillSessionAmount)
        {
            currentFullfillSessionAmount = 0;
        }

        for (int i = 0; i < targets.Count; i++)
        {
            var item = targets[i];

            if (shouldResetTimeData || isMaxFullfillSessionAmount)
            {
                item.ResetCurrentFrequency();
            }

            if (item.target != id)
            {
                continue;
            }

            if (!isFullfillSession && item.currentFrequency == 0)
            {
                fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long)(Main.getUnwarpedTime() * 1000.0));
            }

            bool hasMoreCompareValue = SaleCondition.CompareLess(item.target);
            bool hasLowerCompareValue = SaleCondition.CompareMore(item.target);
            bool isMinCrownThreshold = item.target == ConditionalID.MinCrownThreshold;

            if ((hasMoreCompareValue && comparisonValue <= item.extraThreshold) ||
                (hasLowerCompareValue && comparisonValue >= item.extraThreshold))
            {
                if (isMinCrownThreshold)
                {
                    // MinCrownThreshold counts only while its "1" marker is set, and it clears the
                    // marker, so one hit is counted per marker.
                    if (!string.IsNullOrEmpty(item.extraData))
                    {
                        item.extraData = string.Empty;
                        item.UpdateCurrentFrequency(1);
                    }
                }
                else
                {
                    item.UpdateCurrentFrequency(1);
                }
            }
        }
    }

    /// <summary>
    /// Restores state after loading. A SaleExpired target whose sale still exists and whose count
    /// is below 1 gets a count of 1, as SetFromServer does. Otherwise, a MinCrownThreshold target
    /// whose gem total is above its threshold gets its marker.
    /// </summary>
    public void InitAdditionalData()
    {
        foreach (var item in targets)
        {
            if (item.target == ConditionalID.SaleExpired && item.currentFrequency < 1 && PromoConfig.HasSale(item.extraData))
            {
                item.UpdateCurrentFrequency(1);
            }
            else if (item.target == ConditionalID.MinCrownThreshold && item.extraThreshold > -1 && Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) > item.extraThreshold) // need to check it for min crown conditional because event occurs only once
            {
                item.extraData = "1";
            }
        }
    }

    /// <summary>
    /// Sets only the MinCrownThreshold marker. Targets whose extraThreshold is still -1 are
    /// skipped.
    /// </summary>
    public void InitMinCrownThreshold()
    {
        foreach (var item in targets)
        {
            if (item.target == ConditionalID.MinCrownThreshold && item.extraThreshold > -1 && Main.GetInstance().pm.GetTotalStat(TagEnum.GEMS) > item.extraThreshold) 
            {
                item.extraData = "1";
            }
        }
    }

    public double GetLastTime ()
    {
        return fuzzedLastTime.Get(ref conditionalCoefficients) / 1000.0;
    }

    /// <summary>
    /// Writes one dictionary per entry, with uniqueId taken from the key. lastTime,
    /// currentSessions, amount, extraData, currentPackageId and extraThreshold are written only
    /// when positive, non-empty or above -1. currentSessions and extraThreshold go out as ints and
    /// the rest as strings; LoadObject parses every field through ToString, so both forms load.
    /// </summary>
    public static object GetSaveObject(Dictionary<string, ConditionalInfo> dataList)
    {
        using (new ScopeProfiler("ConditionalData.GetSaveObject()", ProfileCategory.Serialization, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (var pair in dataList)
            {
                var item = pair.Value;
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict["uniqueId"] = pair.Key;

                double lastTime = pair.Value.GetLastTime();
                if (lastTime > 0)
                {
                    dict["lastTime"] = lastTime.ToString();
                }

                int currentSessions = pair.Value.currentFullfillSessionAmount;
                if (currentSessions > 0)
                {
                    dict["currentSessions"] = currentSessions;
                }

                List<Dictionary<string, object>> targets = new List<Dictionary<string, object>>();

                foreach (var target in item.targets)
                {
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    // The id is written as its integer value in text.
                    data["target"] = ((int)target.target).ToString();

                    if (!string.IsNullOrEmpty(target.extraData))
                    {
                        data["extraData"] = target.extraData;
                    }

                    int amount = target.currentFrequency;
                    if (amount > 0)
                    {
                        data["amount"] = amount.ToString();
                    }

                    if (!string.IsNullOrEmpty(target.currentPackageId))
                    {
                        data["currentPackageId"] = target.currentPackageId;
                    }

                    if (target.extraThreshold > -1)
                    {
                        data["extraThreshold"] = target.extraThreshold;
                    }

                    targets.Add(data);
                }

                dict["conditions"] = targets;
                list.Add(dict);
            }

            return list;
        }
    }

    /// <summary>
    /// Rebuilds each ConditionalInfo and stores it under its uniqueId, replacing any entry with
    /// that key. Entries that are not dictionaries are skipped. A missing lastTime means now, a
    /// missing currentSessions means 0, and a missing extraThreshold stays -1. fulfillDuration and
    /// the session total are not part of this data, and only SetFromServer sets them.
    /// </summary>
    public static void LoadObject(Dictionary<string, ConditionalInfo> data, object[] objList)
    {
        using (new ScopeProfiler("ConditionalInfo.LoadObject()", ProfileCategory.Serialization, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
        {
            foreach (object l in objList)
            {
                if (l is Dictionary<string, object>)
                {
                    var dict = (Dictionary<string, object>)l;
                    string dataKey = dict["uniqueId"] as string;
                    double time = Main.getUnwarpedTime();

                    if (dict.ContainsKey("lastTime"))
                    {
                        time = double.Parse(dict["lastTime"].ToString());
                    }

                    int currentSessions = 0;
                    if (dict.ContainsKey("currentSessions"))
                    {
                        currentSessions = int.Parse(dict["currentSessions"].ToString());
                    }

                    // Read as object[]. A missing uniqueId, conditions or target key makes the
                    // dictionary indexer throw KeyNotFoundException.
                    object[] conditions = dict["conditions"] as object[];
                    var info = new ConditionalInfo();
                    info.fuzzedLastTime = FuzzedLong.Create(ref conditionalCoefficients, (long)(time * 1000.0));
                    info.currentFullfillSessionAmount = currentSessions;

                    foreach (var target in conditions)
                    {
                        var targetData = target as Dictionary<string, object>;
                        var adata = new ConditionalData();
                        adata.target = (ConditionalID)int.Parse(targetData["target"].ToString());

                        if (targetData.ContainsKey("extraData"))
                        {
                            adata.extraData = targetData["extraData"].ToString();
                        }

                        if (targetData.ContainsKey("amount"))
                        {
                            adata.ResetCurrentFrequency();
                            // The saved amount is added to a zeroed count, so it loads as an
                            // absolute value.
                            adata.UpdateCurrentFrequency(int.Parse(targetData["amount"].ToString()));
                        }

                        if (targetData.ContainsKey("currentPackageId"))
                        {
                            adata.currentPackageId = targetData["currentPackageId"].ToString();
                        }

                        if (targetData.ContainsKey("extraThreshold"))
                        {
                            adata.extraThreshold = int.Parse(targetData["extraThreshold"].ToString());
                        }

                        info.targets.Add(adata);
                    }

                    data[dataKey] = info;
                }
            }
        }
    }
}
