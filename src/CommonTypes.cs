/*
 * Shared enums, structs and delegates used across the game: server request and reply shapes, mouse
 * buttons, mail and popup kinds, social networks, replay commands and map editor data. The structs
 * only carry fields. Assigning one copies its fields, but list and dictionary fields still refer
 * to the same collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct InventoryInfo
{
	public string key;
	public int level;
}

public enum LocID
{
	/// <summary>
	/// EMPTY sits below NONE at -1, so default(LocID) is NONE, not EMPTY.
	/// </summary>
	EMPTY = -1,
	NONE = 0,
}

public delegate void LoggerFunction(string message);

public enum MailType
{
	ALLIANCE_LEADER,
	ALLIANCE_KICKED,
	ALLIANCE_REJECTED,
	ALLIANCE_INVITE,

	SYSTEM,
	INVENTORY,
	SALE,
}

public enum MouseButton
{
	Left = 0,
	Right = 1,
	Middle = 2,
	/// <summary>
	/// Simulated is a fourth value after the three physical buttons.
	/// </summary>
	Simulated = 3,
}

public enum MuseumWing
{
	ALL,
	PEACE,
	WAR,
}

public enum PopupCategory
{
	CONFIG,
	INFO,
	RELEASE_NOTES,
	SALE_TARGETED,
	SALE_DAILY,
	SALE_ONE_OFF,
	EMERGENCY,
	AGE_UP_DEAL,
}

/// <summary>
/// Receives the target URL, the transport data and the raw POST body, and returns a string.
/// </summary>
public delegate string PostAuthFunc(string URLtoUse, ServerTransportData data, byte[] postData);

public enum ProfileCategory
{
	None = 0,
	General = 1,
	Network = 2,
	Serialization = 3,
	MessageProcessing = 4,
	GamePlay = 5,
	Graphics = 6,
	Binary = 7
}

public enum ResourceSaleType {
	Sale,
	ChargeUp
}

/// <summary>
/// A default ServerCallbacks has all three delegates set to null.
/// </summary>
public struct ServerCallbacks {
    public DataTransferCallback dataReturnedCallback;
    public Action serverNotificationCallback;
    public Action failedCallback;
};

/// <summary>
/// Server return code.
/// </summary>
public enum ServerReturnCode
{
	/// <summary>
	/// Codes are grouped by hundreds: 100s for errors from outside services, 200 for OK, 300s for
	/// session and data problems, 400s for missing input and 500s for server failures.
	/// </summary>
	FACEBOOK_COMMUNICATION_ERROR = 100,
	OAUTH_EXCEPTION = 101,
	PURCHASE_VERIFICATION_ERROR = 102,
	PURCHASE_VERIFICATION_FAILED = 103,
	MOBAGE_COMMUNICATION_ERROR = 104,
	FACEBOOK_OAUTH_EXCEPTION = 105,
	OK = 200,
	INVALID_SESSION = 300,
	SESSION_EXPIRED = 301,
	DATA_MISMATCH = 302,
	UNKNOWN_DEVICE = 303,
	INVALID_MATCHMAKING_PARAMETERS = 304,
	FACEBOOK_ID_ALREADY_SET = 305,
	DEPRECATED_VERSION = 306,
	MALFORMED_DATA = 307,
	STALE_API_VERSION = 308,
	CONFIGURATION_ERROR = 309,
	MISSING_AUTH = 400,
	MISSING_USER_ID = 401,
	MISSING_POST_DATA = 402,
	MISSING_GET_PARAMETERS = 403,
	NOT_FOUND = 404,
	MISSING_SESSION_ID = 405,
	SERVICE_UNAVAILABLE = 500,
	SERVER_EXCEPTION = 501,
	SERVER_ERROR = 502,
}

public struct ServerReturnData
{
	public ServerReturnCode StatusCode;
	public string RawString;
	public Dictionary<string, object> jsonRoot;
	public Dictionary<string, object> dataRoot;
};

public enum SocialNetwork
{
	FACEBOOK,
	GOOGLEPLAY,
	GAMECENTER,
	NXTOY,
};

public struct SplunkData
{
	public DateTime timestamp;
	public string log;
}

public enum SpriteType
{
    Fixed,
	Animated
}

public enum ReplayCommandType {
    TROOP_REQUEST,
    TROOP_SPELL,
}

public struct MapEditorData {
    public List<EntityPosition> entityPositions;
    public List<int> entitiesToBePlaced;
    public int layoutIndex;
    public bool isWorldWar;
}

public struct QuestProg {
    public List<TagEnum> tags;
    public int val;
}

public enum IronSourceBannerPosition {
    /// <summary>
    /// Values start at 1, so default(IronSourceBannerPosition) is 0 and matches no named member.
    /// </summary>
    TOP = 1,
    BOTTOM = 2
}

public enum RequestType
{
	NULL,
	POST,
	GET,
	MULTIFORMPOST
}
