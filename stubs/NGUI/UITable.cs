// Stand-in for the NGUI plug-in: UITable, which places its children in rows and columns sized by their widgets.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public delegate void OnReposition();

	// Children per row (0: one column, a row each).
	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	// Space around each child.
	public Vector2 padding = Vector2.zero;
	// Set to lay the table out on its next update.
	public bool repositionNow = false;

	[System.NonSerialized] public OnReposition onReposition;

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
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}

	// With includeChildTables, the tables below this one are laid out first (deepest first), so this
	// one sees their new sizes.
	public void Reposition(bool includeChildTables)
	{
		if (includeChildTables)
		{
			UITable[] tables = GetComponentsInChildren<UITable>();
			for (int i = tables.Length - 1; i >= 0; i--)
				if (tables[i] != this) tables[i].Reposition();
		}
		Reposition();
	}

	// Each child's widgets are measured; a column is as wide as its widest child and a row as tall as its
	// tallest. The children's top-left corners go to their cells' top-left corners, rows running down
	// (or up) from the table's origin.
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int count = list.Count;
		int cols = columns > 0 ? columns : 1;
		int rows = (count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[Mathf.Max(rows, 1)];
		for (int i = 0; i < count; i++)
		{
			Transform child = list[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child, !hideInactive);
			Vector3 scale = child.localScale;
			b.min = Vector3.Scale(b.min, scale);
			b.max = Vector3.Scale(b.max, scale);
			bounds[i] = b;
			int c = i % cols, r = i / cols;
			colWidth[c] = Mathf.Max(colWidth[c], b.size.x + padding.x * 2f);
			rowHeight[r] = Mathf.Max(rowHeight[r], b.size.y + padding.y * 2f);
		}
		float y = 0f;
		for (int r = 0; r < rows; r++)
		{
			float x = 0f;
			for (int c = 0; c < cols; c++)
			{
				int i = r * cols + c;
				if (i >= count) break;
				Transform child = list[i];
				Bounds b = bounds[i];
				Vector3 pos = child.localPosition;
				pos.x = x + padding.x - b.min.x;
				if (direction == Direction.Down) pos.y = -y - padding.y - b.max.y;
				else pos.y = y + padding.y - b.min.y;
				child.localPosition = pos;
				x += colWidth[c];
			}
			y += rowHeight[r];
		}
		if (onReposition != null) onReposition();
	}
}
