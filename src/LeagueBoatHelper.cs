using System;
using System.Collections.Generic;
using UnityEngine;

//
// custom class to handle all league boat behavior
//
public class LeagueBoatHelper {
    private EntityController ec;
    
    // States for the boat
    // ! ! !
    // NOTE. Since we have a save-state-dependent state machine, we ASSUME that if we save our state while 
    // the state is a certain state that hasn't been handled in the Load() code, that Load() will reenter the 
    // existing state and do what's necessary. For example, if this is saved while STATE_READY_TO_TAP is the
    // current and next state, Load() will call ReenterCurrentState() which will set our rotation properly 
    // based on our end waypoint.
    //
    private static int STATE_IDLE = 0;
    private static int STATE_ARRIVING = 1;
    private static int STATE_READY_TO_TAP = 2;
    private static int STATE_RETURNING = 3;
    private static int STATE_CLEANING_UP = 4;
    
    private WaypointHelper m_waypointer;
    private StateMachine2 m_stateMachine;

    private GuitarPickController m_finishPick;

    private float m_speed;
    private static float minSpeed = 1;

    private byte isFading;

    // the league this boat is associated with - might not necessarily be the league
    // the player is currently in
    // we need this because we need to retrieve which rewards to provide and give to the player
    private int m_leagueId;
    private int m_leagueDivision;

    // rewards to give when this boat arrives
    // this can be NTG_MysteryBox, String, or int[]
    private List<KeyValuePair<string, object>> m_rewards = new List<KeyValuePair<string, object>>();
    
    //
    // ctor
    //
    public LeagueBoatHelper(EntityController ec) {
        this.ec = ec;
        
        m_waypointer = new WaypointHelper(ec);
        m_rewards = new List<KeyValuePair<string, object>> ();
    }
    
    //
    // reset everything to the beginning so it's like brand new
    //
    public void Reset() {
        // Forces both current and next state to idle, then re-runs the idle Enter handler, which
        // fades the boat in and queues STATE_ARRIVING. The state machine must already exist, so
        // InitOnceOnCreateNew has to run first.
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;
        m_stateMachine.ReenterCurrentState();
        
        isFading = 0;
        // -1 marks "no league yet". EnsureFinishPick later turns -1 into league 0, division 0, so
        // the icon name is never built from -1.
        m_leagueId = -1;
        m_leagueDivision = -1;
        m_rewards.Clear();
    }
    
    public void OnRemovedFromSimulation() {
        m_finishPick = null;
    }
    
    private void EnsureFinishPick() {
        if (m_finishPick == null) {
            m_finishPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.League);
        }
        
        // With no league recorded, the pick falls back to "League_0_0" so the icon lookup always
        // gets a well-formed name.
        if (m_leagueId == -1) {
            m_leagueId = 0;
            m_leagueDivision = 0;
        }

