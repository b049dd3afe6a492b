/*
 * Turns an incoming deep link URL into an action and runs it. onDeeplink stores the URL, parses it
 * into a path and query parameters, maps the path to a DeepLinkAction subclass and immediately
 * calls its DoAction. The created action stays held afterward so other code can check or fetch it.
 * Awake keeps a single instance, which is reachable through GetInstance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeepLinkHandler : MonoBehaviour
{
    //---------------------------------------------+
    // Variables
    //---------------------------------------------+
    public string deepLinkUrl
    {
        get;
        set;
    }

    private DeepLinkAction m_deepLinkAction;

    //---------------------------------------------+
    // Unity Functions (and singleton init code)
    //---------------------------------------------+
    void Awake()
    {
        // The first instance becomes the singleton; a later duplicate destroys its own GameObject.
        if (!m_instance)
        {
            m_instance = this;
        }
        else if (m_instance != this)
        {
            Destroy(this.gameObject); // Only allow one instance of this object!
        }
    }
	
	// Use this for initialization
	void Start ()
	{
	}

    // --------------------------------------------+ 
    // Actions
    // --------------------------------------------+
    public void ProcessDeepLink()
    {
        if (m_deepLinkAction != null)
        {
            m_deepLinkAction.DoAction();
        }
    }

    // --------------------------------------------+ 
    // Methods
    // --------------------------------------------+
    public bool HasDeepLinkAction()
    {
        return m_deepLinkAction != null;
    }

    public bool HasPromoDeepLinkAction()
    {
        // True only when the held action is a PromoDeepLinkAction.
        return m_deepLinkAction != null && (m_deepLinkAction as PromoDeepLinkAction != null);
    }

    public DeepLinkAction GetDeepLinkAction()
    {
        return m_deepLinkAction;
    }
    
    //---------------------------------------------+
    // OnDeeplink Handling
    //---------------------------------------------+
    public void onDeeplink(string deepLink)
    {
        deepLinkUrl = deepLink;

        InitializeDeepLinkAction(deepLink);
        ProcessDeepLink();
    }

    private void InitializeDeepLinkAction(string url)
    {
        Dictionary<string, string> parameters;
        string path;

        try
        {
            // Example: "game/promo?promoType=sale&id=7" splits into "game/promo" and
            // "promoType=sale&id=7", and the path keeps its leading slash, giving "/promo". A URL
            // without '?' or without '/' throws here; the exception is logged and the method
            // returns without creating an action.
            string[] fullUrlParts = url.Split('?');
            path = fullUrlParts[0].Substring(fullUrlParts[0].LastIndexOf('/'));
            parameters = GetParams(fullUrlParts[1]);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            return;
        }

        m_deepLinkAction = CreateDeepLinkAction(path, parameters);
    }

    private DeepLinkAction CreateDeepLinkAction(string path, Dictionary<string, string> parameters)
    {
        DeepLinkAction deepLinkAction;

        // Only "/promo" maps to an action; any other path logs and returns null, and that null
        // replaces the held action.
        switch (path)
        {
            case "/promo":
                deepLinkAction = new PromoDeepLinkAction(path, parameters);
                break;
            default:
                Debug.Log("No Deep Link Action matches the path: " + path);
                return null;
        }

        return deepLinkAction;
    }

    Dictionary<string, string> GetParams(Uri uri)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        string queryParams = uri.Query.Replace("?", string.Empty);
        string[] keyValuePair = queryParams.Split('&');

        foreach (string s in keyValuePair)
        {
            string[] kv = s.Split('=');
            if (kv.Length < 2)
            {
                break;
            }
            if (!dict.ContainsKey(kv[0]))
            {
                dict.Add(kv[0], kv[1]);
            }
        }
        return dict;
    }

    private Dictionary<string, string> GetParams(string paramString)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        {
            string[] keyValuePair = paramString.Split('&');
            
            foreach (string s in keyValuePair)
            {
                string[] kv = s.Split('=');
                // A segment with no '=' stops the loop, so all pairs after it are dropped, and for
                // a repeated key the first value is kept. Example: "a=1&b&c=3" yields only a=1.
                if (kv.Length < 2)
                {
                    break;
                }
                if (!dict.ContainsKey(kv[0]))
                {
                    dict.Add(kv[0], kv[1]);
                }
            }
        }

        return dict;
    }

    //---------------------------------------------+ 
    // Singleton Code
    //---------------------------------------------+  
    private static DeepLinkHandler m_instance;
    public static DeepLinkHandler GetInstance() { return m_instance; }
}
