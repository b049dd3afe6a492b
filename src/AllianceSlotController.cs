/*
 * Fills one row of the alliance window and handles its clicks, in one of three modes chosen by
 * which Init overload is called: an alliance member, an alliance in a list, or a social friend.
 * Each Init writes labels from its data and attaches NGUI click handlers. Member and friend rows
 * toggle their own info panel, while alliance rows open that alliance in the shared AllianceWin.
 * For member rows, the viewer's rank against the member's decides which panel and buttons apply.
 * Promote, demote and kick change the row only after the server callback reports success. Init
 * must run before any click, because the handlers read the state it sets.
 */
using System;
using UnityEngine;

public class AllianceSlotController : MonoBehaviour
{
	public int Rating { get; private set; }

	/// <summary>
	/// Member-row mode. numberInList is shown with a trailing dot, so 3 becomes "3.". userId and
	/// userRank describe the viewing player and decide which buttons this row wires.
	/// </summary>
	public void Init(ClanMember cm, int numberInList, int userId, AllianceRank userRank)
	{
		this.numberInListLabel.text = numberInList.ToString() + ".";
		this.memberLabel.text = Util.TotallyUnEscape(cm.id.name);
		// The rank string is lower-cased into a message key, so a rank of "ALLY" looks up
		// "alliance_rank_ally".
		this.memberRankLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_rank_" + cm.rank.ToLower());
		this.levelLabel.text = Main.GetInstance().pm.GetLevel((double)cm.xp).ToString();
		this.medalsLabel.text = NumericFormatter.ToDelimitedString(cm.rating);
		this.assistanceGivenLabel.text = cm.assistGiven.ToString();
		this.assistanceReceivedLabel.text = cm.assistReceived.ToString();
		// Seconds since the member's last sync, since lastSyncTime is divided by 1000 before it is
		// subtracted from Main.getTime().
		double num = Main.getTime() - (double)cm.lastSyncTime / 1000.0;
		// The multiplier turns seconds into minutes. Under five minutes counts as online: 240 s
		// gives 4.0 and shows the online text, while 360 s gives 6.0 and shows a time string
		// instead.
		if (num * 0.01666666753590107 < 5.0)
		{
			this.loginTimeLabel.text = UIMarkup.successColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_status_online") + UIMarkup.endMarkup;
		}
		else
		{
			this.loginTimeLabel.text = UIMarkup.GetTimeString(num, false);
		}
		this.lifetimeAssistanceLabel.text = NumericFormatter.ToDelimitedString(cm.lifetimeAssistGiven);
		this.infoButton.SetActive(false);
		this.leaderInfoButton.SetActive(false);
		this.Rating = cm.rating;
		// Clicking the row first hides every info panel through AllianceWin. activeSelf is read
		// before that call, so clicking a row whose panel is already open leaves it closed and
		// acts as a toggle.
		UIEventListener.Get(base.gameObject).onClick = delegate(GameObject go)
		{
			bool activeSelf = this.infoWin.activeSelf;
			WinMgr.GetInstance().AllianceWin.HideInfoWins();
			if (!activeSelf)
			{
				this.ShowInfoWin();
			}
		};
		// The hide buttons may be unassigned on a given row prefab, so they are only wired when
		// present.
		if (this.infoHideButton != null)
		{
			UIEventListener.Get(this.infoHideButton).onClick = delegate(GameObject go)
			{
				this.HideInfoWin();
			};
		}
		if (this.infoLeaderHideButton != null)
		{
			UIEventListener.Get(this.infoLeaderHideButton).onClick = delegate(GameObject go)
			{
				this.HideInfoWin();
			};
		}
		// The member's rank string is parsed into the enum so it can be compared with the viewer's
		// rank and stepped by promote and demote.
		this.clanMemberRank = Enums.Str2Enum<AllianceRank>(cm.rank);
		this.userRank = userRank;
		// Enum order decides this: it is true when the member's rank value is below the viewer's.
		// That case gets the leader panel with promote, demote and kick; any other case gets the
		// plain panel with visit only.
		this.isHigherRank = (this.clanMemberRank.CompareTo(userRank) < 0);
		this.clanMember = cm;
		this.isCurrentPlayer = (userId == this.clanMember.id.id);
		// The viewer's own row wires no action buttons, and ShowInfoWin and HideInfoWin return
		// early for it.
		if (!this.isCurrentPlayer)
		{
			if (this.isHigherRank)
			{
				// Unity's implicit bool conversion on these labels skips any that are unassigned
				// or destroyed.
				if (this.leaderInfoButtonLabel)
				{
					this.leaderInfoButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_button");
				}
				if (this.leaderVisitButtonLabel)
				{
					this.leaderVisitButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_visit_button");
				}
				if (this.leaderPromoteButtonLabel)
				{
					this.leaderPromoteButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_promote_button");
				}
				if (this.leaderDemoteButtonLabel)
				{
					this.leaderDemoteButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_demote_button");
				}
				if (this.leaderKickButtonLabel)
				{
					this.leaderKickButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_kick_button");
				}
				UIEventListener.Get(this.leaderVisitButton).onClick = delegate(GameObject go)
				{
					this.VisitPlayer(this.clanMember.id);
				};
				UIEventListener.Get(this.leaderPromoteButton).onClick = delegate(GameObject go)
				{
					this.PromotePlayer();
				};
				UIEventListener.Get(this.leaderDemoteButton).onClick = delegate(GameObject go)
				{
					this.DemotePlayer();
				};
				UIEventListener.Get(this.leaderKickButton).onClick = delegate(GameObject go)
				{
					this.KickPlayer();
				};
			}
			else
			{
				if (this.infoButtonLabel)
				{
					this.infoButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_button");
				}
				if (this.visitButtonLabel)
				{
					this.visitButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_visit_button");
				}
				UIEventListener.Get(this.visitButton).onClick = delegate(GameObject go)
				{
					this.VisitPlayer(this.clanMember.id);
				};
			}
		}
	}