		// Builds the icon name from id and division, e.g. id 3, division 2 gives "League_3_2".
		string tmp = m_leagueId.ToString() + "_" + m_leagueDivision.ToString();
		m_finishPick.SetLeagueIcon("League_" + tmp);
    }
    
    //
    // call once per object instance - this is only called once when the entity is created for the first time, 
    // like when the player unlocks the league boat from the shipyard
    //
    public void InitOnceOnCreateNew() {
        // setup our state machine
        m_stateMachine = new StateMachine2(5);
        m_stateMachine.register (STATE_IDLE, StateMachine2.Handler.Enter, delegate{
            // start becoming revealed and then start arriving
            m_stateMachine.nextState = STATE_ARRIVING;
            // Sets nextState before UpdateEntity so the entity update sees the boat as already
            // heading in.
            Main.GetInstance().UpdateEntity(ec, null);

            ec.display.FadeIn(delegate{}, 3);
        });
        m_stateMachine.register (STATE_ARRIVING, StateMachine2.Handler.Enter, delegate{
            // setup waypointer
            // note that we add the exact starting coordinate because if we don't, the boat
            // might snap to our special location only if we are close to it (like less than 10 units per leg).
            // by adding this, it will always go to our designated location if we somehow save our position
            m_waypointer.SetAllWaypointsForPath(ec.isobody.position, GlobalVars.LeagueBoatTargetLoc);
            // Arrival starts at the body's full speed. FixedUpdate then slows it toward minSpeed
            // near the dock.
            m_speed = ec.isobody.speed;
            ec.ChangeDisplayState(TagEnum.walk);
        });
        m_stateMachine.register (STATE_ARRIVING, StateMachine2.Handler.Update, delegate{
            // check if we've arrived
            if (m_waypointer.IsFinalDestinationReached()) {
                ec.OnMoveComplete();
                m_stateMachine.nextState = STATE_READY_TO_TAP;
                Main.GetInstance().UpdateEntity(ec, null);
            }
        });
        m_stateMachine.register (STATE_READY_TO_TAP, StateMachine2.Handler.Enter, delegate{
            ec.ChangeDisplayState(TagEnum.idle);
            
            // put a guitar pick above
            EnsureFinishPick();
            Util.EnableGameObject(m_finishPick.gameObject);

            // The position is marked for persistence one frame later, after the idle display
            // change and pick placement have been applied.
            Util.WaitForNextFrame(delegate {
                ec.isobody.MarkPositionSafeForPersistence();
            });
        });
        
        m_stateMachine.register (STATE_RETURNING, StateMachine2.Handler.Enter, delegate{
            ec.ChangeDisplayState(TagEnum.walk);
        });
        m_stateMachine.register (STATE_RETURNING, StateMachine2.Handler.Update, delegate{
            if (m_waypointer.IsFinalDestinationReached()) {
                
                m_stateMachine.nextState = STATE_CLEANING_UP;
                
                Main.GetInstance().UpdateEntity(ec, null);
                
                // we just arrived back home, so destroy this boat
            }
        });
        m_stateMachine.register (STATE_CLEANING_UP, StateMachine2.Handler.Enter, delegate{
            ArrivedAtExit();
        });
    }
    
    //
    // player tapped us at the end
    //
    public void DoHarvest() {
        // let's show them the popup window
        WinMgr.GetInstance().ShowLeagueBonusWin(FinishHarvest, m_rewards);
    }
    
    private void FinishHarvest(int index) {
        if (m_finishPick != null) {
            Util.DisableGameObject(m_finishPick.gameObject); 
        }

		    // Sets up the exit path and drops to minSpeed before switching to STATE_RETURNING, so
		    // FixedUpdate can ease back up from a slow start.
		    m_waypointer.SetAllWaypointsForPath(ec.isobody.position, GlobalVars.LeagueBoatEndingLoc);
		    m_speed = minSpeed;
		    m_stateMachine.nextState = STATE_RETURNING;

		    Main.GetInstance().UpdateEntity(ec, null);

		    // Save timing, r reward, etc now so that even if the app crashes before it's sent to the server later,
		    // it will still be OK
		    ec.pm.SetLeagueBoatLastSpawnTime(Main.getTime());
		    Main.GetInstance().SavePlayerModelImmediate();
		    Main.GetInstance().GetServer().FlushAllBatches();

		    // send up reward they just received
		    KeyValuePair<string, object> reward = m_rewards[index];
		    Main.GetInstance().GetServer().ClaimLeagueBonusReward(reward.Key, delegate() {
			    // Archive items are checked only for capacity and do not go through
			    // GiveBonusResources.
			    if (Util.IsArchiveItem(reward.Key)) {
				    string toss;
				    int value = Util.ParseInventoryKey(reward.Key, out toss);
				    TagEnum type = Tag.GetTagFromString(toss);
				    Consumable leftoverStone;
				    if (Util.ArchiveOverCapacityCheck(type, value, Convert.ToInt32(reward.Value), out leftoverStone)) {
					    GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc(
						    "collectible_capacity_reached"), leftoverStone.GetDisplayName()));
				    }
				    return;
			    }
				
			    // Mystery boxes and artifacts need no local grant here and exit before analytics
			    // and unselect.
			    if (Util.IsMysteryBox(reward.Key) || Util.IsArtifact(reward.Key))
			    {
				    return;
			    }

			    string toss2;
			    Util.ParseInventoryKey(reward.Key, out toss2);
			    TagEnum rewardEnum = Tag.GetTagFromString(toss2);
			    
				// Only gold, food and oil are added locally. Other tags are still recorded in
				// analytics.
				if (rewardEnum == TagEnum.GOLD || rewardEnum == TagEnum.FOOD || rewardEnum == TagEnum.OIL) {
					GiveBonusResources(reward);
				}

				Analytics.GetEvent<LeagueEvent>().ClaimReward(rewardEnum, Convert.ToInt32(reward.Value));
			    Main.GetInstance().inputHandler.DoUnselect();
		    }
		    );

    }
    
    private void GiveBonusResources(KeyValuePair<string, object> reward) {
        
        TagEnum type = Tag.GetTagFromString(reward.Key);
        int amt = Convert.ToInt32(reward.Value);
        
        // reward.Value is converted with Convert.ToInt32, so it must be numeric for resource
        // rewards.
        ec.pm.SimAdd(type, amt);

		QuestMgr.AddLifetimeStat(TagEnum.event_trade_good_collected, amt);			
		if( type == TagEnum.collectible_type3 || Util.IsNationalCollectible(type) ){
			QuestMgr.AddLifetimeStat(TagEnum.event_collect_diamonds_and_ntgs, amt);
		}

        if (type == TagEnum.GOLD) {
            Util.fireGoldParticles(ec, amt);
        }
        else if (type == TagEnum.FOOD) {
            Util.fireFruitParticles(ec, amt);
        }
        else if (type == TagEnum.OIL) {
            Util.fireOilParticles(ec, amt);
        }
        
        string txt = NumericFormatter.ToDelimitedString(amt) + UIMarkup.GetResourceTextIcon(type);
        ec.AddBubbleText(txt);
        
        int have = ec.pm.GetTotalStat(type);
        int max = ec.pm.GetTotalMaxStat(type);
        
        Analytics.Platform.EarnEvent("harvest", "boat", "league", type, amt, 0, 0, 0, 0, Tag.GetStringFromTag(ec.entityId), ec.GetLevel(), 0, 1, have, max);
        
        // Save game since we've changed values. This needs to be done here to avoid an issue in Quest 
        // completion counting that was caused because we only saved the game in FinishHarvest (pre-animation).
        Main.GetInstance().SavePlayerState();
    }
    
    public bool CanHarvest() {
        // Unlike ShouldHarvestOnTap, this also blocks harvesting while map editor mode is on.
        return !GlobalVars.inMapEditorMode && m_stateMachine.currentState == STATE_READY_TO_TAP;
    }
    
    public bool ShouldHarvestOnTap() {
        return m_stateMachine.currentState == STATE_READY_TO_TAP;
    }
    
    public void OnAddedToSimulation() {
        if (Main.GetInstance().IsAtPeacefulHome()) {
            ec.display.Show();
        } else {
            ec.display.Hide();
        }
    }
    
    //
    // called once per second
    //
    public void FixedUpdate() {
        if (!Main.GetInstance().IsAtPeacefulHome()) {
            return;    
        }
        
        // A negative league id means the player is in no league, so the boat removes itself.
        if (ec.pm.GetLeague().id < 0) {
            DestroyMe();
            return;
        }
        
        m_stateMachine.Tick();

        if (m_stateMachine.currentState == STATE_ARRIVING ||
            m_stateMachine.currentState == STATE_RETURNING) {
            
            // ease in/out
            if (m_stateMachine.currentState == STATE_ARRIVING) {
                float total = Vector3.Distance(GlobalVars.LeagueBoatStartingLoc, GlobalVars.LeagueBoatTargetLoc);
                float done = m_waypointer.GetDistanceTravelled();
                // percent is the fraction of the leg still to go, e.g. total 100 and done 70 gives
                // 0.3, which is below 0.4, so the boat slows by 0.1 per tick down to minSpeed.
                float percent = (total - done) / total;
                
                if (percent < 0.4f) {
                    m_speed = Mathf.Max(minSpeed, m_speed - 0.1F);
                }
                else {
                    // full speed ahead
                }
            }
            else if (m_stateMachine.currentState == STATE_RETURNING) {
                float total = Vector3.Distance(GlobalVars.LeagueBoatTargetLoc, GlobalVars.LeagueBoatEndingLoc);
                float done = m_waypointer.GetDistanceTravelled();
                float percent = (total - done) / total;
                
                // Speeds up by 0.1 per tick, capped at the body's own speed.
                m_speed = Mathf.Min(ec.isobody.speed, m_speed + 0.1F);
                
                // isFading makes the fade-out start once, when less than 20% of the exit leg is
                // left.
                if (isFading < 1 && percent < 0.2f) {
                    isFading = 1;
                    ec.display.FadeOut(delegate {});
                }
            }
            

        
            m_waypointer.Update(ec, m_speed);
            
            ec.ChangeDisplayState(TagEnum.walk);
        }
    }
    
    void ArrivedAtExit() {
        DestroyMe();
    }
    
    private void DestroyMe() {
        Main.GetInstance().RemoveFromSimulation(ec);
        Main.GetInstance().DeleteGameObject(ec);
    }

    public void GenerateLeagueRewards(List<KeyValuePair<string, object>> rewards) {
        m_rewards = rewards;
        m_leagueId = ec.pm.GetLeague().id;
        m_leagueDivision = ec.pm.GetLeague().division;
    }
    
    //
    // save stuff
    //
    public object GetSaveObject() {
        Dictionary<string, object> info = new Dictionary<string, object>();
        
        // Saves made before "saveVersion" existed have no reward data. LoadObject asks the server
        // for those rewards instead.
        info["saveVersion"] = 2;
        // Only nextState is saved. On load, the state machine re-enters it, as described in the
        // note above the state constants.
        info["nextState"] = m_stateMachine.nextState;
        
        Dictionary<string, object> rewardInfo = new Dictionary<string, object>();
        foreach (KeyValuePair<string,object> kvp in m_rewards) {
            if (Util.IsMysteryBox(kvp.Key)) {
                MysteryBox mystery =(MysteryBox)kvp.Value;
                rewardInfo.Add(kvp.Key, mystery.GetSaveObject());
            }
			
			// Probably need a way to stringify the artifact data, but it won't be used for
			// it is only added to View's lootTable in case displaying the artifact is a needed
			// feature. Right now the reward is actually retrieved from the server.
            else if (Util.IsArtifact(kvp.Key)) {
				Artifact artifact = (Artifact) kvp.Value;
                rewardInfo.Add(kvp.Key, artifact.GetSaveData());
            }
            
            else {
                rewardInfo.Add(kvp.Key, kvp.Value);   
            }
        }
        
                
        info["m_rewards"] = rewardInfo;
        info["id"] = m_leagueId;
        info["div"] = m_leagueDivision;
        
        return info;
    }
    
    public void LoadObject(object obj) {
        Dictionary<string, object> info = obj as Dictionary<string, object>;
        if (info == null) {
            return;
        }

        // start the next state that this boat was supposed to enter when saving
        m_stateMachine.nextState = (int)info["nextState"];
        
        // we want to have the waypointer setup only when we are going forward
        if (m_stateMachine.nextState == STATE_RETURNING) {
            // A boat that was leaving is not sent along its path again. It goes straight to
            // cleanup and is removed.
            m_stateMachine.nextState = STATE_CLEANING_UP;
        } else {
            m_stateMachine.ReenterCurrentState();
        }

        // get the reward
        m_rewards.Clear();
        if (info.ContainsKey("saveVersion")) {
            Dictionary<string, object> rewardInfo = info["m_rewards"] as Dictionary<string, object>;
            
            if (rewardInfo != null) {
                foreach (KeyValuePair<string, object> kvp in rewardInfo) {
                    string key = kvp.Key;
                    
                    if (Util.IsMysteryBox(key)) {
                        MysteryBox mystery = new MysteryBox();
                        mystery.LoadObject(kvp.Value);
                        m_rewards.Add(new KeyValuePair<string, object>(key, mystery));
                    } else if (Util.IsArtifact(key)) {
                        Artifact artifact = new Artifact();
                        // Artifact data is expected as int[]. Any other saved shape reaches
                        // LoadData as null.
                        artifact.LoadData(kvp.Value as int[]);
                        m_rewards.Add(new KeyValuePair<string, object>(key, artifact));
                    }

                    else {
                        m_rewards.Add(new KeyValuePair<string, object>(key, kvp.Value));
                    }

                }
            }
        } else {
            Dictionary<string, object> extraParams = new Dictionary<string, object>();
            Main.GetInstance().GetServer().GetLeagueBonusRewards(extraParams, delegate(List<KeyValuePair<string, object>> rewards) {
                m_rewards = rewards;
                Main.GetInstance().UpdateEntity(ec);
            });
        }

        // Older saves have no league id, so the player's current league is used instead.
        if (!info.ContainsKey("id")) {
            Main main = Main.GetInstance();
            m_leagueId = main.pm.GetLeague().id;
            m_leagueDivision = main.pm.GetLeague().division;
        } else {
            m_leagueId = Convert.ToInt32(info["id"]);
            m_leagueDivision = Convert.ToInt32(info["div"]);
        }

        // the boat has arrived at the docks
        if (m_stateMachine.nextState == STATE_READY_TO_TAP) {
            // place the boat so that it fits where we want it to go
            // even though the placement should be saved, we want to ensure that the boat is in the right state
            ec.isobody.ForcePosition2(GlobalVars.LeagueBoatTargetLoc);
        }
    }
}
