/*
 * Defines one class per analytics event kind, each naming its event type through CallType and
 * offering methods that write named fields on Call and then send. Many methods follow the same
 * steps: write fields, add the standard player info, call the base Send, then Analytics.EndEvent.
 * Others, such as EnterFunnel, Step, PassStep and the Open or Click methods, send without ending,
 * so further steps can go through the same instance. LoadStepEvent keeps load timings that need
 * Awake and BeginLoading before any step is sent. LeagueEvent keeps the last seen league id and
 * division.
 */
using System;
using UnityEngine;

public class LoginEvent : AnalyticsEvent
{
    public LoginEvent() : base()
    {
        // Sent as the load type unless LoginType replaces it first.
        this.Call["load_type"] = "hard_reset";
    }

    protected override string CallType
    {
        get
        {
            return "om_load";
        }
    }

    public void LoginType(string type)
    {
        this.Call["load_type"] = type;
    }

    /// <summary>
    /// Sets data to the analytics call to track what the user's available citizen count is at load time.
    /// </summary>
    public void Login( string deepLinkUrl = "" )
    {
        // The os field is always "Android" here, whatever SystemInfo reports.
        string os = "Android";
        string operatingSystem = SystemInfo.operatingSystem;
        // A positive index from NthIndexOf cuts the OS string before that position for
        // major_version; zero or a negative result keeps the whole string.
        int iLocation = Extensions.NthIndexOf(operatingSystem, '.', 2);
        string majorVersion = iLocation > 0 ?
                              operatingSystem.Substring(0, iLocation) :
                              operatingSystem;

        // test for low end device
        bool bMemoryConstrained;
        bool bIsLowEndCpu;
        bool bIsLowEndGpu;
        bool bIsSupported;
        // The first three flags are reported below as "Low" or "High", and supported as the bool
        // text "True" or "False".
        ScalabilityMgr.GetLowEndDeviceState( out bMemoryConstrained, out bIsLowEndCpu, out bIsLowEndGpu, out bIsSupported );
        
        
        // send data

        this.Call["available_citizens"] = Main.GetInstance().citizenManager.GetNumCitizensAvailable().ToString();
        this.Call["version"] = Main.GetInstance().buildVersion.MasterVersionString;
        // Commas in the model name become underscores, so "X,1" is sent as "X_1".
        this.Call["device"] = SystemInfo.deviceModel.Replace(",","_");
        this.Call["os"] = os;
        this.Call["os_version"] = operatingSystem;
        this.Call["major_version"] = majorVersion;
        this.Call["data_version"] = Main.GetInstance().GetDataVersion();
        this.Call["memory"] = bMemoryConstrained ? "Low" : "High";
        this.Call["cpu"] = bIsLowEndCpu ? "Low" : "High";
        this.Call["gpu"] = bIsLowEndGpu ? "Low" : "High";
        this.Call["asset_quality"] = BundleMgr.GetDeviceVariant().Quality.ToString();
        this.Call["supported"] = bIsSupported.ToString();
        // A null deep link is sent as an empty string, the same as the default argument.
        this.Call["deep_link"] = deepLinkUrl == null ? string.Empty : deepLinkUrl;
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );

        this.Send ( false, true );
        
        // Ends the event only after Send, so the fields written above are all in place when it
        // goes out.
        Analytics.EndEvent(this);
    }
}

public class QuestEvent : AnalyticsEvent
{
    public QuestEvent() : base()
    {
    }

    protected override string CallType
    {
        get
        {
            return "om_quest";
        }
    }

    /// <summary>
    /// Sets quest info to the analytics call.
    /// </summary>
    private void SetQuestInfo( Quest quest )
    {
        // Every quest sends its name; type separates timed quests from plain ones.
        Call["name"] = quest.config.name.ToString();
        // Only timed quests add difficulty text from Tag.GetStringFromTag, the configured
        // available time and the time remaining.
        if (quest.IsTimedQuest()) {
            Call["type"] = "timed_quest";
            Call["difficulty"] = Tag.GetStringFromTag(quest.GetQuestDifficulty());
            Call["duration"] = quest.config.availableTime.ToString();
            Call["time_remaining"] = quest.GetTimeRemaining().ToString();
        } else {
            Call["type"] = "quest";
        }
    }
	
