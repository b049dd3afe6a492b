/*
 * Troop type and count, with the count held only in encoded form through FuzzedInt; Population
 * looks up the queue cost at the player's level of that type, and save and load use string
 * dictionaries.
 */
using System.Collections.Generic;

[System.Serializable]
public class TroopData
{
	private FuzzedInt fuzzedCount;
	public int Count
	{
		get
		{
			return fuzzedCount.Get(ref troopDataCoefficients);
		}
		set
		{
			this.fuzzedCount = FuzzedInt.Create(ref troopDataCoefficients, value);
		}
	}

	public TagEnum Type;
	
	const int FAKE_RANDOM = 123456789;
	const uint DELTA_XOR1 = 0x9181b60a;
	const uint DELTA_XOR2 = 0x59ea6591;
	
	/// <summary>
	/// Count's setter and getter both pass these static coefficients, so every value is encoded and
	/// decoded with the same set.
	/// </summary>
	public static FuzzingCoefficients troopDataCoefficients = new FuzzingCoefficients {
		random = FAKE_RANDOM,
		xor1 = DELTA_XOR1,
		xor2 = DELTA_XOR2,
	};
	
	public TroopData()
	{
		this.fuzzedCount = FuzzedInt.Create(ref troopDataCoefficients, 0);
	}
	
    	public int Population
    	{
      		get
        	{
            		return TroopConfig.GetQueueCost(this.Type, Main.GetInstance().pm.GetTroopLevel(this.Type));
        	}
    	}

    	public object GetSaveObject()
    	{
        		Dictionary<string, string> tdata = new Dictionary<string, string>();
        		tdata.Add("type", Tag.GetStringFromTag(Type));
        		tdata.Add("count", Count.ToString());
        		return tdata;
    	}

    	public void LoadObject(object obj)
    	{
        		// Anything other than a Dictionary<string, object> is ignored; a missing key or a
        		// null or non-numeric count throws from the indexer or int.Parse.
        		Dictionary<string, object> tdata = obj as Dictionary<string, object>;
        		if (tdata == null)
        		{
            			return;
        		}

        		Type = Tag.GetTagFromString(tdata["type"] as string);
        		Count = int.Parse(tdata["count"] as string);
    	}
}
