/*
 * Drives the alliance screen, which has two modes: a list of suggested public alliances when no
 * alliance is selected, and a detail view of one alliance with its members. Init must run first:
 * it hides the slot templates, caches each sort header's label and arrows, and wires every button.
 * UpdateUI is the entry point. A clan id of -1 requests open alliances, which a coroutine turns
 * into slots. Any other id requests that clan's members, fills the header, and shows buttons by
 * the player's own clan id and rating. Join and leave share one pending-request flag and a
 * two-second throttle.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class AllianceViewController : MonoBehaviour {
	/// <summary>
	/// Column identifiers shared by OnSortButtonClick and SortAllianceMembers; each value picks one
	/// header's arrows and the ClanMember field that the grid compares.
	/// </summary>
	private const int PLAYER_NAME				= 0;
	private const int TROOPS_DONATED			= 1;
	private const int TROOPS_RECEIVED			= 2;
	private const int LEVEL						= 3;
	private const int MEDALS					= 4;
	private const int TROOPS_DONATED_LIFETIME	= 5;
	private const int LAST_SYNC_TIME = 6;

	/// <summary>
	/// Root of the single-alliance detail view; allianceFalse is the root of the
	/// suggested-alliances list, and UpdateUI makes exactly one of the two active.
	/// </summary>
	public GameObject allianceTrue;
	public GameObject allianceFalse;

	public GameObject myAllianceSlotContainer;
	/// <summary>
	/// Template for member rows. Init parents it here and deactivates it, and NGUITools.AddChild
	/// copies it for each member.
	/// </summary>
	public GameObject myAllianceSlot;

	public UILabel alliesLabel;
	public UILabel languageLabel;
	public UILabel rulesLabel;
	public UILabel minimumRatingLabel;
	public UILabel totalRatingLabel;
	public UILabel totalGloryLabel;
	public GameObject expContainer;


	public UILabel allianceNameLabel;
	public UISprite allianceCrestSprite;
	public UILabel allianceLevelLabel;
	public UILabel mottoLabel;
	public UILabel descLabel;

	public GameObject allianceXPSprite;
	public UIProgressBar expProgressBar;
	public UILabel expButtonLabel;

	public GameObject leaveButton;
	public UISprite leaveButtonSprite;
	public UILabel leaveButtonLabel;

	public GameObject joinButton;
	public UISprite joinButtonSprite;
	public UILabel joinButtonLabel;

	public GameObject bookmarkButton;
	public GameObject bookmarkButtonSprite;
	public UILabel bookmarkButtonTitle;

	public UILabel totalAlliesTitleLabel;
	public UILabel languageTitleLabel;
	public UILabel rulesTitleLabel;
	public UILabel minRatingTitleLabel;

	public UISprite checkboxSprite;

	public UILabel worldWarHistoryTitleLabel;
	
	public GameObject suggestedAlliancesSlotContainer;
	public GameObject suggestedAllianceSlot;

	public UILabel joinTitle;
	public GameObject titleFrame;
	public GameObject sendMailButton;

	public UILabel gloryHeader;

	public GameObject sortPlayerName;
	/// <summary>
	/// These header parts are not assigned in the Inspector; Init finds them as the "label", "up"
	/// and "down" children of each sort button's GameObject.
	/// </summary>
	UILabel sortPlayerNameLabel;
	GameObject sortPlayerNameUp;
	GameObject sortPlayerNameDown;

	public GameObject sortTroopsDonated;
	UILabel sortTroopsDonatedLabel;
	GameObject sortTroopsDonatedUp;
	GameObject sortTroopsDonatedDown;

	public GameObject sortTroopsReceived;
	UILabel sortTroopsReceivedLabel;
	GameObject sortTroopsReceivedUp;
	GameObject sortTroopsReceivedDown;

	public GameObject sortLevel;
	UILabel sortLevelLabel;
	GameObject sortLevelUp;
	GameObject sortLevelDown;

	public GameObject sortMedals;
	UILabel sortMedalsLabel;
	GameObject sortMedalsUp;
	GameObject sortMedalsDown;

	public GameObject sortTroopsDonatedLifetime;
	UILabel sortTroopsDonatedLifetimeLabel;
	GameObject sortTroopsDonatedLifetimeUp;
	GameObject sortTroopsDonatedLifetimeDown;

	public GameObject lastSyncTime;
	UILabel lastSyncTimeLabel;
	GameObject lastSyncTimeUp;
	GameObject lastSyncTimeDown;
	
	public GameObject warHistoryButton;
	public UILabel warHistoryButtonLabel;
	public GameObject warHistoryBackButton;
	public UILabel warHistoryBackButtonLabel;
	public GameObject warStatusButton;
	public UILabel warStatusButtonLabel;
	public GameObject warHistoryContainer;
	public GameObject warHistorySlot;
	public GameObject warGloryContainer;
	public GameObject warLeaderboardsButton;
	public UILabel warLeaderboardsButtonTitle;

	public UILabel tipLabel;
	/// <summary>
	/// -1 means the suggested-alliances list; any other value is the clan whose details are shown
	/// or were last requested. Asynchronous member replies compare against it and are ignored once
	/// it changes.
	/// </summary>
	private int currentClanId = -1;

	/// <summary>
	/// Set only from a non-null member reply; bookmarking, the perks window and joining an open
	/// alliance read their name, crest and stats from it.
	/// </summary>
	private Clan2 currentClan;
	private int currentClanRatingRequirement;
	/// <summary>
	/// Compared case-insensitively with "PRIVATE" in JoinAlliance, and lower-cased to build the
	/// localisation key for the rules label.
	/// </summary>
	private string currentClanPrivacy = "PUBLIC";

	double m_lastButtonAction = 0.0;	// prevents more than one pending request
	bool m_pendingRequest = false;
	double m_lastPendingRequest;	// let's us time out with the webserver
	bool m_showingLoadAnimation = false;
	/// <summary>
	/// True from the open-alliance request until the coroutine has built all suggested slots.
	/// </summary>
	bool m_viewRefreshing = false;

	/// <summary>
	/// Static, so any instance that shows the list replaces or stops the one coroutine that fills
	/// suggested slots; it runs on Main's MonoBehaviour, not on this one.
	/// </summary>
	private static Coroutine loadingAlliancesCoroutine = null;


	/// <summary>
	/// Must run once before UpdateUI or any sort click, because those use the cached header
	/// references set here. The slot templates are moved under this object and hidden so that only
	/// their copies show in the grids.
	/// </summary>
	public void Init(){
		Util.Parent(myAllianceSlot, gameObject);
		NGUITools.SetActive(myAllianceSlot, false);

		Util.Parent(warHistorySlot, gameObject);
		NGUITools.SetActive(warHistorySlot, false);

		Util.Parent(suggestedAllianceSlot, gameObject);
		NGUITools.SetActive(suggestedAllianceSlot, false);

		warHistoryButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_alliance_history_button");
		warHistoryBackButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_alliance_back_button");
		warStatusButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_button");
		worldWarHistoryTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("world_war_history_title_label");
		warLeaderboardsButtonTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_war_glory_leaderboards");
		gloryHeader.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_war_glory_title");

		if(tipLabel != null){
            tipLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_glory_tip");
        }

		// Each Find relies on children named exactly "label", "up" and "down"; a missing child
		// gives a null and the dereference on the same line throws.
		sortPlayerNameLabel = sortPlayerName.transform.Find("label").GetComponent<UILabel>();
		sortPlayerNameUp = sortPlayerName.transform.Find("up").gameObject;
		sortPlayerNameDown = sortPlayerName.transform.Find("down").gameObject;

		sortTroopsDonatedLabel = sortTroopsDonated.transform.Find("label").GetComponent<UILabel>();
		sortTroopsDonatedUp = sortTroopsDonated.transform.Find("up").gameObject;
		sortTroopsDonatedDown = sortTroopsDonated.transform.Find("down").gameObject;

		sortTroopsReceivedLabel = sortTroopsReceived.transform.Find("label").GetComponent<UILabel>();
		sortTroopsReceivedUp = sortTroopsReceived.transform.Find("up").gameObject;
		sortTroopsReceivedDown = sortTroopsReceived.transform.Find("down").gameObject;

		sortLevelLabel = sortLevel.transform.Find("label").GetComponent<UILabel>();
		sortLevelUp = sortLevel.transform.Find("up").gameObject;
		sortLevelDown = sortLevel.transform.Find("down").gameObject;

		sortMedalsLabel = sortMedals.transform.Find("label").GetComponent<UILabel>();
		sortMedalsUp = sortMedals.transform.Find("up").gameObject;
		sortMedalsDown = sortMedals.transform.Find("down").gameObject;

		sortTroopsDonatedLifetimeLabel = sortTroopsDonatedLifetime.transform.Find("label").GetComponent<UILabel>();
		sortTroopsDonatedLifetimeUp = sortTroopsDonatedLifetime.transform.Find("up").gameObject;
		sortTroopsDonatedLifetimeDown = sortTroopsDonatedLifetime.transform.Find("down").gameObject;

		lastSyncTimeLabel = lastSyncTime.transform.Find("label").GetComponent<UILabel>();
		lastSyncTimeUp = lastSyncTime.transform.Find("up").gameObject;
		lastSyncTimeDown = lastSyncTime.transform.Find("down").gameObject;

		sortPlayerNameLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_player");
		sortTroopsDonatedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_donated");
		sortTroopsReceivedLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_received");
		sortLevelLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("leaderboard_level_label");
		sortMedalsLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_trophies");
		sortTroopsDonatedLifetimeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_lifetime_donated");
		lastSyncTimeLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_title_login");

		// Each handler only forwards to a private method; the sort headers pass their column
		// constant so one method handles every column.
		UIEventListener.Get(leaveButton).onClick = delegate (GameObject go) {
			LeaveAlliance();
		};

		UIEventListener.Get(joinButton).onClick = delegate (GameObject go) {
			JoinAlliance();
		};

		UIEventListener.Get(bookmarkButton).onClick = delegate (GameObject go){
			BookmarkAlliance();
		};

		UIEventListener.Get(warHistoryButton).onClick = delegate (GameObject go){
			ShowWarHistory();
		};

		UIEventListener.Get(warHistoryBackButton).onClick = delegate (GameObject go){
			ShowAllianceMembers();
		};

		UIEventListener.Get(warStatusButton).onClick = delegate (GameObject go){
			SetWarStatus();
		};

		UIEventListener.Get(warLeaderboardsButton).onClick = delegate (GameObject go){
			ShowWorldWarLeaderboard();
		};

		// The mail button is optional in the prefab, so it and every later use of it are
		// null-checked.
		if (sendMailButton != null)
		{
			UIEventListener.Get(sendMailButton).onClick = (delegate(GameObject go) {
				SendMail();
			});
		}

		UIEventListener.Get(sortPlayerName).onClick = delegate (GameObject go) {
			OnSortButtonClick(PLAYER_NAME);
		};

		UIEventListener.Get(sortTroopsDonated).onClick = delegate (GameObject go) {
			OnSortButtonClick(TROOPS_DONATED);
		};

		UIEventListener.Get(sortTroopsReceived).onClick = delegate (GameObject go) {
			OnSortButtonClick(TROOPS_RECEIVED);
		};

		UIEventListener.Get(sortLevel).onClick = delegate (GameObject go) {
			OnSortButtonClick(LEVEL);
		};

		UIEventListener.Get(sortMedals).onClick = delegate (GameObject go) {
			OnSortButtonClick(MEDALS);
		};

		UIEventListener.Get(sortTroopsDonatedLifetime).onClick = delegate (GameObject go) {
			OnSortButtonClick(TROOPS_DONATED_LIFETIME);
		};

		UIEventListener.Get(lastSyncTime).onClick = delegate (GameObject go) {
			OnSortButtonClick(LAST_SYNC_TIME);
		};

		UIEventListener.Get(expContainer).onClick = delegate (GameObject go) {
			ShowAlliancePerksWin();
		};
	}
	#region Alliance Gate Loaded / Alliance Gate ViewListener methods

	public bool IsViewRefreshing() {
		return m_viewRefreshing;
	}

	public void ShowLoadingAnimation() {
		// The flag keeps the saving animation from being shown twice, and lets
		// HideLoadingAnimation hide it only when this view showed it.
		if (!m_showingLoadAnimation) {
			WinMgr.GetInstance().ShowSavingAnimation();
			m_showingLoadAnimation = true;
		}
	}

	public void HideLoadingAnimation() {
		// Stopping the list coroutine here abandons a half-built suggested list; slots already
		// added stay in the container until ClearSuggestedSlots runs.
		if (loadingAlliancesCoroutine != null) {
			Main.GetInstance().StopCoroutine(loadingAlliancesCoroutine);
			loadingAlliancesCoroutine = null;
		}
		if (m_showingLoadAnimation) {
			WinMgr.GetInstance().HideSavingAnimation();
			m_showingLoadAnimation = false;
		}
	}

	/// <summary>
	/// Server callback for the open-alliance request. Any coroutine still filling the list is
	/// stopped before a new one starts, so two replies never add slots to the grid at the same
	/// time.
	/// </summary>
	void OnGetAllianceListComplete(List<Clan2> clans) {
		if (loadingAlliancesCoroutine != null) {
			Main.GetInstance().StopCoroutine(loadingAlliancesCoroutine);
			loadingAlliancesCoroutine = null;
		}
		loadingAlliancesCoroutine = Main.GetInstance().StartCoroutine(_OnGetAllianceListComplete(clans));
	}

	/// <summary>
	/// Builds one suggested slot per frame with the container hidden, then shows it and lays it out
	/// once. When the list is null, nothing in the view changes, including the refresh flag and the
	/// loading animation.
	/// </summary>
	IEnumerator _OnGetAllianceListComplete(List<Clan2> clans) {
		if (null != clans) {
			suggestedAlliancesSlotContainer.SetActive(false);

			// Sorts by glory with the highest first, because y is compared to x: glory 500, 1200
			// and 800 come out as 1200, 800, 500.
			clans.Sort((Clan2 x, Clan2 y) => y.glory.CompareTo(x.glory));
			foreach (Clan2 c in clans) {
				GameObject slot = NGUITools.AddChild(suggestedAlliancesSlotContainer, suggestedAllianceSlot);
				slot.name = c.clanName;
				slot.GetComponent<AllianceSlotController>().Init(c);
				NGUITools.SetActive(slot, true);
				// Each yield spreads slot creation over frames, so twenty clans take twenty frames
				// before the grid repositions.
				yield return 0;	// yield for a frame to reduce lag in this method
			}

			// Layout runs only after every slot exists. Reposition orders the children and
			// ResetPosition scrolls back to the top.
			suggestedAlliancesSlotContainer.SetActive(true);
			suggestedAlliancesSlotContainer.GetComponent<UIGrid>().Reposition();
			suggestedAlliancesSlotContainer.GetComponent<UIScrollView>().ResetPosition();

			HideLoadingAnimation();
			m_viewRefreshing = false;
		}
	}
	#endregion

	/// <summary>
	/// Shows the suggested list (clanId -1) or one clan's details. With reload false it only relays
	/// out the existing grid. The returned data fills the view later, in the member callback, not
	/// before this method returns.
	/// </summary>
	public void UpdateUI(int clanId, bool reload = true) {
		// While the war history of this same clan is open, the call keeps that view and only
		// restores its back button, so a refresh does not switch back to the member list.
		if(warHistoryContainer.activeSelf && currentClanId == clanId) {
			warHistoryBackButton.SetActive(true);
			return;
		}  
		
		// Restores the member-list layout first; the detail branch then hides most of those
		// buttons again until the server reply decides which apply.
		ShowAllianceMembers();

		// A pending join or leave older than the timeout is cleared here, so a lost reply cannot
		// lock the buttons forever.
		PendingRequestTimeCheck();

		joinTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_join_title");
		leaveButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_leave_button");
		joinButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_join_button");
		totalAlliesTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_total_allies");
		languageTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_language");
		rulesTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_rules");
		minRatingTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_minimum_glory");
		bookmarkButtonTitle.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_bookmark_button");
		expButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_xp_short");

		// Returning from a clan to the list always reloads it, even when the caller passed reload
		// false.
		if (currentClanId != -1 && clanId == -1) {
			reload = true;
		}

		currentClanId = clanId;

		if (reload) {
			if (clanId == -1) {
				// Main menu
				ClearSuggestedSlots();

				// Open slots
				GetAlliancesListTELRILIOParameters p = new GetAlliancesListTELRILIOParameters();
				p.SetPrivacy(GetAlliancesListTELRILIOParameters.Privacy.PUBLIC);
				// The filter asks for public alliances below the member cutoff that the player's
				// rating qualifies for, in the current language.
				p.SetMaxMemberCount(GlobalVars.SuggestedAllianceMemberCutoff);
				p.SetRatingRequirement((int)Main.GetInstance().psm.rating);
				p.SetLanguageRequirement(LocMgr.instance.Language);
				m_viewRefreshing = true;
				ShowLoadingAnimation();
				Main.GetInstance().GetServer().GetOpenAlliancesList(p, OnGetAllianceListComplete);

				allianceFalse.SetActive(true);
				allianceTrue.SetActive(false);

			} else {
				// Gate UI
				// set views to false here to enable webserver to determine button state
				leaveButton.SetActive(false);
				joinButton.SetActive(false);
				warHistoryButton.SetActive(false);
				warStatusButton.SetActive(false);
				warHistoryBackButton.SetActive(false);
				if (sendMailButton != null)
				{
					sendMailButton.SetActive(false);
				}

				ShowSortButtons(false);

				ClearMySlots();

				allianceNameLabel.text = string.Empty;
				mottoLabel.text = string.Empty;
				descLabel.text = string.Empty;
				totalRatingLabel.text = string.Empty;
				totalGloryLabel.text = string.Empty;
				minimumRatingLabel.text = string.Empty;
				rulesLabel.text = string.Empty;
				languageLabel.text = string.Empty;
				alliesLabel.text = string.Empty;
				allianceLevelLabel.text = string.Empty;
				expProgressBar.value = 0.0f;

				bookmarkButton.SetActive(false);

				// The clanId captured by this lambda is compared with currentClanId, so a reply
				// for an alliance the user has already left on screen changes nothing.
				Main.GetInstance().GetServer().GetAllianceMembers(clanId, (Alliance alliance) => {
					// skipped when AllianceViewController has moved on to different alliance before data was returned
					if (alliance != null && currentClanId == clanId) {
						if (alliance.info != null) {
							currentClan = alliance.info;
						}

						if (alliance.members != null) {
							// Slots are cleared again before adding, because the reply arrives
							// later and slots from an earlier reply for the same clan may already
							// be in the grid.
							if (currentClanId == clanId) {
								ClearMySlots();
							}

							// The viewing player's rank defaults to ALLY and is taken from their
							// own member entry if present; each slot uses it to decide what
							// actions it offers.
							AllianceRank myRank = AllianceRank.ALLY;
							int myId = Main.GetInstance().pm.GetPlayerID().id;
							foreach (ClanMember cmu in alliance.members) {
								if (cmu.id.id == myId) {
									myRank = (AllianceRank)Enums.Str2Enum<AllianceRank>(cmu.rank);
									break;
								}
							}

							// Rows are named "1", "2" and so on in server order, which fixes their
							// order while grid sorting is None.
							int rank = 1;
							foreach (ClanMember cm in alliance.members) {
								GameObject slot = NGUITools.AddChild(myAllianceSlotContainer, myAllianceSlot);
								slot.name = rank.ToString();
								slot.GetComponent<AllianceSlotController>().Init(cm, rank, myId, myRank);
								NGUITools.SetActive(slot, true);
								++rank;
							}
							// upgrade to NGUI 3.7.7 caused issues with alliance grid. Sorting did not trigger repositioning
							// so as a temporary workaround, just forcing repositioning.
							myAllianceSlotContainer.GetComponent<UIGrid>().repositionNow = true;
							myAllianceSlotContainer.GetComponent<UIScrollView>().ResetPosition();
							UIGrid grid = myAllianceSlotContainer.GetComponent<UIGrid>();
							grid.sorting = UIGrid.Sorting.None;
						}

						currentClanRatingRequirement = alliance.info.ratingRequirement;
						currentClanPrivacy = alliance.info.privacy;
						int myClanId = Main.GetInstance().pm.GetClanId2();
						// Button rules: with the gate unrepaired all actions stay hidden. A member
						// of this clan gets leave, mail for co-leader and above, and war buttons
						// when world war is on. A member of another clan who meets the rating sees
						// a greyed join button. A player in no alliance who meets the rating sees
						// join. When the rating is too low, the buttons hidden earlier stay
						// hidden.
						if (Util.HasRepairedAllianceGate()) {
							if (myClanId != -1) {
								if (myClanId == clanId) {
									leaveButton.SetActive(true);
									if (sendMailButton != null)
									{
										sendMailButton.SetActive(Main.GetInstance().pm.AllianceRankAtLeast(AllianceRank.COLEADER));
									}
									joinButton.SetActive(false);
									warHistoryButton.SetActive(GlobalVars.worldWarEnabled);
									warStatusButton.SetActive(GlobalVars.worldWarEnabled);
									warHistoryBackButton.SetActive(false);
								} else {
									// You are in an alliance and viewing a different one
									if (Main.GetInstance().psm.rating >= currentClanRatingRequirement) {
										leaveButton.SetActive(false);
										if (sendMailButton != null)
										{
											sendMailButton.SetActive(false);
										}
										joinButton.SetActive(true);
										SetJoinButtonAlive(false);
										warHistoryButton.SetActive(false);
										warStatusButton.SetActive(false);
										warHistoryBackButton.SetActive(false);
									}
								}
							} else {
								// You are viewing an alliance and you are not in an alliance
								if (Main.GetInstance().psm.rating >= currentClanRatingRequirement) {
									leaveButton.SetActive(false);
									if (sendMailButton != null)
									{
										sendMailButton.SetActive(false);
									}
									joinButton.SetActive(true);
									warHistoryButton.SetActive(false);
									warStatusButton.SetActive(false);
									warHistoryBackButton.SetActive(false);
								}
							}
						} else {
							leaveButton.SetActive(false);
							if (sendMailButton != null)
							{
								sendMailButton.SetActive(false);
							}
							joinButton.SetActive(false);
							warHistoryButton.SetActive(false);
							warStatusButton.SetActive(false);
							warHistoryBackButton.SetActive(false);
						}

						// Member count comes from the member list length, not from the clan info.
						alliesLabel.text = alliance.members.Count.ToString();
						allianceNameLabel.text = Util.TotallyUnEscape(alliance.info.clanName);
						// The crest sprite is looked up again by its fixed hierarchy path each
						// time, which replaces whatever the Inspector field held.
						allianceCrestSprite = allianceTrue.transform.Find("BannerPanel/XPPerkContainer/CrestSprite").GetComponent<UISprite>();
						allianceCrestSprite.SetUISpriteNameUsingXmlId("alliance_crest_" + alliance.info.crest);
						mottoLabel.text = Util.TotallyUnEscape(alliance.info.motto);
						descLabel.text = Util.TotallyUnEscape(alliance.info.description);
						totalRatingLabel.text = NumericFormatter.ToDelimitedString(alliance.info.rating);
						minimumRatingLabel.text = NumericFormatter.ToDelimitedString(currentClanRatingRequirement);
						totalGloryLabel.text = NumericFormatter.ToDelimitedString(alliance.info.glory);
						rulesLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_type_" + currentClanPrivacy.ToLower());
						// Only clans with the clean flag get a suffix after the language, built
						// from the localised "alliance_clean_true" key; other clans show the bare
						// language.
						if(alliance.info.clean)
						{
							languageLabel.text = Util.UnicodeUnEscape(alliance.info.language) + " - " + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_clean_" + alliance.info.clean.ToString().ToLower());
						}
						else
						{
							languageLabel.text = Util.UnicodeUnEscape(alliance.info.language);
						}
						allianceLevelLabel.text = alliance.info.level.ToString();


						// At the configured maximum level the XP bar and icon are hidden. Below it
						// the server percentage becomes a 0 to 1 fill, so 45 gives 0.45.
						if (alliance.info.level < Main.gameConfig.allianceLevelsConfig.maxLevel)
						{
							allianceXPSprite.SetActive(true);
							expProgressBar.gameObject.SetActive(true);
							expProgressBar.value = (float)alliance.info.nextLevelPercent / 100.0f;
						}
						else
						{
							allianceXPSprite.SetActive(false);
							expProgressBar.gameObject.SetActive(false);
						}

						// The war status button is green when the player has opted in and red
						// otherwise, with the checkbox fully shown or invisible to match.
						UIButton b = warStatusButton.GetComponent <UIButton>();
						if(Main.GetInstance().pm.GetWorldWarPreference())
						{
							b.normalSprite = "ButtonGreen";
							b.hoverSprite = "ButtonGreen";
							b.pressedSprite = "ButtonGreen";


							checkboxSprite.alpha = 1.0f;
						}
						else
						{
							b.normalSprite = "ButtonRed";
							b.hoverSprite = "ButtonRed";
							b.pressedSprite = "ButtonRed";

							checkboxSprite.alpha = 0.0f;
						}

						ShowSortButtons(true);

						UpdateBookmark();
					}

					// Runs for every reply, including stale or null ones; the tutorial still
					// starts only when its conditions inside hold.
					TryAlliancePerksFtue();
				});

				// The detail view is shown at once with blank labels and is filled when the reply
				// arrives.
				allianceFalse.SetActive(false);
				allianceTrue.SetActive(true);

				// default sort view
				HideSortArrows();
			}
		} else {
			// Without a reload the existing slots are only laid out again, for whichever mode
			// currentClanId says is showing.
			if (currentClanId == -1) {
				suggestedAlliancesSlotContainer.GetComponent<UIGrid>().Reposition();
				suggestedAlliancesSlotContainer.GetComponent<UIScrollView>().ResetPosition();
			} else {
				// upgrade to NGUI 3.7.7 caused issues with alliance grid. Sorting did not trigger repositioning
				// so as a temporary workaround, just forcing repositioning.
				myAllianceSlotContainer.GetComponent<UIGrid>().repositionNow = true;
				myAllianceSlotContainer.GetComponent<UIScrollView>().ResetPosition();
			}
		}
	}

	/// <summary>
	/// Starts the alliance perks tutorial at most once. It needs the stat below 1, no tutorial
	/// already running, and the detail view visible. Adding 1 to the stat and saving keeps it from
	/// starting again.
	/// </summary>
	private void TryAlliancePerksFtue() {
		if (Main.GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_ALLIANCE_PERKS) < 1 && RailsMgr.Instance.RailId == null) {
			if (allianceTrue.activeInHierarchy) {
				Main.GetInstance().pm.SimAdd(TagEnum.STAT_FTUE_ALLIANCE_PERKS, 1);
				RailsMgr.Instance.Go("alliance_perks", true);
				Main.GetInstance().SavePlayerModel();
			}
		}
	}

	/// <summary>
	/// Leaving needs no pending request and at least two seconds since the last join or leave
	/// click. The timestamp is taken before the confirmation popup, so cancelling still starts the
	/// two seconds.
	/// </summary>
	void LeaveAlliance() {
		if (m_pendingRequest) {
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cooldown"));
			return;
		}

		// Example: a last action at 10.0 and a click at 11.5 gives 12.0 < 11.5, which is false, so
		// the cooldown message shows; a click at 12.1 passes.
		if ((m_lastButtonAction + 2.0) < Main.getTime()) {
			m_lastButtonAction = Main.getTime();

			string title, body;
			// Leaders get their own confirmation text.
			if (Main.GetInstance().pm.GetAllianceRank() == AllianceRank.LEADER) {
				title = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_leave_confirmation_title_leader");
				body = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_leave_confirmation_body_leader");
			} else {
				title = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_leave_confirmation_title");
				body = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_leave_confirmation_body");
			}

			WinMgr.GetInstance().ShowOkCancelPopup(title, body, delegate {
				StartPendingRequest();
				// After the server confirms, the view returns to the suggested list, which reloads
				// because a clan was showing. The pending flag clears, and world war artifacts and
				// state for the old alliance are dropped.
				Main.GetInstance().pm.LeaveAlliance(delegate {
					WinMgr.GetInstance().AllianceWin.UpdateUI();
					UpdateUI(-1);
					FinishPendingRequest();
					Main.GetInstance().pm.sm.RemoveAllWorldWarArtifactsFromActive();
					Main.GetInstance().worldWarMgr.LeaveAlliance();
				});
			}, null);
		} else {
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cooldown"));
		}
	}

	/// <summary>
	/// Checks run in order: gate repaired, not already in an alliance, rating enough, no pending
	/// request, then the two-second throttle. Only the first failing check shows a message.
	/// </summary>
	void JoinAlliance() {
		if (!Util.HasRepairedAllianceGate()) {
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_need_repair"));
			return;
		}

		if (Main.GetInstance().pm.GetClanId2() != -1) {
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_you_are_in_alliance"));
			return;
		}

		if (Main.GetInstance().psm.rating < currentClanRatingRequirement) {
			GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_need_more_glory"));
			return;
		}

		if (m_pendingRequest) {
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cooldown"));
			return;
		}

		if ((m_lastButtonAction + 2.0) < Main.getTime()) {
			m_lastButtonAction = Main.getTime();

			// Private alliances need a request message, taken from an input popup titled with the
			// shown alliance name. Public ones are joined directly.
			if (currentClanPrivacy.Equals("PRIVATE", StringComparison.OrdinalIgnoreCase)) {
				WinMgr.GetInstance().ShowInputPopup(allianceNameLabel.text,
					Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_join_request_body"),
					delegate (string body) {
						// The message is profanity-filtered before escaping, so the filter sees
						// the text the player typed.
						body = Util.ProfanityFilter(body);
						body = Util.EscapeStringValue(body);
						body = Util.UnicodeEscape(body);
						StartPendingRequest();
						Main.GetInstance().pm.JoinAlliance(currentClanId, body, delegate (bool success) {
							if (success) {
								// PRIVATE alliance, join request made
							} else {
								GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_cant_happen"));
							}
							FinishPendingRequest();
							// After either result the world war data reloads from the server,
							// unless world war debug mode is on.
							if (!Main.GetInstance().worldWarMgr.GetConfig().debugMode) {
								Main.GetInstance().worldWarMgr.ServerLoadData(null);
							}
						});
				});
			} else {
				StartPendingRequest();
				// The clan and id are copied before the request, so switching to another alliance
				// while waiting cannot change what the player model records on success.
				Clan2 clanToJoin = currentClan;
				int clanIdToJoin = currentClanId;
				Main.GetInstance().pm.JoinAlliance(clanIdToJoin, string.Empty, delegate (bool success) {
					if (success) {
						// OPEN alliance, join directly
						Main.GetInstance().pm.Alliance = clanToJoin; // this is a hack to rid the need for a new call
						Main.GetInstance().pm.SetClanId2(clanIdToJoin);
						Main.GetInstance().pm.SetAllianceNameAndCrest(clanToJoin.clanName, clanToJoin.crest);
						Analytics.GetEvent<AllianceUserEvent>().Join(clanIdToJoin);
						QuestMgr.AddLifetimeStat(TagEnum.alliances_joined, 1);
						WinMgr.GetInstance().AllianceWin.SetBackButtonInactive();
						WinMgr.GetInstance().AllianceWin.UpdateUI();
						WinMgr.GetInstance().AllianceWin.RefreshAllianceView(clanIdToJoin);


						// Track attribution event for adjust
						string AllianceJoin = "ADJUST_ALLIANCE_JOIN_EVENT_TOKEN";
						AdjustHandler.TrackEvent(AllianceJoin);

						BrazeMgr.GetInstance().sdk.LogCustomEvent("join_guild");
					} else {
						GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_cant_happen"));
					}
					FinishPendingRequest();
					if (!Main.GetInstance().worldWarMgr.GetConfig().debugMode) {
						Main.GetInstance().worldWarMgr.ServerLoadData(null);
					}
				});
			}
		} else {
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("action_cooldown"));
		}
	}

	/// <summary>
	/// Toggles the current clan's bookmark. Adding stores a copy of the shown clan's name, crest,
	/// privacy and stats, and is refused with a message once the bookmark count reaches the cap.
	/// Either change is saved at once.
	/// </summary>
	void BookmarkAlliance() {
		PlayerModel pModel = Main.GetInstance().pm;
		if (pModel.IsAllianceBookmarked(currentClanId)) {
			// remove from bookmark
			pModel.RemoveAllianceBookmark(currentClanId);
			Main.GetInstance().SavePlayerModel();
			bookmarkButtonSprite.SetActive(false);

		} else {
			// add to bookmark
			if(pModel.GetAllianceBookmarks().Count < GlobalVars.AllianceBookmarkCap)
			{
				pModel.AddAllianceBookmark(currentClanId, currentClan.clanName, currentClan.crest, currentClan.privacy, currentClan.memberCount, currentClan.rating, currentClan.glory, currentClan.level);
				Main.GetInstance().SavePlayerModel();
				bookmarkButtonSprite.SetActive(true);
			}
			else
			{
				GlobalMessage.Add(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_too_many_bookmarks"));
			}
		}
	}

	/// <summary>
	/// The button is shown in both cases. For a bookmarked clan the stored copy is also overwritten
	/// with the stats just loaded, so the bookmark list reflects the last visit.
	/// </summary>
	void UpdateBookmark(){
		if (!Main.GetInstance().pm.IsAllianceBookmarked(currentClanId)) {
			bookmarkButton.SetActive(true);
			bookmarkButtonSprite.SetActive(false);
		} else {
			bookmarkButton.SetActive(true);
			bookmarkButtonSprite.SetActive(true);
			Main.GetInstance().pm.UpdateBookmark(currentClanId, currentClan.clanName, currentClan.crest, currentClan.privacy, currentClan.memberCount, currentClan.rating, currentClan.glory, currentClan.level);
			Main.GetInstance().SavePlayerModel();
		}
	}

	/// <summary>
	/// Runs only when the join sprite field is assigned. It enables or disables the UIButton
	/// component and swaps all three state sprites together, so hover or press shows no other look.
	/// </summary>
	void SetJoinButtonAlive(bool isAlive) {
		if (joinButtonSprite != null) {
			UIButton button = joinButton.GetComponent<UIButton>();
			button.enabled = isAlive;
			if (isAlive) {
				button.normalSprite = "ButtonGreen";
				button.hoverSprite = "ButtonGreen";
				button.pressedSprite = "ButtonGreen";
			} else {
				button.normalSprite = "ButtonDEAD";
				button.hoverSprite = "ButtonDEAD";
				button.pressedSprite = "ButtonDEAD";
			}
		}
	}

	/// <summary>
	/// Example: a request started at 100.0 with a timeout of 10 is cleared by any UpdateUI after
	/// 110.0.
	/// </summary>
	void PendingRequestTimeCheck() {
		if (m_pendingRequest && ((m_lastPendingRequest + GlobalVars.MINOR_REQUEST_TIMEOUT_TIME) < Main.getTime())) {
			FinishPendingRequest();
		}
	}

	/// <summary>
	/// Marks a join or leave as in flight and greys both buttons; LeaveAlliance and JoinAlliance
	/// refuse new clicks until FinishPendingRequest or the timeout check clears it.
	/// </summary>
	void StartPendingRequest() {
		m_pendingRequest = true;
		m_lastPendingRequest = Main.getTime();
		SetJoinButtonAlive(false);
		if (leaveButtonSprite != null) {
			UIButton button = leaveButton.GetComponent<UIButton>();
			button.normalSprite = "ButtonDEAD";
			button.hoverSprite = "ButtonDEAD";
			button.pressedSprite = "ButtonDEAD";
		}
	}

	/// <summary>
	/// Sets both buttons back to green whichever request finished; this does not change whether
	/// they are shown.
	/// </summary>
	void FinishPendingRequest() {
		m_pendingRequest = false;
		SetJoinButtonAlive(true);
		if (leaveButtonSprite != null) {
			UIButton button = leaveButton.GetComponent<UIButton>();
			button.normalSprite = "ButtonGreen";
			button.hoverSprite = "ButtonGreen";
			button.pressedSprite = "ButtonGreen";
		}
	}

	void ClearMySlots() {
		// Goes through the children backwards by index, so each child index is still valid after a
		// child is destroyed.
		for (int i = myAllianceSlotContainer.transform.childCount - 1; i >= 0; --i) {
			NGUITools.Destroy(myAllianceSlotContainer.transform.GetChild(i).gameObject);
		}
	}

	void ClearSuggestedSlots() {
		for (int i = suggestedAlliancesSlotContainer.transform.childCount - 1; i >= 0; --i) {
			NGUITools.Destroy(suggestedAlliancesSlotContainer.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Returns the first member row flagged as the current player, or null when the player is not
	/// in the shown member list.
	/// </summary>
	public AllianceSlotController GetCurrentUserSlotController() {
		for (int i = 0; i < myAllianceSlotContainer.transform.childCount; ++i) {
			Transform t = myAllianceSlotContainer.transform.GetChild(i);
			if (t != null) {
				AllianceSlotController ac = t.GetComponent<AllianceSlotController>();
				if (ac.isCurrentPlayer) {
					return ac;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Closes any open info popup on every slot of whichever list is active, member rows or
	/// suggested alliances.
	/// </summary>
	public void HideInfoWins() {
		if (allianceTrue.activeSelf) {
			for (int i = 0; i < myAllianceSlotContainer.transform.childCount; i++) {
				GameObject slot = myAllianceSlotContainer.transform.GetChild(i).gameObject;
				AllianceSlotController asc = slot.GetComponent<AllianceSlotController>();
				asc.HideInfoWin();
			}
		} else {
			for (int i = 0; i < suggestedAlliancesSlotContainer.transform.childCount; i++) {
				GameObject slot = suggestedAlliancesSlotContainer.transform.GetChild(i).gameObject;
				AllianceSlotController asc = slot.GetComponent<AllianceSlotController>();
				asc.HideInfoWin();
			}
		}
	}

	/// <summary>
	/// Replaces the member list with the war history and hides the actions that belong to it.
	/// History is requested for the player's own clan id, not for currentClanId.
	/// </summary>
	private void ShowWarHistory() {
		myAllianceSlotContainer.SetActive(false);
		titleFrame.SetActive(false);
		warHistoryButton.SetActive(false);
		warHistoryContainer.SetActive(true);
		warHistoryBackButton.SetActive(true);
		worldWarHistoryTitleLabel.gameObject.SetActive(true);
		leaveButton.SetActive(false);
		if (sendMailButton != null)
		{
			sendMailButton.SetActive(false);
		}
		warStatusButton.SetActive(false);
		bookmarkButton.SetActive(false);
		ShowSortButtons(false);

		int clanId = Main.GetInstance().pm.GetClanId2();
		Main.GetInstance().GetServer().GetWorldWarHistory(clanId, delegate (List<WorldWarHistoryData> worldWarHistory) {
			// Old history rows are destroyed before the new list is built, so repeated opens do
			// not stack entries.
			Util.DestroyChildren(warHistoryContainer, true, 0);

			int rank = 1;
			foreach(WorldWarHistoryData wwhd in worldWarHistory) {
				GameObject slot = NGUITools.AddChild(warHistoryContainer, warHistorySlot);
				slot.name = rank.ToString();
				slot.GetComponent<AllianceWarHistorySlotController>().Init(wwhd);
				NGUITools.SetActive(slot, true);
				++rank;
			}
			// Sorting None keeps the server order, which the numbered slot names also follow.
			warHistoryContainer.GetComponent<UIGrid>().repositionNow = true;
			warHistoryContainer.GetComponent<UIGrid>().sorting = UIGrid.Sorting.None;
			warHistoryContainer.GetComponent<UIScrollView>().ResetPosition();
		});
	}

	/// <summary>
	/// Shows leave and war status without any checks; UpdateUI hides them again for the detail view
	/// until the member reply sets each one.
	/// </summary>
	private void ShowAllianceMembers() {
		myAllianceSlotContainer.SetActive(true);
		titleFrame.SetActive(true);
		warHistoryButton.SetActive(true);
		warHistoryContainer.SetActive(false);
		warHistoryBackButton.SetActive(false);
		worldWarHistoryTitleLabel.gameObject.SetActive(false);
		leaveButton.SetActive(true);
		warStatusButton.SetActive(true);
		if (sendMailButton != null)
		{
			sendMailButton.SetActive(Main.GetInstance().pm.AllianceRankAtLeast(AllianceRank.COLEADER));
		}
		bookmarkButton.SetActive(true);
		ShowSortButtons(true);
	}

	/// <summary>
	/// Opting in or out of world war needs a built command post; without one only an explanation
	/// popup appears.
	/// </summary>
	private void SetWarStatus() {		
		EntityController ec = Main.GetInstance().tagQuery.GetOne(TagEnum.command_post);
		if(ec == null || !ec.IsConstructed()) {
			// You don't have command posts yet
			string title = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participation_missing_command_post_title");
			string body = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participation_missing_command_post_body");
			string buttonLabel = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
			WinMgr.GetInstance().ShowOkClosePopup(title, body, delegate() {}, buttonLabel, null);
			return;
		}
		
		string popupTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participation_title");
		string popupBody = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participation_body");
		string optInLabel = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_in");
		string optOutLabel = Main.GetInstance().miscMessagesMgr.GetWithLoc("worldwar_choose_participants_out");

		UIButton warStatusUI = warStatusButton.GetComponent <UIButton>();
		WinMgr.GetInstance().ShowGenericPopup(
			popupTitle,
			popupBody,
			delegate() { 
				// The local preference, button colour and checkbox change only after the server
				// reports success; a failed request leaves the old state showing.
				Main.GetInstance().GetServer().SetWorldWarCombatantPreference(Main.GetInstance().pm.GetClanId2(), Main.GetInstance().pm.GetPlayerID().id, true, delegate(bool success) {
					if(success) {
						Main.GetInstance().pm.SetWorldWarPreference(true);

						warStatusUI.normalSprite = "ButtonGreen";
						warStatusUI.hoverSprite = "ButtonGreen";
						warStatusUI.pressedSprite = "ButtonGreen";

						checkboxSprite.alpha = 1.0f;

						Analytics.GetEvent<WarUserEvent>().PlayerOptIn();
					}
				});
			},
			optInLabel,
			delegate() {
				Main.GetInstance().GetServer().SetWorldWarCombatantPreference(Main.GetInstance().pm.GetClanId2(), Main.GetInstance().pm.GetPlayerID().id, false, delegate(bool success) {
					if(success) {
						Main.GetInstance().pm.SetWorldWarPreference(false);

						warStatusUI.normalSprite = "ButtonRed";
						warStatusUI.hoverSprite = "ButtonRed";
						warStatusUI.pressedSprite = "ButtonRed";

						checkboxSprite.alpha = 0.0f;

						Analytics.GetEvent<WarUserEvent>().PlayerOptOut();
					}
				});
			},
			optOutLabel
		);
		
	}

	/// <summary>
	/// Each header cycles through two states. If its down arrow shows, the arrow flips to up and
	/// the column sorts with ascending false. Otherwise every arrow is cleared, down is shown and
	/// ascending is true. The first click on a new column always gives ascending true.
	/// </summary>
	private void OnSortButtonClick(int sortingType) {
		switch(sortingType) {
			case PLAYER_NAME:
				if(sortPlayerNameDown.activeSelf) {
					sortPlayerNameDown.SetActive(false);
					sortPlayerNameUp.SetActive(true);
					SortAllianceMembers(PLAYER_NAME, false);
				} else {
					HideSortArrows();
					sortPlayerNameDown.SetActive(true);
					SortAllianceMembers(PLAYER_NAME, true);
				}
				break;
			case TROOPS_DONATED:
				if(sortTroopsDonatedDown.activeSelf) {
					sortTroopsDonatedDown.SetActive(false);
					sortTroopsDonatedUp.SetActive(true);
					SortAllianceMembers(TROOPS_DONATED, false);
				} else {
					HideSortArrows();
					sortTroopsDonatedDown.SetActive(true);
					SortAllianceMembers(TROOPS_DONATED, true);
				}
				break;
			case TROOPS_RECEIVED:
				if(sortTroopsReceivedDown.activeSelf) {
					sortTroopsReceivedDown.SetActive(false);
					sortTroopsReceivedUp.SetActive(true);
					SortAllianceMembers(TROOPS_RECEIVED, false);
				} else {
					HideSortArrows();
					sortTroopsReceivedDown.SetActive(true);
					SortAllianceMembers(TROOPS_RECEIVED, true);
				}
				break;
			case LEVEL:
				if(sortLevelDown.activeSelf) {
					sortLevelDown.SetActive(false);
					sortLevelUp.SetActive(true);
					SortAllianceMembers(LEVEL, false);
				} else {
					HideSortArrows();
					sortLevelDown.SetActive(true);
					SortAllianceMembers(LEVEL, true);
				}
				break;
			case MEDALS:
				if(sortMedalsDown.activeSelf) {
					sortMedalsDown.SetActive(false);
					sortMedalsUp.SetActive(true);
					SortAllianceMembers(MEDALS, false);
				} else {
					HideSortArrows();
					sortMedalsDown.SetActive(true);
					SortAllianceMembers(MEDALS, true);
				}
				break;
			case TROOPS_DONATED_LIFETIME:
				if(sortTroopsDonatedLifetimeDown.activeSelf) {
					sortTroopsDonatedLifetimeDown.SetActive(false);
					sortTroopsDonatedLifetimeUp.SetActive(true);
					SortAllianceMembers(TROOPS_DONATED_LIFETIME, false);
				} else {
					HideSortArrows();
					sortTroopsDonatedLifetimeDown.SetActive(true);
					SortAllianceMembers(TROOPS_DONATED_LIFETIME, true);
				}
				break;
			case LAST_SYNC_TIME:
				if(lastSyncTimeDown.activeSelf) {
					lastSyncTimeDown.SetActive(false);
					lastSyncTimeUp.SetActive(true);
					SortAllianceMembers(LAST_SYNC_TIME, false);
				} else {
					HideSortArrows();
					lastSyncTimeDown.SetActive(true);
					SortAllianceMembers(LAST_SYNC_TIME, true);
				}
				break;
		}
	}

	/// <summary>
	/// Installs a comparator for the column and forces a reposition. The ascending flag is captured
	/// by the delegate, so changing direction needs a new call. For player names, true sorts A to
	/// Z. For the numeric columns, true compares right against left, so the largest value comes
	/// first: medals 300 and 500 put 500 first.
	/// </summary>
	private void SortAllianceMembers(int sortingType, bool ascending) {
		UIGrid grid = myAllianceSlotContainer.GetComponent<UIGrid>();
		grid.sorting = UIGrid.Sorting.Custom;
		switch(sortingType) {
			case PLAYER_NAME:
				grid.onCustomSort = delegate(Transform left, Transform right) {
					AllianceSlotController leftScript = left.GetComponent<AllianceSlotController>();
					AllianceSlotController rightScript = right.GetComponent<AllianceSlotController>();
					// Rows without a slot controller compare as equal, so they stay wherever the
					// sort leaves them.
					if(leftScript != null && rightScript != null) {
						ClanMember leftMember = leftScript.GetClanMember();
						ClanMember rightMember = rightScript.GetClanMember();

						if(ascending)
							return leftMember.id.name.CompareTo(rightMember.id.name);
						else
							return rightMember.id.name.CompareTo(leftMember.id.name);
					}
					return 0;
				};
				break;
			case TROOPS_DONATED:
				grid.onCustomSort = delegate(Transform left, Transform right) {
					AllianceSlotController leftScript = left.GetComponent<AllianceSlotController>();
					AllianceSlotController rightScript = right.GetComponent<AllianceSlotController>();
					if(leftScript != null && rightScript != null) {
						ClanMember leftMember = leftScript.GetClanMember();
						ClanMember rightMember = rightScript.GetClanMember();

						if(ascending)
							return rightMember.assistGiven.CompareTo(leftMember.assistGiven);
						else
							return leftMember.assistGiven.CompareTo(rightMember.assistGiven);
					}
					return 0;
				};
				break;
			case TROOPS_RECEIVED:
				grid.onCustomSort = delegate(Transform left, Transform right) {
					AllianceSlotController leftScript = left.GetComponent<AllianceSlotController>();
					AllianceSlotController rightScript = right.GetComponent<AllianceSlotController>();
					if(leftScript != null && rightScript != null) {
						ClanMember leftMember = leftScript.GetClanMember();
						ClanMember rightMember = rightScript.GetClanMember();

						if(ascending)
							return rightMember.assistReceived.CompareTo(leftMember.assistReceived);
						else
							return leftMember.assistReceived.CompareTo(rightMember.assistReceived);
					}
					return 0;
				};
				break;
			case LEVEL:
				grid.onCustomSort = delegate(Transform left, Transform right) {
					AllianceSlotController leftScript = left.GetComponent<AllianceSlotController>();
					AllianceSlotController rightScript = right.GetComponent<AllianceSlotController>();
					if(leftScript != null && rightScript != null) {
						ClanMember leftMember = leftScript.GetClanMember();
						ClanMember rightMember = rightScript.GetClanMember();

						if(ascending)
							return rightMember.xp.CompareTo(leftMember.xp);
						else
							return leftMember.xp.CompareTo(rightMember.xp);
					}
					return 0;
				};
				break;
			case MEDALS:
				grid.onCustomSort = delegate(Transform left, Transform right) {
					AllianceSlotController leftScript = left.GetComponent<AllianceSlotController>();
					AllianceSlotController rightScript = right.GetComponent<AllianceSlotController>();
					if(leftScript != null && rightScript != null) {
						ClanMember leftMember = leftScript.GetClanMember();
						ClanMember rightMember = rightScript.GetClanMember();

						if(ascending)
							return rightMember.rating.CompareTo(leftMember.rating);
						else
							return leftMember.rating.CompareTo(rightMember.rating);
					}
					return 0;
				};
				break;
			case TROOPS_DONATED_LIFETIME:
				grid.onCustomSort = delegate(Transform left, Transform right) {
					AllianceSlotController leftScript = left.GetComponent<AllianceSlotController>();
					AllianceSlotController rightScript = right.GetComponent<AllianceSlotController>();
					if(leftScript != null && rightScript != null) {
						ClanMember leftMember = leftScript.GetClanMember();
						ClanMember rightMember = rightScript.GetClanMember();

						if(ascending)
							return rightMember.lifetimeAssistGiven.CompareTo(leftMember.lifetimeAssistGiven);
						else
							return leftMember.lifetimeAssistGiven.CompareTo(rightMember.lifetimeAssistGiven);
					}
					return 0;
				};
				break;
			case LAST_SYNC_TIME:
				grid.onCustomSort = delegate(Transform left, Transform right) {
					AllianceSlotController leftScript = left.GetComponent<AllianceSlotController>();
					AllianceSlotController rightScript = right.GetComponent<AllianceSlotController>();
					if(leftScript != null && rightScript != null) {
						ClanMember leftMember = leftScript.GetClanMember();
						ClanMember rightMember = rightScript.GetClanMember();

						if(ascending)
							return rightMember.lastSyncTime.CompareTo(leftMember.lastSyncTime);
						else
							return leftMember.lastSyncTime.CompareTo(rightMember.lastSyncTime);
					}
					return 0;
				};
				break;
		}

		// upgrade to NGUI 3.7.7 caused issues with alliance grid. Sorting did not trigger repositioning
		// so as a temporary workaround, just forcing repositioning.
		grid.repositionNow = true;
	}

	/// <summary>
	/// Shows or hides the header buttons together; the lifetime-donated header is not in this list.
	/// </summary>
	private void ShowSortButtons(bool yesno) {
		sortPlayerName.SetActive(yesno);
		sortTroopsDonated.SetActive(yesno);
		sortTroopsReceived.SetActive(yesno);
		sortLevel.SetActive(yesno);
		sortMedals.SetActive(yesno);
		lastSyncTime.SetActive(yesno);
	}

	/// <summary>
	/// Clears both arrows on all seven columns, which OnSortButtonClick needs so that only one
	/// column shows an arrow.
	/// </summary>
	private void HideSortArrows() {
		sortPlayerNameUp.SetActive(false);
		sortPlayerNameDown.SetActive(false);
		sortTroopsDonatedUp.SetActive(false);
		sortTroopsDonatedDown.SetActive(false);
		sortTroopsReceivedUp.SetActive(false);
		sortTroopsReceivedDown.SetActive(false);
		sortLevelUp.SetActive(false);
		sortLevelDown.SetActive(false);
		sortMedalsUp.SetActive(false);
		sortMedalsDown.SetActive(false);
		sortTroopsDonatedLifetimeUp.SetActive(false);
		sortTroopsDonatedLifetimeDown.SetActive(false);
		lastSyncTimeUp.SetActive(false);
		lastSyncTimeDown.SetActive(false);
	}

	private void SendMail() {
		WinMgr.GetInstance().ShowAllianceMessageWin();
	}

	private void ShowWorldWarLeaderboard() {
		// The alliance manager window closes before the leaderboard opens; the argument 1 selects
		// the board, and its meaning is set by WinMgr.
		WinMgr.GetInstance().CloseAllianceManagerWin();
		WinMgr.GetInstance().ShowLeaderboard(1);
	}

	private void ShowAlliancePerksWin() {
		// Passes the last clan loaded from the server, which stays null until a member reply with
		// info has arrived.
		WinMgr.GetInstance().ShowAlliancePerksWin(currentClan);
	}
}
