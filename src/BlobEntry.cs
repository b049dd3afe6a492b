using System.Collections.Generic;

/// <summary>
/// One read or change of a player blob, as it goes into a batch: whose blob, which kind, what to
/// do with it ("get" by default, or "update") and the data. Add puts extra named values on the
/// entry (e.g. "requester").
/// </summary>
public class BlobEntry
{
	public int playerId;
	public int blobId;
	public Player.PlayerBlobType blobType;
	public string action;
	public object data;
	public Dictionary<string, object> extra = new Dictionary<string, object>();

	public BlobEntry(int playerId, int blobId, Player.PlayerBlobType blobType, string action = "get", object data = null)
	{
		this.playerId = playerId;
		this.blobId = blobId;
		this.blobType = blobType;
		this.action = action;
		this.data = data;
	}

	public void Add(string key, object value)
	{
		extra[key] = value;
	}

	public Dictionary<string, object> GetSaveObject()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>(extra);
		dict["userId"] = playerId;
		dict["blobId"] = blobId;
		dict["type"] = blobType.ToString();
		dict["action"] = action;
		if (data != null)
		{
			dict["data"] = data;
		}
		return dict;
	}
}