    /// <summary>
    /// Sets data to the analytics call to record a started quest.
    /// </summary>
    public void Started( Quest quest )
    {
        // Started, Failed and Completed differ only in this action value.
        Call["action"] = "started";
        this.SetQuestInfo ( quest );
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        Send ( false );
        Analytics.EndEvent(this);
    }

    /// <summary>
    /// Sets data to the analytics call to record a failed quest.
    /// </summary>
    public void Failed( Quest quest )
    {
        Call["action"] = "failed";
        this.SetQuestInfo ( quest );
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        Send ( false );
        Analytics.EndEvent(this);
    }

    /// <summary>
    /// Sets data to the analytics call to record a completed quest.
    /// </summary>
    public void Completed( Quest quest )
    {
        Call["action"] = "completed";

        this.SetQuestInfo ( quest );
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );	
        Send ( false );
        Analytics.EndEvent(this);
    }
}

public class PaymentEvent : AnalyticsEvent
{
    public PaymentEvent() : base()
    {
    }

    protected override string CallType
    {
        get
        {
            return "om_funnel_payment";
        }
    }

    /// <summary>
    /// Track when a player enters a payment funnel.
    /// </summary>
    public void EnterFunnel( string funnel, string action, string obj="" )
    {
        // obj defaults to empty, so a funnel entered without an object sends object as "".
        this.Call["funnel"] = funnel;	
        this.Call["object"] = obj;	
        this.Call["action"] = action;	
		this.AddStandardPlayerInfo ( Main.GetInstance().pm );
		// Leaves the event open, with no Analytics.EndEvent, as ProductStep, EnterPayment and Step
		// also do.
		this.Send ( false );
    }

    /// <summary>
    /// Track a step in the stats store funnel.
    /// </summary>
    public void ProductStep(string obj, string action)
    {
        this.Call["object"] = obj;	
        this.Call["action"] = action;	
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send ( false );
        // Cleared after the send so a later send from this instance does not repeat this object.
        this.Call["object"] = string.Empty;
    }

    /// <summary>
    /// Track the player's entry into one of the purchase paths for stats.
    /// </summary>
    public void EnterPayment(string obj, string action)
    {
        this.Call["object"] = obj;	
        this.Call["action"] = action;	
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send ( false );
    }

    /// <summary>
    /// Track a step in one of the funnels.
    /// </summary>
    public void Step(string action)
    {
        // Only action is written; funnel and object are not touched here.
        this.Call["action"] = action;	
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send ( false );
    }

    /// <summary>
    /// Track that purchasing is available in the client.
    /// </summary>
    public void PurchasingAvailable()
    {
        // Funnel and object are blanked so values from earlier funnel calls on this instance are
        // not reported with this action.
        this.Call["funnel"] = string.Empty;	
        this.Call["object"] = string.Empty;	
        this.Call["action"] = "purchasing_available";	
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send(false);
        Analytics.EndEvent(this);
    }

    /// <summary>
    /// Track that purchasing not available in the client.
    /// </summary>
    public void PurchasingNotAvailable()
    {
        this.Call["funnel"] = string.Empty;	
        this.Call["object"] = string.Empty;	
        this.Call["action"] = "purchasing_not_available";	
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send(false);
        Analytics.EndEvent(this);
    }
}

public class LoadStepEvent : AnalyticsEvent
{
    /// <summary>
    /// startTime and previousStepTime hold Environment.TickCount milliseconds. hasTime is set by
    /// Awake and isLoading by BeginLoading, and both must be true before PassStep or FinishLoading
    /// do anything.
    /// </summary>
    private int startTime;
    private int previousStepTime;
    private bool hasTime = false;
	private bool isLoading = false;
	/// <summary>
	/// Static, so one generator serves every instance.
	/// </summary>
	static System.Random random = new System.Random();
    public LoadStepEvent() : base()
    {
    }

    protected override string CallType
    {
        get
        {
            return "om_funnel_load";
        }
    }

    // Calls to this must be the first call in the ui thread of the game.
    public void Awake()
    {
        this.startTime = Environment.TickCount;
        // Both start at the same tick, so the first PassStep measures from Awake.
        this.previousStepTime = this.startTime;
        this.hasTime = true;
    }

