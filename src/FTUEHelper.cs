/*
 * Runs a two-state machine (idle and go) that drives one entity's first-time-user guide. Entering
 * go attaches and shows a guitar pick icon on the entity, each tick keeps the icon's visibility in
 * step with CanHarvest, and leaving go hides it again. ReadyFTUE and DisableFTUE change the
 * requested state, and Go starts the rails guide sequence and drops back to idle.
 * InitOnceOnCreateNew builds the machine, and every other member that touches m_stateMachine needs
 * it to exist first. Only the requested state is saved and loaded, and the machine is ticked only
 * while the game is at peaceful home.
 */
using UnityEngine;

[System.Serializable]
public class FTUEHelper 
{
    [SerializeField]
    private StateMachine m_stateMachine;

    /// <summary>
    /// These strings are the keys the handlers are registered under, the values compared against
    /// currentState and nextState, and the value written by GetSaveObject.
    /// </summary>
    public static string STATE_IDLE = "state_idle";
    public static string STATE_GO = "state_go";

    /// <summary>
    /// Created on first entry into go by EnsureGuitarPick and dropped again by Reset.
    /// </summary>
    private GuitarPickController m_guitarPick;

    private EntityController ec;


    public FTUEHelper(EntityController ec)
    {
        this.ec = ec;
    }

    public void FixedUpdate()
    {
        // Outside peaceful home the machine is not ticked at all, so none of the go handlers run
        // there.
        if (!Main.GetInstance().IsAtPeacefulHome())
        {
            return;
        }

        m_stateMachine.Tick();
    }

    private void InitStateMachine()
    {
        m_stateMachine = new StateMachine();

        m_stateMachine.register( STATE_IDLE );

        // SetHideGuitarPick(true) here is undone by the exit handler, so the two must stay paired.
        m_stateMachine.register( STATE_GO, StateMachine.ON_ENTER, delegate() {
            EnsureGuitarPick();
            Util.EnableGameObject(m_guitarPick.gameObject);
            ec.SetHideGuitarPick(true);
        });

        // While in go, CanHarvest changes only with ec.IsUpgrading, so the pick hides during an
        // upgrade and reappears afterwards; the activeSelf checks skip toggling when it is already
        // in the wanted state.
        m_stateMachine.register( STATE_GO, StateMachine.ON_TICK, delegate() {

            //Handle flickering between show/hide
            if (CanHarvest())
            {
                if (!m_guitarPick.gameObject.activeSelf)
                {
                    Util.EnableGameObject(m_guitarPick.gameObject);
                }
            }
            else {
                if (m_guitarPick.gameObject.activeSelf)
                {
                    Util.DisableGameObject(m_guitarPick.gameObject);
                }
            }

            ec.UpdateOffScreenNotifications();

        });

        m_stateMachine.register( STATE_GO, StateMachine.ON_EXIT, delegate() {
            // Exit expects the enter handler to have created the pick.
            DBG.Assert(m_guitarPick != null);
            Util.DisableGameObject(m_guitarPick.gameObject);
            ec.SetHideGuitarPick(false);
        });
    }

    /// <summary>
    /// The pick is attached only once; museum and crown dock entities get a fixed local position,
    /// and any other entity keeps the position given by the attach call.
    /// </summary>
    void EnsureGuitarPick()
    {
        if ( m_guitarPick == null )
        {
            m_guitarPick = Util.AttachGuitarpickToGameObject( ec, GuitarPick.Icon.FTUE );

            if(ec.HasTag(TagEnum.museum))
            {
                m_guitarPick.transform.localPosition = GlobalVars.MuseumGuitarPickPosition;
            }
            else if(ec.HasTag(TagEnum.crown_dock))
            {
                m_guitarPick.transform.localPosition = GlobalVars.CrownDockGuitarPickPosition;
            }
        }
    }

