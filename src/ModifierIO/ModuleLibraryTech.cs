/*
 * Exports one XML item line per library tech, typed by the first non-XP delta among its
 * non-persistent deltas; a tech whose deciding delta is in another category is skipped.
 */
namespace ModifierIO
{
	using Modifiers;
	public class ModuleLibraryTech : IModifierModule
	{
		public ModuleLibraryTech() { }

		public string Online_GetStringXML (EModCategory category)
		{
			string xml = string.Empty;

			string system = EModifierSystem.library.ToString();

			foreach (var keyVal in Main.gameConfig.techs) {
				string modType = "none";
				string linkedValue = keyVal.Value.id;
				string amount = "0";
				string buffType = "none";

				bool indexCorrupted = false;

				// A tech with no non-XP delta is still emitted, with "none" as its mod and buff
				// type.
				foreach( var delta in keyVal.Value.nonPersistentDeltas) {
					if (delta.tag != TagEnum.XP) {
						buffType = delta.tag.ToString();
						modType = delta.category.ToString();
						indexCorrupted = (delta.category != category);
						break;
					}
				}

				if (indexCorrupted) {
					continue;
				}

				xml += ModifieExporter.BuildXMLitem(modType, system, linkedValue, amount, buffType) + "\n";
			}

			return xml;
		}
	}
}
