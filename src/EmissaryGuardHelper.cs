/*
 * Drives an emissary guard through a small state machine: it fades in while idle, walks along
 * waypoints to a destination, then stands idle while working, and on finishing removes itself and
 * saves the player state. InitOnceOnCreateNew builds the machine and must run before Reset or
 * FixedUpdate, which both use it. SetWaypointDestination sets the path that the moving state
 * follows.
 */
using UnityEngine;

public class EmissaryGuardHelper
{
    private EntityController ec;

    public const string STATE_IDLE = "state_idle";
    public const string STATE_MOVING = "state_moving";
    public const string STATE_WORKING = "state_working";
    public const string STATE_FINISHED = "state_finished";

    private WaypointHelper m_waypointer;
    private StateMachine m_stateMachine;

    public EmissaryGuardHelper(EntityController ec)
    {
        this.ec = ec;
        m_waypointer = new WaypointHelper(ec);
    }

    public void Reset()
    {
        // Setting both the current and next state to idle and then re-entering replays the idle
        // enter step, so the fade-in and the walk after it start over.
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;
        m_stateMachine.ReenterCurrentState();
    }

    public void InitOnceOnCreateNew()
    {
        m_stateMachine = new StateMachine();

        m_stateMachine.register(STATE_IDLE, StateMachine.ON_ENTER, delegate
        {
            // Moving starts only when the fade-in finishes.
            ec.display.FadeIn(delegate
            {
                m_stateMachine.nextState = STATE_MOVING;
            }, 1f);
        });

        m_stateMachine.register(STATE_MOVING, StateMachine.ON_ENTER, delegate
        {
            ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
        });

        m_stateMachine.register(STATE_MOVING, StateMachine.ON_TICK, delegate
        {
            // Once the final waypoint is reached the guard switches to working, and FixedUpdate
            // stops stepping the waypointer because that happens only in the moving state.
            if(m_waypointer.IsFinalDestinationReached())
                m_stateMachine.nextState = STATE_WORKING;
        });

        m_stateMachine.register(STATE_WORKING, StateMachine.ON_ENTER, delegate
        {
            ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
        });

        m_stateMachine.register(STATE_FINISHED, StateMachine.ON_ENTER, delegate
        {
            DestroyMe();
            Main.GetInstance().SavePlayerState();
        });
    }

    public void FixedUpdate()
    {
        m_stateMachine.Tick();

        // Movement follows the state as it stands after the tick. The walk display is reapplied on
        // every moving update.
        if (m_stateMachine.currentState == STATE_MOVING)
        {
            m_waypointer.Update(ec, ec.isobody.speed);
            ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
        }
    }

    public void DestroyMe()
    {
        RailsMgr.Instance.OnReplaced(ec.entityId, 1);
        Main.GetInstance().RemoveFromSimulation(ec);
    }

    public void SetWaypointDestination(Vector3 destination)
    {
        // The path runs from wherever the guard stands when this is called.
        m_waypointer.SetAllWaypointsForPath(ec.isobody.position, destination);
    }
}
