using Core.Enums;

namespace Modifiers
{
	/// <summary>
	/// The player a modifier is evaluated for: tags, techs, mastery, alliance, coalitions, nation.
	/// </summary>
	public interface IModifierContextPlayer
	{
		bool HasTag(TagEnum tag);
		bool HasResearchedTech(string techName);
		bool IsTechType(TagEnum type);
		bool HasResearchedMasterySkill(int id);
		int GetMasterySkillLevel(int id);
		bool IsTheMasterySkillAtMaxLevel(int id, int ageLevel);
		bool HasAllianceLevel(int level);
		bool HasCoalition(TagEnum coalitionName, int level);
		bool IsCoalitionAtMaxLevel(TagEnum coalitionName, int ageLevel);
		bool HasNation(TagEnum nation);
		int GetAmount(TagEnum tag);
		bool IsMasteryResourceType(TagEnum resourceType);
	}
}
