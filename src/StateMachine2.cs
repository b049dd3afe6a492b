using System;

/// <summary>
/// The StateMachine with numbered states 0..count-1 kept in an array. Each state may have an
/// enter, an exit and an update action; a change asked for through nextState happens on the next
/// Tick, which then updates the new state.
/// </summary>
public class StateMachine2
{
	public enum Handler
	{
		Enter = 0,
		Exit = 1,
		Update = 2
	}

	public const int STATE_DO_ENTER = (int)Handler.Enter;
	public const int STATE_DO_EXIT = (int)Handler.Exit;
	public const int STATE_DO_UPDATE = (int)Handler.Update;

	public int currentState = -1;
	public int nextState = -1;

	private Action[,] m_actions;

	public StateMachine2(int numStates)
	{
		m_actions = new Action[numStates, 3];
	}

	public void register(int state, Handler handler, Action action)
	{
		register(state, (int)handler, action);
	}

	public void register(int state, int handler, Action action)
	{
		m_actions[state, handler] = action;
	}

	public void Tick()
	{
		if (nextState != currentState)
		{
			Run(currentState, STATE_DO_EXIT);
			currentState = nextState;
			Run(currentState, STATE_DO_ENTER);
		}
		Run(currentState, STATE_DO_UPDATE);
	}

	/// <summary>
	/// Runs the current state's enter action again.
	/// </summary>
	public void ReenterCurrentState()
	{
		Run(currentState, STATE_DO_ENTER);
	}

	private void Run(int state, int handler)
	{
		if (state >= 0 && state < m_actions.GetLength(0) && m_actions[state, handler] != null)
		{
			m_actions[state, handler]();
		}
	}
}
