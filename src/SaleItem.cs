using System;
using System.Collections.Generic;

/// <summary>
/// One item of a sale or reward list, as the server sends it: what (key, with its tag), how many,
/// the level, and for a mystery box, an artifact or an item that expires, the object its JSON
/// payload describes.
/// </summary>
public class SaleItem
{
	public string key = string.Empty;

	public TagEnum tag = TagEnum.NULL;

	public int amount;

	public int level;

	// the item's JSON payload (mystery boxes, artifacts, expiring items)
	public string extraData;

	public MysteryBox mysteryBox;

	public Artifact artifact;

	public bool isGlobalExpiration;

	public GlobalExpirationData globalExpirationData;

	public string GetSpriteName()
	{
		if (mysteryBox != null)
		{
			return mysteryBox.sprite;
		}
		if (artifact != null)
		{
			return artifact.spriteName;
		}
		LootItem loot = new LootItem();
		loot.key = key;
		loot.level = level;
		loot.extraData = extraData;
		return loot.GetSpriteName();
	}

	/// <summary>
	/// Reads tag, quantity, level and jsonPayload.
	/// </summary>
	public static SaleItem GetFromServer(Dictionary<string, object> data)
	{
		SaleItem item = new SaleItem();
		item.Load(data);
		return item;
	}

	protected void Load(Dictionary<string, object> data)
	{
		object value;
		key = data.TryGetValue("tag", out value) && value != null ? Convert.ToString(value) : string.Empty;
		tag = Tag.GetTagFromString(key);
		amount = data.TryGetValue("quantity", out value) && value != null ? Convert.ToInt32(value) : 0;
		level = data.TryGetValue("level", out value) && value != null ? Convert.ToInt32(value) : 0;
		extraData = data.TryGetValue("jsonPayload", out value) && value != null ? Convert.ToString(value) : null;
		if (string.IsNullOrEmpty(extraData))
		{
			return;
		}
		if (Util.IsMysteryBox(key))
		{
			mysteryBox = MysteryBox.GetFromPayload(extraData);
		}
		else if (Util.IsArtifact(key))
		{
			artifact = Artifact.GetFromPayload(extraData);
		}
		else
		{
			// a payload of type GLOBAL_EXPIRATION_BUILDING carries when the item expires
			Dictionary<string, string> payload = Util.JsonDeserialize<Dictionary<string, string>>(extraData);
			string payloadType;
			if (payload != null && payload.TryGetValue("payloadType", out payloadType) && payloadType == "GLOBAL_EXPIRATION_BUILDING")
			{
				isGlobalExpiration = true;
				globalExpirationData = GlobalExpirationData.GetFromPayload(extraData, key, 1);
			}
		}
	}
}
