/*
 * Each leaderboard row shows either a player or an alliance. One of the LoadData overloads or
 * UpdateAlliance sets the row's ids, writes the labels through SetupPlayerUI or SetupAllianceUI,
 * and then prepares the matching info panel. Clicking the slot opens or closes that panel and
 * records the clicked id in static fields that all rows share, so that SetUPInfoWindow can later
 * reopen the panel on whichever row matches. Init must run first because it installs the click
 * handlers, and count must be set before data is loaded because the setup methods copy it into the
 * rank label.
 */
using UnityEngine;

/// <summary>
/// Leaderboard slot controller.
/// <para>This class is the backing for all leaderboard entries added to the scroll view.</para>
/// <para>Neither this class, nor any of it's children are meant to contain any business logic
/// unless it concerns the leaderboard slot view itself.</para>
/// </summary>
public class LeaderboardSlotController : MonoBehaviour
{
    /// <summary>
    /// These statics are shared by every row and use -1 for "nothing selected". Player rows on the
    /// league tab keep their own id here, so the league tab and the other tabs remember separate
    /// selections.
    /// </summary>
    public static int curClickedMyLeaguePlayerId = -1;
    public static int curClickedPlayerId = -1;
    public static int curClickedClanId = -1;

    /// <summary>
    /// Holds the alliance shown by an alliance row, or the player's alliance on a player row.
    /// SetUpPlayerInfoWin treats -1 as "no alliance".
    /// </summary>
    private int m_clanId;

    public PlayerID playerID { get; private set; }

    [Header("Player Type UI")]
	public GameObject    playerContent;
    public GameObject    allianceContent;
	public UILabel       playerNameLabel;
    public UILabel       playerDescLabel;
    public UILabel       playerMedalsLabel;
    public UILabel       playerLevelLabel;
    public UILabel       playerCountLabel;

    [Header("Alliance Type UI")]
    public UILabel allianceNameLabel;
    public UILabel allianceDescLabel;
    public UILabel allianceMembersLabel;
    public UILabel allianceMedalsLabel;
    public UILabel allianceGloryLabel;
    public UISprite allianceCrestSprite;
    public UILabel allianceCountLabel;
    public UILabel allianceLevelLabel;

    [Header("UI Windows")]
    public GameObject infoWindow;
    public UIGrid infoGrid;

    [Header("UI Buttons")]
    public GameObject slotButton;
    public GameObject visitButton;
    public GameObject visitAllianceButton;
    public GameObject infoBackSmall;
    public GameObject infoBackLarge;

    [Header("Rating/Trophies")]
    public GameObject ratingChangeWin;
    public GameObject ratingUp;
    public GameObject ratingDown;
    public UILabel ratingChangeLabel;

    [HideInInspector]
    public int count;
    public int rating;
    public int storedRating;

    int slotDataVersion = 1;    //for defed backwards compatability, assume this is set to one unless importing our pickled version of this

    public static IMessage curClickedFriend;

