using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Table whose rows grow leftward from the right edge: active children are laid out right to left
/// in rows of columns cells. Setting repositionNow lays them out on the next update.
/// </summary>
public class UITableRightAlign : MonoBehaviour
{
	public int columns = 0;
	public float cellWidth = 100f;
	public float cellHeight = 100f;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public bool repositionNow = false;

	void Start()
	{
		Reposition();
	}

	void LateUpdate()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}

	public void Reposition()
	{
		repositionNow = false;

		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf)
			{
				children.Add(child);
			}
		}

		// columns of 0 keeps every child on one row.
		for (int i = 0; i < children.Count; i++)
		{
			int column = columns > 0 ? i % columns : i;
			int row = columns > 0 ? i / columns : 0;
			float x = -(column * (cellWidth + padding.x * 2f) + padding.x);
			float y = -(row * (cellHeight + padding.y * 2f) + padding.y);
			children[i].localPosition = new Vector3(x, y, children[i].localPosition.z);
		}
	}
}
