/*
 * Runs a boat entity through a six-state cycle. On arrival it fades in and follows waypoints from
 * the boat container's position to the crown pass target, then idles and notifies the dock. On
 * Depart it sails to the expedition exit, fades out near the end and removes the container from
 * the simulation. InitOnceOnCreateNew must run before Reset or FixedUpdate, since both use the
 * state machine it builds. OnAddedToSimulation must run before FixedUpdate or Depart, because it
 * sets the container and waypointer they use. FixedUpdate ticks the machine only at the peaceful
 * home, and while moving it changes m_speed and advances the waypointer with it.
 */
using UnityEngine;

public class CrownPassBoatHelper
{
	private const int STATE_IDLE = 0;
	private const int STATE_ARRIVING = 1;
	private const int STATE_READY_TO_TAP = 2;
	private const int STATE_IDLE2 = 3;
	private const int STATE_RETURNING = 4;
	private const int STATE_CLEANING_UP = 5;

	private const float minSpeed = 1.0f;

	private EntityController ec;
	private WaypointHelper m_waypointer;
	private StateMachine2 m_stateMachine;
	private EntityController m_boatContainer;

	private float m_speed;

	/// <summary>
	/// Flag that FixedUpdate sets to 1 once the fade-out has started, so FadeOut is called only
	/// once per return trip; Reset clears it.
	/// </summary>
	private byte isFading;

	private int m_level;


	public CrownPassBoatHelper(EntityController ec)
	{
		this.ec = ec;
		m_level = 1;
	}

	public void Reset()
	{
		m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;
		m_stateMachine.ReenterCurrentState();
		isFading = 0;
		m_level = 1;
	}

	public void InitOnceOnCreateNew()
	{
		m_stateMachine = new StateMachine2(6);

		// Idle only queues ARRIVING and starts the wake and a 3-second fade-in, so the boat
		// appears as it begins to move.
		m_stateMachine.register(STATE_IDLE, StateMachine2.STATE_DO_ENTER,  () => {
			m_stateMachine.nextState = STATE_ARRIVING;
			ec.PlayParticle(TagEnum.boat_wake);
			ec.display.FadeIn(() => {}, 3f);
		});

		m_stateMachine.register(STATE_ARRIVING, StateMachine2.STATE_DO_ENTER, () => {
			m_waypointer.SetAllWaypointsForPath(m_boatContainer.isobody.position, GlobalVars.CrownPassBoatTargetLoc);
			// Arrival starts at the container's full speed, and FixedUpdate slows it during the
			// final approach.
			m_speed = m_boatContainer.isobody.speed;
			ec.ChangeDisplayState(TagEnum.move, TagEnum.NULL);
			if(ec.GetLevel() > 7)
			{
				ec.PlayParticle(TagEnum.Smoketrail_boat);
			}
		});

		m_stateMachine.register(STATE_ARRIVING, StateMachine2.STATE_DO_UPDATE, () => {
			if(m_waypointer.IsFinalDestinationReached())
			{
				m_boatContainer.OnMoveComplete(true, true, true, true, TroopCampHelper.MethodToFormation.MOVE);
				m_stateMachine.nextState = STATE_READY_TO_TAP;
			}
		});

		m_stateMachine.register(STATE_READY_TO_TAP, StateMachine2.STATE_DO_ENTER, () => {
			ec.ChangeDisplayState(TagEnum.idle, TagEnum.NULL);
			// The dock is looked up by tag on each arrival, and nothing is notified if no dock
			// exists.
			EntityController dock = Main.GetInstance().tagQuery.GetOne(TagEnum.crown_dock);
			if(dock != null)
			{
				dock.OnBoatIsAtDock();
			}
		});

		// Reached only through Depart from a state other than READY_TO_TAP, it replays the wake
		// and fade-in before the return trip.
		m_stateMachine.register(STATE_IDLE2, StateMachine2.STATE_DO_ENTER, () => {
			m_stateMachine.nextState = STATE_RETURNING;
			ec.PlayParticle(TagEnum.boat_wake);
			ec.display.FadeIn(() => {}, 3f);
		});

		m_stateMachine.register(STATE_RETURNING, StateMachine2.STATE_DO_ENTER, () => {
			ec.ChangeDisplayState(TagEnum.move, TagEnum.NULL);
			if(ec.GetLevel() > 7)
			{
				ec.PlayParticle(TagEnum.Smoketrail_boat);
			}
		});

		m_stateMachine.register(STATE_RETURNING, StateMachine2.STATE_DO_UPDATE, () => {
			if(m_waypointer.IsFinalDestinationReached())
			{
				m_stateMachine.nextState = STATE_CLEANING_UP;
			}
		});

		m_stateMachine.register(STATE_CLEANING_UP, StateMachine2.STATE_DO_ENTER, () => {
			ArrivedAtExit();
		});
	}

