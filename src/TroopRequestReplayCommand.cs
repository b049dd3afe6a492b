/*
 * Replays one recorded troop deployment. The troop model and position are saved to a string-keyed
 * dictionary and restored from one. Execute deploys the troop through the main instance and
 * reports it to the battle manager. SetPlayerModel supplies the owning player and should be called
 * before Execute.
 */
using System;
using System.Collections.Generic;

public class TroopRequestReplayCommand : IReplayCommand
{
	public const String TYPE = "TroopRequestReplayCommand";

	public TroopModel troopModel;
	public UnityEngine.Vector3 position;
	private PlayerModel m_playerModel;
	private int m_id = 0;

	public TroopRequestReplayCommand()
	{

	}

	public int id
	{
		get { return m_id; }
		set { m_id = value; }
	}

	public void SetPlayerModel(PlayerModel pm)
	{
		m_playerModel = pm;
	}

	public void Execute()
	{
		// A missing player model is only logged at severe level, and deployment still goes ahead
		// with the null value.
		if (m_playerModel == null)
		{
			DBG.Log("Null pm: ", DBG.LogSeverity.SEVERE);
		}

		EntityController ec = Main.GetInstance().DeployTroopByModel(troopModel, position, m_playerModel);
		Main.GetInstance().battleMgr.OnTroopDeployed(ec, null, troopModel.numOffset, troopModel.targetUniqueId, troopModel.masterBattleId);
	}

	public Dictionary<string, object> GetSaveObject()
	{
		Dictionary<string, object> result = new Dictionary<string, object>();

 		result["troopModel"] = troopModel.GetSaveObject();
		// Only x and y are stored, so LoadObject restores those two and leaves z at its default.
		result["posX"] = position.x;
		result["posY"] = position.y;
		result["type"] = TroopRequestReplayCommand.TYPE;

		return result;
	}

	public void LoadObject(object _data)
	{
		Dictionary<string, object> data = _data as Dictionary<string, object>;

		troopModel = new TroopModel();
		troopModel.LoadObject(data["troopModel"] as Dictionary<string, object>);

		UnityEngine.Vector3 position = new UnityEngine.Vector3();
		// Convert.ToSingle accepts whichever numeric type the deserialized dictionary holds for
		// the saved coordinates.
		position.x = System.Convert.ToSingle(data["posX"]);
		position.y = System.Convert.ToSingle(data["posY"]);
		this.position = position;
	}

	public string GetCommandType()
	{
		return TroopRequestReplayCommand.TYPE;
	}
}