	/// <summary>
	/// Alliance-list mode. The id is stored only as a FuzzedInt built with the shared
	/// clanCoefficients, and every read must pass the same coefficients to get it back.
	/// </summary>
	public void Init(Clan2 clan)
	{
		this.m_clanId = FuzzedInt.Create(ref AllianceSlotController.clanCoefficients, clan.clanId);
		this.memberLabel.text = Util.TotallyUnEscape(clan.clanName);
		this.crestSprite.SetUISpriteNameUsingXmlId("alliance_crest_" + clan.crest, false);
		this.memberRankLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_type_" + clan.privacy.ToLower());
		// Shows the member count against the global cap, for example "12/50" when the cap is 50.
		this.assistanceReceivedLabel.text = clan.memberCount.ToString() + "/" + GlobalVars.AllianceMemberCap;
		this.medalsLabel.text = NumericFormatter.ToDelimitedString(clan.rating);
		this.gloryLabel.text = NumericFormatter.ToDelimitedString(clan.glory);
		if (this.allianceLevelLabel != null)
		{
			this.allianceLevelLabel.text = clan.level.ToString();
		}
		// On the bookmark tab the click refreshes the bookmark view. Otherwise it records the
		// alliance for the back button and opens its view, but does nothing while AllianceWin
		// reports it is refreshing, so repeated clicks do not start overlapping refreshes.
		UIEventListener.Get(base.gameObject).onClick = delegate(GameObject go)
		{
			if (WinMgr.GetInstance().AllianceWin.IsBookmarkTabActive())
			{
				WinMgr.GetInstance().AllianceWin.RefreshBookmarkAllianceView(this.m_clanId.Get(ref AllianceSlotController.clanCoefficients), true);
			}
			else if (!WinMgr.GetInstance().AllianceWin.IsRefreshing())
			{
				WinMgr.GetInstance().AllianceWin.SetBackActive(this.m_clanId.Get(ref AllianceSlotController.clanCoefficients));
				WinMgr.GetInstance().AllianceWin.RefreshAllianceView(this.m_clanId.Get(ref AllianceSlotController.clanCoefficients), true);
			}
		};
		if (this.joinButtonLabel)
		{
			this.joinButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_join_button");
		}
		if (this.infoButtonLabel)
		{
			this.infoButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_info_button");
		}
		if (this.membersTitleLabel)
		{
			this.membersTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_members");
		}
	}

