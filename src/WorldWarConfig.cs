using System.Collections.Generic;

/// <summary>
/// World war settings: how far the war chest moves per tick of stars, destruction and battle time.
/// </summary>
public class WorldWarConfig
{
	public bool debugMode;

	// attacks each participant may make on the battle day
	public int PlayerAttackCount;

	// stars that put a territory in contention, and that conquer it
	public int ContentionStarReq;

	public int ConquerStarReq;

	// the numbers of members an alliance may send to war, smallest first
	public List<int> worldWarCombatants;

	public float warChestMoveTickAmount;

	public float warChestStarsPerMoveTick;

	public float warChestDestructPerMoveTick;

	public float warChestBattleTimePerMoveTick;

	public WorldWarConfig()
	{
		warChestMoveTickAmount = 0.05f;
		warChestStarsPerMoveTick = 1f;
		warChestDestructPerMoveTick = 10f;
		warChestBattleTimePerMoveTick = 10f;
		PlayerAttackCount = 2;
		ContentionStarReq = 1;
		ConquerStarReq = 3;
		worldWarCombatants = new List<int> { 10, 23, 50 };
	}

	public static WorldWarConfig GetByXml(BXmlNode node)
	{
		WorldWarConfig worldWarConfig = new WorldWarConfig();
		worldWarConfig.debugMode = Util.BXmlBool(node, "debugMode", false);
		worldWarConfig.warChestMoveTickAmount = Util.BXmlFloat(node, "warChestMoveTickAmount", worldWarConfig.warChestMoveTickAmount);
		worldWarConfig.warChestStarsPerMoveTick = Util.BXmlFloat(node, "warChestStarsPerMoveTick", worldWarConfig.warChestStarsPerMoveTick);
		worldWarConfig.warChestDestructPerMoveTick = Util.BXmlFloat(node, "warChestDestructPerMoveTick", worldWarConfig.warChestDestructPerMoveTick);
		worldWarConfig.warChestBattleTimePerMoveTick = Util.BXmlFloat(node, "warChestBattleTimePerMoveTick", worldWarConfig.warChestBattleTimePerMoveTick);
		worldWarConfig.PlayerAttackCount = Util.BXmlInt(node, "PlayerAttackCount", worldWarConfig.PlayerAttackCount);
		worldWarConfig.ContentionStarReq = Util.BXmlInt(node, "ContentionStarReq", worldWarConfig.ContentionStarReq);
		worldWarConfig.ConquerStarReq = Util.BXmlInt(node, "ConquerStarReq", worldWarConfig.ConquerStarReq);
		BXmlNode combatants = node.FindChild("worldWarCombatants");
		if (combatants.IsValid)
		{
			worldWarConfig.worldWarCombatants = new List<int>();
			foreach (BXmlNode child in combatants.FindChildren("combatants"))
			{
				worldWarConfig.worldWarCombatants.Add(Util.BXmlInt(child, "count", 0));
			}
		}
		return worldWarConfig;
	}
}
