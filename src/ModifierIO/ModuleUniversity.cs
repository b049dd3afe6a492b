/*
 * Exports mastery skills of the requested category as XML item lines, one per level from 1 to the
 * skill's max level. Each line is linked by the name of the skill's master, looked up in the
 * masters config, and typed by the skill's target tag.
 */
namespace ModifierIO
{
	using Modifiers;

	public class ModuleUniversity : IModifierModule
	{

		public ModuleUniversity() {}
		public string Online_GetStringXML (EModCategory category)
		{
			string xml = string.Empty;

			string system = EModifierSystem.university.ToString();

			foreach( var masteryKeyVal in Main.gameConfig.masterySkills) {

				if (masteryKeyVal.Value.category != category) {
					continue;
				}

				for (int i = 1; i <= masteryKeyVal.Value.maxLevel; ++i) {
					string modType = masteryKeyVal.Value.category.ToString();
					string linkedValue = Main.gameConfig.masters[masteryKeyVal.Value.masterId].name;
					string amount = i.ToString();
					string buffType = Tag.GetStringFromTag( masteryKeyVal.Value.target );

					xml += ModifieExporter.BuildXMLitem(modType, system, linkedValue, amount, buffType) + "\n";
				}
			}

			return xml;
		}
	}
}
