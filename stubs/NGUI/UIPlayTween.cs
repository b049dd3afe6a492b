// Stand-in for the NGUI plug-in: UIPlayTween, which plays the tweens of a target object when its own object is clicked.
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
	// The object whose tweens are played (this object if not set).
	public GameObject tweenTarget;
	// Only tweens of this group are played.
	public int tweenGroup = 0;
	public bool includeChildren = false;
	// Tweens start again from their beginning.
	public bool resetOnPlay = false;

	void OnClick()
	{
		if (enabled) Play(true);
	}

	public void Play(bool forward)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		// Tweens on an inactive object are not played.
		if (!NGUITools.GetActive(go)) return;
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		foreach (UITweener tw in tweens)
		{
			if (tw.tweenGroup != tweenGroup) continue;
			tw.Play(forward);
			if (resetOnPlay) tw.ResetToBeginning();
		}
	}
}
