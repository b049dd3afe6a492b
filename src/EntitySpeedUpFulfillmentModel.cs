using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Object that represents a fulfillment of an EntitySpeedUpRequestModel.
 */
public class EntitySpeedUpFulfillmentModel
{
    public string requestModelId;
    public int requesterId;
    public double requesterTime;
    public int entity;
    public int fulfillerId;
    public double time;
    public int processed;
    public string fulfillerName;

    public EntitySpeedUpFulfillmentModel()
    {
        
    }

    /**
     * Called when you need to update the status of a SpeedUp Fulfillment
     * model on the server.
     */
    public void Update(System.Action OnComplete)
    {
        Main.GetInstance().GetServer().EntitySpeedUpFulfillmentUpdate(this, OnComplete);
    }


    /**
     * Saves the fulfillment model for the given player via the server.
     */
    public void Save(PlayerModel pm, System.Action<Dictionary<string, object>> OnComplete)
    {
        Main.GetInstance().GetServer().EntitySpeedUpFulfillmentSave(this, pm, OnComplete);
    }
}
