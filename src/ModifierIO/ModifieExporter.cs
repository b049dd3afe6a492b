/*
 * Collects XML modifier entries for one category from seven modules, wraps them in a single
 * modifiers root element and writes the result to a per-category file under Unity's persistent
 * data path. Each module formats its entries through the static BuildXMLitem, so the entry layout
 * is defined in one place.
 */
using System.Xml.Serialization;
using System.IO;
namespace ModifierIO
{
	public class ModifieExporter
	{
		IModifierModule moduleLibraryTech;
		IModifierModule modulePerks;
		IModifierModule moduleBlessing;
		IModifierModule moduleCoalition;
		IModifierModule moduleWonder;
		IModifierModule moduleUniversity;
		IModifierModule moduleNation;

		public ModifieExporter ()
		{
			moduleLibraryTech = new ModuleLibraryTech();
			modulePerks = new ModuleAlliancePerk();
			moduleBlessing = new ModuleBlessing();
			moduleCoalition = new ModuleCoalition();
			moduleWonder = new ModuleWonder();
			moduleUniversity = new ModuleUniversity();
			moduleNation = new ModuleNation();
		}
		/// <summary>
		/// The order of these calls sets the order of entries in the file; if no module matches the
		/// category, the file holds only the empty root element.
		/// </summary>
		public void ExportXML(Modifiers.EModCategory category)
		{
			string s = modulePerks.Online_GetStringXML(category);
			s += moduleBlessing.Online_GetStringXML(category);
			s += moduleCoalition.Online_GetStringXML(category);
			s += moduleLibraryTech.Online_GetStringXML(category);
			s += moduleNation.Online_GetStringXML(category);
			s += moduleUniversity.Online_GetStringXML(category);
			s += moduleWonder.Online_GetStringXML(category);

			string contents = string.Format("<modifiers>\n{0}\n</modifiers>", s);

			// WriteOut appends, so without this delete a second export of the same category would
			// follow the first one in the same file.
			ClearFile(category.ToString());
			WriteOut(contents, category.ToString());
		}
		
		void ClearFile(string category)
		{
			string path = GetPath(category);
			if (File.Exists(path))
				File.Delete(path);
		}
		
		void WriteOut(string contents, string category)
		{
			string path = GetPath(category);
			File.AppendAllText(path, contents);
		}
		public static string GetPath(string category)
		{
			string path = UnityEngine.Application.persistentDataPath;
			// For a category named X the path is persistentDataPath followed by
			// "/conditions_X.xml".
			path += string.Format("/conditions_{0}.xml", category);
			return path;
		}

		public static string BuildXMLitem(string category, string system, string name, string ageLevel, string buffTag)
		{
			string sourceTemplate = "\t<source  system=\"{0}\" ageLevel=\"{1}\" name=\"{2}\" buffTag=\"{3}\"/>";
			// An empty ageLevel is written as "none".
			string source = string.Format(sourceTemplate, system, ageLevel==string.Empty?"none":ageLevel, name, buffTag);
			
			// Every entry gets an empty conditions element.
			string condStr = "\t\t<conditions>\n\t\t</conditions>";
			
			string modifier = string.Format("\t<modifier category=\"{0}\">\n\t{1}\n{2}\n\t</modifier>", category, source, condStr);
			return modifier;
		}
	}
}
