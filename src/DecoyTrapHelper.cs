/*
 * Drives a decoy trap entity through idle, active and cleaning_up states. After construction,
 * InitOnceOnCreateNew builds the state machine, Reset zeroes the timers, OnAddToSimulation
 * registers the entity as an area source and caches its duration, and ActivateDecoy requests the
 * active state. FixedUpdate then advances a timer and ticks the machine. While active, the trap
 * repeatedly pulls units in range toward itself; on cleanup it plays a death effect and notifies
 * the linked entity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*
 * This script handles functionality wrt decoy traps
 */
public class DecoyTrapHelper
{
	/*
	*	We need to obfuscate this data to defend our game from would-be hackers
	*/
	private const int FAKE_RANDOM = 123456789;
	private const uint XOR1		  = 935937007u;
	private const uint XOR2		  = 1525711496u;
	
	/// <summary>
	/// Static, so every helper shares one coefficient set built from the constants above.
	/// </summary>
	public static FuzzingCoefficients decoyTrapCoefficients = new FuzzingCoefficients()
	{
		random = FAKE_RANDOM,
        xor1 = XOR1,
        xor2 = XOR2
	};

    static private string STATE_IDLE = "idle";
    static private string STATE_ACTIVE = "active";
    static private string STATE_CLEANING_UP = "cleaning_up";
	
	/// <summary>
	/// Stats of the owning entity, cached in the constructor; duration, range and pulse rate are
	/// all read from it.
	/// </summary>
	StatsHelper2 m_stats;
	float duration;
	float pulse;
	/// <summary>
	/// Seconds of fixed updates since the last Reset, counted in every state, not only while
	/// active.
	/// </summary>
	float m_battleTimer;
	/// <summary>
	/// Battle time of the latest pulse; the next pulse interval is measured from it.
	/// </summary>
	float m_pulseStart;
	bool m_hasPulsed;
	EntityController ec;
	/// <summary>
	/// Entity notified in OnKilled; set by SetDecoyTrapEc or ActivateDecoy, and it must be set
	/// before the cleaning_up state is entered.
	/// </summary>
	EntityController m_decoyTrapEc;
    StateMachine m_stateMachine;

	public DecoyTrapHelper( EntityController ec )
	{
		this.ec = ec;
		this.m_stats = ec.m_stats;
	}

    public DecoyTrapHelperConfig Config()
    {
        return ec.c.decoyTrapHelperConfig;
    }

    /*
     * Call this upon trap creation
     */
    public void InitOnceOnCreateNew()
    {
        InitStateMachine();
    }

    /*
     * Call this before activating trap
     */
    public void Reset()
    {
        // Returns to idle without rebuilding the state machine, so InitOnceOnCreateNew must have
        // run first.
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;
        duration = 0;
        pulse = 0;
        m_battleTimer = 0;
        m_pulseStart = 0;
        m_hasPulsed = false;
    }

    public void InitStateMachine()
    {
        m_stateMachine = new StateMachine();
        m_stateMachine.profilerId = GetType().ToString();
        m_stateMachine.currentState = m_stateMachine.nextState = STATE_IDLE;

        m_stateMachine.register(STATE_IDLE);

        m_stateMachine.register(STATE_ACTIVE, StateMachine.ON_ENTER, delegate() {
            // Pulls every receiver in range toward this entity, starts a quick march lasting the
            // trap duration, and flashes the receiver's display.
            IList<EntityController> receivers = Main.GetInstance().aoeManager.GetReceiversInRange(ec, true);
            foreach (EntityController receiver in receivers)
            {
                receiver.RallyToTarget(ec, delegate() { });
                receiver.StartQuickMarch(duration);
                receiver.display.Blip();
            }

            m_pulseStart = m_battleTimer;
        });
        m_stateMachine.register(STATE_ACTIVE, StateMachine.ON_TICK, delegate() {
            // Pulses again when pulse is positive and more than pulse seconds have passed. For
            // example, with pulse 2 and the last pulse at 1.0, it fires once the timer passes 3.0.
            // With pulse 0, it fires only until m_hasPulsed is set.
            if (((pulse > 0) && (m_pulseStart + pulse < m_battleTimer))
                || ((pulse == 0) && !m_hasPulsed))
            {
                IList<EntityController> receivers = Main.GetInstance().aoeManager.GetReceiversInRange(ec, true);

                foreach (EntityController receiver in receivers)
                {
                    receiver.RallyToTarget(ec, delegate() { });
                    receiver.StartQuickMarch(duration);
                    receiver.display.Blip();
                }

                m_pulseStart = m_battleTimer;
                m_hasPulsed = true;
            }

            // end after duration
            if (m_battleTimer > duration)
            {
                m_stateMachine.nextState = STATE_CLEANING_UP;
            }
        });

        m_stateMachine.register(STATE_CLEANING_UP, StateMachine.ON_ENTER, delegate ()
        {
            OnKilled();
        });

    }

    public void OnKilled()
    {
        ParticleEffectsMgr.instance.Play(TagEnum.decoy_tank_death, ec);
        m_decoyTrapEc.NotifyDecoyKilled();
    }

	public void FixedUpdate()
	{
        // The new sum goes through Util.FixedPoint before it is stored, and the state machine then
        // ticks with the updated time.
        m_battleTimer = Util.FixedPoint(m_battleTimer + Time.fixedDeltaTime);
        m_stateMachine.Tick();
	}
	
	public void OnAddToSimulation()
	{
		Main.GetInstance().aoeManager.RegisterAoeSource( ec, Config().possibleTargets, 0 ,  GetRange());
		// Duration is cached here; the active-state handlers pass it to each receiver's quick
		// march and use it as the end time.
		duration = GetDuration();
	}
	
	public void OnRemovedFromSimulation()
	{
		Main.GetInstance().aoeManager.UnregisterAoeSource( ec );
    }

	public float GetDuration()
	{
		return m_stats.Get(TagEnum.DURATION);
	}
	
	public int GetRange()
	{
		return m_stats.Get( TagEnum.RANGE );
	}
	
	public void SetDecoyTrapEc( EntityController decoyTrap)
	{
		this.m_decoyTrapEc = decoyTrap;
	}
	
	public void ActivateDecoy( EntityController parentEntity)
	{
		this.m_decoyTrapEc = parentEntity;
		// Sets nextState instead of calling the handlers directly; pulse is read here, before any
		// later tick uses it.
		this.m_stateMachine.nextState = STATE_ACTIVE;
		this.pulse = this.m_stats.Get(TagEnum.PULSE_RATE);
	}

}
