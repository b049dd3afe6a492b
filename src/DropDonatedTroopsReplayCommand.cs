/*
 * A replayable command that places a donated-troops marker entity for the set player model at a
 * stored position, then signals a battle start if no battle is raging. The position is saved as
 * strings alongside the id and type, and LoadObject reads it back.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class DropDonatedTroopsReplayCommand : IReplayCommand
{
    public const string TYPE = "DropDonatedTroopsReplayCommand";

    private Vector3 m_pos;
    private PlayerModel m_pm;
    private int m_id;

    public int id
    {
        get { return m_id; }
        set { m_id = value; }
    }

    public DropDonatedTroopsReplayCommand()
    { 
    }

    public DropDonatedTroopsReplayCommand(Vector3 pos)
    { 
        m_pos = pos;
    }

    public void SetPlayerModel(PlayerModel pm)
    {
        // Execute creates the marker for whichever model was set here.
        m_pm = pm;
    }

    public void Execute()
    {
        EntityController flare = GameObjectFactory.CreateEntityByConfig(TagEnum.donated_troops_marker, m_pm);
        flare.UpdatePositionAndWorldGrid(m_pos);
        Main.GetInstance().AddToSimulation(flare);

        // A start is signalled only when no battle is raging, so a drop during a battle does not
        // signal a second start.
        if (!Main.GetInstance().battleMgr.IsBattleRaging())
        {
            Main.GetInstance().battleMgr.SignalBattleStart(BattleMgr.BattleStartReason.DonatedTroopDrop);
        }
    }
    
    public Dictionary<string, object> GetSaveObject()
    {
        // Only x and y are stored. LoadObject rebuilds z as 0.
        Dictionary<string, object> data = new Dictionary<string, object>()
            {
                {"id", this.m_id},
                {"type", TYPE},
                {"posX", m_pos.x.ToString()},
                {"posY", m_pos.y.ToString()}
            };
        return data;
    }

    public void LoadObject(object _data)
    {
        // If _data is not a string-keyed dictionary, data is null and the lookups below throw.
        Dictionary<string, object> data = _data as Dictionary<string,object>;

        this.m_pos = new Vector3();
        // ToString wrote the current culture's decimal separator; a comma or a point is read, so a
        // replay loads under any culture. Throws if a key is missing or not a string.
        this.m_pos.x = float.Parse((data [ "posX" ] as string).Replace(',', '.'), CultureInfo.InvariantCulture);
        this.m_pos.y = float.Parse((data [ "posY" ] as string).Replace(',', '.'), CultureInfo.InvariantCulture);
    }

    public string GetCommandType()
    {
        return TYPE;
    }
}