    public bool CanHarvest()
    {
        

        if (!ec.IsUpgrading() && m_stateMachine.currentState == STATE_GO)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds two conditions to CanHarvest: selection must not be locked, and no rails sequence, such
    /// as the one Go starts, may be running.
    /// </summary>
    public bool ShouldHarvestOnTap()
    {
        GameInputArbitrator input = Main.GetInstance().GameInput;

        if( !ec.IsUpgrading() && m_stateMachine.currentState == STATE_GO  &&  !input.IsSelectionLocked() && !RailsMgr.Instance.IsEnabled() )
        {
            return true;
        }

        return false;
    }

    public bool IsFTUEReady()
    {
        return m_stateMachine.currentState == STATE_GO;
    }

    public void ReadyFTUE()
    {
        // IsFTUEReady looks at currentState, so a go request that is still pending is written
        // again, which has no further effect.
        if (IsFTUEReady())
        {
            return;
        }

        // Only the requested state is set here; currentState changes when the machine moves to it.
        m_stateMachine.nextState = STATE_GO;

        ec.isobody.MarkPositionSafeForPersistence();
        Main.GetInstance().UpdateEntity(ec);
    }

    public void DisableFTUE()
    {
        // Checks nextState rather than currentState, so this also cancels a ReadyFTUE whose switch
        // has not happened yet.
        if (m_stateMachine.nextState == STATE_GO)
        {
            m_stateMachine.nextState = STATE_IDLE;
            ec.isobody.MarkPositionSafeForPersistence();
            Main.GetInstance().UpdateEntity(ec);
        }
    }

    public FtueHelperConfig Config()
    {
        return ec.c.ftueHelperConfig;
    }

    public void Go()
    {
        if ( GlobalVars.worldWarLoadingUI )
        {
            return;
        }

        // Picks the rails sequence by level: a level-3 entity with an entry for 3 in levelFtues
        // plays that entry, while level 1 always plays the default FTUE, even when an entry for 1
        // exists.
        m_stateMachine.nextState = STATE_IDLE;

        //check level specific FTUE
        if( ec.GetLevel() > 1 && Config().levelFtues.ContainsKey( ec.GetLevel() ) )
        {
            RailsMgr.Instance.Go( Config().levelFtues[ ec.GetLevel() ], true );
        }
        else
        {
            RailsMgr.Instance.Go( Config().FTUE, true );
        }

        if ( WinMgr.GetInstance().IsAchieveGoalsWinActive() )
        {
            WinMgr.GetInstance().HideAchieveGoalsWin();
        }

        Main.GetInstance().UpdateEntity(ec);

        // Tagged entities also count the guide as seen in a player stat and save the player model
        // at once.
        if (ec.HasTag( TagEnum.toll_collector ) )
        {
            ec.pm.SimAdd(TagEnum.STAT_FTUE_ROAD, 1);
            Main.GetInstance().SavePlayerModel();
        }

        if (ec.HasTag( TagEnum.traveling_merchant ) )
        {
            ec.pm.SimAdd(TagEnum.TRAVELING_MERCHANT_FTUE, 1);
            Main.GetInstance().SavePlayerModel();
        }
    }

    public void InitOnceOnCreateNew()
    {
        InitStateMachine();
    }

    public void Reset()
    {
        // Forces both states to idle, so a pending go request is discarded.
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;
        m_stateMachine.ReenterCurrentState();

        if ( m_guitarPick != null )
        {
            m_guitarPick.gameObject.SetActive( false );
            // Dropping the reference makes the next entry into go attach a fresh pick.
            m_guitarPick = null;
        }
    }

    public System.Object GetSaveObject()
    {
        // Only the requested state is stored; currentState is rebuilt from it on load.
        return new System.Collections.Generic.Dictionary<string, System.Object>(){

            { "nextState", m_stateMachine.nextState }

        };
    }

    public void LoadObject( System.Object objData )
    {
        // Expects the dictionary shape written by GetSaveObject.
        System.Collections.Generic.Dictionary<string, System.Object> saveData = ( objData as System.Collections.Generic.Dictionary<string, System.Object> );

        m_stateMachine.nextState = (string)saveData["nextState"];

        // A saved value of "empty" is mapped to idle.
        if ( m_stateMachine.nextState == "empty" )
        {
            m_stateMachine.nextState = STATE_IDLE;
        }

        m_stateMachine.ReenterCurrentState();
    }
}
