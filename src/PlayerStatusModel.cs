/*
 * Holds one player's status: owner and current attacker IDs, last-played, shield-end and attacker
 * times, rating, per-star rating deltas, and several dictionaries of pending troop donations keyed
 * by type, user and territory. ToSerializable writes only the attacker, time and shield fields,
 * Base64-encoding the attacker name, and FromSerializable reads them back, treating the
 * shield-hidden, under-attack, attacker-time, rating and ELO keys as optional. ToJSON and FromJSON
 * wrap that pair with the project's JSON helpers. GetPeaceTreatyLocalNotification and
 * HasActivePeaceTreaty derive shield state by comparing shieldEndTime with the game clock.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class PlayerStatusModel
{
	public PlayerID playerId;
	public PlayerID attackerId;
	public double lastTimePlayed;
	public double shieldEndTime;
	public bool shieldHidden;
	public double rating;
	public double currentAttackerTime;
	public bool isActuallyUnderAttack;
	/// <summary>
	/// Sized to GlobalVars.MAX_VICTORY_STARS, but FromSerializable replaces the whole array when an
	/// ELO entry is present rather than filling it.
	/// </summary>
	public int[] rating_delta = new int[GlobalVars.MAX_VICTORY_STARS];

	public int loss_rating_delta;

	public Dictionary<TagEnum, int> pendingTroopDonationsByType;
	public Dictionary<int, int> pendingTroopDonationsByUser;
	public Dictionary<int, int> pendingTroopDonationsByUserAsPop;
	public Dictionary<string, int> pendingTroopDonationsByTerritory;
	public Dictionary<string, int> pendingTroopDonationsByTerritoryAsPop;
	
	public Dictionary<string, int> pendingTroopSpellDonationsByTerritory;
	

	public PlayerStatusModel()
	{
		playerId = new PlayerID();
		attackerId = new PlayerID();

		// TagEnum keys are compared with TagEnumComparer.Instance instead of the default equality
		// comparer.
		pendingTroopDonationsByType = new Dictionary<TagEnum, int>(TagEnumComparer.Instance);
		pendingTroopDonationsByUser = new Dictionary<int, int>();
		pendingTroopDonationsByUserAsPop = new Dictionary<int, int>();
		pendingTroopDonationsByTerritory = new Dictionary<string, int>();
		pendingTroopDonationsByTerritoryAsPop = new Dictionary<string, int>();
		
        pendingTroopSpellDonationsByTerritory = new Dictionary<string, int>();
	}

	public string currentAttackerName {
		get { return attackerId.name; }
	}

	/// <summary>
	/// battle_started and battle_ended are written only when true, so a reader must treat a missing
	/// key as false. Rating, deltas and donations are not written, so a ToJSON/FromJSON round trip
	/// carries only attacker, time and shield fields.
	/// </summary>
	public Dictionary<string, object> ToSerializable(bool battleStarted = false, bool battleEnded = false)
	{
		var dic = new Dictionary<string, object>();
		dic.Add("attacker_name64", Util.Base64Encode(attackerId.name));
		dic.Add("attacker_id", attackerId.id);
		dic.Add("last_time_played", lastTimePlayed);
		dic.Add("shield_end_time", shieldEndTime);
		dic.Add("shield_hidden", shieldHidden);
		dic.Add("current_attacker_time", currentAttackerTime);
		dic.Add("is_actually_under_attack", isActuallyUnderAttack);
		if(battleStarted)
		{
			dic.Add("battle_started", battleStarted);
		}
		if(battleEnded)
		{
			dic.Add("battle_ended", battleEnded);
		}
		return dic;
	}

	public void FromSerializable(Dictionary<string, object> dict)
	{
		// The name is looked up under both the Base64 key attacker_name64 and the plain
		// attacker_name key; attacker_id, last_time_played and shield_end_time are required and
		// throw KeyNotFoundException if absent.
		attackerId.name = Util.RetrieveUserGeneratedData(dict, "attacker_name64", "attacker_name");
		attackerId.id = Convert.ToInt32(dict["attacker_id"]);
		lastTimePlayed = Convert.ToDouble(dict["last_time_played"]);
		shieldEndTime = Convert.ToDouble(dict["shield_end_time"]);

		// When an optional key is absent, the field keeps its current value.
		if(dict.ContainsKey("shield_hidden"))
		{
			shieldHidden = Convert.ToBoolean(dict["shield_hidden"]);
		}

		if(dict.ContainsKey("is_actually_under_attack"))
		{
			var underAttackObj = dict["is_actually_under_attack"];
			isActuallyUnderAttack = Convert.ToBoolean(underAttackObj);
		}

		if (dict.ContainsKey("current_attacker_time"))
		{
			var timeObj = dict["current_attacker_time"];
			// A double or an integer value from the parser is accepted; any other type keeps
			// the old time.
			if (timeObj is double || timeObj is Int32 || timeObj is Int64)
			{
				currentAttackerTime = Convert.ToDouble(timeObj);
			}
		}

		if (dict.ContainsKey("rating"))
		{
			var objRating = dict["rating"];
			// Only a boxed double or Int32 updates rating; a long or any other type leaves it
			// unchanged, though the value is still logged.
			if (objRating is double)
			{
				rating = (double)objRating;						
			}
			else if (objRating is System.Int32)
			{
				rating = (Int32)objRating;	
			}

			DBG.Log("[Player] Found rating object: " + objRating.ToString() + "\n[Player] Rating is now " + rating.ToString(),DBG.LogSeverity.INFO, DBG.Category.Player);
		}

		if(dict.ContainsKey("ELO"))
		{
			DBG.Log("[Player] ELO FOUND");
			var JCObject = dict["ELO"];
			int[] rating_delta_array = JCObject as int[];
			rating_delta = rating_delta_array;
		}

		if(dict.ContainsKey("LossELO"))
		{
			var ELO = dict["LossELO"];
			int loss_rating_delta_object = (int)ELO;
			loss_rating_delta = loss_rating_delta_object;
		}
	}

	public string ToJSON()
	{
		return Util.JsonSerialize(ToSerializable (false, false));
	}

	public void FromJSON(string jsonBlob)
	{
		Dictionary<string, object> dict = Util.JsonDeserialize<object>(jsonBlob) as Dictionary<string, object>;
		FromSerializable(dict);
	}

	public LocalNotif GetPeaceTreatyLocalNotification()
	{		
		if (Main.GetInstance().IsAtPeacefulHome())
		{
			// Example: with 3600 s of shield left, scheduleTime is 3600 - 900 = 2700, so the
			// notification fires 15 minutes before the shield ends; with 600 s left scheduleTime
			// is negative and null is returned.
			double peaceTreatyTimeLeft = shieldEndTime - Main.getUnwarpedTime();
			double peaceTreatyNotifOffset = 15 * 60; // give a bit of time

			double scheduleTime = peaceTreatyTimeLeft - peaceTreatyNotifOffset;

			if (peaceTreatyTimeLeft > 0 && scheduleTime > 0 && !shieldHidden)
			{
				return LocalNotificationFactory.Instance.CreateNotification(
					Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_peace_treaty_title"), 
					Main.GetInstance().miscMessagesMgr.GetWithLoc("notification_peace_treaty__body"),
					scheduleTime);
			}
		}

		return null;
	}
		
	public  bool HasActivePeaceTreaty()
	{
		return shieldEndTime > Main.getTime();
	}
}