    public void BeginLoading()
    {
        // A random int XORed with the user code's hash. "x2" on an int prints at least two
        // lowercase hex digits: 10 gives "0a", and a negative value prints all eight.
        int uniqueSessionID = random.Next() ^ Analytics.Platform.UserCode.GetHashCode();
        this.Call["session_code"] = uniqueSessionID.ToString("x2");
		
        string os = "Android";
        string operatingSystem = SystemInfo.operatingSystem;
        int iLocation = Extensions.NthIndexOf(operatingSystem, '.', 2);
        string majorVersion = iLocation > 0 ?
                              operatingSystem.Substring(0, iLocation) :
            operatingSystem;

        // test for low end device
        bool bMemoryConstrained;
        bool bIsLowEndCpu;
        bool bIsLowEndGpu;
        bool bIsSupported;
        ScalabilityMgr.GetLowEndDeviceState( out bMemoryConstrained, out bIsLowEndCpu, out bIsLowEndGpu, out bIsSupported );

        this.Call["version"] = Main.GetInstance().buildVersion.MasterVersionString;
        this.Call["data_version"] = Main.GetInstance().GetDataVersion();
        this.Call["device"] = SystemInfo.deviceModel.Replace(",","_");
        this.Call["os"] = os;
        this.Call["os_version"] = operatingSystem;
        this.Call["major_version"] = majorVersion;
        this.Call["memory"] = bMemoryConstrained ? "Low" : "High";
        this.Call["cpu"] = bIsLowEndCpu ? "Low" : "High";
        this.Call["gpu"] = bIsLowEndGpu ? "Low" : "High";
        this.Call["asset_quality"] = BundleMgr.GetDeviceVariant().Quality.ToString();
        this.Call["supported"] = bIsSupported.ToString();
        this.Call["wifi"] = Main.GetInstance().LAN.ToString();
		// Set last, after all the device fields are written.
		this.isLoading = true;
    }
	
	public void PassStep( string name, bool printEvent )
	{
        // Returns without sending unless both Awake and BeginLoading have run.
        if ( !this.hasTime || !isLoading )
        {
            return;
        }
		
		int newTimeStamp = Environment.TickCount;
		// Example: previous 1000 and now 1350 give step_{name} = "350ms", and previousStepTime
		// becomes 1350 for the next step.
		int diff = newTimeStamp - this.previousStepTime;
		
        this.previousStepTime = newTimeStamp;

		string stepTimeName = string.Format ( "step_{0}", name );
        this.Call[stepTimeName] = diff.ToString() + "ms";
		
		// Each step goes out as its own event with the first Send argument true.
		this.Send(true, printEvent);
	}

    public void FinishLoading( bool printEvent )
    {
        if ( !this.hasTime || !isLoading )
            return;

        int now = Environment.TickCount;
        // Measured from Awake rather than the last step, and written without the "ms" suffix:
        // Awake at 1000 and finish at 9000 give "8000".
        int diff = now - this.startTime;

        this.Call["total"] = diff.ToString();

        this.Send(true, printEvent);
        Analytics.EndEvent(this);
        
        //the player already entered the game
        //this point is only a dummy so that tapjoy event will be generated.
        TapjoyHelper.Instance.newUserFunnel("download_finish");
    }
}

public class MuseumEquipEvent : AnalyticsEvent
{
    public MuseumEquipEvent() : base()
    {
    }
    
    protected override string CallType
    {
        get
        {
            return "om_museum_equip";
        }
    }

    public void Equip(Artifact artifact)
    {
        Send("equip", artifact);
    }

    public void Unequip(Artifact artifact)
    {
        Send("unequip", artifact);
    }

