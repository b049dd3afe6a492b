using System;
using System.Collections.Generic;

/// <summary>
/// A state machine with named states. Each state may have an enter, a tick and an exit action.
/// Setting nextState asks for a change; the next Tick leaves the current state, enters the new
/// one and then ticks it.
/// </summary>
public class StateMachine
{
	public const int ON_ENTER = 0;
	public const int ON_EXIT = 1;
	public const int ON_TICK = 2;

	public string currentState = null;
	public string nextState = null;

	// Names the machine's owner in the profiler while it ticks.
	public string profilerId = "StateMachine";

	private Dictionary<string, Action[]> m_states = new Dictionary<string, Action[]>();

	/// <summary>
	/// Declares a state with no actions.
	/// </summary>
	public void register(string state)
	{
		GetActions(state);
	}

	public void register(string state, int handler, Action action)
	{
		GetActions(state)[handler] = action;
	}

	public void Tick()
	{
		using (new ScopeProfiler(profilerId, ProfileCategory.GamePlay))
		{
			if (nextState != currentState)
			{
				Run(currentState, ON_EXIT);
				currentState = nextState;
				Run(currentState, ON_ENTER);
			}
			Run(currentState, ON_TICK);
		}
	}

	/// <summary>
	/// Runs the current state's enter action again.
	/// </summary>
	public void ReenterCurrentState()
	{
		Run(currentState, ON_ENTER);
	}

	private Action[] GetActions(string state)
	{
		Action[] actions;
		if (!m_states.TryGetValue(state, out actions))
		{
			actions = new Action[3];
			m_states[state] = actions;
		}
		return actions;
	}

	private void Run(string state, int handler)
	{
		Action[] actions;
		if (state != null && m_states.TryGetValue(state, out actions) && actions[handler] != null)
		{
			actions[handler]();
		}
	}
}
