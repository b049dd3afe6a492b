/// <summary>
/// World war settings: how far the war chest moves per tick of stars, destruction and battle time.
/// </summary>
public class WorldWarConfig
{
	public bool debugMode;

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
	}

	public static WorldWarConfig GetByXml(BXmlNode node)
	{
		WorldWarConfig worldWarConfig = new WorldWarConfig();
		worldWarConfig.debugMode = Util.BXmlBool(node, "debugMode", false);
		worldWarConfig.warChestMoveTickAmount = Util.BXmlFloat(node, "warChestMoveTickAmount", worldWarConfig.warChestMoveTickAmount);
		worldWarConfig.warChestStarsPerMoveTick = Util.BXmlFloat(node, "warChestStarsPerMoveTick", worldWarConfig.warChestStarsPerMoveTick);
		worldWarConfig.warChestDestructPerMoveTick = Util.BXmlFloat(node, "warChestDestructPerMoveTick", worldWarConfig.warChestDestructPerMoveTick);
		worldWarConfig.warChestBattleTimePerMoveTick = Util.BXmlFloat(node, "warChestBattleTimePerMoveTick", worldWarConfig.warChestBattleTimePerMoveTick);
		return worldWarConfig;
	}
}
