/*
 * Holds one clan's settings and stats, filling them from a server dictionary in LoadData and
 * building a dictionary for saving in GetSaveData; Save passes the object itself to the server's
 * SaveNewAlliance with a callback. Name, motto and description are read through
 * Util.RetrieveUserGeneratedData with a base64 key and a plain key, and are written back
 * base64-encoded. The level is kept in a FuzzedInt that is created and read with the shared
 * clanCoef.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Clan2
{
    private const int FAKE_RANDOM = 123456789;
    private const uint XOR1 = 2620548892;
    private const uint XOR2 = 1255517744;
	/// <summary>
	/// The level getter and setter both pass these same coefficients by reference to FuzzedInt.
	/// </summary>
	public static FuzzingCoefficients clanCoef = new FuzzingCoefficients
	{
		random = FAKE_RANDOM, 
		xor1 = XOR1, 
		xor2 = XOR2
	};

	private FuzzedInt m_level;

    public int clanId;
    public string clanName = "TestAlliance";
    public int ownerId;
    public int crest;
    public string motto = string.Empty;
    public string description = string.Empty;
    public string raidMap = string.Empty;
    public float raidMapProgression = 0f;
    public string privacy = "PUBLIC";
    public int memberCount = 0;
    public int rating = 0;
    public int ratingRequirement = 0;
    public string language = string.Empty;
    public bool clean = true;
    public int glory = 0;

    public int level
    {
        get
        {
            // A missing or null-state value is replaced with one holding 0, so a clan that was
            // never given a level reads 0.
            if(m_level == null || m_level.IsNull) 
            {
                m_level = FuzzedInt.Create(ref clanCoef, 0);
            }

            return m_level.Get(ref clanCoef);
        }

        set
        {
            m_level = FuzzedInt.Create(ref clanCoef, value);
        }
    }
    public double nextLevelPercent = 0f;
    
    public Clan2()
    {
        ownerId = 0;
    }

    public void Save(Action<int> OnComplete)
    {
        Main.GetInstance().GetServer().SaveNewAlliance(this, OnComplete);
    }

    public void LoadData(Dictionary<string, object> dict)
    {
        // The keys id, crest and privacy are indexed directly, so a missing one throws
        // KeyNotFoundException, and each (int) cast needs the boxed value to be exactly an int.
        clanId = (int)dict["id"];
        if(dict.ContainsKey("ownerId")) 
		    ownerId = (int)dict["ownerId"];

        clanName = Util.RetrieveUserGeneratedData(dict, "name64", "name");
        
        crest = (int)dict["crest"];

        motto = Util.RetrieveUserGeneratedData(dict, "motto64", "motto");
        
        privacy = (string)dict["privacy"];
	    if(dict.ContainsKey("ratingRequirement")) 
		    ratingRequirement = (int)dict["ratingRequirement"];
	    if(dict.ContainsKey("rating")) 
		    rating = (int)dict["rating"];

        if(dict.ContainsKey("language")) 
            language = (string)dict["language"];

        if(dict.ContainsKey("clean")) 
            clean = (bool)dict["clean"];

        if(dict.ContainsKey("memberCount")) 
            memberCount = (int)dict["memberCount"];

        if(dict.ContainsKey("glory")) 
            glory = Convert.ToInt32(dict["glory"]);

        if(dict.ContainsKey("level")) 
            level = Convert.ToInt32(dict["level"]);

        if(dict.ContainsKey("levelCompletionPercentage")) 
        {
            nextLevelPercent = Convert.ToDouble(dict["levelCompletionPercentage"]) ;
            DBG.Log("LevelCompletionPercentage Received ["+nextLevelPercent.ToString()+"]");
        }
        
        LoadV2Data(dict);
    }

    private void LoadV2Data(Dictionary<string, object> dict) 
    {
        description = Util.RetrieveUserGeneratedData(dict, "desc64", "desc");
    }

    public System.Object GetSaveData()
    {
        // The keys differ from the ones LoadData reads (clanId, clanName64), raidMapProgression is
        // sent as text, and ownerId, rating, memberCount, glory and level are left out.
        Dictionary<string, object> saveData = new Dictionary<string, object>
        {
            {"clanId", clanId},
            {"clanName64", Util.Base64Encode(Util.TotallyUnEscape(clanName))},
            {"crest", crest},
            {"raidMap", raidMap},
            {"raidMapProgression", raidMapProgression.ToString()},
            {"motto64", Util.Base64Encode(Util.TotallyUnEscape(motto))},
            {"desc64", Util.Base64Encode(Util.TotallyUnEscape(description))},
            {"ratingRequirement", ratingRequirement},
            {"privacy", privacy},
            {"language", language},
            {"clean", clean},
        };

        return saveData;
    }
}
