/*
 * A replayable command that places a mercenary-army marker entity for the set player model at a
 * stored position, then signals a battle start if no battle is raging. It uses the same save
 * format as the donated-troops command under its own type name, and only x and y are kept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class DropMercenariesReplayCommand : IReplayCommand
{
    public const string TYPE = "DropMercenariesReplayCommand";

    private int m_id;
    private Vector3 m_pos;
    private PlayerModel m_pm;

    public int id
    {
        get { return m_id; }
        set { m_id = value; }
    }

    public DropMercenariesReplayCommand(Vector3 pos) 
    {
        m_pos = pos;
    }

    public DropMercenariesReplayCommand()
    { 
    }

    public void SetPlayerModel(PlayerModel pm)
    {
        m_pm = pm;
    }

    public void Execute() 
    {
        // Execute uses whichever player model SetPlayerModel set.
        EntityController flare = GameObjectFactory.CreateEntityByConfig(TagEnum.mercenary_army_marker, m_pm);
        flare.UpdatePositionAndWorldGrid(m_pos);
        Main.GetInstance().AddToSimulation(flare);

        if (!Main.GetInstance().battleMgr.IsBattleRaging())
        {
            Main.GetInstance().battleMgr.SignalBattleStart(BattleMgr.BattleStartReason.MercTroopDrop);
        }
    }

    public Dictionary<string, object> GetSaveObject() 
    {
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
        Dictionary<string, object> data = _data as Dictionary<string,object>;

        m_pos = new Vector3();
        m_pos.x = (float)Convert.ToDouble(data["posX"] is string ? ((string)data["posX"]).Replace(',', '.') : null, CultureInfo.InvariantCulture);
        m_pos.y = (float)Convert.ToDouble(data["posY"] is string ? ((string)data["posY"]).Replace(',', '.') : null, CultureInfo.InvariantCulture);
    }

    public string GetCommandType() 
    {
        return TYPE;
    }
}
