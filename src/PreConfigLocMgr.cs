using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

/*
 * Language Mgr to manage languages like chinese and japanese.
 */ 
public class PreConfigLocMgr
{
	private static PreConfigLocMgr m_instance;
	
	private Dictionary<string, string> m_locs = null;
    
    //constructor
	private PreConfigLocMgr()
	{        
		m_locs = new Dictionary<string, string>();            
    }
    
    /**
     * Calling instance lazy initializes this singleton class. So if you don't call it, the instance will remain null.
     * 
     */
    public static PreConfigLocMgr instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new PreConfigLocMgr();
			}
			return m_instance;
		}
	}
    
    public void Load(string language)
	{
		// Text lives under Resources at "Loc/pre-<language>"; if there is no asset, the table
		// stays as it was.
		TextAsset txtAsset = Resources.Load("Loc/pre-" + language) as TextAsset;;
		if (txtAsset != null && txtAsset.text != null)
		{	
			DBG.Log("Language pre config csv found!");

			StringReader reader = new StringReader(txtAsset.text);
         	string line;
			int lineNum = 1;
			while ((line = reader.ReadLine( )) != null) 
			{
				//skip empty line
				if (string.IsNullOrEmpty(line)) continue;

				// Splits on commas outside double quotes, so quoted values may hold commas. Each
				// line must yield exactly a key and a value.
				string[] data = Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
				if ( data.Length != 2 )
				{
					DBG.Log("Line " + lineNum + " is an invalid format!.", DBG.LogSeverity.ERROR , DBG.Category.Localization);
					// A bad line stops loading; earlier lines stay in the table and later ones are
					// dropped.
					return;
				}

				string key = data[ 0 ];
				string value = data[ 1 ];

				//Replace all \n with new line character
				if(value.Length < 3)
				{
					value = string.Empty;
					DBG.Log("Line " + lineNum + " is empty!.", DBG.LogSeverity.INFO , DBG.Category.Localization);
				}
				else
				{
		            value = value.Substring (1, value.Length - 2);
				}

	            // Escaped sequences in the file become real newline and no-break space characters.
	            value = value.Replace("\\n", "\n");
	            
	            // Non-word control characters
	            value = value.Replace("\\u00A0", "\u00A0");

				m_locs[key] = value;

				// lineNum is not advanced for skipped empty lines, so reported numbers count only
				// non-empty lines.
				lineNum ++;
			}
			reader.Close();
		}
	}
    
    /**
     * Return true if locs has the key
     */
    public bool TryGetValue(string key, out string value)
	{
		return m_locs.TryGetValue(key, out value);
	}
}
