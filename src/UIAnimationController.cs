/*
 * Stores the callback given to Init and runs it whenever OnAnimationComplete is called; with no
 * callback set, the call does nothing.
 */
using System;
using UnityEngine;

public class UIAnimationController : MonoBehaviour
{
	System.Action mOnComplete;

	public void Init(Action onAnimationComplete)
	{
		mOnComplete = onAnimationComplete;
	}
	
	public void OnAnimationComplete()
	{
		if (null != mOnComplete)
		{
			mOnComplete();
		}
	}
	
}