	/// <summary>
	/// Friend mode. clanMember and the rank fields stay at their defaults here, so isHigherRank and
	/// isCurrentPlayer are false and the plain info panel is used.
	/// </summary>
	public void Init(SocialFriend friend)
	{
		this.memberLabel.text = Util.TotallyUnEscape(friend.name);
		this.memberRankLabel.text = Util.TotallyUnEscape(friend.allianceName);
		this.levelLabel.text = Main.GetInstance().pm.GetLevel((double)friend.level).ToString();
		this.medalsLabel.text = NumericFormatter.ToDelimitedString(friend.rating);
		this.Rating = friend.rating;
		UIEventListener.Get(base.gameObject).onClick = delegate(GameObject go)
		{
			bool activeSelf = this.infoWin.activeSelf;
			WinMgr.GetInstance().AllianceWin.HideInfoWins();
			if (!activeSelf)
			{
				this.ShowInfoWin();
			}
		};
		if (this.infoHideButton != null)
		{
			UIEventListener.Get(this.infoHideButton).onClick = delegate(GameObject go)
			{
				this.HideInfoWin();
			};
		}
		if (this.infoLeaderHideButton != null)
		{
			UIEventListener.Get(this.infoLeaderHideButton).onClick = delegate(GameObject go)
			{
				this.HideInfoWin();
			};
		}
		if (this.visitButtonLabel)
		{
			this.visitButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_visit_button");
		}
		// An allianceId of -1 means the friend has no alliance. In that case the join button is
		// hidden and the backing shrinks from 310 to 200 to fit.
		if (friend.allianceId != -1)
		{
			if (this.joinButtonLabel)
			{
				this.joinButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_alliance_button");
			}
			if (this.joinButton)
			{
				this.joinButton.SetActive(true);
				this.infoBackingSprite.height = 310;
				// Opens the friend's alliance and marks alliance data dirty.
				UIEventListener.Get(this.joinButton).onClick = delegate(GameObject go)
				{
					this.HideInfoWin();
					WinMgr.GetInstance().AllianceWin.RefreshAllianceView(friend.allianceId, true);
					WinMgr.GetInstance().AllianceWin.SetAllianceDataDirty(true);
				};
			}
		}
		else if (this.joinButton)
		{
			this.joinButton.SetActive(false);
			this.infoBackingSprite.height = 200;
		}
		UIEventListener.Get(this.visitButton).onClick = delegate(GameObject go)
		{
			// A friend has no PlayerID, so one is built from the friend's id and name for the
			// visit call.
			PlayerID playerID = new PlayerID();
			playerID.id = friend.userId;
			playerID.name = friend.name;
			this.VisitPlayer(playerID);
		};
	}

	/// <summary>
	/// Picks the leader panel or the plain panel with the same isHigherRank test that chose the
	/// buttons in Init, so the panel shown always matches the handlers that were attached.
	/// </summary>
	private void ShowInfoWin()
	{
		if (this.isCurrentPlayer)
		{
			return;
		}
		if (this.isHigherRank)
		{
			// The demote collider is switched off for an ALLY member and on for any other rank. It
			// is re-evaluated on every open because the rank can change after Init.
			if (this.clanMemberRank == AllianceRank.ALLY)
			{
				this.leaderDemoteButton.GetComponent<Collider>().enabled = false;
			}
			else
			{
				this.leaderDemoteButton.GetComponent<Collider>().enabled = true;
			}
			this.leaderInfoWin.SetActive(true);
		}
		else
		{
			this.infoWin.SetActive(true);
		}
	}

	public void HideInfoWin()
	{
		if (this.isCurrentPlayer)
		{
			return;
		}
		if (this.isHigherRank)
		{
			this.leaderInfoWin.SetActive(false);
		}
		else
		{
			this.infoWin.SetActive(false);
		}
	}

	/// <summary>
	/// Closes the alliance window before the visit starts.
	/// </summary>
	private void VisitPlayer(PlayerID id)
	{
		this.HideInfoWin();
		WinMgr.GetInstance().AllianceWin.Close();
		Main.GetInstance().StartPlayerVisit(id, false);
	}

