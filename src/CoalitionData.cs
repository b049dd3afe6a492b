/*
 * Holds how many coalitions may be active and which are active at what level, filled by LoadData
 * from a server data dictionary. Each load replaces the active set and keeps the previous maximum
 * when the data omits it. At the peaceful home base, it then passes pm.sm's active coalitions to
 * Util.SyncEmbassy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CoalitionData
{
    public static bool deviceOwnerRequestInFlight = false;

    public Dictionary<TagEnum, int> m_activeCoalitionsAndLevels = new Dictionary<TagEnum, int>();
    public int m_maxActiveCoalitions;

    public CoalitionData(ServerModel sm)
    {
    }

    public int GetMaxActiveCoalitions()
    {
        return m_maxActiveCoalitions;
    }

    public Dictionary<TagEnum, int> GetActiveCoalitionsAndLevels()
    {
        return m_activeCoalitionsAndLevels;
    }

    public void LoadData(Dictionary<string, object> data)
    {
        if (data.ContainsKey("maxActiveCoalitions"))
        {
            m_maxActiveCoalitions = Convert.ToInt32(data["maxActiveCoalitions"]);
        }

        // Cleared before filling so that coalitions missing from the new data do not linger; the
        // maximum is not reset this way.
        m_activeCoalitionsAndLevels.Clear();

        // Active coalitions are optional in the data.
        if (data.ContainsKey("activeCoalitions") && data["activeCoalitions"] is Dictionary<string, object>)
        {
            var ac = data["activeCoalitions"] as Dictionary<string, object>;
            foreach (var entry in ac)
            {
                var d = entry.Value as Dictionary<string, object>;

                TagEnum key = Tag.GetTagFromString(d["coalitionName"] as string);
                int val = Convert.ToInt32(d["coalitionLevel"]);
                // Dictionary.Add throws if two entries name the same coalition tag.
                m_activeCoalitionsAndLevels.Add(key, val);
            }
        }

        // Update the embassy when at the peaceful home base.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            Util.SyncEmbassy(Main.GetInstance().pm, Main.GetInstance().pm.sm.GetActiveCoalitionsAndLevels());
        }
    }
}
