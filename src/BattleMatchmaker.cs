using System.Collections.Generic;
using System;
using UnityEngine;

public class BattleMatchmaker
{
	/// <summary>
	/// Candidates from the last server query. Each was counted as locked when it arrived. Picks are
	/// drawn from this list at random and removed, so later presses reuse it without a new query
	/// until it runs dry.
	/// </summary>
	List<PlayerStatusModel> m_possibleMatches = new List<PlayerStatusModel>();
	/// <summary>
	/// The opponent picked most recently. The next pick unlocks it on the server, and
	/// UnlockRemainingPlayers clears it.
	/// </summary>
	private PlayerStatusModel m_lastPlayer;
	/// <summary>
	/// Ids already picked in this search session, passed to the server query so they are not
	/// offered again. It is cleared whenever a fresh session starts in FindNextMatch.
	/// </summary>
	private List<int> m_excludedPlayers = new List<int>();
	/// <summary>
	/// Set false before each pick and true once _FindNextMatch starts an attack, so a second call
	/// in the same round does nothing.
	/// </summary>
	private bool m_matchFound;
	/// <summary>
	/// Rises by the size of each query result and falls as players are unlocked or dropped.
	/// Shutdown expects it to be back at zero.
	/// </summary>
	private int m_numLockedPlayers = 0;

    public BattleMatchmaker() { }

    /// <summary>
    /// Only reports players still counted as locked; it releases nothing itself.
    /// </summary>
    public void Shutdown()
    {
        if (m_numLockedPlayers > 0)
        {
            DBG.Log("Matchmaking Error: " + m_numLockedPlayers + " player(s) are still locked for battle.", DBG.LogSeverity.ERROR);
        }
    }

    /// <summary>
    /// Entry point for the find button. Setting inFindingNextMatch before calling
    /// FindNextMatch(true) makes repeated presses during a search do nothing.
    /// </summary>
    public void FindNextMatchButtonPress()
    {
        if (GlobalVars.matchmakingUnavailable)
        {
            WinMgr.GetInstance().ShowOkClosePopup(Main.GetInstance().miscMessagesMgr.GetWithLoc("error_matchmaking_down_title"), Main.GetInstance().miscMessagesMgr.GetWithLoc("error_matchmaking_down_body"), () => { }, Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok"));
            return;
        }

        if (!Main.GetInstance().troopMgr.HasTroops())
        {
            GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("global_build_troops"));
            return;
        }
			
		if (!GlobalVars.inFindingNextMatch)
		{
		    GlobalVars.inFindingNextMatch = true;
		    Main.GetInstance().StartTrackingLoadTime("find_opponent", true);
            // Start sending Battle Funnel events for finding an opponent
            Analytics.Platform.BattleFunnelPvpEvent("find_opponent");
            FindNextMatch(true);
            DBG.AddEventHistory("find next match click");
		}
    }

