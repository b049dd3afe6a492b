/*
 * Builds export XML lines for alliance perks. Each configured perk in the requested category
 * becomes one item line, with its effect key as both linked value and buff type and the amount
 * fixed at "0".
 */
namespace ModifierIO
{
	using Modifiers;
	public class ModuleAlliancePerk : IModifierModule
	{
		public ModuleAlliancePerk() { }	

		public string Online_GetStringXML (EModCategory category)
		{
			string xml = string.Empty;

			string system = EModifierSystem.allianceperk.ToString();

			foreach( AlliancePerkConfig perk in Main.gameConfig.alliancePerksConfig.perks)
			{
				string modType = perk.category.ToString();
				string linkedValue = Tag.GetStringFromTag( perk.effectKey);
				string amount = "0";
				string buffType = Tag.GetStringFromTag( perk.effectKey);

				bool indexCorrupted = (perk.category != category);

				if (indexCorrupted) {
					continue;
				}

				xml += ModifieExporter.BuildXMLitem(modType, system, linkedValue, amount, buffType) + "\n";
			}

			return xml;
		}
	}
}
