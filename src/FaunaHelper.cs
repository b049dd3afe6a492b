/*
 * Drives a wild animal's behavior through a string-keyed state machine that FixedUpdate ticks.
 * After Reset the animal starts in thinking, which sends it to grazing at a peaceful home outside
 * replay, and otherwise to hide_in_hills, where it is hidden and removed from the simulation.
 * Grazing waits a random time, picks a destination and paths there through FaunaTargetSelector;
 * moving returns to grazing on arrival. StartHunt, Flee and OnKilled set the hunted and dead
 * states. FixedUpdate first rescues out-of-bounds positions, then ticks the machine and advances
 * the WaypointHelper at a speed and animation chosen from the state and the boost flag.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class FaunaHelper
{
    private const string STATE_THINKING         = "state_thinking";
    private const string STATE_MOVING           = "state_moving";
    private const string STATE_GRAZING          = "state_grazing";
    private const string STATE_DEAD             = "state_dead";
    private const string STATE_HUNTED_START     = "state_hunted_start";
    private const string STATE_HUNTED_CHASE     = "state_hunted_chase";
    private const string STATE_RUN_FOR_HILLS    = "run_for_hills";
    private const string STATE_HIDE_IN_HILLS    = "hide_in_hills";
    private const string ANIMATION_GRAZE = "work";
    private const string ANIMATION_RUN   = "run";
    private const string ANIMATION_WALK  = "walk";
    private const string ANIMATION_DIE   = "die";

    private readonly EntityController ec;
    private readonly WaypointHelper m_waypointer;
    /// <summary>
    /// Created only in InitOnceOnCreateNew, so paths can be searched only after that call.
    /// </summary>
    private FaunaTargetSelector m_targetSelector;

    /// <summary>
    /// While this is set, the animal stops advancing in the moving and run_for_hills states; the
    /// hunted chase ignores it.
    /// </summary>
    private bool m_isSelected;

    [SerializeField]
    private float m_speed;
    /// <summary>
    /// Switched on when entering hunted_chase or run_for_hills, and cleared by the chase timeout
    /// and by hide_in_hills. FixedUpdate reads it to pick the speed and the run animation.
    /// </summary>
    private bool m_speedBoost;

    [SerializeField]
    private StateMachine m_stateMachine;
    [SerializeField]
    private Vector3 m_targetLoc;

    /// <summary>
    /// Seconds accumulated from fixedDeltaTime, used as both the graze timer and the chase timer.
    /// Entering grazing or hunted_chase resets it.
    /// </summary>
    private float m_timeWorking;
    /// <summary>
    /// Drawn once per Reset between MIN_GRAZE_TIME and MAX_GRAZE_TIME, so each animal keeps the
    /// same graze length until it is reset.
    /// </summary>
    private float m_grazeTime;

    private const float MAX_GRAZE_TIME   = 11.0f;
    private const float MIN_GRAZE_TIME   = 1.0f;
    private const float HUNT_TIME        = 2.0f;
    private const float SPEED_BOOST      = 3.0f;
    /// <summary>
    /// FLEE_SPEED replaces the base speed outright during a boosted chase, whereas SPEED_BOOST
    /// multiplies the base speed in run_for_hills. Example: a base speed of 1.5 runs at 4.5 in
    /// run_for_hills but at 2.75 when fleeing.
    /// </summary>
    private const float FLEE_SPEED       = 2.75f;
    private const int   MAX_PATHING_ATTEMPTS = 5;
    private const string DEPRECATED_STATE_WORKING = "state_working";
    private const string DEPRECATED_STATE_IDLE    = "state_idle";

    public FaunaHelper(EntityController entityController)
    {
        ec = entityController;
        m_waypointer = new WaypointHelper(entityController);
    }

    private void OnMovingTick()
    {
        // Arrival at the last waypoint switches back to grazing, whose enter handler resets the
        // timer and the display state.
        if (m_waypointer.IsFinalDestinationReached())
        {
            m_stateMachine.nextState = STATE_GRAZING;
        }
    }

    private void OnGrazingTick()
    {
        m_timeWorking += Time.fixedDeltaTime;
        // The move starts only once the graze time has passed and a destination was obtained. If
        // TryToGetDestination fails, grazing continues and the check repeats on the next tick.
        if (m_timeWorking >= m_grazeTime && Util.TryToGetDestination(out m_targetLoc))
        {
            // Animals tagged FTUE_deer never leave: they re-enter grazing in place instead of
            // pathing.
            if (!ec.GetTagComponent().HasTag(TagEnum.FTUE_deer))
            {
                FindPath(m_targetLoc);

                m_stateMachine.nextState = STATE_MOVING;
                m_timeWorking            = 0;
            }
            else
            {
                m_stateMachine.ReenterCurrentState();
            }

            
        }
    }

    private void FindPath(Vector3 location)
    {
        // The callback adds noise to the found path, smooths it and installs it as the waypoint
        // list, so the new route takes effect only when the search calls back.
        m_targetSelector.Search(ec.isobody.position, location, (target, path) =>
        {
            path = Util.AddNoiseToPath(path, false);
            path = Util.SmoothWaypoints(path, false);
            m_waypointer.SetAllWaypointsForPath(path);
        }, true);
    }

    private void OnThinkingTick()
    {
        // Anywhere other than a peaceful home, or during replay, the animal goes straight to
        // hide_in_hills and leaves the simulation.
        m_stateMachine.nextState = Main.GetInstance().IsAtPeacefulHome() && Main.GetInstance().GetCurrentPlayState() != Main.GamePlayState.Replay ? STATE_GRAZING : STATE_HIDE_IN_HILLS;
    }

    /// <summary>
    /// Rerolls the graze time, clears selection and boost, copies the body's current speed as the
    /// base speed, and queues thinking.
    /// </summary>
    public void Reset()
    {
        m_grazeTime = Util.RandomFloatBetween(MIN_GRAZE_TIME, MAX_GRAZE_TIME);
        m_timeWorking = 0;
        m_isSelected = false;
        m_speedBoost = false;
        m_speed = ec.isobody.speed;
        m_stateMachine.nextState = STATE_THINKING;
    }

    public void OnAddedToSimulation()
    {
        ec.display.Show();
    }

    public void OnTerrainTap(Vector3 isoPoint)
    {
        // no-op
    }

    public void InitOnceOnCreateNew()
    {
        // Builds the selector and registers every state handler; a new animal needs this before
        // its paths or grid costs are used.
        m_targetSelector = new FaunaTargetSelector(ec);

        m_stateMachine = new StateMachine();
        m_stateMachine.register(STATE_THINKING, StateMachine.ON_TICK, OnThinkingTick);

        m_stateMachine.register(STATE_GRAZING, StateMachine.ON_ENTER, () =>
        {
            m_timeWorking = 0;
            ec.ChangeDisplayState(TagEnum.graze);
        });

        m_stateMachine.register(STATE_GRAZING, StateMachine.ON_TICK, OnGrazingTick);

        m_stateMachine.register(STATE_MOVING, StateMachine.ON_TICK, OnMovingTick);

        m_stateMachine.register(STATE_DEAD, StateMachine.ON_ENTER, () =>
        {
            ec.ChangeDisplayState(TagEnum.die);
        });

        m_stateMachine.register(STATE_HUNTED_START, StateMachine.ON_ENTER, () =>
        {
            // So that the target doesn't 'jump' as it waits to re-enter the chase state
            ec.ChangeDisplayState(TagEnum.graze);
        });
        m_stateMachine.register(STATE_HUNTED_CHASE, StateMachine.ON_ENTER, () =>
        {
            Util.TryToGetDestination(out m_targetLoc);
            FindPath(m_targetLoc);

            m_speedBoost = true;
            m_timeWorking = 0;
        });
        m_stateMachine.register(STATE_HUNTED_CHASE, StateMachine.ON_TICK, () =>
        {
            // The chase runs two phases of HUNT_TIME (2 s) each. The first timeout or arrival only
            // drops the boost and restarts the timer; the second sends the animal back to
            // hunted_start.
            m_timeWorking += Time.fixedDeltaTime;
            // Look for new destination when target arrives or gets stuck
            if (m_timeWorking > HUNT_TIME || m_waypointer.IsFinalDestinationReached())
            {
                if (!m_speedBoost)
                {
                    m_stateMachine.nextState = STATE_HUNTED_START;
                }
                else
                {
                    // Will start to move away from source at double speed, then after extra time
                    // will revert back to normal speed so player wont have an easy time
                    // playing 'keep away '.
                    m_speedBoost = false;
                    m_timeWorking = 0;
                }
            }
        });

        m_stateMachine.register(STATE_RUN_FOR_HILLS, StateMachine.ON_ENTER, () =>
        {
            // Runs toward a random point in the expansion area at boosted speed; arriving there
            // moves the animal to hide_in_hills.
            Vector3 pt = Util.GetRandomPointInExpansionArea();
            FindPath(pt);
            m_speedBoost = true;
        });

        m_stateMachine.register(STATE_RUN_FOR_HILLS, StateMachine.ON_TICK, () =>
        {
            if (m_waypointer.IsFinalDestinationReached())
            {
                m_stateMachine.nextState = STATE_HIDE_IN_HILLS;
            }
        });

        m_stateMachine.register(STATE_HIDE_IN_HILLS, StateMachine.ON_ENTER, () =>
        {
            m_speedBoost = false;
            ec.display.Hide();
            // shoo the silly bugger to another map
            Main.GetInstance().RemoveFromSimulation(ec);
        });
    }

    public void FixedUpdate()
    {
        // An invalid position is corrected before anything else: the animal is teleported to a
        // random expansion point and marked safe to persist, and this tick skips the state machine
        // and movement.
        if (!ec.IsPositionValid())
        {
            Vector3 pt = Util.GetRandomPointInExpansionArea();
            ec.ForcePosition(pt);
            ec.isobody.MarkPositionSafeForPersistence();
            DBG.Log("Animal out of bounds, moving to safe location", DBG.LogSeverity.SEVERE);
            return;
        }
        m_stateMachine.Tick();

        // Precedence groups this as (moving or run_for_hills, and not selected) or hunted_chase,
        // so a selected animal still moves while fleeing.
        if ((m_stateMachine.currentState == STATE_MOVING || m_stateMachine.currentState == STATE_RUN_FOR_HILLS) && !m_isSelected || m_stateMachine.currentState == STATE_HUNTED_CHASE)
        {
            float speed = m_speed;
            if (m_speedBoost)
            {
                if(m_stateMachine.currentState == STATE_HUNTED_CHASE)
                {
                    // In a boosted chase, reaching the destination ends the chase at once, without
                    // waiting for the tick handler's timeout.
                    speed = FLEE_SPEED;
                    m_waypointer.Update(ec, speed);
                    if (m_waypointer.IsFinalDestinationReached())
                    {
                        m_stateMachine.nextState = STATE_HUNTED_START;
                    }
                }
                else
                {
                    speed *= SPEED_BOOST;
                    m_waypointer.Update(ec, speed);
                }
                ec.ChangeDisplayState(TagEnum.run);
            }
            else
            {
                // Without boost, the base speed and walk animation apply in every moving state, an
                // unboosted chase included.
                ec.ChangeDisplayState(TagEnum.walk);
                m_waypointer.Update(ec, speed);
            }
        }
    }

    public int GetFloodSearchGridCost(GridCostParameters gridParams)
    {
        return m_targetSelector.GetFloodSearchGridCost(gridParams);
    }

    public void DoBuyThrough()
    {
        // killed deer with premium (otherwise comes in same form as player build)
        OnKilled();
    }

    public void StartHunt()
    {
        // hunt starting 
        m_stateMachine.nextState = STATE_HUNTED_START;
    }

    public void Flee()
    {
        // someone shot at you and missed
        m_stateMachine.nextState = STATE_HUNTED_CHASE;
    }

    public void OnKilled()
    {
        m_stateMachine.nextState = STATE_DEAD;
    }

    public bool IsDead()
    {
        return m_stateMachine.currentState == STATE_DEAD;
    }

    public bool IsFleeing()
    {
        return m_stateMachine.currentState == STATE_HUNTED_CHASE;
    }

    public void Select()
    {
        m_isSelected = true;
        // Selection plays the graze animation, except in the running and dying states, where
        // switching would cut those animations off.
        if (m_stateMachine.currentState != STATE_HUNTED_CHASE && //otherwise jerks out of run
            m_stateMachine.currentState != STATE_DEAD && //otherwise jerks out of death anim
            m_stateMachine.currentState != STATE_RUN_FOR_HILLS) //otherwise jerks out of run
        {
            ec.ChangeDisplayState(TagEnum.graze);
        }
    }

    public void Unselect()
    {
        m_isSelected = false;
    }
}
