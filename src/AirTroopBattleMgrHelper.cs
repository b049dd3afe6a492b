/*
 * Tracks, for one air troop type, how many units have gone out during a battle and how low that
 * type's tray count has dropped. Deploy and return events update the counters. At the end,
 * FindLatestAirUnitsData turns them into survivor and consumption figures and hands these to the
 * troop manager and the attacker's consumption history. Live battles read real tray counts, while
 * replays rebuild them from a forced maximum passed with each deploy. Every counter except
 * maxUniqueDeployed is stored as a FuzzedInt and goes through the shared battleCoefficients.
 */
using UnityEngine;
using System.Collections.Generic;

public class AirTroopBattleMgrHelper
{
	const int FAKE_RANDOM = 123456789;
    const uint XOR1 = 1570246832;
    const uint XOR2 = 164064535;
    /// <summary>
    /// Every FuzzedInt in every instance is created and read through this one static, passed by
    /// ref, so all helpers share the same coefficients.
    /// </summary>
    public static FuzzingCoefficients battleCoefficients = new FuzzingCoefficients { random = FAKE_RANDOM, xor1 = XOR1, xor2 = XOR2 };

	private FuzzedInt fuzzedNumDeployed;
    private FuzzedInt fuzzedMinTrayCount;
    private FuzzedInt fuzzedMaxTrayCount;
    private int maxUniqueDeployed;
    private FuzzedInt fuzzedNumUniqueThreatCounted;

	private TagEnum m_troopType;
	private bool m_canSurvive;

	private int NumDeployed
    {
        get { return fuzzedNumDeployed.Get(ref battleCoefficients); }
        set { fuzzedNumDeployed = FuzzedInt.Create(ref battleCoefficients, value);}
    }

    public int MinTrayCount
    {
        get { return fuzzedMinTrayCount.Get(ref battleCoefficients); }
        set { fuzzedMinTrayCount = FuzzedInt.Create(ref battleCoefficients, value);}
    }

    private int MaxTrayCount
    {
        get { return fuzzedMaxTrayCount.Get(ref battleCoefficients); }
        set { fuzzedMaxTrayCount = FuzzedInt.Create(ref battleCoefficients, value);}
    }

    public int MaxUniqueDeployed
    {
        get { return maxUniqueDeployed; }
    }

    private int NumUniqueThreatCounted
    {
        get { return fuzzedNumUniqueThreatCounted.Get(ref battleCoefficients); }
        set { fuzzedNumUniqueThreatCounted = FuzzedInt.Create(ref battleCoefficients, value);}
    }

    public AirTroopBattleMgrHelper( TagEnum troopType, bool canSurvive = true )
	{
		m_troopType = troopType;
		m_canSurvive = canSurvive;

        this.fuzzedNumDeployed = FuzzedInt.Create(ref battleCoefficients, 0);
        this.fuzzedMinTrayCount = FuzzedInt.Create(ref battleCoefficients, 0);
        this.fuzzedMaxTrayCount = FuzzedInt.Create(ref battleCoefficients, 0);
        this.fuzzedNumUniqueThreatCounted = FuzzedInt.Create(ref battleCoefficients, 0);

        Reset();

		GatherStartingStats();
	}

    /// <summary>
    /// MinTrayCount starts at int.MaxValue and MaxTrayCount at int.MinValue, so the first Mathf.Min
    /// in OnTroopDeployed always takes the observed count. In a replay, GatherStartingStats sets
    /// nothing, so these values stay in place until the first deploy.
    /// </summary>
    public void Reset()
    {
        this.NumDeployed = 0;
        this.maxUniqueDeployed = 0;
        this.NumUniqueThreatCounted = 0;
        this.MinTrayCount = int.MaxValue;
        this.MaxTrayCount = int.MinValue;
    }

	private void GatherStartingStats()
	{
		if ( !Main.GetInstance().IsInReplay() )
		{
			MinTrayCount = Main.GetInstance().troopMgr.GetNumTroopsInTray( m_troopType ) + 1; // The + 1 is here to make sure MinTrayCount is greater than 0.
			MaxTrayCount = Main.GetInstance().troopMgr.GetNumTroopsInTray( m_troopType ) + 1; // The + 1 is here to make sure MaxTrayCount is greater than 0.
		}
	}

