/*
 * Each recenter shifts every direct child by the same world-space offset, so that the combined
 * widget bounds center on this object's position along the chosen axes. Because of
 * ExecuteInEditMode, this also runs in the editor.
 */
using UnityEngine;

/// <summary>
/// Small script that centers the child transforms in the middle of the parent.
/// </summary>
[ExecuteInEditMode]
public class UICenterChildren : MonoBehaviour
{
	public enum Direction { None, Horizontal, Vertical, Both };
	
	public Direction direction = Direction.Both;
	/// <summary>
	/// everyFrame recenters on every Update, while repositionNow triggers a single recenter and
	/// clears itself.
	/// </summary>
	public bool everyFrame = true;
	public bool repositionNow = false;
	
	void Start () { Recenter(); }
	
	void Update()
	{
		if (everyFrame) Recenter();
		if (repositionNow)
		{
			repositionNow = false;
			Recenter();
		}
	}
	
	/// <summary>
	/// The offset is this object's position minus the bounds center; for example, at x 0 with a
	/// bounds center of 10, every child moves by -10 on x.
	/// </summary>
	void Recenter ()
	{
			if (direction != Direction.None)
		{
			Vector3 center = NGUIMath.CalculateAbsoluteWidgetBounds(transform).center;

			if (direction == Direction.Horizontal || direction == Direction.Both)
			{
				float x = transform.position.x - center.x;
				
				foreach (Transform t in transform)
				{
				    t.Translate(x, 0, 0, Space.World);
            	}
			}

			if (direction == Direction.Vertical || direction == Direction.Both)
			{
				float y = transform.position.y - center.y;
				
				foreach (Transform t in transform)
				{
				    t.Translate(0, y, 0, Space.World);
            	}
			}
		}
	}
}
