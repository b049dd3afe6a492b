/*
 * Exports wonder bonuses as XML item lines. For each entity with a wonder helper config, every
 * bonus in every list of its wonderBonuses dictionary that matches the requested category yields a
 * line with the entity key and the bonus key.
 */
using Modifiers;

namespace ModifierIO {
	public class ModuleWonder : IModifierModule
	{

		public ModuleWonder() { }

		public string Online_GetStringXML (EModCategory category)
		{
			string xml = string.Empty;

			string system = EModifierSystem.wonder.ToString();

			foreach (var keyVal in Main.gameConfig.entities) {
				// Skip if this entity does not support wonders
				if (keyVal.Value.wonderHelperConfig == null) {
					continue;
				}

				// Every line carries this value, "0", as its amount.
				int currentLevel = 0;

				foreach (var bonuses in keyVal.Value.wonderHelperConfig.wonderBonuses.Values)
				{
					foreach( var bonus in bonuses )
					{
						if( bonus.category != category ) {
							continue;
						}

						string modType = bonus.category.ToString();
						string linkedValue = Tag.GetStringFromTag( keyVal.Key ); // entity id
						string amount = currentLevel.ToString();
						string buffType = Tag.GetStringFromTag( bonus.key );  

						xml += ModifieExporter.BuildXMLitem(modType, system, linkedValue, amount, buffType) + "\n";
					}
				}
			}

			return xml;
		}
	}
}
