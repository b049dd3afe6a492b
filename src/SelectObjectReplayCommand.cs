/*
 * Replay command that records which deployed troop was selected, identified by its deployment
 * count. On Execute it asks the input handler to select the troop that the battle manager returns
 * for that count.
 */
using System.Collections.Generic;

public class SelectObjectReplayCommand : IReplayCommand
{
    public const string TYPE = "SelectObjectReplayCommand";
    private int m_id = 0;

    public int deployedTroopCount = 0;

    public int id
    {
        get { return m_id; }
        set { m_id = value; }
    }

    public void SetPlayerModel(PlayerModel pm)
    {

    }

    public void Execute()
    {
        Main.GetInstance().inputHandler.DoSelect(
            Main.GetInstance().battleMgr.GetDeployedTroopByCount(this.deployedTroopCount),
            false);
    }

    public Dictionary<string, object> GetSaveObject()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        d["deployedTroopCount"] = deployedTroopCount;
        d["type"] = TYPE;
        d["id"] = m_id;
        return d;
    }

    public void LoadObject(object _data)
    {
        Dictionary<string, object> data = _data as Dictionary<string, object>;
        // Reads the count back from a dictionary shaped like the one GetSaveObject builds; the
        // boxed value must be an int for the unboxing cast to succeed.
        this.deployedTroopCount = (int)data["deployedTroopCount"];
    }

    public string GetCommandType()
    {
        return TYPE;
    }
}
