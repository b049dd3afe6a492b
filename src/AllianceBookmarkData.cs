/*
 * Holds one bookmarked alliance's summary, read from and written back to a string-keyed
 * dictionary. LoadData fills the fields from such a dictionary and GetSaveData builds a new
 * dictionary with the same keys. The alliance id is never stored as a plain int: it lives in a
 * FuzzedInt that is always created and read through the shared bookmarkCoefficients.
 */
using System.Collections.Generic;

public class AllianceBookmarkData
{
	/// <summary>
	/// Shared by every instance; the getter and setter must use the same coefficients to read back
	/// the stored id.
	/// </summary>
	public static FuzzingCoefficients bookmarkCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 2969208302u,
		xor2 = 3959005720u
	};

	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 2969208302u;

	private const uint XOR2 = 3959005720u;

	private FuzzedInt fuzzedAllianceId;

	public string allianceName;

	public int allianceCrest;

	public string alliancePrivacy;

	public int allianceMemberCount;

	public int rating;

	public int glory;

	public int level;

	public int allianceId
	{
		get
		{
			return this.fuzzedAllianceId.Get(ref AllianceBookmarkData.bookmarkCoefficients);
		}
		set
		{
			this.fuzzedAllianceId = FuzzedInt.Create(ref AllianceBookmarkData.bookmarkCoefficients, value);
		}
	}

	public AllianceBookmarkData()
	{
		// Stores id 0 through the same path so the getter works before any id is set.
		this.fuzzedAllianceId = FuzzedInt.Create(ref AllianceBookmarkData.bookmarkCoefficients, 0);
	}

	public AllianceBookmarkData(int id, string name, int crest, string privacy, int memberCount, int rating, int glory, int level)
	{
		this.fuzzedAllianceId = FuzzedInt.Create(ref AllianceBookmarkData.bookmarkCoefficients, id);
		this.allianceName = name;
		this.allianceCrest = crest;
		this.alliancePrivacy = privacy;
		this.allianceMemberCount = memberCount;
		this.rating = rating;
		this.glory = glory;
		this.level = level;
	}

	public void LoadData(Dictionary<string, object> dict)
	{
		// These five keys are required; a missing one makes the indexer throw
		// KeyNotFoundException.
		this.allianceId = System.Convert.ToInt32(dict["allianceId"]);
		this.allianceName = Util.TotallyUnEscape((string)dict["allianceName"]);
		this.allianceCrest = System.Convert.ToInt32(dict["allianceCrest"]);
		this.alliancePrivacy = (string)dict["alliancePrivacy"];
		this.allianceMemberCount = System.Convert.ToInt32(dict["allianceMemberCount"]);
		// Optional keys: when absent, the field keeps its current value, for example 0 on a fresh
		// object.
		if (dict.ContainsKey("rating"))
		{
			this.rating = System.Convert.ToInt32(dict["rating"]);
		}
		if (dict.ContainsKey("glory"))
		{
			this.glory = System.Convert.ToInt32(dict["glory"]);
		}
		if (dict.ContainsKey("level"))
		{
			this.level = System.Convert.ToInt32(dict["level"]);
		}
	}

	/// <summary>
	/// Emits all eight keys, including the optional ones, so its output can be passed back to
	/// LoadData.
	/// </summary>
	public object GetSaveData()
	{
		return new Dictionary<string, object>
		{
			{
				"allianceId",
				this.allianceId
			},
			{
				"allianceName",
				this.allianceName
			},
			{
				"allianceCrest",
				this.allianceCrest
			},
			{
				"alliancePrivacy",
				this.alliancePrivacy
			},
			{
				"allianceMemberCount",
				this.allianceMemberCount
			},
			{
				"rating",
				this.rating
			},
			{
				"glory",
				this.glory
			},
			{
				"level",
				this.level
			}
		};
	}
}
