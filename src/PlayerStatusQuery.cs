/*
 * Static front end that forwards player-status reads and writes to a ServerNXMREST held in a
 * static field, so SetServer must run before any other call or they fail on a null reference.
 * Reset and FreshReset build a status with rating START_RATING, an empty attacker and a shield
 * ending at the current unwarped time, insert it on the server, and then pass it to the callback
 * synchronously.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PlayerStatusQuery
{
	public const double START_RATING = 1.0;
	private static ServerNXMREST m_server;
	
	public const int NUM_MISSED_HEARTBEATS_UNTIL_ATTACKABLE = 10;

	public static void SetServer(ServerNXMREST server)
	{
		m_server = server;
	}
	
	public static void FindPeopleToAttack(List<int> excludedPlayers, int lowerStep, int upperStep, Action<List<PlayerStatusModel>> OnComplete)
	{
		m_server.FindPeopleToAttack(excludedPlayers, lowerStep, upperStep, OnComplete);
	}

	public static void GetPlayerStatusData(PlayerID playerid, Action<PlayerStatusModel> OnComplete)
	{
		m_server.GetPlayerStatusData(playerid, OnComplete);
	}
	
	public static void Reset(PlayerID playerid)
	{
		// Supplies an empty callback so the new model is discarded after insertion.
		Reset(playerid, (psm) => { });
	}
	
	public static void Reset(PlayerID id, Action<PlayerStatusModel> OnComplete)
	{
		double ts = Main.getUnwarpedTime();
		var model = new PlayerStatusModel();
		model.playerId = id;
		model.lastTimePlayed = ts;
		model.attackerId = new PlayerID();
		model.currentAttackerTime = 0;
		model.rating = START_RATING;
		// Setting the shield end to now means the new status starts with no shield time remaining.
		model.shieldEndTime = ts;
		model.shieldHidden = false;
		// Insert is called before OnComplete, so the callback runs after the model has been handed
		// to the server.
		Insert(model);
		OnComplete(model);
	}

    public static void FreshReset(PlayerID id, Action<PlayerStatusModel> OnComplete)
    {
        double ts = Main.getUnwarpedTime();
        var model = new PlayerStatusModel();
        model.playerId = id;
        model.lastTimePlayed = ts;
        model.attackerId = new PlayerID();
        model.currentAttackerTime = 0;
        model.rating = START_RATING;
        model.shieldEndTime = ts;
        model.shieldHidden = false;
        Insert(model);
        OnComplete(model);
    }

    public static void Update(PlayerStatusModel psm, bool battleStarted = false, bool battleEnded = false)
    {
		m_server.UpdatePlayerStatusQuery(psm, battleStarted, battleEnded);
		
    }
	
	public static void Insert(PlayerStatusModel psm)
	{
		m_server.InsertPlayerStatusModel(psm);
	}
}