    // Init the window
    /// <summary>
    /// Call this method to set the action listener on the background. In essense, initialize it.
    /// </summary>
    public void Init()
    {
        this.playerContent.SetActive(false);
        this.infoWindow.SetActive(false);
        m_isInPlayerInfo = false;
        // The panel's open state is read before the leaderboard window's HideInfoWins call, so the
        // choice between opening and closing depends on how this row looked before the click.
        // Opening stores this row's id in the static for its kind and tab, and closing resets that
        // static to -1.
        UIEventListener.Get(this.slotButton).onClick = delegate(GameObject go)
        {
			DBG.AddEventHistory("leaderboard_inspect_click");

            bool isInfoWindowActive = this.infoWindow.activeSelf;
            WinMgr.GetInstance().leaderboardWin.HideInfoWins();
            bool isMyLeague = WinMgr.GetInstance().leaderboardWin.GetCurrentTab() == LeaderboardWinController.leaderboardTypes.LEAGUE;
            if (!isInfoWindowActive)
            {
                this.EnableInfoWindow();
                if (this.playerContent.activeSelf)
                {
                    // An active playerContent marks a player row. Otherwise the row is an alliance
                    // row and only the clan id is recorded.
                    if (isMyLeague) curClickedMyLeaguePlayerId = this.playerID.id;
                    else curClickedPlayerId = this.playerID.id;
                }
                else
                {
                    curClickedClanId = m_clanId;
                }
			}
			else
			{
				SetEnableInfoWindow(false);
				if (this.playerContent.activeSelf)
				{
					if (isMyLeague) curClickedMyLeaguePlayerId = -1;
					else curClickedPlayerId = -1;
				}
				else
				{
					curClickedClanId = -1;
				}
			}
			// After the selection changes, only the scroller of the tab currently being viewed is
			// updated.
			if (isMyLeague)
				WinMgr.GetInstance().leaderboardWin.myLeagueleaderboardInfScroller.Update(false);
			else
				WinMgr.GetInstance().leaderboardWin.leaderboardInfScroller.Update(false);
            
        };
        UIEventListener.Get(this.visitButton).onClick = delegate(GameObject go)
        {
			DBG.AddEventHistory("leaderboard_visit_click");

            // Before leaving, the visit button records the selection in the same statics the slot
            // click uses. VisitPlayer and ViewAlliance both close the panel and hide the
            // leaderboard before moving on.
            if (this.playerContent.activeSelf)
            {
                bool isMyLeague = WinMgr.GetInstance().leaderboardWin.GetCurrentTab() == LeaderboardWinController.leaderboardTypes.LEAGUE;
                if (isMyLeague) curClickedMyLeaguePlayerId = this.playerID.id;
                else curClickedPlayerId = this.playerID.id;
                this.VisitPlayer(this.playerID);
            }
            else
            {
                curClickedClanId = m_clanId;
				this.ViewAlliance(m_clanId);
            }
        };

        // The prefab may have no alliance button. The info-window setup methods check for it in
        // the same way.
        if (this.visitAllianceButton != null)
        {
            UIEventListener.Get(this.visitAllianceButton).onClick = delegate(GameObject go)
            {
	           DBG.AddEventHistory("leaderboard_visit_alliance_click");
			   this.ViewAlliance(m_clanId);
            };

            UILabel buttonLabel = this.visitAllianceButton.transform.Find("Label").GetComponent<UILabel>();
            buttonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_view_alliance");
        }
    }

    //Process the case that the files are being reloaded (i.e. localization change) while info windows are open
    public void SetUPInfoWindow()
    {
        // A row reopens its panel when one of these holds: it is a player row matching the stored
        // league or general player id, an alliance row matching the stored clan id, or a row
        // loaded as a player whose id matches curClickedPlayerId. SetEnableInfoWindow can still
        // refuse to open it.
        bool isMyLeague = (this.playerContent.activeSelf && curClickedMyLeaguePlayerId != -1 && curClickedMyLeaguePlayerId == this.playerID.id);
        bool isLeaderboardOpen = (this.playerContent.activeSelf && curClickedPlayerId != -1 && curClickedPlayerId == this.playerID.id);
        bool isAllianceOpen = (!this.playerContent.activeSelf && curClickedClanId != -1 && this.m_clanId == curClickedClanId);
        bool profileWindowOpen = m_isInPlayerInfo && curClickedPlayerId == this.playerID.id;

        if (isMyLeague || isLeaderboardOpen || isAllianceOpen || profileWindowOpen)
        {
            SetEnableInfoWindow(true);
        }
    }

