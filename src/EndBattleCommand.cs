/*
 * Replay command that ends the current replay when executed. Its save object records the type, id,
 * battle-log flag and frame offset, plus the replay's random ints and floats copied into new
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndBattleCommand : IReplayCommand
{
	public const string TYPE = "EndBattleCommand";
    
    private bool m_battleLog;
    private int m_frameOffset;//Added so that Replay list does not get too big.
    private int m_id;

    public EndBattleCommand(bool battleLog = false, int frameOffset=0)
    {
        m_battleLog = battleLog;
        m_frameOffset = frameOffset;
       
    }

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
        Main.GetInstance().battleMgr.EndReplay();
    }
    
    public Dictionary<string, object> GetSaveObject()
    {
        // The flag and offset are stored as strings, and the random sequences are read from the
        // replay at the moment this is called, not when the command was built.
        return new Dictionary<string, object>
        {
            {"type", TYPE},
            {"id", m_id},
            {"ints", new List<int>(Main.GetInstance().GetReplay().data.GetRandInts())},
            {"floats", new List<float>(Main.GetInstance().GetReplay().data.GetRandFloats())},
            {"battle_log", m_battleLog.ToString()},
            {"frameOffset", m_frameOffset.ToString()}
         };
    }

    public void LoadObject(object obj)
    {
        
    }

    public string GetCommandType()
    {
        return TYPE;
    }

}
