/*
 * Spawns floating text labels from a UI prefab above a screen point or an entity's position. Each
 * label rises 100 units over three seconds. A sequence waits two seconds, fades the label's alpha
 * to zero over one second, then takes it out of the shared list and destroys it. The public
 * overloads default to white text at size 50.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween;

public static class BubbleText
{
	private static readonly Color DEFAULT_COLOR = Color.white;
	private const float DEFAULT_SIZE = 50.0f;
	private const int Y_OFFSET = 200;
	private const int Y_ANIM_DISTANCE = 100;
	public static List<GameObject> controllers = new List<GameObject>();
	
	private static void Fire(string text, Vector3 location, Color color, float size)
	{
		// The label is lifted 200 above the given point and z is fixed at 100, so (300, 400)
		// becomes (300, 600, 100).
		location = new Vector3(location.x, location.y + Y_OFFSET, 100.0f);

		GameObject go = GameObject.Instantiate(WinMgr.GetInstance().uiPrefabs.bubbleText) as GameObject;
		if (go == null) return;

		go.SetActive(true);
		go.transform.position = location;

		var controller = go.GetComponent<BubbleTextController>();
		// An object missing its controller or label is destroyed before it is added to the list,
		// so the list holds only fully set-up bubbles.
		if (controller == null) {
			GameObject.Destroy(go);
			return;
		}

		var label = controller.Label;
		if (label == null) {
			GameObject.Destroy(go);
			return;
		}

		label.color = color;
		label.text = text;
		// The size is truncated to an int, so 50.0 becomes 50.
		label.fontSize = (int)size;

		// Each bubble stays in this list until its fade sequence completes.
		controllers.Add(go);

		//make this move up
		HOTween.To(go.AddComponent<TweenHandles>(), 3.0f, 
		           new TweenParms()
		           		.Prop("y", go.transform.position.y + Y_ANIM_DISTANCE));
		
		//Using a sequence, start a secondary tweener which will drive the alpha on the labels
		TweenHandles fadeTweenHandles = label.gameObject.AddComponent<TweenHandles>();
		// The fade ends at three seconds (2 + 1), the same time as the rise. Cleanup then kills
		// the fade tween and destroys the object.
		Sequence fadeOutSequence = new Sequence(new SequenceParms()
				.OnComplete(delegate()
					{
						controllers.Remove(go);
						HOTween.Kill(fadeTweenHandles);
						GameObject.Destroy(go);
					}));
		
		//delay fade out for 2 seconds, then fade for a second before destroying self
		fadeOutSequence.AppendInterval(2.0f);
		fadeOutSequence.Append(HOTween.To(fadeTweenHandles, 1.0f, 
		                                  new TweenParms()
		                                      .Prop("alpha_UILabel", 0f)));
		
		fadeOutSequence.Play();
	}

	public static void Fire(string text, Vector3 location)
	{
		Fire(text, location, DEFAULT_COLOR, DEFAULT_SIZE);
	}

	private static void Fire(string text, EntityController obj, Color color, float size)
	{
		// Converts the entity's iso position to screen space before the offset is applied.
		Vector3 location = IsoTransform.iso2Screen (obj.isobody.position);
		Fire(text, location, color, size);
	}

	public static void Fire(string text, EntityController obj, Color color)
	{
		Fire(text, obj, color, DEFAULT_SIZE);
	}
	
	public static void Fire(string text, EntityController obj)
	{
		Fire(text, obj, DEFAULT_COLOR, DEFAULT_SIZE);
	}
}
