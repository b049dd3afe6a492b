/**
 * Defines an automation state machine to control complex dependent automation actions
 * Functionally the state machine is used to repeat an action over the course of multiple frames. It relies on the forced repetition 
 * of a state and counters to force the state machine through a series of actions until the automation for the operation is complete
 *
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class AutomationStateMachine : MonoBehaviour {

    /// <summary>
    /// States are stored as plain Delegate and called through DynamicInvoke, so each registered
    /// function must take no arguments and return StateExecuteResult, or the call throws.
    /// </summary>
    public delegate StateExecuteResult delStateEvent();
    public struct StateExecuteResult
    {
        public bool m_success;
        public bool m_wasExecuted;
        public bool m_shouldRepeatStep;
        public bool m_bailOnFail;
        public int m_maxRetries;
        public int m_stepsRemaining;
    }

    public abstract void InitializeStates();

    private Dictionary<int, Delegate> m_states = new Dictionary<int, Delegate>();

    public AutomationStateMachine()
    {
        m_states = new Dictionary<int, Delegate>();
    }

    private void Awake()
    {
        m_lastFrame = Time.frameCount;
    }

    private int m_lastFrame = 0;
    protected int LastFrame { get { return m_lastFrame; } }

	private int m_inputFrameSkips = 0;
	protected int FrameSkips { set { m_inputFrameSkips = value; } }

    private int m_currentState = 0;
    protected int CurrentState { get { return m_currentState; } }

    private int m_stepCounter = 0;
    protected int StepCounter { get { return m_stepCounter; } }

    private int m_lastState = 0;
    protected int LastState { get { return m_lastState; } }

    private int m_retriesRemaining = 0;
    protected int RetriesLeft { get { return m_retriesRemaining; } }
    
    /// <summary>
    /// The first registration for a state number wins; a later AddState with the same number is
    /// ignored.
    /// </summary>
    public void AddState(int state, Delegate func)
    {
        if (!m_states.ContainsKey(state))
        {
            m_states.Add(state, func);
        }
    }

    public void SetState(int state)
    {
        m_currentState = state;
    }


    /// <summary>
    /// Runs the delegate registered for CurrentState; an unregistered state returns a default
    /// result with m_wasExecuted false. Success clears retries and loads StepCounter from
    /// m_stepsRemaining. A failure that asks to repeat loads m_maxRetries, and any other failure
    /// leaves the retry count as it was.
    /// </summary>
    public StateExecuteResult ExecuteCurrentState()
    {
        StateExecuteResult exec = new StateExecuteResult();
        Delegate state;
        if (m_states != null && m_states.TryGetValue(m_currentState, out state))
        {
            exec = (StateExecuteResult)state.DynamicInvoke();
            exec.m_wasExecuted = true;
            if (exec.m_success)
            {
                m_retriesRemaining = 0;
                m_stepCounter = exec.m_stepsRemaining;
            }
            else
            {
                if (exec.m_shouldRepeatStep)
                {
                    m_retriesRemaining = exec.m_maxRetries;
                }
            }
        }
        return exec;
    }
    
    /// <summary>
    /// Rewinds to the state UpdateAutomation last executed and spends one retry; with m_maxRetries
    /// 3, a failing step can be rerun three times before this returns false.
    /// </summary>
    public bool RepeatLastState()
    {
        bool repeated = false;
        if (m_retriesRemaining > 0)
        {
            m_currentState = m_lastState;
            m_retriesRemaining--;
            repeated = true;
        }
        return repeated;
    }

    /// <summary>
    /// Runs the current state only when more than FrameSkips frames have passed since the last run:
    /// with FrameSkips 2 and a run at frame 100, the next run is at frame 103. Awake seeds the last
    /// frame, so the first run also waits.
    /// </summary>
    public StateExecuteResult UpdateAutomation()
    {
        StateExecuteResult exec = new StateExecuteResult();
        var proposedFrame = Time.frameCount;
        
        if (Time.frameCount > (m_inputFrameSkips + m_lastFrame)) 
		{
			exec = ExecuteCurrentState();
			m_lastState = m_currentState;
			m_lastFrame = proposedFrame;
		}
        return exec;
    }
}
