using UnityEngine;

/// <summary>
/// Base of the train windows that slide in and out beside each other from the train navigation
/// (mercenaries, generals, spells). The tweens on tweenContainer are looked up only when sliding
/// is switched on.
/// </summary>
public class TrainSlideWinController : MonoBehaviour
{
	public GameObject tweenContainer;

	private TweenPosition[] tweens;

	protected void InitSlides()
	{
		if (tweenContainer != null && GlobalVars.TrainNavSlide)
		{
			tweens = tweenContainer.GetComponents<TweenPosition>();
		}
	}

	/// <summary>
	/// Tween 0 slides on from the right, 1 off to the right, 2 on from the left, 3 off to the left.
	/// Without tweens (sliding off, or no container) an Off slide still reports it has finished.
	/// </summary>
	public void SlideRightOn(System.Action onFinished = null)
	{
		Slide(0, onFinished, false);
	}

	public void SlideRightOff(System.Action onFinished = null)
	{
		Slide(1, onFinished, true);
	}

	public void SlideLeftOn(System.Action onFinished = null)
	{
		Slide(2, onFinished, false);
	}

	public void SlideLeftOff(System.Action onFinished = null)
	{
		Slide(3, onFinished, true);
	}

	private void Slide(int index, System.Action onFinished, bool finishWithoutTweens)
	{
		if (tweens != null && tweens.Length > index)
		{
			tweens[index].ResetToBeginning();
			tweens[index].enabled = true;
			tweens[index].SetOnFinished(new EventDelegate.Callback(() =>
			{
				if (onFinished != null)
				{
					onFinished();
				}
			}));
		}
		else if (finishWithoutTweens && onFinished != null)
		{
			onFinished();
		}
	}
}
