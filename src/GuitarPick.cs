/// <summary>
/// The kinds of pick (the bubble shown over an entity that has something to collect or finish).
/// Config files name them by these spellings.
/// </summary>
public class GuitarPick
{
	public enum Icon
	{
		Gold,
		Food,
		Oil,
		Battle,
		Treasure,
		Colosseum,
		Brandenburg,
		Terracotta,
		Age,
		Expansion,
		FTUE,
		Armory,
		University,
		Library,
		Emissary,
		League,
		Mercenary,
		AssignedGeneral,
		Vault,
		Rearm_Trap,
		Event_Ninja_Camp,
		Diamond_Mine,
		War_Loot,
		Event_Present_Workshop,
		Event_Genghiskhan_Building,
		Joan,
		Event_French_Consulate,
		Expedition,
		Event_Zulu_Camp,
		Event_Night_Witch,
		Loot,
		Hourglass,
		Mysterious_Fragment,
		Museum_Artifact_Upgrade,
		Crown,
		New_Treasure_Pass,
		Marco_Polo,
		Treasure_Pass,
		Video,
		Speed_Up,
		Rubies,
		Satellites,
		Lotus_Temple,
	}
}