	/// <summary>
	/// Passing first as true marks a new session: blessings and techs are stored once, and
	/// exclusions and cached candidates are reset. An active peace treaty or too few resources stop
	/// the search here. In those cases the popups' callbacks call back into this method.
	/// </summary>
	public void FindNextMatch(bool first = false)
	{
		if (m_possibleMatches == null)
		{
			m_possibleMatches = new List<PlayerStatusModel>();
        }

        // Store the attack battle blessings.
        if (first) 
        {
            Main.GetInstance().pm.StoreAttackBlessings();
            Main.GetInstance().pm.StoreSpoilsOfWarTechs();
        }
        
		GlobalVars.noOpponentFound = false;
		// Callbacks from the treaty and purchase popups call in with first false after
		// inFindingNextMatch was reset. That call still takes this branch, so it starts with a
		// clean exclusion list.
		if (first || !GlobalVars.inFindingNextMatch) 
		{
			m_excludedPlayers.Clear();
			m_possibleMatches.Clear();
			m_lastPlayer = null;
		}
		GlobalVars.inFindingNextMatch = true;
		PlayerModel pm = Main.GetInstance().pm;
		if (pm.GetAge() < 3) 
		{
			GlobalMessage.Add(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("combat_age_required") + UIMarkup.endMarkup);
			GlobalVars.inFindingNextMatch = false;
			return;
		}

		PlayerStatusModel psm = Main.GetInstance().player.GetPlayerStatusModel();
		// The shield counts as active while its end time is still in the future.
		if (psm.shieldEndTime - Main.getTime() > 0) 
        {
            // Offer to cancel your peace treaty.
            if (!psm.shieldHidden)
            {
                string s1 = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_treaty_title");
                string s2 = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_treaty_cancel");
                WinMgr.GetInstance().ShowYesNoPopup(s1, s2, ClearTreaty);
            }
            else
            {
                ClearTreaty();
            }
            // The flag is cleared whether or not the treaty is dropped. ClearTreaty restarts the
            // search itself.
            GlobalVars.inFindingNextMatch = false;
        } 
        else 
        {
            int totalStat = pm.GetTotalStat(GlobalVars.nextMatchCostKey);
            if (totalStat < pm.GetNextMatchCost())
            {
                // The popup asks for exactly the shortfall: a cost of 500 with 300 held asks for
                // 200. On success it retries the search.
                WinMgr.GetInstance().ShowResourceBuyPopup(pm.GetNextMatchCost() - totalStat, GlobalVars.nextMatchCostKey, "battle", "find_match", 0, () => {
                    this.FindNextMatch();
                });
                GlobalVars.inFindingNextMatch = false;
            }
            else
            {
                WinMgr.GetInstance().hudWin.gameObject.SetActive(false);
                WinMgr.GetInstance().loadinGlobeWin.LeaveWorld();
                Main.GetInstance().SetMainCameraRender(true);
                m_matchFound = false;
                // The server is queried only when no cached candidates remain. Otherwise the next
                // one is taken from the existing list.
                if (m_possibleMatches == null || m_possibleMatches.Count <= 0)
                {
                    PlayerStatusQuery.FindPeopleToAttack(m_excludedPlayers, GlobalVars.matchmakingLowerStep, GlobalVars.matchmakingUpperStep, (List<PlayerStatusModel> playerStatusModels) =>
                    {
                        // Every returned player counts as locked at once, even if the check below
                        // discards the result.
                        m_numLockedPlayers += (playerStatusModels != null) ? playerStatusModels.Count : 0;
                        // While the game is resetting or the player may be idle, the result is
                        // neither stored nor used. No pick is made.
                        if (!GlobalVars.isResetting && !GlobalVars.isPossiblyIdle && !GlobalVars.isPossiblyAFK) {
                            m_possibleMatches = playerStatusModels;
                            _FindNextMatch(m_possibleMatches, first);
                            DebugBridgeLogMatches(m_possibleMatches);
                        }
                    });
                }
                else
                {
                    _FindNextMatch(m_possibleMatches, first);
                }
            }
        }
	}

    /// <summary>
    /// Collects the ids of all cached candidates for one server unlock call. The last opponent is
    /// included only when unlockLastPlayer is true. Otherwise it is just dropped from the counter,
    /// and no unlock is sent for it.
    /// </summary>
    public void UnlockRemainingPlayers(bool unlockLastPlayer = false)
    {
        using (ScopeProfiler profiler = new ScopeProfiler("CombatSelectWinController.UnlockRemainingPlayers"))
        {
            List<int> idsToUnlock = new List<int>();
            if (m_possibleMatches != null && m_possibleMatches.Count > 0)
            {
                foreach(PlayerStatusModel player in m_possibleMatches)
                {
                    idsToUnlock.Add(player.playerId.id);
                }
                m_possibleMatches.Clear();
            }
            if (m_lastPlayer != null)
            {
                if (unlockLastPlayer)
                {
                    idsToUnlock.Add(m_lastPlayer.playerId.id);
                    m_lastPlayer = null;
                }
                else
                {
                    --m_numLockedPlayers;
                    m_lastPlayer = null;
                }
            }
            if (idsToUnlock.Count > 0)
            {
                Main.GetInstance().GetServer().UnlockPeopleForAttack(idsToUnlock, () => { });
                // The counter falls by the number of ids sent, at once, without waiting for the
                // empty server callback.
                m_numLockedPlayers -= idsToUnlock.Count;
            }
        }
    }