    private void Send(string action, Artifact artifact)
    {
        // The quality is cast to int and compared with each modifier's position to decide which
        // levels are reported.
        int quality = (int)artifact.quality;

        this.Call["action"] = action;
        this.Call["target"] = "artifact_" + artifact.GetLocId();
        this.Call["quality"] = quality.ToString();
        // createTimeSeconds followed by the id padded to three digits: 1500 and 7 give "1500007".
        this.Call["unique_id"] = artifact.createTimeSeconds.ToString() + artifact.id.ToString("D3");

        // Reads modifiers 0 to 4, so the artifact needs at least five modifiers or the indexing
        // throws.
        this.Call["mod1_id"] = artifact.modifiers[0].modifierId.ToString();
        this.Call["mod2_id"] = artifact.modifiers[1].modifierId.ToString();
        this.Call["mod3_id"] = artifact.modifiers[2].modifierId.ToString();
        this.Call["mod4_id"] = artifact.modifiers[3].modifierId.ToString();
        this.Call["mod5_id"] = artifact.modifiers[4].modifierId.ToString();
        this.Call["reroll_index"] = artifact.rerolledModNum.ToString();
        // Example: quality 3 sends mod1 to mod3 levels from modifiers 0 to 2, and "0" for
        // mod4_level and mod5_level; all five ids are sent regardless.
        for (int i = 1; i <= 5; i++)
        {
            int level = quality >= i ? artifact.modifiers[i - 1].level : 0;
            this.Call["mod" + i + "_level"] = level.ToString();
        }
        this.AddStandardPlayerInfo(Main.GetInstance().pm);
        // The argument types pick the base Send(bool, bool), not this private overload.
        this.Send(false, true);
        Analytics.EndEvent(this);
    }
}

public class MuseumActionEvent : AnalyticsEvent
{
    public MuseumActionEvent() : base()
    {
    }
    
    protected override string CallType
    {
        get
        {
            return "om_museum_action";
        }
    }
    public void UpgradeQuality(Artifact artifact, ArtifactQuality artifactQualityBeforeUpgrade)
    {
        Send("upgrade_quality", artifact, false, artifactQualityBeforeUpgrade);
    }
    public void CancelUpgrade(Artifact artifact)
    {
        Send("cancel_quality", artifact, false);
    }

    public void BreakDown(Artifact artifact, bool sendMultiple)
    {
        Send("break_down", artifact, sendMultiple);
    }

    public void Feed(Artifact artifact, bool sendMultiple)
    {
        Send("feed", artifact, sendMultiple);
    }

    public void Create(Artifact artifact, bool sendMultiple)
    {
        Send("create", artifact, sendMultiple);
    }

    public void BreakDownMultiple(int quantity) {
      Send("break_down_multiple", quantity);
    }

    public void FeedMultiple(int quantity) {
      Send("feed_multiple", quantity);
    }

    public void CreateMultiple(int quantity) {
      Send("create_multiple", quantity);
    }
    
    public void Reroll(Artifact artifact)
    {
        Send("reroll", artifact, false);
    }

    /// <summary>
    /// Bulk actions send only the count, with no artifact fields.
    /// </summary>
    private void Send(string action, int quantity) {
      this.Call["action"] = action;
      this.Call["quantity"] = quantity.ToString();
      this.AddStandardPlayerInfo(Main.GetInstance().pm);
      this.Send(false, true);
      Analytics.EndEvent(this);
    }

    /// <summary>
    /// The default quality is read only when action is "upgrade_quality", and UpgradeQuality always
    /// supplies it, so the default never reaches the output.
    /// </summary>
    private void Send(string action, Artifact artifact, bool sendMultiple,
                      ArtifactQuality artifactQualityBeforeUpgrade = ArtifactQuality.TATTERED)
    {


        int qualityToSend = (int)artifact.quality;
        // Example: a pre-upgrade quality that casts to 2 is sent as "3", which also reports levels
        // for mod1 to mod3.
        if (action == "upgrade_quality")
            qualityToSend = (int)artifactQualityBeforeUpgrade + 1;

        this.Call["action"] = action;
        this.Call["target"] = "artifact_" + artifact.GetLocId();
        this.Call["quality"] = qualityToSend.ToString();
        this.Call["unique_id"] = artifact.createTimeSeconds.ToString() + artifact.id.ToString("D3");
        this.Call["reroll_index"] = artifact.rerolledModNum.ToString();

        this.Call["mod1_id"] = artifact.modifiers[0].modifierId.ToString();
        this.Call["mod2_id"] = artifact.modifiers[1].modifierId.ToString();
        this.Call["mod3_id"] = artifact.modifiers[2].modifierId.ToString();
        this.Call["mod4_id"] = artifact.modifiers[3].modifierId.ToString();
        this.Call["mod5_id"] = artifact.modifiers[4].modifierId.ToString();
        for (int i = 1; i <= 5; i++)
        {
            int level = qualityToSend >= i ? artifact.modifiers[i - 1].level : 0;
            this.Call["mod" + i + "_level"] = level.ToString();
        }
        this.AddStandardPlayerInfo(Main.GetInstance().pm);
        // sendMultiple is passed on as the third Send argument; the bulk overload above never
        // passes it.
        this.Send(false, true, sendMultiple);
        Analytics.EndEvent(this);
    }
}

