/*
 * Tracks one expedition slot: its id, a state string taken from the constants below, reward tables
 * keyed by tag, the assigned general, request flags and two timestamps. Each timestamp is split
 * into a whole part and thousandths, and both parts are stored as FuzzedInt values created and
 * read with the shared expeditionCoefficients. SetDirty raises a dirty flag that IsDirty reads,
 * and no method in this class resets it once it is set.
 */
using System.Collections.Generic;

public class ExpeditionInfo
{
	public int id;
	public string state;
	/// <summary>
	/// Both dictionaries compare keys with TagEnumComparer.Instance rather than the default
	/// comparer.
	/// </summary>
	public Dictionary<TagEnum, ExpeditionReward> rewards;
	public Dictionary<TagEnum, ExpeditionReward> generalRewards;
	public TagEnum general;
	private bool m_isDirty;
	public bool hasCitizenDiscount;
	public bool requestInFlight;
	public bool speedUpInFlight;
	public bool spedUpToCompletion;
	private FuzzedInt fuzzedStartTime;
	private FuzzedInt fuzzedStartTimeMantissa;
	private FuzzedInt fuzzedRefreshStartTime;
	private FuzzedInt fuzzedRefreshStartTimeMantissa;
	public const string EMPTY = "EMPTY";
	public const string FILLED = "FILLED";
	public const string ACTIVE = "ACTIVE";
	public const string COMPLETE = "COMPLETE";
	public const string COMPLETE_INSTANT = "COMPLETE_INSTANT";
	public const string LOADING = "LOADING";
	private const int RANDOM = 123456789;
	private const uint XOR1 = 768915292u;
	private const uint XOR2 = 708243828u;
	public static FuzzingCoefficients expeditionCoefficients = new FuzzingCoefficients
	{
		random = RANDOM,
		xor1 = XOR1,
		xor2 = XOR2
	};
	public double startTime
	{
		get
		{
			// Rebuilds the value as the whole part plus thousandths/1000, with the division done
			// in float before it is widened to double.
			return (double)this.fuzzedStartTime.Get(ref ExpeditionInfo.expeditionCoefficients) + (double)((float)this.fuzzedStartTimeMantissa.Get(ref ExpeditionInfo.expeditionCoefficients) / 1000f);
		}
		set
		{
			this.fuzzedStartTime = FuzzedInt.Create(ref ExpeditionInfo.expeditionCoefficients, (int)value);
			// Keeps only three decimal places, truncated toward zero, so 12.3456 stores 12 and 345
			// and reads back as about 12.345. The whole part is cast to int, so it must fit in int
			// range. A negative value such as -1.5 stores -1 and -500 and still reads back as
			// -1.5.
			this.fuzzedStartTimeMantissa = FuzzedInt.Create(ref ExpeditionInfo.expeditionCoefficients, (int)((value - (double)((int)value)) * 1000.0));
		}
	}
	public double refreshStartTime
	{
		get
		{
			return (double)this.fuzzedRefreshStartTime.Get(ref ExpeditionInfo.expeditionCoefficients) + (double)((float)this.fuzzedRefreshStartTimeMantissa.Get(ref ExpeditionInfo.expeditionCoefficients) / 1000f);
		}
		set
		{
			this.fuzzedRefreshStartTime = FuzzedInt.Create(ref ExpeditionInfo.expeditionCoefficients, (int)value);
			this.fuzzedRefreshStartTimeMantissa = FuzzedInt.Create(ref ExpeditionInfo.expeditionCoefficients, (int)((value - (double)((int)value)) * 1000.0));
		}
	}
	public ExpeditionInfo()
	{
		this.m_isDirty = false;
		this.id = -1;
		this.fuzzedStartTime = FuzzedInt.Create(ref ExpeditionInfo.expeditionCoefficients, 0);
		this.fuzzedStartTimeMantissa = FuzzedInt.Create(ref ExpeditionInfo.expeditionCoefficients, 0);
		this.fuzzedRefreshStartTime = FuzzedInt.Create(ref ExpeditionInfo.expeditionCoefficients, 0);
		this.fuzzedRefreshStartTimeMantissa = FuzzedInt.Create(ref ExpeditionInfo.expeditionCoefficients, 0);
		this.state = "EMPTY";
		this.rewards = new Dictionary<TagEnum, ExpeditionReward>(TagEnumComparer.Instance);
		this.generalRewards = new Dictionary<TagEnum, ExpeditionReward>(TagEnumComparer.Instance);
		this.general = TagEnum.NULL;
		this.hasCitizenDiscount = false;
		this.requestInFlight = false;
	}
	public void SetDirty()
	{
		this.m_isDirty = true;
	}
	public bool IsDirty()
	{
		return this.m_isDirty;
	}
}
