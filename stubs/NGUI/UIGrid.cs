// Stand-in for the NGUI plug-in: UIGrid, which places its children in cells of a fixed size when repositioned.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public delegate void OnReposition();

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	// Cells per line before a new line starts (0: one line).
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	// Inactive children take no cell.
	public bool hideInactive = true;
	// Set to lay the grid out on its next update.
	public bool repositionNow = false;

	[System.NonSerialized] public OnReposition onReposition;
	[System.NonSerialized] public System.Comparison<Transform> onCustomSort;

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	// The children that take a cell, in the order the grid sorts them.
	public List<Transform> GetChildList()
	{
		Transform t = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (hideInactive && !NGUITools.GetActive(child.gameObject)) continue;
			list.Add(child);
		}
		System.Comparison<Transform> cmp = null;
		if (sorting == Sorting.Alphabetic) cmp = SortByName;
		else if (sorting == Sorting.Horizontal) cmp = SortHorizontal;
		else if (sorting == Sorting.Vertical) cmp = SortVertical;
		else if (sorting == Sorting.Custom) cmp = onCustomSort;
		if (cmp != null) StableSort(list, cmp);
		return list;
	}

	static void StableSort(List<Transform> list, System.Comparison<Transform> cmp)
	{
		List<KeyValuePair<int, Transform>> items = new List<KeyValuePair<int, Transform>>(list.Count);
		for (int i = 0; i < list.Count; i++) items.Add(new KeyValuePair<int, Transform>(i, list[i]));
		items.Sort((a, b) =>
		{
			int c = cmp(a.Value, b.Value);
			return c != 0 ? c : a.Key.CompareTo(b.Key);
		});
		for (int i = 0; i < list.Count; i++) list[i] = items[i].Value;
	}

	public static int SortByName(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }

	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }

	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	// Lays the children out: the first cell at the grid's origin, lines running right (Horizontal) or
	// down (Vertical); the pivot then shifts the whole block so that point of it sits at the origin.
	public virtual void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int x = 0, y = 0, maxX = 0, maxY = 0;
		Vector3[] positions = new Vector3[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			float depth = list[i].localPosition.z;
			positions[i] = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
		if (pivot != UIWidget.Pivot.TopLeft && list.Count > 0)
		{
			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			int cols = arrangement == Arrangement.Horizontal ? maxX : maxY;
			int rows = arrangement == Arrangement.Horizontal ? maxY : maxX;
			float fx = Mathf.Lerp(0f, cols * cellWidth, po.x);
			float fy = Mathf.Lerp(-rows * cellHeight, 0f, po.y);
			for (int i = 0; i < positions.Length; i++)
			{
				positions[i].x -= fx;
				positions[i].y -= fy;
			}
		}
		for (int i = 0; i < list.Count; i++) list[i].localPosition = positions[i];
		if (onReposition != null) onReposition();
	}
}