public class MuseumModifierEvent : AnalyticsEvent
{
    public MuseumModifierEvent() : base()
    {
    }
    
    protected override string CallType
    {
        get
        {
            return "om_museum_modifier_action";
        }
    }

    public void LevelModifier(Artifact artifact, int modifierId, int modifierLevel)
    {
        this.Call["target"] = "artifact_" + artifact.GetLocId();
        this.Call["unique_id"] = artifact.createTimeSeconds.ToString() + artifact.id.ToString("D3");
        this.Call["mod_id"] = modifierId.ToString();
        // The incoming level is sent plus one: 0 goes out as "1".
        this.Call["mod_level"] = (modifierLevel + 1).ToString();
        this.AddStandardPlayerInfo(Main.GetInstance().pm);
        this.Send(false, true);
        Analytics.EndEvent(this);
    }
}
public class PopupEvent : AnalyticsEvent
{
    public enum Name {
        popup,
        sale,
        advisor,
        traveling_merchant,
        showme
    }
    public PopupEvent() : base()
    {
    }
    
    protected override string CallType
    {
        get
        {
            return "om_popup";
        }
    }

    /// <summary>
    /// Only stores the values; they go out with the next Open, Close or Click.
    /// </summary>
    public void SetDetails(string tabName, string sku) {
      this.Call["tab_name"] = tabName;
      this.Call["sku"] = sku;
    }

    /// <summary>
    /// Open a popup
    /// </summary>
    public void Open( Name name )
    {
        this.Call["action"] = "open";
        // The enum member's name is the text sent, for example Name.traveling_merchant gives
        // "traveling_merchant".
        this.Call["name"] = name.ToString();
        // Blanked so a button name from an earlier Click on this instance is not sent with the
        // open.
        this.Call["button_name"] = string.Empty;
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send ( false );
    }

	/// <summary>
	/// Closing of popup
	/// </summary>
	public void Close()
	{
		// name is not written, so it keeps whatever Open set on this instance.
		this.Call["action"] = "close";
		this.Call["button_name"] = string.Empty;
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send ( false );
        Analytics.EndEvent(this);
	}

    /// <summary>
    /// Button click in popup
    /// </summary>
    public void Click(string buttonName)
    {
        this.Call["action"] = "click";
        this.Call["button_name"] = buttonName;
        this.AddStandardPlayerInfo(Main.GetInstance().pm);
        this.Send(false);
    }
}
public class NotificationClickEvent : AnalyticsEvent
{
    public NotificationClickEvent() : base()
    {
    }
    
    protected override string CallType
    {
        get
        {
            return "om_notification_click";
        }
    }

    public void ClickNotif( string title, string body )
    {
        // type separates push notifications ("notif") from inbox items ("inbox").
        Call["type"] = "notif";
        Call["title"] = title;
        Call["body"] = body;
        this.AddStandardPlayerInfo(Main.GetInstance().pm);
        this.Send(false);
        Analytics.EndEvent(this);
    }
    
    public void ClickInbox( string title, string url )
    {
        Call["type"] = "inbox";
        Call["title"] = title;
        // The inbox URL is stored under the body key.
        Call["body"] = url;
        this.AddStandardPlayerInfo(Main.GetInstance().pm);
        // Sends with true as the first argument, where ClickNotif passes false.
        this.Send(true);
        Analytics.EndEvent(this);
    }
}
public class LeagueEvent : AnalyticsEvent
{
    public LeagueEvent() : base()
    {
    }
    
    protected override string CallType {
        get {
            return "om_league";
        }
    }
    
    /// <summary>
    /// PreviousID and PreviousDivision start at 0, but the first Update overwrites them before any
    /// comparison.
    /// </summary>
    private bool HasInitialData = false;
    private int PreviousID = 0;
    private int PreviousDivision = 0;
    