	#region custom
	public bool CanBeSelected()
	{
		return true;
	}

	public void SetLevel(int level)
	{
		m_level = level;
	}
	
	public int GetLevel()
	{
		return m_level;
	}
	#endregion

	public void OnAddedToSimulation()
	{
		m_boatContainer = Main.GetInstance().tagQuery.GetOne(TagEnum.crownPassBoatContainer);
		m_waypointer = new WaypointHelper(m_boatContainer);
		// The boat is visible only at the peaceful home outside map editor mode, which matches
		// FixedUpdate doing nothing elsewhere.
		if(!Main.GetInstance().IsAtPeacefulHome() || GlobalVars.inMapEditorMode)
		{
			ec.display.Hide();
		}
		else
		{
			ec.display.Show();
		}
	}

	public void FixedUpdate()
	{
		if(Main.GetInstance().IsAtPeacefulHome())
		{
			m_stateMachine.Tick();
			if(m_stateMachine.currentState == STATE_ARRIVING || m_stateMachine.currentState == STATE_RETURNING)
			{
				if(m_stateMachine.currentState == STATE_ARRIVING)
				{
					float totalDistanceToMove = (Vector3.Distance(GlobalVars.LeagueBoatStartingLoc, GlobalVars.CrownPassBoatTargetLoc));
					float distanceTravelled = m_waypointer.GetDistanceTravelled();
					// This is the fraction of the trip still remaining. With a total of 100 and 70
					// travelled it is 0.3, which is below 0.4, so speed drops by 0.1 each fixed
					// step and never goes below minSpeed.
					float distanceToMoveForFinalApproach = (totalDistanceToMove - distanceTravelled) / totalDistanceToMove;
					if(distanceToMoveForFinalApproach < 0.4f)
					{
						m_speed = Mathf.Max(minSpeed, m_speed - 0.1f);
					}
				}
				else if(m_stateMachine.currentState == STATE_RETURNING)
				{
					float totalDistanceToMove = (Vector3.Distance(GlobalVars.CrownPassBoatTargetLoc, GlobalVars.ExpeditionBoatEndingLoc));
					float distanceTravelled = m_waypointer.GetDistanceTravelled();
					float remainingPercent = (totalDistanceToMove - distanceTravelled) / totalDistanceToMove;
					
					// Speed climbs by 0.1 each step from minSpeed, which Depart sets, up to the
					// container's speed. For example, it goes from 1.0 to 3.0 in 20 steps.
					m_speed = Mathf.Min(m_boatContainer.isobody.speed, m_speed + 0.1f);
					
					// The fade-out starts in the last 5 percent of the trip. With a total of 200
					// and 191 travelled, 0.045 remains.
					if(isFading < 1 && remainingPercent < 0.05f)
					{
						isFading = 1;
						ec.display.FadeOut(() => {});
					}
				}
				
				m_waypointer.Update(m_boatContainer, m_speed);
				ec.ChangeDisplayState(TagEnum.move, TagEnum.NULL);
				m_boatContainer.ChangeDisplayState(TagEnum.move, TagEnum.NULL);
			}
		}
	}

	public void Depart()
	{
		m_speed = minSpeed;
		// The return path always starts from wherever the container is now, replacing any path
		// still in progress.
		m_waypointer.SetAllWaypointsForPath(m_boatContainer.isobody.position, GlobalVars.ExpeditionBoatEndingLoc);

		if(m_stateMachine.currentState == STATE_READY_TO_TAP)
		{
			m_stateMachine.nextState = STATE_RETURNING;
		}
		else
		{
			m_stateMachine.nextState = STATE_IDLE2;
		}
	}

	private void ArrivedAtExit()
	{

		ec.StopParticle(TagEnum.Smoketrail_boat);
		DestroyMe();
	}

	private void DestroyMe()
	{
		// Removal happens only at the peaceful home, and otherwise the container stays in the
		// simulation.
		if(Main.GetInstance().IsAtPeacefulHome())
		{
			Main.GetInstance().RemoveFromSimulation(m_boatContainer);
		}
	}
}
