/*
 * Builds analytics calls for game events and sends them as HTTP requests to the game server's
 * analytics path. Each event method starts from NewCall, which adds the player's age and level
 * when a player model exists. It then sets the event fields as strings and hands the call to its
 * own Send. The single instance is made on first access. It keeps a queue of calls waiting for the
 * next immediate send, and a list of every call sent so far.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The analytics service behind Analytics.Platform: builds one Omniata call per event and sends
/// it, as its signed query, to the game server's "analytics" endpoint (the server's address is a
/// setting, ServerInitValues); it holds the calls sent and queued.
/// </summary>
public class Omniata : IAnalyticsPlatform
{
	private static Omniata s_instance;

	private const string API_KEY = "YOUR_OMNIATA_API_KEY";
	private const string USER_CODE_PREF = "omniata_user_code";

	private string m_userCode;
	/// <summary>
	/// Calls waiting for the next SendCallImmediately. They are cleared only there.
	/// </summary>
	private List<IAnalyticsCall> m_queuedCalls = new List<IAnalyticsCall>();
	/// <summary>
	/// Grows by one entry per request sent, and nothing here removes entries.
	/// </summary>
	private List<IAnalyticsCall> m_sentCalls = new List<IAnalyticsCall>();

	public static Omniata Instance
	{
		get
		{
			// The instance is made on first access, not at load.
			if (s_instance == null)
			{
				s_instance = new Omniata();
			}
			return s_instance;
		}
	}

	public string Key
	{
		get { return API_KEY; }
	}

	/// <summary>
	/// One code per install, made on first use and kept in the player prefs.
	/// </summary>
	public string UserCode
	{
		get
		{
			if (string.IsNullOrEmpty(m_userCode))
			{
				// The code is cached after the first read, so prefs are touched once per run.
				m_userCode = PlayerPrefs.GetString(USER_CODE_PREF, string.Empty);
				if (string.IsNullOrEmpty(m_userCode))
				{
					// The N format gives 32 hex digits without hyphens. Saving at once keeps the
					// code even if the game stops before prefs are next written.
					m_userCode = Guid.NewGuid().ToString("N");
					PlayerPrefs.SetString(USER_CODE_PREF, m_userCode);
					PlayerPrefs.Save();
				}
			}
			return m_userCode;
		}
	}

	public List<IAnalyticsCall> GetSentCalls()
	{
		return m_sentCalls;
	}

	public List<IAnalyticsCall> GetQueuedCalls()
	{
		return m_queuedCalls;
	}

	/// <summary>
	/// Sends the queued calls first, then this one, so calls leave in the order they were made.
	/// </summary>
	public void SendCallImmediately(IAnalyticsCall call, bool printEvent)
	{
		// The new call joins the end of the queue, so the loop sends it last.
		m_queuedCalls.Add(call);
		foreach (IAnalyticsCall queued in m_queuedCalls)
		{
			// Each request is started and not awaited, and its result is never read here.
			new WWW(ServerInitValues.GetServerURL() + "analytics?" + queued.ToURLString(AnalyticsEventType.Device));
			m_sentCalls.Add(queued);
		}
		m_queuedCalls.Clear();
		if (printEvent)
		{
			DBG.Log("[Analytics] Sent " + call["om_event_type"] + " event");
		}
	}

	/// <summary>
	/// Held until the next call that is sent immediately.
	/// </summary>
	public void EnqueueCall(IAnalyticsCall call, bool printEvent)
	{
		m_queuedCalls.Add(call);
		if (printEvent)
		{
			DBG.Log("[Analytics] Queued " + call["om_event_type"] + " event");
		}
	}

	private static OmniataCall NewCall(string eventType)
	{
		OmniataCall call = new OmniataCall(eventType);
		PlayerModel pm = Main.GetInstance().pm;
		if (pm != null)
		{
			// Calls made before a player model exists go out without age and level.
			call["age"] = pm.GetAge().ToString();
			call["level"] = pm.GetLevel().ToString();
		}
		return call;
	}

	public void UserEvent(TagEnum userEvent)
	{
		OmniataCall call = NewCall("om_user");
		call["eventType"] = userEvent.ToString();
		PlayerModel pm = Main.GetInstance().pm;
		if (pm != null)
		{
			call["nation"] = pm.GetNation().ToString();
		}
		call.Send(false, true);
	}

	public void FTUEEvent(string milestone)
	{
		OmniataCall call = NewCall("om_ftue");
		call["ftue_step"] = milestone;
		call.Send(false, true);
	}

	public void AllianceEvent(int allianceId, bool joined, string motto, string type, string language, string minTrophies, string name, int rating, int memberCount)
	{
		OmniataCall call = NewCall("om_alliance_user");
		// Any value but true is recorded as leaving.
		call["action"] = joined ? "join" : "leave";
		call["alliance_id"] = allianceId.ToString();
		call["alliance_name"] = name;
		call["motto"] = motto;
		call["type"] = type;
		call["language"] = language;
		call["min_trophies"] = minTrophies;
		call["rating"] = rating.ToString();
		call["member_count"] = memberCount.ToString();
		call.Send(false, true);
	}

	public void BattleFunnelPveEvent(string step, string mapFile = "")
	{
		OmniataCall call = NewCall("om_battle_funnel_pve");
		call["step"] = step;
		// The map file defaults to empty, so the field is sent even without a map.
		call["dot_name"] = mapFile;
		call.Send(false, true);
	}

	public void BattleFunnelPvpEvent(string step, int opponentId = 0, bool worldWar = false)
	{
		OmniataCall call = NewCall("om_battle_funnel_pvp");
		call["step"] = step;
		call["opponent_id"] = opponentId.ToString();
		// bool.ToString gives True or False.
		call["world_war"] = worldWar.ToString();
		call.Send(false, true);
	}

	public void ShieldEvent(string state, string reason, int duration = 0, string source = null)
	{
		OmniataCall call = NewCall("om_shield");
		call["state"] = state;
		call["reason"] = reason;
		call["duration"] = duration.ToString();
		// source defaults to null and is set as is.
		call["source"] = source;
		call.Send(false, true);
	}

	public void EarnEvent(string action, string category, string subCategory, TagEnum resource, int amount, int amountFree, int amountEarned, int amountBought, int amountGift, string item, int level, int paidAmount, int quantity, int balance, int cap)
	{
		OmniataCall call = NewCall("om_econ_earn");
		call["action"] = action;
		call["category"] = category;
		call["classification"] = subCategory;
		// The resource tag is sent as its string form, and subCategory goes under classification.
		call["currency"] = Tag.GetStringFromTag(resource);
		call["total_amount"] = amount.ToString();
		call["free_amount"] = amountFree.ToString();
		call["earned_amount"] = amountEarned.ToString();
		call["bought_amount"] = amountBought.ToString();
		call["gift_amount"] = amountGift.ToString();
		call["paid_amount"] = paidAmount.ToString();
		call["object"] = item;
		call["object_level"] = level.ToString();
		call["quantity"] = quantity.ToString();
		call["wallet_size"] = balance.ToString();
		call["resource_cap"] = cap.ToString();
		call.Send(false, true);
	}

	public void SpendEvent(string action, string category, string subCategory, TagEnum resource, int amount, string item, int level, int quantity, int balance, int cap = 0, PlayerModel opponent = null)
	{
		OmniataCall call = NewCall("om_econ_spend");
		call["action"] = action;
		call["category"] = category;
		call["classification"] = subCategory;
		call["currency"] = Tag.GetStringFromTag(resource);
		call["total_amount"] = amount.ToString();
		call["object"] = item;
		call["object_level"] = level.ToString();
		call["quantity"] = quantity.ToString();
		call["wallet_size"] = balance.ToString();
		call["resource_cap"] = cap.ToString();
		// The opponent id is added only when both the opponent and its id exist.
		if (opponent != null && opponent.id != null)
		{
			call["opponent_id"] = opponent.id.id.ToString();
		}
		call.Send(false, true);
	}

	public void RevenueEvent(int gemBalance, string currency, string paymentType, int paymentLevel, string purchaseTier, double cost, int amount, string transactionId, string currencyCode, double localPrice, string salesSku, string salesName, int chargeUpAmount)
	{
		OmniataCall call = NewCall("om_revenue");
		// The purchase tier goes under sku, while salesSku has its own sales_sku field. currency
		// fills currency_code and currencyCode fills local_currency_code.
		call["sku"] = purchaseTier;
		// Invariant culture keeps a dot as the decimal sign, so 4.99 is never sent as 4,99 on
		// devices with a comma locale.
		call["total"] = cost.ToString(CultureInfo.InvariantCulture);
		call["currency_code"] = currency;
		call["payment_type"] = paymentType;
		call["payment_level"] = paymentLevel.ToString();
		call["amount"] = amount.ToString();
		call["gem_balance"] = gemBalance.ToString();
		call["transaction_id"] = transactionId;
		call["local_currency_code"] = currencyCode;
		call["local_price"] = localPrice.ToString(CultureInfo.InvariantCulture);
		call["sales_sku"] = salesSku;
		call["sales_name"] = salesName;
		call["charge_up"] = chargeUpAmount.ToString();
		call.Send(false, true);
	}
}
