/*
 * Runs callbacks after a delay measured in fixed-update steps. A delay in seconds is rounded up to
 * whole steps. Tick, called once per fixed step, counts each action down, then fires and removes
 * the ones that reach zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ActionIconData
{
  public string title;
  public string id;
  public float cost;
  public TagEnum costType;
  public int citizensConsumed;
  public double time;
  public CanDoDelegate canDo;
  public bool showOnMove;
  public string icon;
  public Action action;
  public EntityController ent;
  public bool showDiscount;
  public bool wasUpdated;
}

public struct ScheduledAction
{
    public ScheduledAction(float seconds, Action onComplete)
    {
        // Example: 0.05 seconds with a 0.02 step gives ceil(2.5) = 3 ticks. A zero or negative
        // delay fires on the next Tick.
        fixedUpdatesBeforeComplete = (int)Mathf.Ceil(seconds / Time.fixedDeltaTime);
        this.onComplete = onComplete;
    }
    public int fixedUpdatesBeforeComplete;
    public Action onComplete;
}

public class ActionScheduler
{
    private List<ScheduledAction> actions;

    public ActionScheduler()
    {
        actions = new List<ScheduledAction>();
    }

    public void Add(float time, Action action)
    {
        actions.Add(new ScheduledAction(time, action));
    }

    public void Reset()
    {
        actions.Clear();
    }

    public void Tick()
    {
        // The loop runs backwards so that RemoveAt does not shift entries that have not been
        // visited yet.
        for(int i = actions.Count - 1; i >= 0; i--)
        {
            var a = actions[i];
            a.fixedUpdatesBeforeComplete -= 1;
            if (a.fixedUpdatesBeforeComplete <= 0)
            {
                a.onComplete();
                actions.RemoveAt(i);
            }
            else
            {
                // ScheduledAction is a struct, so the lowered count must be written back into the
                // list.
                actions[i] = a;
            }
        }
    }
}
