/*
 * Drives a harbor boat entity through a fixed voyage: it fades in, sails to the dock target, waits
 * there, then sails to an exit point and deletes itself. InitOnceOnCreateNew must run first,
 * because it builds the six-state machine that Reset, FixedUpdate, Depart and the save methods all
 * use. Handlers registered with a second argument of 0 set a state up (particles, waypoints,
 * animation), while those registered with 2 poll the waypointer for arrival and advance the
 * machine. FixedUpdate ticks the machine and shapes the speed only at the peaceful home, and
 * Depart is the outside trigger for the return leg.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExpeditionBoatHelper
{
    private EntityController ec;
    /// <summary>
    /// Named values of the six machine states; the register calls and checks below use the same
    /// numbers as bare literals.
    /// </summary>
    private const int STATE_IDLE = 0;
    private const int STATE_ARRIVING = 1;
    private const int STATE_READY_TO_TAP = 2;
    private const int STATE_IDLE2 = 3;
    private const int STATE_RETURNING = 4;
    private const int STATE_CLEANING_UP = 5;
    private WaypointHelper m_waypointer;
    private StateMachine2 m_stateMachine;
    /// <summary>
    /// Sailing speed handed to the waypointer on each fixed update; FixedUpdate lowers it near the
    /// dock and raises it on the way out.
    /// </summary>
    private float m_speed;
    private const float minSpeed = 1f;
    /// <summary>
    /// Set to 1 once the exit fade-out has begun, so the fade starts only once per return trip;
    /// Reset clears it.
    /// </summary>
    private byte isFading;
    /// <summary>
    /// Read and written only through SetLevel and GetLevel; the smoke-trail checks read
    /// ec.GetLevel() instead.
    /// </summary>
    private int m_level;

    public ExpeditionBoatHelper(EntityController ec)
    {
        this.ec = ec;
        this.m_waypointer = new WaypointHelper(ec);
    }

    public void Reset()
    {
        // Needs m_stateMachine from InitOnceOnCreateNew. Forcing both current and next state to 0
        // and re-entering replays state 0, which fades the boat in again and starts the arrival.
        this.m_stateMachine.nextState = this.m_stateMachine.currentState = 0;
        this.m_stateMachine.ReenterCurrentState();
        this.isFading = 0;
        this.m_level = 1;
    }

    public void InitOnceOnCreateNew()
    {
        this.m_stateMachine = new StateMachine2(6);
        // State 0 schedules state 1 and starts the wake particle and a three-second fade-in.
        this.m_stateMachine.register(0, 0, delegate {
            this.m_stateMachine.nextState = 1;
            Main.GetInstance().UpdateEntity(this.ec, null);
            this.ec.PlayParticle(TagEnum.boat_wake);
            this.ec.display.FadeIn(delegate {
            }, 3f);
        });
        this.m_stateMachine.register(1, 0, delegate {
            // The arrival path runs from wherever the boat currently is to the shared dock target,
            // and the speed restarts at the body's full speed.
            this.m_waypointer.SetAllWaypointsForPath(this.ec.isobody.position, GlobalVars.LeagueBoatTargetLoc);
            this.m_speed = this.ec.isobody.speed;
            this.ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
            if (this.ec.GetLevel() > 7)
            {
                this.ec.PlayParticle(TagEnum.Smoketrail_boat);
            }
        });
        // Polled while sailing in: on arrival the move is completed and the machine switches to
        // the docked state 2.
        this.m_stateMachine.register(1, 2, delegate {
            if (this.m_waypointer.IsFinalDestinationReached())
            {
                this.ec.OnMoveComplete(true, true, true, true, TroopCampHelper.MethodToFormation.MOVE);
                this.m_stateMachine.nextState = 2;
                Main.GetInstance().UpdateEntity(this.ec, null);
            }
        });
        // Docked: the boat plays its idle animation and the port entity, if one exists, is told
        // the boat has arrived; marking the position safe for persistence is put off by one frame.
        this.m_stateMachine.register(2, 0, delegate
        {
            this.ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
            EntityController controller = Main.GetInstance().tagQuery.GetOne(TagEnum.port);
            if (controller != null)
            {
                controller.OnBoatIsAtDock();
            }
            Util.WaitForNextFrame(delegate {
                this.ec.isobody.MarkPositionSafeForPersistence();
            });
        });
        // Return-trip counterpart of state 0, reached when Depart is called while the boat is not
        // docked: wake, fade-in, then state 4.
        this.m_stateMachine.register(3, 0, delegate {
            this.m_stateMachine.nextState = 4;
            Main.GetInstance().UpdateEntity(this.ec, null);
            this.ec.PlayParticle(TagEnum.boat_wake);
            this.ec.display.FadeIn(delegate {
            }, 3f);
        });
        // Depart has already set the return waypoints, so this entry only restores the walk
        // animation and the smoke trail.
        this.m_stateMachine.register(4, 0, delegate {
            this.ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
            if (this.ec.GetLevel() > 7)
            {
                this.ec.PlayParticle(TagEnum.Smoketrail_boat);
            }
        });
        // Polled on the way out: reaching the exit point moves to state 5, which removes the boat.
        this.m_stateMachine.register(4, 2, delegate {
            if (this.m_waypointer.IsFinalDestinationReached())
            {
                this.m_stateMachine.nextState = 5;
                Main.GetInstance().UpdateEntity(this.ec, null);
            }
        });
        this.m_stateMachine.register(5, 0, delegate {
            this.ArrivedAtExit();
        });
    }

    public void SetLevel(int level)
    {
        this.m_level = level;
    }

    public int GetLevel()
    {
        return this.m_level;
    }

    /// <summary>
    /// The boat is visible only while the game is at the peaceful home.
    /// </summary>
    public void OnAddedToSimulation()
    {
        if (!Main.GetInstance().IsAtPeacefulHome())
        {
            this.ec.display.Hide();
        }
        else
        {
            this.ec.display.Show();
        }
    }

    public void FixedUpdate()
    {
        // Away from the peaceful home neither the state machine nor the movement advances.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            this.m_stateMachine.Tick();
            if ((this.m_stateMachine.currentState == 1) || (this.m_stateMachine.currentState == 4))
            {
                if (this.m_stateMachine.currentState == 1)
                {
                    // Arrival braking: once less than 40% of the nominal start-to-dock distance
                    // remains, speed drops by 0.1 per fixed update, never below 1. E.g. a 100-unit
                    // path with 65 units travelled leaves 0.35, so braking is active.
                    float workingDistance = Vector3.Distance(GlobalVars.LeagueBoatStartingLoc, GlobalVars.LeagueBoatTargetLoc);
                    float distTravelled = this.m_waypointer.GetDistanceTravelled();
                    if (((workingDistance - distTravelled) / workingDistance) < 0.4f)
                    {
                        this.m_speed = Mathf.Max(1f, this.m_speed - 0.1f);
                    }
                }
                else if (this.m_stateMachine.currentState == 4)
                {
                    float totalDistance = Vector3.Distance(GlobalVars.LeagueBoatTargetLoc, GlobalVars.ExpeditionBoatEndingLoc);
                    float distTravelled = this.m_waypointer.GetDistanceTravelled();
                    float distLeft = (totalDistance - distTravelled) / totalDistance;
                    // Return: speed climbs by 0.1 per update from Depart's 1 up to the body's full
                    // speed, and the fade-out starts once less than 5% of the dock-to-exit
                    // distance is left.
                    this.m_speed = Mathf.Min(this.ec.isobody.speed, this.m_speed + 0.1f);
                    if ((this.isFading < 1) && (distLeft < 0.05f))
                    {
                        this.isFading = 1;
                        this.ec.display.FadeOut(delegate {
                        });
                    }
                }
                // Movement and the walk animation are applied only in the two sailing states.
                this.m_waypointer.Update(this.ec, this.m_speed);
                this.ec.ChangeDisplayState(TagEnum.walk, TagEnum.NULL);
            }
        }
    }

    /// <summary>
    /// Starts the return leg toward the exit point from the current position at speed 1. From the
    /// docked state 2 the boat goes straight to sailing state 4; from any other state it passes
    /// through state 3 first to fade back in.
    /// </summary>
    public void Depart()
    {
        this.m_speed = 1f;
        this.m_waypointer.SetAllWaypointsForPath(this.ec.isobody.position, GlobalVars.ExpeditionBoatEndingLoc);
        if (this.m_stateMachine.currentState == 2)
        {
            this.m_stateMachine.nextState = 4;
        }
        else
        {
            this.m_stateMachine.nextState = 3;
        }
    }

    private void ArrivedAtExit()
    {
        this.ec.StopParticle(TagEnum.Smoketrail_boat);
        this.DestroyMe();
    }

    /// <summary>
    /// Removal happens only at the peaceful home; anywhere else the entity is left in place.
    /// </summary>
    private void DestroyMe()
    {
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            Main.GetInstance().RemoveFromSimulation(this.ec);
            Main.GetInstance().DeleteGameObject(this.ec);
        }
    }

    /// <summary>
    /// Only the next state is saved; waypoints and speed are set up again by the state handlers
    /// after loading.
    /// </summary>
    public object GetSaveObject()
    {
        return new Dictionary<string, object> { { 
            "nextState",
            this.m_stateMachine.nextState
         } };
    }

    public void LoadObject(object obj)
    {
        Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
        if (dictionary != null)
        {
            // A boat saved on its way out (state 4) is sent to state 5 and removed instead of
            // resuming; in any other state the current state is re-entered.
            this.m_stateMachine.nextState = (int) dictionary["nextState"];
            if (this.m_stateMachine.nextState == 4)
            {
                this.m_stateMachine.nextState = 5;
            }
            else
            {
                this.m_stateMachine.ReenterCurrentState();
            }
            // A boat restored in the docked state is placed directly at the dock target position.
            if (this.m_stateMachine.nextState == 2)
            {
                this.ec.isobody.ForcePosition2(GlobalVars.LeagueBoatTargetLoc);
            }
        }
    }
}