    /// <summary>
    /// Builds the alliance line, with its crest markup, for a player's description.
    /// </summary>
    /// <param name="ld">The player leaderboard data to convert.</param>
    /// <returns>The alliance line, or an empty string if the player has no alliance.</returns>
    string AllianceName(LeaderboardWinController.LeaderboardData ld)
    {
        // For example, allianceName "Foo" with crest 3 gives "\n[alliance_crest_3]Foo". The
        // leading newline puts the alliance on its own line after the nation text in LoadData's
        // description.
        if (!string.IsNullOrEmpty(ld.allianceName))
        {
            string colorStr = "[alliance_crest_" + ld.allianceCrest + "]";
            return "\n" + colorStr + Util.TotallyUnEscape(ld.allianceName);
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns "nation display name - age name", or an empty string when the nation is
    /// TagEnum.DEFAULT.
    /// </summary>
    string NationName(LeaderboardWinController.LeaderboardData ld)
    {
        if (ld.nation != TagEnum.DEFAULT)
        {
            return NationConfig.Get(ld.nation).GetDisplayName() + " - " + Age.GetAgeName(ld.age);
        }
        else
        {
			return string.Empty;
        }
    }

    /// <summary>
    /// Loads the data for a player.
    /// </summary>
    /// <param name="ld">Leaderboard data row.</param>
    public void LoadData(LeaderboardWinController.LeaderboardData ld)
    {
        // The GameObject is renamed after the player. playerDataVersion is kept here for the
        // version check in EnableInfoWindow.
        this.name = ld.id.name;

        playerID = ld.id;
        m_clanId = ld.allianceId;
        slotDataVersion = ld.playerDataVersion;

        // The league icon markup comes first, then a space, then the unescaped player name.
        string playerName = UIMarkup.GetLeagueTextIcon(ld.league, ld.division, ld.season) + " " + Util.TotallyUnEscape(ld.id.name);
        string playerDesc = this.NationName(ld) + this.AllianceName(ld);
        // The displayed level is computed from the row's xp by the player model's GetLevel.
        string playerLevel = Main.GetInstance().pm.GetLevel(ld.xp).ToString();
        string playerTrophies = NumericFormatter.ToDelimitedString(ld.trophies);
        this.SetupPlayerUI(playerName, playerDesc, playerLevel, playerTrophies);

        this.SetUpPlayerInfoWin();
    }

    /// <summary>
    /// The current rating is compared with storedRating. For example, stored 1200 and current 1215
    /// shows the up arrow and "15", while current 1190 shows the down arrow and "-10". Equal values
    /// hide the change window.
    /// </summary>
    void GetRatingDifference()
    {
        this.rating = (int)Main.GetInstance().psm.rating;
        if (this.rating != this.storedRating)
        {
            this.ratingChangeWin.SetActive(true);
            if (this.rating > this.storedRating )
            {
                this.ratingUp.SetActive(true);
                this.ratingDown.SetActive(false);
                this.ratingChangeLabel.color = new Color32(249, 86, 42, 255);
            }
            else
            {
                this.ratingUp.SetActive(false);
                this.ratingDown.SetActive(true);
                this.ratingChangeLabel.color = new Color32(41,144, 0, 255);
            }
            this.ratingChangeLabel.text = (this.rating - this.storedRating).ToString();
        }
        else
        {
            this.ratingChangeWin.SetActive(false);
        }
    }

    /// <summary>
    /// Copying the current rating into storedRating makes the two equal, so the following call
    /// hides the change window.
    /// </summary>
    void ClearRatingDifference()
    {
        this.storedRating = (int)Main.GetInstance().psm.rating;
        this.GetRatingDifference();
    }

    /// <summary>
    /// Turns the row into an alliance row. The crest sprite id is built from the crest number, so
    /// crest 3 becomes "alliance_crest_3".
    /// </summary>
    public void UpdateAlliance(Clan2 clan)
    {
        this.m_clanId = clan.clanId;

        string allianceName = Util.TotallyUnEscape(clan.clanName);
        string allianceDesc = Util.TotallyUnEscape(clan.motto);
        string allianceMembers = clan.memberCount.ToString();
        string allianceMedals = NumericFormatter.ToDelimitedString(clan.rating);
        string allianceGlory = NumericFormatter.ToDelimitedString(clan.glory);
        string allianceCrest = "alliance_crest_" + clan.crest;
        string allianceLevel = clan.level.ToString();
        this.SetupAllianceUI(allianceName, allianceDesc, allianceMembers, allianceMedals, allianceGlory, allianceCrest, allianceLevel);

        this.SetUpAllianceInfoWin();
    }

    /// <summary>
    /// Loads the data for a player.
    /// </summary>
    /// <param name="friend">Social friend data.</param>
    public void LoadData(SocialFriend friend)
    {
        // A PlayerID is built from the friend's userId and name. This overload does not touch
        // slotDataVersion, so the row keeps whatever version it already had.
        PlayerID socPid = new PlayerID();
        socPid.id = friend.userId;
        socPid.name = friend.name;
        playerID = socPid;
        m_clanId = friend.allianceId;

        string playerName = Util.TotallyUnEscape(friend.name);
        string playerDesc = Util.TotallyUnEscape(friend.allianceName);
        string playerLevel = Main.GetInstance().pm.GetLevel(friend.level).ToString();
        string playerTrophies = NumericFormatter.ToDelimitedString(friend.rating);
        this.SetupPlayerUI(playerName, playerDesc, playerLevel, playerTrophies);

        this.SetUpPlayerInfoWin();
    }

    /// <summary>
    /// The panel is closed before the leaderboard is hidden and the visit begins.
    /// </summary>
    private void VisitPlayer(PlayerID id)
    {
        this.SetEnableInfoWindow(false);
        WinMgr.GetInstance().HideLeaderboard();
        Main.GetInstance().StartPlayerVisit(id, false);
    }

	private void ViewAlliance(int allianceId)
	{
		this.SetEnableInfoWindow(false);
        WinMgr.GetInstance().HideLeaderboard();
        WinMgr.GetInstance().ShowAllianceManagerWin(allianceId);
	}

    /// <summary>
    /// Enables the info window for this alliance or player. Ensures that no such window is already
    /// opened in which case nothing is done.
    /// </summary>
    public void EnableInfoWindow()
    {
        // Nothing happens for the local player's own row. For any other row the panel is opened if
        // closed, and then the version check decides the final state.
        if (!this.playerContent.activeSelf || (Main.GetInstance().pm.id.id != this.playerID.id))
        {
            bool active = this.infoWindow.activeSelf;
            if (active == false)
            {
                this.SetEnableInfoWindow(!active);
            }

            // With slotDataVersion 1 and build minor version 5 the panel opens. With
            // slotDataVersion 7 and minor version 5 it is closed.
            int defedVersion = Main.GetInstance().buildVersion.VersionMinor;

            if (slotDataVersion <= defedVersion)
            {
                this.SetEnableInfoWindow(true);
            }
            else
            {
                this.SetEnableInfoWindow(false);
            }
        }
        
    }

    /// <summary>
    /// Sets the info window enabled or disabled based on the @isActive parameter.
    /// </summary>
    /// <param name="isActive">True to enable the info window, false otherwise.</param>
    public void SetEnableInfoWindow(bool isActive)
    {
        //Prevent the alliance info window from being activated when it's our own alliance
        if (isActive && ((this.playerID != null && this.playerID.id != Main.GetInstance().pm.GetPlayerID().id)
             || LeaderboardSlotController.curClickedClanId != -1))
        {
            // The panel opens only when asked to and either this row's player is not the local
            // player, or some clan id is currently selected in the shared static. Every other case
            // closes it.
            this.infoWindow.SetActive(isActive);
        }else
        {
            this.infoWindow.SetActive(false);
        }
    }


    /// <summary>
    /// Hides the panel through NGUITools without changing the shared selection statics.
    /// </summary>
    public void Reset()
    {
        NGUITools.SetActive(infoWindow, false);
    }


    // Sets visable or deactivates for all player content UI
    private void SetupPlayerUI(string playerName, string playerDesc, string playerLevel, string playerTrophies)
    {
        this.playerContent.SetActive(true);
        this.allianceContent.SetActive(false);

        // The local player's own row gets the colour markup prefix on its name and description.
        if (this.playerID.id == Main.GetInstance().pm.GetPlayerID().id)
        {
            this.playerNameLabel.text = "[aaff65]" + playerName; 
            this.playerDescLabel.text = "[aaff65]" + playerDesc; 
        }
        else
        {
            this.playerNameLabel.text = playerName; 
            this.playerDescLabel.text = playerDesc; 
        }
        this.playerLevelLabel.text = playerLevel; 
        this.playerMedalsLabel.text = playerTrophies; 

        // The rank label is count followed by a period, so count 12 shows "12.".
        this.playerCountLabel.text = count + ".";
    }

    private void SetupAllianceUI(string allianceName, string allianceDesc, string allianceMembers, string allianceMedals, string allianceGlory, string allianceCrest, string allianceLevel)
    {
        this.playerContent.SetActive(false);
        this.allianceContent.SetActive(true);

        // The local player's own alliance is detected by comparing clan ids.
        if (this.m_clanId == Main.GetInstance().pm.GetClanId2()) //something is going on with this and player id mismatching so trying clanid instead
        {
            this.allianceNameLabel.text = "[aaff65]" + allianceName;
            this.allianceDescLabel.text = "[aaff65]" + allianceDesc;
        }
        else
        {
            this.allianceNameLabel.text = allianceName;
            this.allianceDescLabel.text = allianceDesc;
        }

        this.allianceMembersLabel.text = allianceMembers;
        this.allianceMedalsLabel.text = allianceMedals;
        this.allianceGloryLabel.text = allianceGlory;
        this.allianceCrestSprite.SetUISpriteNameUsingXmlId(allianceCrest);

        this.allianceCountLabel.text = count + ".";
        this.allianceLevelLabel.text = allianceLevel;
    }

    /// <summary>
    /// Set to false by Init and to true by SetUpPlayerInfoWin. SetUPInfoWindow reads it when
    /// deciding whether to reopen the panel.
    /// </summary>
    private bool m_isInPlayerInfo = false;

    /// <summary>
    /// The alliance button and the large background appear only when the player has an alliance
    /// (m_clanId not -1); otherwise the small background is used. The grid is told to reposition
    /// because its children have just been switched on or off.
    /// </summary>
    private void SetUpPlayerInfoWin()
    {
        m_isInPlayerInfo = true;
        if (this.visitAllianceButton != null)
        {
            this.visitAllianceButton.SetActive((this.m_clanId != -1));
        }

        if (this.infoBackSmall != null && this.infoBackLarge != null)
        {
            this.infoBackSmall.SetActive((this.m_clanId == -1));
            this.infoBackLarge.SetActive((this.m_clanId != -1));
        }

        UILabel buttonLabel = this.visitButton.transform.Find("Label").GetComponent<UILabel>();
        buttonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_visit_button");

        if (this.infoGrid != null)
        {
            this.infoGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// The alliance panel always hides the alliance button and uses the small background. The visit
    /// button's label is changed to the view-alliance text.
    /// </summary>
    private void SetUpAllianceInfoWin()
    {

        if (this.visitAllianceButton != null)
        {
            this.visitAllianceButton.SetActive(false);
        }

        if (this.infoBackSmall != null && this.infoBackLarge != null)
        {
            this.infoBackSmall.SetActive(true);
            this.infoBackLarge.SetActive(false);
        }

        UILabel buttonLabel = this.visitButton.transform.Find("Label").GetComponent<UILabel>();
        buttonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_view_button");

        if (this.infoGrid != null)
        {
            this.infoGrid.repositionNow = true;
        }
    }
}
