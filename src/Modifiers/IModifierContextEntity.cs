using Core.Enums;

namespace Modifiers
{
	/// <summary>
	/// The entity a modifier is evaluated for: a live entity or just its config.
	/// </summary>
	public interface IModifierContextEntity
	{
		bool HasLiveEntity();
		bool HasTag(TagEnum tag);
		bool IsIgnoringLibraryTechs();
		bool IsAirUnit();
		bool IsDecoy();
		bool IsSupplyWagon();
		bool RangeCheck(int range, TagEnum tagOther);
		bool IsConnectedToTownHall();
		bool IsNation(TagEnum nation);
		bool HasResourceKey(TagEnum resource);
	}
}
