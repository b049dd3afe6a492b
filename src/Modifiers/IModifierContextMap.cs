using Core.Enums;

namespace Modifiers
{
	/// <summary>
	/// The map a modifier is evaluated on.
	/// </summary>
	public interface IModifierContextMap
	{
		bool ExistsOnMap(TagEnum entityID);
		bool IsPeacefulAtHome();
		bool IsInWar();
		bool ShouldApplyCoalitions();
		bool IsConnectedToTownHall(TagEnum entityID);
	}
}