    public void Update ()
    {
        LeagueObj current = Main.GetInstance ().pm.GetLeague ();
        
        // The first call only records the current league as the baseline and sends nothing.
        if (!HasInitialData) {
            SetPrevious (current);
            HasInitialData = true;
            return;
        }
        
        // An unchanged id and division send nothing.
        if (current.id == PreviousID && current.division == PreviousDivision) {
            return;
        }
        
        // A higher id, or the same id with a higher division, counts as a rise. Example: (2,1) to
        // (2,3) or (3,0) is "promoted"; (2,1) to (1,5) is "demoted"; any rise from (-1,-1) is
        // "join".
        if (current.id > PreviousID || (current.id == PreviousID && current.division > PreviousDivision)) {
            if (PreviousID == -1 && PreviousDivision == -1) {
                Call ["action"] = "join";
            } else {
                Call ["action"] = "promoted";
            }
        } else {
            Call ["action"] = "demoted";
        }
        // Blanked so reward values from an earlier ClaimReward are not sent with a rank change.
        Call ["reward_type"] = String.Empty;
        Call ["reward_amount"] = String.Empty;
        
        SetLeagueInfo (current);
        
        AddStandardPlayerInfo (Main.GetInstance ().pm);
        Send (false);

        // Updated after the send, so the next Update compares against this rank.
        SetPrevious (current);
    }
    
    public void ClaimReward (TagEnum type, int amount)
    {
        Call ["action"] = "claim_reward";
        Call ["reward_type"] = Tag.GetStringFromTag (type);
        Call ["reward_amount"] = amount.ToString ();
        
        // Reads the current league but leaves the Previous values alone, so the next Update still
        // compares against the last rank change.
        SetLeagueInfo (Main.GetInstance ().pm.GetLeague ());
        
        AddStandardPlayerInfo (Main.GetInstance ().pm);
        Send (false);
    }
    
    private void SetLeagueInfo (LeagueObj league)
    {
        Call ["league_id"] = league.id.ToString ();
        Call ["league_division"] = league.division.ToString ();
    }
    
    private void SetPrevious (LeagueObj league)
    {
        PreviousID = league.id;
        PreviousDivision = league.division;
    }
}
public class MultiwinEvent : AnalyticsEvent
{
	public enum Source {
		login,
		player_open,
		targeted_popup,
		deep_link
	}

    /// <summary>
    /// Static, so it is shared by all instances; only Open changes it.
    /// </summary>
    public static Source prevSource = Source.player_open;

    public enum TabGroup {
        sales,
        events,
        announcements
    }

    public MultiwinEvent() : base()
    {
    }
    
    protected override string CallType
    {
        get
        {
            return "om_multiwin";
        }
    }
	
    public void Open(TabGroup category, Source source, string splashURL, string packageId = "")
    {
        prevSource = source;
        Call["tab_group"] = category.ToString();
        Call["source"] = source.ToString();
        // The splash URL is sent under tab_name.
        Call["tab_name"] = splashURL;
        Call["package"] = packageId;
        Call["action"] = "open";
        this.AddStandardPlayerInfo(Main.GetInstance().pm);
        this.Send(false);
    }
    
    public void View(TabGroup category, string splashURL, string packageId)
    {
        Call["tab_group"] = category.ToString();
        Call["tab_name"] = splashURL;
        Call["package"] = packageId;
        Call["action"] = "view";
        this.AddStandardPlayerInfo(Main.GetInstance().pm);
        this.Send(false);
    }
    
    public void Click(TabGroup category, string splashURL, string packageId)
    {
        Call["tab_group"] = category.ToString();
        Call["tab_name"] = splashURL;
        Call["package"] = packageId;
        Call["action"] = "click";
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send(false);
    }

    public void Purchase(TabGroup category, string splashURL, string packageId)
    {
        Call["tab_group"] = category.ToString();
        Call["tab_name"] = splashURL;
        Call["package"] = packageId;
        Call["action"] = "purchase";
        this.AddStandardPlayerInfo ( Main.GetInstance().pm );
        this.Send(false);
        Analytics.EndEvent(this);
    }
	
	public void Close()
	{
		// Only action is written; tab_group, tab_name and package keep earlier values on this
		// instance.
		this.Call["action"] = "close";
	    this.AddStandardPlayerInfo ( Main.GetInstance().pm );
	    this.Send(false);
		Analytics.EndEvent(this);
	}
}
/// <summary>
/// Every method here writes an action, often with a source naming the video placement, adds player
/// info, sends and ends the event. The methods differ only in those strings and, for two of them,
/// extra item or quantity fields.
/// </summary>
public class FyberEvent : AnalyticsEvent
{
    public FyberEvent() : base()
    {
    }
    