	/// <summary>
	/// Events for other troop types are ignored. In a live battle the tray is read from the troop
	/// manager. In a replay the tray is derived as forceMaxTrayCount minus NumDeployed.
	/// </summary>
	public void OnTroopDeployed( TagEnum troopType, int forceMaxTrayCount)
    {
        if (m_troopType == troopType)
        {
            int troopsInTray = 0;
            if (!Main.GetInstance().IsInReplay())
            {
                NumDeployed++;
                troopsInTray = Main.GetInstance().troopMgr.GetNumTroopsInTray(troopType);

                // Example: a tray of 5 at construction sets Min and Max to 6. If a deploy then
                // reads 4, Min becomes 4 and maxUniqueDeployed becomes 6 - 4 = 2.
                // maxUniqueDeployed only ever grows.
                MinTrayCount = Mathf.Min(MinTrayCount, troopsInTray);

                var diffCount = MaxTrayCount - MinTrayCount;

                maxUniqueDeployed = Mathf.Max(maxUniqueDeployed, diffCount);
            }
            else
            {
                MaxTrayCount = forceMaxTrayCount;
                NumDeployed++;
                // Example: with forceMaxTrayCount 5, the first deploy gives NumDeployed 1 and tray
                // 4, so Min is 4 and the diff is 1. The second deploy gives tray 3 and a diff of
                // 2.
                troopsInTray = MaxTrayCount - NumDeployed;

                MinTrayCount = Mathf.Min(MinTrayCount, troopsInTray);
                var diffCount = MaxTrayCount - MinTrayCount;
                maxUniqueDeployed = Mathf.Max(maxUniqueDeployed, diffCount);
            }
        }
    }

    public void OnUnitReturnsToTray( TagEnum troopType )
	{
		if ( m_troopType == troopType )
		{
			// The counter is not clamped. A negative value is only logged and stays in place, and
			// later deploys count up from it.
			NumDeployed--;
			if ( NumDeployed < 0 )
			{
				DBG.Log( "Air Unit count of num in deployment is somehow negative.", DBG.LogSeverity.WARN );
			}
		}
	}

	/// <summary>
	/// Should run once the battle's data is final. It reads MinTrayCount against the type's maximum
	/// tray size, and dead_air_units must already hold this type's deaths.
	/// </summary>
	public void FindLatestAirUnitsData( Dictionary<TagEnum, int> unique_air_units_in_use, Dictionary<TagEnum, int> dead_air_units )
	{
		int max = Main.GetInstance().troopMgr.GetMaxNumTroopsInTray(m_troopType);

		if (m_canSurvive)
		{
			int dead_units = 0;
			dead_air_units.TryGetValue(m_troopType, out dead_units);

			// Example: max 6, MinTrayCount 2 and 1 dead gives 3 survivors. A result of zero or
			// less leaves any existing dictionary entry untouched.
			int air_unit_num_surviving = max - MinTrayCount - dead_units;
			if (air_unit_num_surviving > 0)
			{
				unique_air_units_in_use[m_troopType] = air_unit_num_surviving;
			}
		}

		// The clamp covers a MinTrayCount still at int.MaxValue when nothing was deployed, which
		// would otherwise give a large negative count. The same count goes to both the consumption
		// history and SetSpentTroop.
		int troopsOut = Mathf.Max(0, max - MinTrayCount);
		TroopModel troop = new TroopModel(m_troopType, Main.GetInstance().battleMgr.GetAttackerModel().GetTroopLevel(m_troopType), Main.GetInstance().battleMgr.GetAttackerModel().GetNation(), troopsOut, 0);
        Main.GetInstance().battleMgr.GetAttackerModel().cm.battleConsumptionHistory.SetTroopsConsumed(troop);

		Main.GetInstance().troopMgr.SetSpentTroop(m_troopType, troopsOut);
	}

    /// <summary>
    /// True while fewer deploys have been counted as threats than have been made. Callers pair it
    /// with UpdateNumUniqueThreatCounted, so each deploy is counted once.
    /// </summary>
    public bool HasUniqueBeenDeployed()
	{
	    if (NumUniqueThreatCounted < NumDeployed)
			return true;

	    return false;
	}

	public void UpdateNumUniqueThreatCounted()
	{
		NumUniqueThreatCounted++;	
	}

}
