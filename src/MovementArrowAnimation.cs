using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Shows a short marker at the screen point a unit was ordered to move to: it drops in and is
/// destroyed when the drop is over.
/// </summary>
public class MovementArrowAnimation
{
	private const float DROP_HEIGHT = 30f;
	private const float DURATION = 0.5f;

	public MovementArrowAnimation(Vector3 screenPosition)
	{
		GameObject arrow = new GameObject("MovementArrow");
		arrow.transform.position = screenPosition + new Vector3(0f, DROP_HEIGHT, 0f);
		HOTween.To(arrow.transform, DURATION, new TweenParms().Prop("position", screenPosition));
		Object.Destroy(arrow, DURATION);
	}
}
