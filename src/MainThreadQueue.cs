using System;
using System.Collections.Generic;

/// <summary>
/// Work handed over from other threads to run on the main thread; Main's frame update calls
/// Execute, which runs everything queued so far in order.
/// </summary>
public static class MainThreadQueue
{
	private static readonly Queue<Action> s_actions = new Queue<Action>();

	public static void Enqueue(Action action)
	{
		lock (s_actions)
		{
			s_actions.Enqueue(action);
		}
	}

	public static void Execute()
	{
		while (true)
		{
			Action action;
			lock (s_actions)
			{
				if (s_actions.Count == 0)
				{
					return;
				}
				action = s_actions.Dequeue();
			}
			action();
		}
	}
}
