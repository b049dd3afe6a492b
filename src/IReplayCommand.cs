using System.Collections.Generic;

/// <summary>
/// One player action in a battle (a troop drop, a spell, a selection, the end), recorded with the
/// fixed step it happened on and run again at that step in the replay.
/// </summary>
public interface IReplayCommand
{
	int id { get; set; }

	void SetPlayerModel(PlayerModel pm);

	void Execute();

	Dictionary<string, object> GetSaveObject();

	void LoadObject(object data);

	string GetCommandType();
}
