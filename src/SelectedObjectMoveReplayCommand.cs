/*
 * Replay command that stores a target position for moving the current selection. On Execute it
 * hands that position to the input handler's MoveSelected.
 */
using System.Collections.Generic;

public class SelectedObjectMoveReplayCommand : IReplayCommand
{
    public const string TYPE = "SelectedObjectMoveReplayCommand";
    private int m_id = 0;

    public UnityEngine.Vector3 movePosition = new UnityEngine.Vector3(0, 0, 0);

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
        Main.GetInstance().inputHandler.MoveSelected(movePosition);        
    }

    public Dictionary<string, object> GetSaveObject()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        d["movePositionX"] = movePosition.x;
        d["movePositionY"] = movePosition.y;
        d["type"] = TYPE;
        d["id"] = m_id;
        return d;
    }

    public void LoadObject(object _data)
    {
        Dictionary<string, object> data = _data as Dictionary<string, object>;
        // Only x and y are restored, each unboxed as a double and narrowed to float, so the stored
        // values must come back as doubles; z is always 0.
        this.movePosition = new UnityEngine.Vector3((float)((double)data["movePositionX"]), (float)((double)data["movePositionY"]), 0);
    }

    public string GetCommandType()
    {
        return TYPE;
    }
}