    protected override string CallType {
        get {
            return "om_fyber";
        }
    }
    public void OfferWallClick()
    {
        this.Call ["action"] = "offer_wall_click";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    
    public void OfferWallNotAvailable()
    {
        this.Call ["action"] = "offer_wall_not_available";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    
    public void VideoClick()
    {
        this.Call ["action"] = "video_click";
        this.Call ["source"] = "video_daily";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void RetrainVideoClick()
    {
        this.Call ["action"] = "video_click";
        this.Call ["source"] = "video_retrain";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void SpeedupVideoClick()
    {
        this.Call ["action"] = "video_click";
        this.Call ["source"] = "video_speedup";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void ArtifactVideoClick()
    {
        this.Call ["action"] = "video_click";
        this.Call ["source"] = "video_artifact";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void MerchantVideoClick(string itemTag)
    {
        this.Call ["action"] = "video_click";
        this.Call["source"] = "video_traveling_merchant";
        // A null or empty item tag is sent as an empty target.
        this.Call["target"] = string.IsNullOrEmpty(itemTag) ? string.Empty : itemTag;
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    
    public void VideoNotAvailable()
    {
        this.Call ["action"] = "video_not_available";
        this.Call ["source"] = "video_daily";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void RetrainVideoNotAvailable()
    {
        this.Call ["action"] = "video_not_available";
        this.Call ["source"] = "video_retrain";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void SpeedupVideoNotAvailable()
    {
        this.Call ["action"] = "video_not_available";
        this.Call ["source"] = "video_speedup";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void MerchantVideoNotAvailable()
    {
        this.Call ["action"] = "video_not_available";
        this.Call ["source"] = "video_traveling_merchant";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void ArtifactVideoNotAvailable()
    {
        this.Call ["action"] = "video_not_available";
        this.Call ["source"] = "video_artifact";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    
    public void VideoFinished()
    {
        this.Call ["action"] = "video_finished";
        this.Call ["source"] = "video_daily";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void RetrainVideoFinished()
    {
        this.Call ["action"] = "video_finished";
        this.Call ["source"] = "video_retrain";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void SpeedupVideoFinished()
    {
        this.Call ["action"] = "video_finished";
        this.Call ["source"] = "video_speedup";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void MerchantVideoFinished()
    {
        this.Call ["action"] = "video_finished";
        this.Call ["source"] = "video_traveling_merchant";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void ArtifactVideoFinished()
    {
        this.Call ["action"] = "video_finished";
        this.Call ["source"] = "video_artifact";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    
    public void VideoAborted()
    {
        this.Call ["action"] = "video_aborted";
        this.Call ["source"] = "video_daily";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void RetrainVideoAborted()
    {
        this.Call ["action"] = "video_aborted";
        this.Call ["source"] = "video_retrain";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void SpeedupVideoAborted()
    {
        this.Call ["action"] = "video_aborted";
        this.Call ["source"] = "video_speedup";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void MerchantVideoAborted()
    {
        this.Call ["action"] = "video_aborted";
        this.Call ["source"] = "video_merchant";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void ArtifactVideoAborted()
    {
        this.Call ["action"] = "video_aborted";
        this.Call ["source"] = "video_artifact";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }

    public void RewardReceived( string item, int quantity, bool offerWall )
    {
        this.Call ["action"] = "reward_received";
        // The offerWall flag chooses the source: true gives "offer_wall", false gives
        // "video_daily"; a quantity of 5 is sent as "5".
        this.Call ["source"] = offerWall ? "offer_wall" : "video_daily";
        this.Call ["object"] = item;
        this.Call ["quantity"] = Convert.ToString(quantity);
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void RetrainRewardReceived()
    {
        this.Call ["action"] = "reward_received";
        this.Call ["source"] = "video_retrain";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void SpeedupRewardReceived()
    {
        this.Call ["action"] = "reward_received";
        this.Call ["source"] = "video_speedup";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void MerchantRewardReceived()
    {
        this.Call ["action"] = "reward_received";
        this.Call ["source"] = "video_traveling_merchant";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
    public void ArtifactRewardReceived()
    {
        this.Call ["action"] = "reward_received";
        this.Call ["source"] = "video_artifact";
        this.AddStandardPlayerInfo (Main.GetInstance ().pm);
        this.Send (false);
        Analytics.EndEvent (this);
    }
}
