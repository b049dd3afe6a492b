/*
 * Holds one daily login bonus parsed from a server dictionary: its ids, title, per-day reward
 * items, days left, priority, slot sprite, claimed-day flags and next claim time. LoadData builds
 * a new instance and fills it through UpdateFromServer, while UpdateClaimTimeFromServer refreshes
 * only the claim time later on. Any key absent from the dictionary leaves the matching field
 * unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DailyLoginBonusData
{
	private const int FAKE_RANDOM = 123456789;
	private const uint XOR1 = 1132136280;
	private const uint XOR2 = 1581742628;
	
    public string id;
    public string passId;
    public string title;
	public DateTime nextClaimTime;
    public List<SaleItem> dailyRewards;
    public int numDaysLeft;
    public int priority;
    public string slotSprite;

    public List<bool> claimedDays;

    public bool isFinished;
	
	/// <summary>
	/// This is a single static instance shared by every bonus, built from the three constants
	/// above.
	/// </summary>
	public static FuzzingCoefficients dailyLoginBonusCoefficients = new FuzzingCoefficients(){random = FAKE_RANDOM, xor1 = XOR1, xor2 = XOR2};
	
	public DailyLoginBonusData()
	{
	}

    public void UpdateClaimTimeFromServer(Dictionary<string, object> data)
    {
        object ncToken;
        
        // The server sends milliseconds since Main.epochStart, so 86400000 gives one day after it.
        // A missing key is logged and keeps the old time, while a non-numeric value makes Convert
        // throw.
        if (data.TryGetValue("nextClaimTime", out ncToken))
        {
			nextClaimTime = Main.epochStart.AddMilliseconds(Convert.ToInt64(ncToken));
        }
        else { DBG.Log("Next claim time for daily login bonus was not able to be parsed (Got " + data.ToString() + ")", DBG.LogSeverity.ERROR, DBG.Category.Player); }
    }

    public static DailyLoginBonusData LoadData(Dictionary<string, object> data)
    {
        DailyLoginBonusData ret = new DailyLoginBonusData();
        ret.UpdateFromServer(data);
        return ret;
    }

    public void UpdateFromServer(Dictionary<string, object> data)
    {
        object refToken;
        if (data.TryGetValue("id", out refToken))
        {
            id = Convert.ToString(refToken);
        }
        if (data.TryGetValue("passId", out refToken))
        {
            passId = Convert.ToString(refToken);
        }
        if (data.TryGetValue("title", out refToken))
        {
            title = Convert.ToString(refToken);
        }
        if (data.TryGetValue("nextClaimTime", out refToken))
        {
            nextClaimTime = Main.epochStart.AddMilliseconds(Convert.ToInt64(refToken));
        }
        if (data.TryGetValue("itemsPerDay", out refToken))
        {
            // The cast works only if the value is exactly an array of dictionaries. Any other
            // type, such as a List, yields null and keeps the previous rewards.
            Dictionary<string, object>[] itemsPerDayDicts = refToken as Dictionary<string, object>[];
            if (itemsPerDayDicts != null)
            {
                // The list is rebuilt on each update, with one SaleItem per day in the order of
                // the array.
                dailyRewards = new List<SaleItem>();
                foreach (Dictionary<string, object> itemsPerDayDict in itemsPerDayDicts)
                {
                    SaleItem item = SaleItem.GetFromServer(itemsPerDayDict);
                    dailyRewards.Add(item);
                }
            }
        }
        if (data.TryGetValue("numDaysLeft", out refToken))
        {
            // Convert.ToInt32 throws if the server value lies outside the int range.
            numDaysLeft = Convert.ToInt32(refToken);
        }
        if (data.TryGetValue("priority", out refToken))
        {
            priority = Convert.ToInt32(refToken);
        }
        if (data.TryGetValue("slotSprite", out refToken))
        {
            slotSprite = Convert.ToString(refToken);
        }
        if (data.TryGetValue("claimedDays", out refToken))
        {
            // Like itemsPerDay, this must be exactly a bool array. When it is, the flags are
            // copied into a fresh list, and any other type leaves claimedDays as it was.
            var claimedDaysArray = refToken as bool[];
            if (claimedDaysArray != null)
            {
                claimedDays = new List<bool>();
                foreach (var x in claimedDaysArray) claimedDays.Add(x);
            }
        }
    }
}
