/*
 * Collects one analytics event's parameters in a key-sorted dictionary and turns them into a
 * signed request URL. Callers fill parameters through the indexer. Send then writes the core
 * fields and any overrides, drops the event if a configured filter matches, reports it to
 * TapjoyHelper and hands itself to Omniata.Instance, either at once or into its queue. ToURLString
 * picks an endpoint by event type and build branch. It adds a marker and an MD5 signature over all
 * sorted pairs, then removes both so the stored parameters end up as they were.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System;

public class OmniataCall : IAnalyticsCall {

    /// <summary>
    /// Sorted so the signature string and the URL list the pairs in the same key order.
    /// </summary>
    protected SortedDictionary<string, string> m_parameters;

    /// <summary>
    /// Copied into m_parameters on every SetCoreParameters call but kept here too, which is why
    /// RemoveOverride has to clear both maps.
    /// </summary>
    protected Dictionary<string, string> m_overrideParameters;
	
    static readonly MD5 MD5 = MD5.Create();
	
    public OmniataCall (string eventType) : 
			this()
	{
        // IsFiltered reads this key with the throwing indexer, so a call built with the
        // parameterless constructor needs om_event_type set before Send.
        this["om_event_type"] = eventType;
    }
    
	public OmniataCall ()
	{
        m_parameters = new SortedDictionary<string, string>();
		m_overrideParameters = new Dictionary<string, string>();
	}

    protected virtual string EDITOR_END_POINT
    {
        get
        {
          return Util.DecodeString( Convert.FromBase64String( GlobalVars.DEV_ANALYTICS_URL ) );
        }
    }

    protected virtual string DEVICE_END_POINT
    {
        get
        {
            // Only QA and QAADK get the QA address; Stage and the Live branches share the live
            // address; any other branch falls back to the dev address used by the editor.
            switch (Main.GetInstance().buildVersion.Branch)
 			{
  			    case BuildVersion.BuildBranch.QA:
                case BuildVersion.BuildBranch.QAADK:
                  return Util.DecodeString( Convert.FromBase64String( GlobalVars.QA_ANALYTICS_URL ) );

                case BuildVersion.BuildBranch.Live:
                case BuildVersion.BuildBranch.LiveADK:
				case BuildVersion.BuildBranch.LiveFacebook:
                case BuildVersion.BuildBranch.Stage:
                case BuildVersion.BuildBranch.LiveAsia:
                case BuildVersion.BuildBranch.LiveADKAsia:
    			    return Util.DecodeString( Convert.FromBase64String( GlobalVars.LIVE_ANALYTICS_URL ) );

                default:
                  return Util.DecodeString( Convert.FromBase64String( GlobalVars.DEV_ANALYTICS_URL ) );
            }
        }
    }

    public string this[string parameter] 
    {
        get 
        {
            // Throws KeyNotFoundException for a key never set; other methods use ContainsKey first
            // when a key may be missing.
            return m_parameters[parameter];
        }
        set 
        {
            m_parameters[parameter] = value;
        }
    }
	
	public virtual void SetOverride ( string key, string value ) 
	{
		m_overrideParameters[key] = value;
	}
	
	public virtual void RemoveOverride ( string key ) 
	{
		m_overrideParameters.Remove ( key );
		
		// SetCoreParameters may already have copied the override in, so it is removed here as well
		// or it would still be sent.
		if ( m_parameters.ContainsKey ( key ) )
		{
			m_parameters.Remove ( key );
		}
	}

    #region Methods

    public void SetCoreParameters() 
    {
        this["api_key"] = Omniata.Instance.Key;
        this["user_code"] = Omniata.Instance.UserCode;
        this["ts"] = Main.GetUnwarpedTimeMilliseconds().ToString();
        if (Main.GetInstance().player != null && Main.GetInstance().player.id != null)
        {
            this["uid"] = Main.GetInstance().player.id.id.ToString();
        }
        else
        {
            // "-1" stands in as uid while there is no player or player id.
            this["uid"] = "-1";
        }
		
		// Set overridden parameters.
		foreach(string key in m_overrideParameters.Keys)
		{
			this[key] = m_overrideParameters[key];
		}
    }
	
	public bool IsFiltered() {
      if(Main.gameConfig == null || Main.gameConfig.analyticsFilterConfigs == null)
      {
        return false;
      }
      string eventType = this["om_event_type"];
      // A filter matches when its event type equals this call's and every rule key is present with
      // exactly the rule value, so a filter with no rules matches every call of its type. The
      // first match ends the search.
      foreach(AnalyticsFilterConfig filter in Main.gameConfig.analyticsFilterConfigs)
      {
        if(filter.eventType != eventType)
        {
          continue;
        }
        bool match = true;
        foreach(KeyValuePair<string, string> rule in filter.rules)
        {
          if(! m_parameters.ContainsKey(rule.Key) ||
             m_parameters[rule.Key] != rule.Value)
          {
            match = false;
            break;
          }
        }
        if(match)
        {
          return true;
        }
      }
      return false;
    }

    public virtual void Send(bool immediate, bool printEvent, bool sendingMultiple = false) 
    {
        if(!GlobalVars.MasterAnalyticsEnable) {
          return;
        }
        // Core fields go in before the filter check so rules can test uid, ts or overrides.
        this.SetCoreParameters();

        if ( IsFiltered() ) {
            if (printEvent) {
              DBG.Log("[Analytics] Filtered " + this["om_event_type"] + " event!");
            }
            return;
        }
        // Runs for every call that passes the filter, before the dispatch choice: a call with
        // ftue_step goes to newUserFunnel with that step, any other call to sendEvent.
        if ( m_parameters.ContainsKey ( "ftue_step" ) )
            TapjoyHelper.Instance.newUserFunnel( m_parameters["ftue_step"] );
        else
            TapjoyHelper.Instance.sendEvent( this );
        
        // Only immediate false with sendingMultiple true queues the call; the other three
        // combinations send at once.
        if (immediate) {
            Omniata.Instance.SendCallImmediately(this, printEvent);
        } else {
          if(sendingMultiple) {
            // used for things called repeatedly in the game, like in the
            // crafting screen when the player clicks across many artifacts.
            Omniata.Instance.EnqueueCall(this, printEvent);
          } else {
            Omniata.Instance.SendCallImmediately(this, printEvent);
          }
        }
    }

    public string GetSaveObject()
    {
        return Util.JsonSerialize(m_parameters, 25);
    }
    public void LoadObject(string data)
    {
        Dictionary<string, object> dict = Util.JsonDeserialize<System.Collections.Generic.Dictionary<string, object>>(data);
        // Replaces rather than merges. Every value must deserialize as a string, or the cast
        // throws.
        m_parameters.Clear();
        foreach (string key in dict.Keys)
        {
            m_parameters.Add(key, (string)dict[key]);
        }
    }

	
    public string ToURLString(AnalyticsEventType type)
    {
        System.Text.StringBuilder builder = null;

        switch(type)
        {
            case AnalyticsEventType.Editor:
            {
               builder = new System.Text.StringBuilder( EDITOR_END_POINT );
               break;
            }
            case AnalyticsEventType.Device:
            {
               builder = new System.Text.StringBuilder( DEVICE_END_POINT );
               break;
            }
        }

        // always default to editor in case something went wrong.
        if ( builder == null )
            builder = new System.Text.StringBuilder( EDITOR_END_POINT );
		
        // The marker is added before signing so it is part of the hash; sig is added after, so it
        // never hashes itself.
        m_parameters["omniata"] = "true";
        m_parameters["sig"] = GenerateSignature(m_parameters);

        foreach (string key in m_parameters.Keys) 
        {
            string data =  m_parameters[key];
            if (String.IsNullOrEmpty(data)) 
            {
                data = String.Empty;
            }

            builder.Append(string.Format("{0}={1}&",key,WWW.EscapeURL(data)));
        }

        // Drops the trailing ampersand. Example: pairs a=1 and b=2 give the endpoint followed by
        // "a=1&b=2&omniata=true&sig=…" in sorted key order.
        builder.Remove(builder.Length - 1, 1);	
        string returnValue = builder.ToString();
		
        // Removed so a later call does not sign an old sig and GetSaveObject never stores either
        // key.
        m_parameters.Remove("omniata");
        m_parameters.Remove("sig");
        
		return returnValue;
    }

    public override string ToString()
    {
        return ToURLString(AnalyticsEventType.Editor);
    }
		
    private static string GenerateSignature(SortedDictionary<string, string> parameters)
    {
        var builder = new System.Text.StringBuilder();
		
        // Example: a="1" and b=null give "a1b", then "a1bomniata", which is hashed as UTF-8.
        foreach (string key in parameters.Keys) 
        {
            string data = parameters[key];
            if (String.IsNullOrEmpty(data)) 
            {
                data = String.Empty;
            }
            builder.Append(key + data);
        }
        builder.Append("omniata");

        byte[] bytes = MD5.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
        var stringBuilder = new System.Text.StringBuilder();
        foreach (var b in bytes) {
            // "x2" writes each byte as two lowercase hex digits, so the 16-byte hash becomes 32
            // characters.
            stringBuilder.Append(b.ToString("x2"));
        }
        
        return stringBuilder.ToString();
    }

    #endregion
}
