/*
 * Records one spell cast, its spell tag and position, as a replay command. Execute passes the
 * stored config to the Main singleton's InternalCastQueuedSpellNow. GetSaveObject writes a
 * dictionary tagged with TYPE, and LoadObject rebuilds the config from the same spell, posX and
 * posY keys. The parameterless constructor lets a command be created empty and then filled by
 * LoadObject. LoadObject does not read the saved id, so the id is set only through the property.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class SpellCastReplayCommand : IReplayCommand
{
    public const string TYPE = "SpellCastReplayCommand";

    int m_id;
    SpellMgr.CastSpellConfig m_castSpellConfig;

    public SpellCastReplayCommand()
    {
    }

    public SpellCastReplayCommand(SpellMgr.CastSpellConfig castSpellConfig)
    {
        m_castSpellConfig = castSpellConfig;
    }

    //////// IReplayCommand
    public int id
    {
        get
        {
            return m_id;
        }

        set
        {
            m_id = value;
        }
    }
    public void SetPlayerModel(PlayerModel pm)
    {

    }

    public void Execute()
    {
        Main.GetInstance().InternalCastQueuedSpellNow(m_castSpellConfig);
    }

    public Dictionary<string, object> GetSaveObject()
    {
        // Positions are saved as text in the current culture and the id as an int. LoadObject reads
        // a comma or a point as the decimal separator, so a replay loads under any culture.
        return new Dictionary<string, object>()
        {
            {"type", TYPE},
            {"posX", m_castSpellConfig.posX.ToString()},
            {"posY", m_castSpellConfig.posY.ToString()},
            {"spell", m_castSpellConfig.spellToCast.ToString()},
            {"id", m_id}
        };
    }

    public void LoadObject(object _data)
    {
        // _data must be a Dictionary<string, object> holding string values under spell, posX and
        // posY. Otherwise data is null or a value is missing, and the lines below throw.
        Dictionary<string, object> data = _data as Dictionary<string, object>;
        // Commas become points before parsing with the invariant culture. For example, "1,5"
        // becomes "1.5" and parses as 1.5f.
        m_castSpellConfig = new SpellMgr.CastSpellConfig()
        {
            spellToCast = Tag.GetTagFromString(data["spell"] as string),
            posX = float.Parse((data["posX"] as string).Replace(',', '.'), CultureInfo.InvariantCulture),
            posY = float.Parse((data["posY"] as string).Replace(',', '.'), CultureInfo.InvariantCulture)
        };
    }

    public string GetCommandType()
    {
        return TYPE;
    }
}
