/*
 * Tracks when each popup was last shown and how long it has been on screen, and saves or loads a
 * dictionary of these records keyed by a hash string. UpdateViewLength adds frame time while a
 * popup is visible. UpdateSeenStats stamps the current time and clears the accumulated length
 * unless it has reached GlobalVars.MultipopViewLengthSec. GetSaveObject and LoadObject convert to
 * and from a list of dictionaries with hash, m_lastSeenTime and m_viewLength keys.
 */
using System;
using System.Collections.Generic;

public class PopupInfo
{
    public double lastSeenTime;
    public double viewLength;

    public PopupInfo()
    {
        lastSeenTime = Main.getUnwarpedTime();
        viewLength = 0.0;
    }

    public void UpdateSeenStats()
    {
        lastSeenTime = Main.getUnwarpedTime();
        // Example: if MultipopViewLengthSec were 3 and 2.5 s had accumulated, the length resets to
        // 0; at 3.0 or more it is kept across showings.
        if (viewLength < GlobalVars.MultipopViewLengthSec)
        {
            viewLength = 0.0;
        }
    }

    public void UpdateViewLength(float deltaTime)
    {
        viewLength += deltaTime;
    }
    
    
    public static object GetSaveObject(Dictionary<string, PopupInfo> infoList)
    {
        using (var profiler = new ScopeProfiler("PopupInfo.GetSaveObject()", ProfileCategory.Serialization))
        {
            List<Dictionary<string, object>> popupList = new List<Dictionary<string, object>>();

            foreach (KeyValuePair<string, PopupInfo> kvp in infoList)
            {
                //Skip dummy popups
                if (kvp.Key.Contains("thisisapromotest")) continue;

                Dictionary<string, object> dict = new Dictionary<string, object>();

                dict["hash"] = kvp.Key;
                dict["m_lastSeenTime"] = kvp.Value.lastSeenTime;
                dict["m_viewLength"] = kvp.Value.viewLength;

                popupList.Add(dict);
            }

            return popupList;
        }
    }

    public static void LoadObject(Dictionary<string, PopupInfo> infos, object[] objList)
    {
        using (var profiler = new ScopeProfiler("PopupInfo.LoadObject()", ProfileCategory.Serialization))
        {
            foreach (object o in objList)
            {
                Dictionary<string, object> asDict = o as Dictionary<string, object>;
                if (asDict != null)
                {
                    string hash = string.Empty;
                    // A new PopupInfo starts with lastSeenTime at now, so a record without
                    // m_lastSeenTime loads as if just seen.
                    PopupInfo popInfo = new PopupInfo();

                    if (asDict.ContainsKey("m_lastSeenTime"))
                        popInfo.lastSeenTime = Convert.ToDouble(asDict["m_lastSeenTime"]);

                    if (asDict.ContainsKey("m_viewLength"))
                        popInfo.viewLength = Convert.ToDouble(asDict["m_viewLength"]);

                    if (asDict.ContainsKey("hash"))
                        hash = asDict["hash"] as string;

                    // Indexer assignment lets a later entry with the same hash overwrite an
                    // earlier one instead of throwing.
                    infos[hash] = popInfo;
                }
            }
        }
    }
}
