/*
 * Drives an emissary entity through a string-keyed state machine. On entering idle it picks a free
 * spot below its start, spawns three guards and walks there. On arrival it waits as harvestable,
 * and a harvest spawns its rewards, fades everything out and removes it. InitOnceOnCreateNew is
 * the only place m_stateMachine is created, so it must run before Reset, FixedUpdate, CanHarvest
 * or the save methods. FixedUpdate ticks the machine each physics step, but only at the player's
 * peaceful home. Chest data arrives through server callbacks into m_supplyDropData, and
 * GetSaveObject and LoadObject persist the next state, reward list and final destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EmissaryHelper
{
    private EntityController   ec;

    /// <summary>
    /// State names registered with m_stateMachine. The path runs idle, moving, working, finished,
    /// and finished is reached only after rewards are dropped.
    /// </summary>
    public const string STATE_IDLE = "state_idle";
    public const string STATE_MOVING = "state_moving";
    public const string STATE_WORKING = "state_working";
    public const string STATE_FINISHED = "state_finished";

    private WaypointHelper m_waypointer;
    private StateMachine m_stateMachine;

    private string m_shipmentName;

    /// <summary>
    /// One guard per slot, spawned on entering idle. guardOffsets[i] places guard i relative to the
    /// emissary both at spawn and at the destination, so the three keep the same (0,1), (-1,0),
    /// (1,0) arrangement.
    /// </summary>
    EntityController[] m_guards = new EntityController[3];
    Vector3[] guardOffsets = new Vector3[3] { new Vector3(0, 1, 0), new Vector3(-1, 0, 0), new Vector3(1, 0, 0) };
    const float UNPACK_RATE = 0.375f;
    private double m_unpackCooldown;
    /// <summary>
    /// Number of y units the emissary is placed below its spawn position before the search for an
    /// unoccupied cell begins.
    /// </summary>
    const int EMISSARY_PREFERRED_OFFSET = 19;
    private List<TagEnum> m_rewardList;
    /// <summary>
    /// Set once a harvest starts so that repeated DoHarvest calls do nothing; only Reset clears it.
    /// </summary>
    private bool m_droppingRewards;

    /// <summary>
    /// Icon shown while the emissary waits to be harvested. EnsureFinishPick creates it lazily, and
    /// it is dropped when the entity leaves the simulation.
    /// </summary>
    private GuitarPickController m_finishPick;

    private Vector3 m_finalDestination;
    /// <summary>
    /// Stays null until a server callback stores the chest contents; DropBox checks this to decide
    /// whether it must request the data again.
    /// </summary>
    private SupplyDropLoot m_supplyDropData;

    /// <summary>
    /// Only the helper and waypointer are built here; the state machine comes later from
    /// InitOnceOnCreateNew.
    /// </summary>
    public EmissaryHelper(EntityController ec)
    {
        this.ec = ec;
        m_waypointer = new WaypointHelper(ec);
    }

    public void Reset()
    {
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;
        m_stateMachine.ReenterCurrentState();
        // Clearing the flag lets a reset emissary be harvested again.
        m_droppingRewards = false;

    }
    public void OnRemovedFromSimulation()
    {
        // Cleared so the next EnsureFinishPick attaches a fresh icon after the entity is added
        // again.
        m_finishPick = null;
    }

    public void OnAddedToSimulation()
    {
        // At home the info window is shown and when visiting it is hidden; anywhere else the
        // emissary is not drawn at all.
        if (Main.GetInstance().IsAtPeacefulHome()) {
           ec.GetOverlayComponent().ShowSelectedInfoWin(ec); //need this so that if we are tapping an emissary the getting the infobar data doesn't think that this ent isn't on the map yet.
        } else if (Main.GetInstance().IsVisiting()) {
            ec.GetOverlayComponent().HideSelectedInfoWin();
        } else {
            ec.display.Hide();
        }
    }

    private void EnsureFinishPick()
    {
        if (m_finishPick == null)
        {
            m_finishPick = Util.AttachGuitarpickToGameObject( ec, GuitarPick.Icon.Emissary );
        }
    }

    public void InitOnceOnCreateNew()
    {
        m_stateMachine = new StateMachine();

        m_stateMachine.register(STATE_IDLE, StateMachine.ON_ENTER, () =>
        {
            // This globalCounter check is to for SOM mistake check. Just a quick way to search for a count of 
            // which emissaries were created.
            GlobalVars.emissaryCounter++;
            // Starts 19 units below the spawn point, and the loop moves one more unit down before
            // every check, so the first cell tested is 20 below. For example, a spawn at y 40
            // tests y 20, then 19, 18 and so on while a building stands there.
            m_finalDestination = ec.isobody.position - new Vector3(0, EMISSARY_PREFERRED_OFFSET);
            // if the prefered destination is occupied, drop further into untapped land / building land
            int count;
            Vector3 check;
            do  
            {
                count = 0;
                // lower the character by one space to see if that space is occupied
                m_finalDestination.y -= 1;
                check = Util.GetWorldCoordinatesOfPosition(m_finalDestination);
                if (check.y >= 0) // ensure sanity
                {
                    // Only entities tagged building count here, so other occupants of the cell do
                    // not push the destination further down.
                    using (ReleasableList<EntityController> ecList = Main.GetInstance().GetWorld().GetBuildsOfType((int)check.x, (int)check.y, TagEnum.building))
                    {
                        count = ecList.List.Count;
                    }
                }
            }
            while(check.y >= 0 && count>0); // until sanity or until not occupied

            Main.GetInstance().UpdateEntity(ec, null);        // update display location and update infobar
            m_waypointer.SetAllWaypointsForPath(ec.isobody.position, m_finalDestination); // make the emissary walk

            
            // Each guard joins the simulation before it is positioned, then heads for the matching
            // offset around the final destination, so the group arrives in the same arrangement it
            // left in.
            for (int i = 0; i < 3; i++)
            {
                m_guards[i] = GameObjectFactory.CreateEntityByConfig(TagEnum.emissary_guard, Main.GetInstance().pm);
                Main.GetInstance().AddToSimulation(m_guards[i]);
                m_guards[i].ForcePosition(ec.isobody.position + guardOffsets[i]);
                m_guards[i].SetEmissaryGuardWaypointDestination(m_finalDestination + guardOffsets[i]);
                m_guards[i].display.FadeIn();
            }
            // The switch to moving is requested only when the fade-in completes, so walking starts
            // after the emissary is visible.
            ec.display.FadeIn(()=>{m_stateMachine.nextState = STATE_MOVING;}, 1f);

            // Chest data is requested early and with no callback, so it is usually stored before
            // the player harvests; DropBox requests it again if it is not.
            if(HasRewardBoxForAge())
            {
                RequestBox();
            }
        });

        m_stateMachine.register(STATE_MOVING, StateMachine.ON_ENTER, () =>
        {
            ec.ChangeDisplayState(TagEnum.walk);
        });

        m_stateMachine.register(STATE_MOVING, StateMachine.ON_TICK, () =>
        {
            // Arrival fixes the position for saving before the switch to working, so a later save
            // stores the destination.
            if (m_waypointer.IsFinalDestinationReached())
            {
                ec.isobody.MarkPositionSafeForPersistence();
                m_stateMachine.nextState = STATE_WORKING;
            }
        });

        m_stateMachine.register(STATE_WORKING, StateMachine.ON_ENTER, () =>
        {
            ec.ChangeDisplayState(TagEnum.idle);
            // The icon is shown only while harvestable; DoHarvest disables it again.
            EnsureFinishPick();
            Util.EnableGameObject(m_finishPick.gameObject);

            Util.WaitForNextFrame(()=>ec.isobody.MarkPositionSafeForPersistence()); // problem is that it gets moved after this
        });

        m_stateMachine.register(STATE_FINISHED, StateMachine.ON_ENTER, () =>
        {
            // The entity leaves the simulation first, and the player state is then saved without
            // it.
            DestroyMe();
            Main.GetInstance().SavePlayerState();
        });
    }

    public void DoHarvest()
    {
        // Just in case system has issues and the function gets called again when it
        // shouldn't - dropping rewards sets a flag on this helper...to prevent this
        if (m_droppingRewards) return;
        // Balances the increment made when the idle state was entered.
        GlobalVars.emissaryCounter--;
        Util.DisableGameObject(m_finishPick.gameObject);

        RailsMgr.Instance.OnReplaced( ec.entityId, 1 ); // one less unanswered emissary
        m_droppingRewards = true;
        // DropBox may wait on a server reply before anything appears; the flag set above keeps a
        // second harvest from starting another drop in the meantime.
        DropBox();

    }

    private bool HasRewardBoxForAge()
    {
        // True when the config lists a supplydrop reward, meaning this emissary brings a chest.
        return ec.c.emissaryHelperConfig.rewards.Exists(delta => delta.tag == TagEnum.supplydrop);
    }

    private void RequestBox(System.Action onComplete=null)
    {
        Main.GetInstance().GetServer().FlushAllBatches(ServerNXMREST.BatchType.NONE);
        int emissaryAge = Util.GetAgeForEmissary(ec.entityId);
        int currentAge = ec.GetAge();
        // When the emissary is more than two ages behind, the chest is looked up among unclaimed
        // age-up rewards by age. Otherwise age-up rewards are requested, with claim set only when
        // the ages match. For example, emissary age 4 with player age 7 takes the unclaimed path,
        // age 5 asks with claim false, and age 4 asks with claim true.
        if(currentAge - emissaryAge > 2)
        {
            Main.GetInstance().GetServer().GetUnclaimedAgeUpRewards(data => HandleUnclaimedRequestSuccess(data, onComplete));
        }
        else
        {
            bool claim = emissaryAge == currentAge;
            Main.GetInstance().GetServer().GetAgeUpRewards(claim, data => HandleRequestSuccess(data, onComplete));
        }
    }

    private void HandleRequestSuccess(Dictionary<string, object> data, System.Action onComplete)
    {
        var drops = data["drops"] as Dictionary<string, object>[];
        // Only the first entry of drops is used.
        var drop = drops[0];

        m_supplyDropData = SupplyDropLoot.LoadFromEmissaryServer(drop);

        if (onComplete != null)
            onComplete();
    }

    private void HandleUnclaimedRequestSuccess(Dictionary<string, object> data, System.Action onComplete)
    {
        try
        {
            var drops = data["drops"] as Dictionary<string, object>[];
            //You could try and match by time, but the time will vary by ms, and possibly be different by second
            //if you somehow got a start and stop on/off server second. So match by age.
            Dictionary<string, object> drop = null;
            // The first drop whose age equals this emissary's age is taken.
            foreach (var d in drops)
            {
                if ((int)d["age"] == Util.GetAgeForEmissary(ec.entityId))
                {
                    drop = d;
                    break;
                }
            }

            // When no drop matches this emissary's age, no chest data is stored and a pending
            // harvest drops the other rewards without a chest.
            if (drop == null)
            {
                if (onComplete != null)
                    DropRewards(() => { m_stateMachine.nextState = STATE_FINISHED; });
                return;
            }
            m_supplyDropData = SupplyDropLoot.LoadFromEmissaryServer(drop);

            if (onComplete != null)
                onComplete();
        }
        catch (System.Collections.Generic.KeyNotFoundException)
        {
            // Reached when the payload lacks drops or a drop lacks age; no chest data is stored
            // and onComplete is not called.
            DBG.Log("Emissary age up reward payload was mising data!", DBG.LogSeverity.ERROR );
        }
    }

    
    public EmissaryHelperConfig Config()
    {
        return ec.c.emissaryHelperConfig;
    }

    private void DropBox()
    {
        // Without chest data, the request is made with DropBox itself as the callback, so the
        // chest is created once the reply arrives. If the unclaimed reply holds no matching drop,
        // that handler drops the rewards itself and DropBox does not run again.
        if(HasRewardBoxForAge() && m_supplyDropData == null)
        {
            RequestBox(DropBox);
            return;
        }
        if(HasRewardBoxForAge())
        {
            // The chest entity type comes from the name of the supplydrop reward in the config,
            // converted to a tag.
            TagEnum tag = Tag.GetTagFromString(ec.c.emissaryHelperConfig.rewards.Find(delta => delta.tag == TagEnum.supplydrop).name);
            EntityController supplyDrop = GameObjectFactory.CreateEntityByConfig(tag, ec.pm);
            supplyDrop.SetSupplyDropDetails(m_supplyDropData, "chest_expeditions");
            SetLocationForDrop(supplyDrop);
            Main.GetInstance().AddToSimulation(supplyDrop);
            // Adding and inserting the chest makes it persist; the other rewards follow through
            // DropRewards, which ends in the finished state.
            Main.GetInstance().InsertEntity(supplyDrop);   // persisted
        }
        DropRewards(() =>{m_stateMachine.nextState = STATE_FINISHED;});
    }

    public bool CanHarvest()
    {
        return m_stateMachine.currentState == STATE_WORKING;
    }
    public bool ShouldHarvestOnTap()
    {
        return m_stateMachine.currentState == STATE_WORKING;
    }
    private void DropRewards(System.Action OnComplete)
    {
        ec.StartCoroutine( _DropRewards( OnComplete ));
    }
    /// <summary>
    /// Expands the config into one tag per unit: reward A with amount 3 and reward B with amount 1
    /// give four entries and four spawned entities. Supplydrop rewards are skipped because DropBox
    /// creates the chest separately.
    /// </summary>
    private IEnumerator _DropRewards(System.Action OnComplete)
    {

        m_rewardList = new List<TagEnum>();
        foreach (var rd in ec.c.emissaryHelperConfig.rewards) {
            if(rd.tag == TagEnum.supplydrop)
            {
                continue;
            }

            for (int i = 0; i < rd.GetAmount(); i++) {
                m_rewardList.Add(rd.tag);
            }
        }
        List<EntityController> rewards = new List<EntityController>();
        // drop the rewards
        foreach (var reward in m_rewardList) {
            EntityController bonusObj = GameObjectFactory.CreateEntityByConfig(reward, ec.pm);
            Main.GetInstance().AddToSimulation(bonusObj);
            SetLocationForDrop(bonusObj); // determine its position
            rewards.Add(bonusObj);
            // Two physics steps pass between drops, so four rewards take eight steps before the
            // persistence pass below.
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
        }
        //sometimes drops didn't show because there wasn't enough frames betwen dropping gold
        //and getting it's inventory position. Now we wait until they are all dropped, then get position deltas.
        foreach (var e in rewards)
        {
            e.isobody.MarkPositionSafeForPersistence();
            Main.GetInstance().InsertEntity(e);
        }


        // Teardown order is fixed: the emissary's game object is deleted, each guard fades and
        // leaves the simulation, and OnComplete runs only after the emissary's own fade. Empty
        // guard slots are skipped.
        Main.GetInstance().DeleteGameObject(ec);
        foreach (var guard in m_guards)
        {
            if (guard != null) guard.display.FadeOut(() => { Main.GetInstance().RemoveFromSimulation(guard); });
        }
        ec.display.FadeOut(() => {OnComplete();});
    }

    private void SetLocationForDrop(EntityController drop)
    {

        Vector3 position = new Vector3();
        // When no spot is found around the emissary, the drop lands on the emissary's own
        // position, so several drops can share that spot.
        var success = Util.FindSpotAround(this.ec, out position, new List<TagEnum> {TagEnum.building, TagEnum.shipment, TagEnum.wall, TagEnum.trap, TagEnum.gatherable, TagEnum.mercenary_camp}, new List<TagEnum>());
        if (!success) {
            position = ec.isobody.position;
        }
        drop.isobody.position = position;

    }
    public void FixedUpdate()
    {
        // logic only on the main home
        if (!Main.GetInstance().IsAtPeacefulHome())
            return;

        m_stateMachine.Tick();

        
        // The waypointer advances at the body's speed only while moving, and the walk animation is
        // reapplied on every step.
        if (m_stateMachine.currentState == STATE_MOVING)
        {
            m_waypointer.Update(ec, ec.isobody.speed);
            ec.ChangeDisplayState(TagEnum.walk);
        }
    }

    public void SetShipmentName(string shipmentName)
    {
        m_shipmentName = shipmentName;
    }

    public string GetShipmentName()
    {
        return m_shipmentName;
    }

    public void DestroyMe()
    {
        Main.GetInstance().RemoveFromSimulation(ec);
    }

    public object GetSaveObject()
    {
        var o = new Dictionary<string, object>();
        // The cooldown is saved as a string and the destination as separate x and y values for
        // LoadObject to read back; z is not stored and loads as 0.
        o["m_rewardList"] = m_rewardList;
        o["nextState"] = m_stateMachine.nextState;
        o["m_unpackCooldown"] = m_unpackCooldown.ToString();
        o["m_finalDestinationX"] = m_finalDestination.x;
        o["m_finalDestinationY"] = m_finalDestination.y;

        return o;
    }

    public void LoadObject(object obj)
    {
        // Any input that is not a dictionary is ignored, leaving the current state untouched.
        Dictionary<string, object> d = obj as Dictionary<string, object>;
        if (d == null)
            return;

        m_rewardList = new List<TagEnum>();

        // The reward list is read only when it is stored as a string array; otherwise it stays
        // empty.
        if (d.ContainsKey("m_rewardList") && d["m_rewardList"] is string[]) {
            var list = d["m_rewardList"] as string[];
            foreach (string str in list) {
                m_rewardList.Add(Tag.GetTagFromString(str));
            }
        }
        

        m_stateMachine.nextState = (string)d["nextState"];
        if (m_stateMachine.nextState == "empty")
        {
            m_stateMachine.nextState = STATE_IDLE;
        }
        
        m_stateMachine.ReenterCurrentState();

        // Replacing commas with dots before an invariant-culture parse lets values written under a
        // comma-decimal locale load, so "1,5" reads as 1.5.
        m_unpackCooldown = Convert.ToDouble(((string)d["m_unpackCooldown"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
        if (d.ContainsKey("m_finalDestinationX"))
        {
            m_finalDestination = new Vector3((float)Convert.ToDouble(d["m_finalDestinationX"]), (float)Convert.ToDouble(d["m_finalDestinationY"]), 0);
            // When a destination was saved, an emissary that was not yet working is placed
            // straight at it and set to working, so a save taken mid-walk resumes as harvestable
            // instead of walking again.
            if (m_stateMachine.nextState != STATE_WORKING)
            {
                ec.isobody.position = m_finalDestination;
                m_stateMachine.nextState = STATE_WORKING;
            }
            
        }

    }
}
