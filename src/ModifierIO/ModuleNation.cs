/*
 * Produces one modifier entry for each non-persistent player delta of each configured nation whose
 * category matches the request, joining the entries with newlines for the exporter.
 */
using System.Xml.Serialization;

namespace ModifierIO
{
	public class ModuleNation : IModifierModule
	{
		public ModuleNation ()
		{
		}
		public string Online_GetStringXML( Modifiers.EModCategory category)
		{
			string text = string.Empty;
			string system = Modifiers.EModifierSystem.nation.ToString();
			
			foreach(NationConfig iter in Main.gameConfig.nations)
			{
				// Nations with no delta list add nothing.
				if(iter.nonPersistentPlayerDeltas != null)
				{
					foreach(DeltaConfig tier in iter.nonPersistentPlayerDeltas)
					{
						if(tier.category != category)
							continue;
						
						string modType = tier.category.ToString();
						string name = Tag.GetStringFromTag(iter.id);
						// Nation entries are always written with age level "0", so they never show
						// "none".
						string ageLevel = "0";
						string buffTag = Tag.GetStringFromTag(tier.tag);
						
						text +=  ModifieExporter.BuildXMLitem(modType, system, name, ageLevel, buffTag) + "\n";
					}
				}
			}
			
			return text;
		}
	}
}
