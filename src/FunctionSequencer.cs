/*
 * Runs a list of Actions one at a time in the order they were added. Go invokes the current
 * action. With no minimum interval the sequence moves on only when functionComplete is called.
 * With a positive interval a self-restarting coroutine invokes each next action after that delay.
 * After the last action the index wraps to 0, and when repeat is false the sequencer disables
 * itself at that point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

 public class FunctionSequencer : MonoBehaviour
{
    private int m_currentActionIdx = 0;
    private bool m_enabled = false;
    private ArrayList m_actions = new ArrayList();
    private bool m_repeat = true;
    /// <summary>
    /// At the default of 0, the sequence advances only through functionComplete calls.
    /// </summary>
    private float m_minTimeBetweenCalls;

    public void init()
    {
       
    }

    public void init(bool repeat)
    {
        this.m_repeat = repeat;
    }

    /// <summary>
    /// The waitForComplete argument is not stored.
    /// </summary>
    public void init(bool repeat, bool waitForComplete, float minTimeBetweenCalls)
    {
        this.m_repeat = repeat;
        this.m_minTimeBetweenCalls = minTimeBetweenCalls;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void addFunction(Action action)
    {
        m_actions.Add(action);
    }

    public void functionComplete()
    {
        StartCoroutine("functionCompleteCoroutine");
    }

    IEnumerator functionCompleteCoroutine()
    {
        m_currentActionIdx += 1;
        // For example, with 3 actions, finishing index 2 gives 3, which is above 2, so the index
        // wraps to 0. In non-repeat mode action 0 is not run again.
        if (m_currentActionIdx > (m_actions.Count-1))
        {
            m_currentActionIdx = 0;

            if (m_repeat == false)
            {
                m_enabled = false;
            }
        }

        if (m_enabled == true)
        {
            if (m_minTimeBetweenCalls > 0)
            {
                yield return new WaitForSeconds(m_minTimeBetweenCalls);

                // This check catches a Stop that arrives during the wait.
                if (m_enabled == false)
                    yield break;

                (m_actions[m_currentActionIdx] as Action).Invoke();

                // In timed mode each call of functionComplete starts an extra chain that also
                // advances the index.
                StartCoroutine("functionCompleteCoroutine");
            }
            else
            {
                // This yields before invoking, so the next action runs outside the caller's
                // functionComplete call.
                yield return new WaitForSeconds(0);

                (m_actions[m_currentActionIdx] as Action).Invoke();
            }
        }
    }

    public void Go()
    {
        // This covers an empty list.
        if (m_actions.Count <= m_currentActionIdx)
            return;

        // Calling Go while the sequencer is already running does nothing.
        if (m_enabled == false)
        {
            m_enabled = true;
            (m_actions[m_currentActionIdx] as Action).Invoke();

            if (m_minTimeBetweenCalls > 0)
            {
                StartCoroutine("functionCompleteCoroutine");
            }
        }


    }

    public void Stop()
    {
        // Stop leaves the index unchanged, so a later Go resumes from the current action.
        m_enabled = false;
    }
}
