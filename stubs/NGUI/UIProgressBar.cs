// Stand-in for the NGUI plug-in: UIProgressBar, UISlider and UIScrollBar, a value from 0 to 1 with onChange callbacks (nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	// The bar whose onChange callbacks are running.
	public static UIProgressBar current;

	[SerializeField] protected float mValue = 1f;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value
	{
		get { return mValue; }
		set
		{
			float before = mValue;
			mValue = Mathf.Clamp01(value);
			if (before != mValue) OnValueChanged();
		}
	}

	protected virtual void OnValueChanged()
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = null;
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
	[SerializeField] float mSize = 1f;

	// The share of the content that the view shows, 0 to 1.
	public float barSize
	{
		get { return mSize; }
		set { mSize = Mathf.Clamp01(value); }
	}
}
