/*
 * Produces one XML item line per blessing effect in the requested category. It walks every entity
 * that has a boost helper config and each of that entity's levels from 1 to the max level; the
 * entity key is the linked value and the level number is the amount.
 */
using UnityEngine;
namespace ModifierIO
{
	using Modifiers;
	public class ModuleBlessing : IModifierModule
	{
		public ModuleBlessing() { }

		public string Online_GetStringXML (EModCategory category)
		{
			string xml = string.Empty;

			string system = EModifierSystem.blessings.ToString();

			foreach( var entity in Main.gameConfig.entities ) {
				if (entity.Value.boostHelperConfig == null) {
					continue;
				}
				for (int i = 1; i <= entity.Value.boostHelperConfig.GetMaxLevel(); ++i) {
					var currentEffects = entity.Value.boostHelperConfig.GetEffects(i);
					foreach( var effect in currentEffects) {
						if (effect.category != category) {
							continue;
						}
						string modType = effect.category.ToString();
						string linkedValue = Tag.GetStringFromTag( entity.Key );
						string amount = i.ToString();
						string buffType = Tag.GetStringFromTag( effect.type );

						xml += ModifieExporter.BuildXMLitem(modType, system, linkedValue, amount, buffType) + "\n";
					}
				}
			}

			return xml;
		}
	}
}
