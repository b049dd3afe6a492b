using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This class holds the data parsed from the mail box inventory xml. It provides
/// a one-to-one mapping to the format that the server sends from
/// the ConsumableInventoryController's getMailboxData method.
/// </summary>
public class MailBoxInventoryData
{
	public int quantity;
	public string type;
	public string payload;
}

/// <summary>
/// Since a payload can be many different things, we parse out a common attribute, "payloadType", similar to "MailBoxInventoryData.type"
/// and then we deserialize the "data" from there using the appropraite class.
/// </summary>
public class Payload
{
	public string payloadType;
	public string data;
}

/// <summary>
/// There are many different types of "data" in a "Payload" -- this offers our de-facto format for generic expiration.
/// </summary>
public class GlobalExpirationData
{
	public string key;
	public int expirationTimeSeconds;
	public int quantity;

	/// <param name="metadata">The inventory metadata.</param>
	/// <param name="parsedKey">The key to store on the new object.</param>
	public static GlobalExpirationData GetFromInventory(MailBoxInventoryData metadata, string parsedKey)
	{
		return GetFromPayload(metadata.payload, parsedKey, metadata.quantity);
	}

	/// <param name="payloadString">A serialized JSON string with a "data" field. See the called implementation below.</param>
	/// <param name="parsedkey">The key to store on the new object.</param>
	/// <param name="quantity">The quantity you are going to apply to a new "GlobalExpirationData" object.</param>
	public static GlobalExpirationData GetFromPayload(string payloadString, string parsedkey, int quantity = 1)
	{
		Payload payload = Util.JsonDeserialize<Payload>(payloadString);
		Dictionary<string, string> expirationData = Util.JsonDeserialize<Dictionary<string, string>>(payload.data);
		return new GlobalExpirationData { key = parsedkey, expirationTimeSeconds = Convert.ToInt32(expirationData["expirationDate"]), quantity = quantity };
	}

	/// <summary>
	/// The server and the client are not on the exact same "Now". Nor do we want to delve down into complicated rabbit holes of making sure that
	/// they are in periodic sync. Since we are talking about minutes, not swinging precision bats, this level of discrapancy should be totally OK.
	/// </summary>
	public double GetDurationAsMinutes()
	{
		DateTime expirationTime = Main.epochStart.AddSeconds(expirationTimeSeconds);
		TimeSpan timeSpan = expirationTime - Main.epochStart.AddSeconds(Main.getTime()); //we use CurTime, which is correctly "Main.getTime", not a DateTime.
		return Math.Max(0, timeSpan.TotalMinutes);
	}
}
