/*
 * Exports coalition effects as XML item lines. For every entity with a coalition helper config,
 * each level from 1 through its max level is scanned, and each effect in the requested category
 * yields one line carrying the entity, the level and the effect type.
 */
using UnityEngine;
namespace ModifierIO
{
	using Modifiers;
	public class ModuleCoalition : IModifierModule
	{
		public ModuleCoalition() { }
 
		public string Online_GetStringXML (EModCategory category)
		{
			string xml = string.Empty;

			string system = EModifierSystem.coalition.ToString();

			foreach (var keyVal in Main.gameConfig.entities) {
				if (keyVal.Value.coalitionHelperConfig == null) {
					continue;
				}

				// Levels start at 1, so a max level of 0 or below emits nothing for that entity.
				for( int i = 1; i <= keyVal.Value.coalitionHelperConfig.GetMaxLevel(); ++i) {
					var effects = keyVal.Value.coalitionHelperConfig.GetEffects(i);
					foreach( BoostEffectConfig effect in effects) {
						if (effect.category != category) {
							continue;
						}
						if (effect.type == TagEnum.boost_coalition_towncenter_health) {
							Debug.Log("boop");
						}

						string modType = effect.category.ToString();
						string linkedValue = Tag.GetStringFromTag( keyVal.Key ); // entity id
						string amount = i.ToString(); // coalition level
						string buffType = Tag.GetStringFromTag( effect.type );  

						xml += ModifieExporter.BuildXMLitem(modType, system, linkedValue, amount, buffType) + "\n";

					}
				}
			}

			return xml;
		}
	}
}
