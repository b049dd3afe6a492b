/// <summary>
/// Data holder pairing a troop model, sprite name and amount.
/// </summary>
public class HistorySlotUnitSpriteModel
{
	public TroopModel troopModel;
	public string spriteName;
	public int amount;
}
