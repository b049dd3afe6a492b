/*
 * Tracks per-network ids and display names in two dictionaries keyed by SocialNetwork. A network
 * counts as connected only while it has an entry in the id dictionary, and no method here adds to
 * either dictionary. The name lookups, disconnect and the Facebook purchase log all read or clear
 * that shared state. The connect and init calls answer through their callbacks during the call
 * itself.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The player's links to social networks. No sign-in service is reachable here, so no network is
/// ever connected: connects report failure and the lookups give nothing.
/// </summary>
public class SocialNetworkMgr
{
	/// <summary>
	/// Created by the static initializer, so every caller shares one object and its dictionaries.
	/// </summary>
	public static SocialNetworkMgr instance = new SocialNetworkMgr();

	/// <summary>
	/// Presence of a key here is what IsConnectedTo reports.
	/// </summary>
	private Dictionary<SocialNetwork, string> m_networkIds = new Dictionary<SocialNetwork, string>();
	private Dictionary<SocialNetwork, string> m_socialNames = new Dictionary<SocialNetwork, string>();

	public bool IsConnectedTo(SocialNetwork network)
	{
		return m_networkIds.ContainsKey(network);
	}

	public void ConnectTo(SocialNetwork network, Action<bool, NPA.NPErrorCode> OnComplete)
	{
		if (OnComplete != null)
		{
			// The callback runs before ConnectTo returns, always with a failure result.
			OnComplete(false, NPA.NPErrorCode.USER_CANCEL_LOGIN);
		}
	}

	public void DisconnectFrom(SocialNetwork network)
	{
		// Dictionary.Remove on an absent key does nothing, so disconnecting an unconnected network
		// is allowed.
		m_networkIds.Remove(network);
		m_socialNames.Remove(network);
	}

	public string GetNetwork(SocialNetwork network)
	{
		string id;
		// Null means not connected.
		return m_networkIds.TryGetValue(network, out id) ? id : null;
	}

	public string GetSocialName(SocialNetwork network)
	{
		string name;
		return m_socialNames.TryGetValue(network, out name) ? name : null;
	}

	public void NetworkInitCheck(Action OnComplete)
	{
		if (OnComplete != null)
		{
			OnComplete();
		}
	}

	public void LogPurchaseFacebook(float amount, string currency, Dictionary<string, object> parameters = null)
	{
		// Returns without logging unless Facebook has an id entry.
		if (!IsConnectedTo(SocialNetwork.FACEBOOK))
		{
			return;
		}
		DBG.Log("Facebook purchase: " + amount + " " + currency);
	}
}