	/// <summary>
	/// A null list means the query produced nothing and is reported as matchmaking being down. An
	/// empty list means no opponent was available.
	/// </summary>
	private void _FindNextMatch(List<PlayerStatusModel> list, bool first = false)
	{
		if (list != null && list.Count > 0 && !m_matchFound)
		{
			PlayerModel pm = Main.GetInstance().pm;
			int totalStat = pm.GetTotalStat(GlobalVars.nextMatchCostKey);
            int totalMaxStat = pm.GetTotalMaxStat(GlobalVars.nextMatchCostKey);
			// The match cost is charged before the pick. totalStat and totalMaxStat were read
			// first, so the spend event reports the balance before the charge.
			pm.OnFindNextMatch(pm.GetNextMatchCost());

			// The previous opponent is unlocked before a new one replaces it. The locked count
			// then tracks only the candidates and the current pick.
			if (m_lastPlayer != null)
			{
				ServerNXMREST server = Main.GetInstance().GetServer();
                List<int> ids = new List<int>();
                ids.Add(m_lastPlayer.playerId.id);
                server.UnlockPeopleForAttack(ids, () => { });
				--m_numLockedPlayers;
			}
			int num = Util.RandomRange(0, list.Count);
			m_lastPlayer = list[num];
			// Removing the pick from the cache, and excluding its id, means it is not offered
			// again in this session.
			list.Remove(m_lastPlayer);
			m_excludedPlayers.Add(m_lastPlayer.playerId.id);

            Analytics.Platform.BattleFunnelPvpEvent("match_found", m_lastPlayer.playerId.id);
            DBG.AddEventHistory("match_found: " + m_lastPlayer.playerId.id);

		    Main.GetInstance().StartPlayerAttack(m_lastPlayer.playerId, m_lastPlayer.rating_delta, m_lastPlayer, false, m_lastPlayer.loss_rating_delta);
			m_matchFound = true;
			string spendType = first ? "find_first_match" : "find_next_match";
            AudioMgr.Stream(TagEnum.search_for_battle_music);
            Analytics.Platform.SpendEvent(spendType, "battle", m_lastPlayer.playerId.id.ToString(), GlobalVars.nextMatchCostKey, pm.GetNextMatchCost(), string.Empty, 0, 1, totalStat, totalMaxStat, null);
		}
        else if (!m_matchFound)
        {
            string matchmakingMsg;

            GlobalVars.inFindingNextMatch = false;
            GlobalVars.noOpponentFound = true;
            if (list != null)
            {
                DBG.Log("No user match found!", DBG.LogSeverity.ERROR);
                Analytics.Platform.BattleFunnelPvpEvent("no_opponent_found");
            }

            WinMgr.GetInstance().PrepareUIForDefaultPlay();

            if (list != null)
            {
                matchmakingMsg = UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("combat_no_opponent") + UIMarkup.endMarkup;
            }
            else
            {
                matchmakingMsg = UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("error_matchmaking_down_body") + UIMarkup.endMarkup;
            }
            
            // The message shows two seconds after the action runs. The action runs either at once
            // when already home or after returning home from battle.
            Action final = () => {
                Util.WaitSeconds(2, () => {
                    GlobalMessage.Add(matchmakingMsg);
                });
            };
            if (Main.GetInstance().IsAtPeacefulHome())
            {
                final();
            }
            else
            {
                Main.GetInstance().GoHomeFromBattle(final);
            }
            WinMgr.GetInstance().loadinGlobeWin.EnterWorld(() => {});
        }
	}

	/// <summary>
	/// Ending the treaty early may grant an attack bonus from the remaining shield time. For
	/// example, 3600 seconds left gives 60. With a stat of 20 that yields 3, which is then clamped
	/// between 1 and peaceTreatyCancelBonusMax.
	/// </summary>
	private void ClearTreaty()
	{
		PlayerStatusModel psm = Main.GetInstance().player.GetPlayerStatusModel();
        if (Main.GetInstance().pm.GetTotalStat(TagEnum.PEACE_TREATY_CANCEL_BONUS_EARNED) > 0)
        {
            int bonusTime = (int) (psm.shieldEndTime - Main.getTime()) / 60;
            int bonus = bonusTime / Main.GetInstance().pm.GetTotalStat(TagEnum.PEACE_TREATY_CANCEL_BONUS_EARNED);
            Debug.Log("this is my bonus: " + bonus);
            int max = GlobalVars.peaceTreatyCancelBonusMax;
            if (bonus > max)
            {
                bonus = max;
            }
            if ( bonus < 1)
            {
                bonus = 1;
            }
            Main.GetInstance().pm.SimAdd(TagEnum.PEACE_TREATY_CANCEL_ATTACK_BONUS, bonus);
        }
		// The shield end time becomes now, so the shield check in FindNextMatch fails on the retry
		// below.
		psm.shieldEndTime = Main.getTime();
		psm.shieldHidden = false;
		PlayerStatusQuery.Update(psm);
        Analytics.Platform.ShieldEvent("off", "attack", 0, null);
        HudWinController hud = WinMgr.GetInstance().hudWin;
        hud.SetShieldEndTime(psm.shieldEndTime);
		// Called with first false while inFindingNextMatch is false, so the session is reset and
		// the search runs again.
		FindNextMatch();
	}

    private static void DebugBridgeLogMatches(List<PlayerStatusModel> matches)
    {
    }

}