	/// <summary>
	/// Promoting a COLEADER asks for confirmation first. On success that branch also steps the
	/// viewing player's own slot down one rank, so the two ranks move together. Other ranks are
	/// promoted without a popup.
	/// </summary>
	private void PromotePlayer()
	{
		this.HideInfoWin();
		if (this.clanMemberRank == AllianceRank.COLEADER)
		{
			WinMgr.GetInstance().ShowOkCancelPopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_promote_leader_title"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_promote_leader_body"), Util.TotallyUnEscape(this.clanMember.id.name)), delegate
			{
				Main.GetInstance().GetServer().PromoteAllianceMember(this.clanMember.clan.clanId, this.clanMember.id.id, delegate(bool success)
				{
					if (success)
					{
						// Ranks step by one enum value. isHigherRank is recomputed against the
						// stored userRank so the next panel opening reflects the new rank.
						this.clanMemberRank++;
						this.memberRankLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_rank_" + this.clanMemberRank.ToString().ToLower());
						this.isHigherRank = (this.clanMemberRank.CompareTo(this.userRank) < 0);
						AllianceSlotController currentUserSlotController = WinMgr.GetInstance().AllianceWin.GetCurrentUserSlotController();
						if (currentUserSlotController != null)
						{
							int num = (int)currentUserSlotController.clanMemberRank;
							currentUserSlotController.clanMemberRank = (AllianceRank)(num - 1);
							currentUserSlotController.memberRankLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_rank_" + currentUserSlotController.clanMemberRank.ToString().ToLower());
						}
						Analytics.GetEvent<AllianceUserEvent>(null).Promote(this.clanMember.clan.clanId, this.clanMember.id.id);
					}
				});
			}, null);
		}
		else
		{
			Main.GetInstance().GetServer().PromoteAllianceMember(this.clanMember.clan.clanId, this.clanMember.id.id, delegate(bool success)
			{
				if (success)
				{
					this.clanMemberRank++;
					this.memberRankLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_rank_" + this.clanMemberRank.ToString().ToLower());
					this.isHigherRank = (this.clanMemberRank.CompareTo(this.userRank) < 0);
					Analytics.GetEvent<AllianceUserEvent>(null).Promote(this.clanMember.clan.clanId, this.clanMember.id.id);
				}
			});
		}
	}

	/// <summary>
	/// There is no confirmation here. On success the rank drops one value and the label and
	/// isHigherRank are refreshed, just as in promote.
	/// </summary>
	private void DemotePlayer()
	{
		this.HideInfoWin();
		Main.GetInstance().GetServer().DemoteAllianceMember(this.clanMember.clan.clanId, this.clanMember.id.id, delegate(bool success)
		{
			if (success)
			{
				this.clanMemberRank--;
				this.memberRankLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_rank_" + this.clanMemberRank.ToString().ToLower());
				this.isHigherRank = (this.clanMemberRank.CompareTo(this.userRank) < 0);
				Analytics.GetEvent<AllianceUserEvent>(null).Demote(this.clanMember.clan.clanId, this.clanMember.id.id);
			}
		});
	}

	/// <summary>
	/// Needs a yes/no confirmation. On success the row's GameObject is destroyed rather than
	/// updated.
	/// </summary>
	private void KickPlayer()
	{
		this.HideInfoWin();
		WinMgr.GetInstance().ShowYesNoPopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_kick_member_title"), string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("alliance_kick_member_body"), Util.TotallyUnEscape(this.clanMember.id.name)), delegate
		{
			Main.GetInstance().GetServer().KickAllianceMember(this.clanMember.clan.clanId, this.clanMember.id.id, string.Empty, delegate(bool success)
			{
				if (success)
				{
					Analytics.GetEvent<AllianceUserEvent>(null).Kick(this.clanMember.clan.clanId, this.clanMember.id.id);
					NGUITools.Destroy(base.gameObject);
				}
			});
		});
	}

	public ClanMember GetClanMember()
	{
		return this.clanMember;
	}

	/// <summary>
	/// Shared by every row. Values written with FuzzedInt.Create and read with Get both use this
	/// instance.
	/// </summary>
	public static FuzzingCoefficients clanCoefficients = new FuzzingCoefficients
	{
		random = 123456789,
		xor1 = 3410068037u,
		xor2 = 868493572u
	};

	private const int FAKE_RANDOM = 123456789;

	private const uint XOR1 = 3410068037u;

	private const uint XOR2 = 868493572u;

	public UILabel numberInListLabel;

	public UILabel memberLabel;

	public UILabel memberRankLabel;

	public UISprite crestSprite;

	public UILabel allianceLevelLabel;

	public UILabel levelLabel;

	public UILabel assistanceReceivedLabel;

	public UILabel assistanceGivenLabel;

	public UILabel medalsLabel;

	public UILabel gloryLabel;

	public UILabel loginTimeLabel;

	public UILabel lifetimeAssistanceLabel;

	public GameObject infoWin;

	public GameObject leaderInfoWin;

	public GameObject infoHideButton;

	public GameObject infoLeaderHideButton;

	public GameObject leaderInfoButton;

	public GameObject leaderVisitButton;

	public GameObject leaderPromoteButton;

	public GameObject leaderDemoteButton;

	public GameObject leaderKickButton;

	public UILabel leaderInfoButtonLabel;

	public UILabel leaderVisitButtonLabel;

	public UILabel leaderPromoteButtonLabel;

	public UILabel leaderDemoteButtonLabel;

	public UILabel leaderKickButtonLabel;

	public GameObject visitButton;

	public GameObject joinButton;

	public GameObject infoButton;

	public UILabel joinButtonLabel;

	public UILabel infoButtonLabel;

	public UILabel visitButtonLabel;

	public UILabel membersTitleLabel;

	public UISprite infoBackingSprite;

	/// <summary>
	/// Set in Init and recomputed after each successful promote or demote. It is read by
	/// ShowInfoWin and HideInfoWin to choose the panel.
	/// </summary>
	private bool isHigherRank;

	/// <summary>
	/// True only on the viewing player's own member row. It blocks the info panel for that row.
	/// </summary>
	public bool isCurrentPlayer;

	private ClanMember clanMember;

	private AllianceRank clanMemberRank;

	private AllianceRank userRank;

	/// <summary>
	/// Holds the id for alliance-list rows only. The member and friend modes never set it.
	/// </summary>
	private FuzzedInt m_clanId;
}
