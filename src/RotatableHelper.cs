using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets a building face north, east, south or west (TagEnum n, e, s, w; north is the unrotated
/// footprint). Its footprint coordinates turn with it, and each saved base layout keeps the
/// orientation the building has in it.
/// </summary>
public class RotatableHelper
{
	private EntityController ec;

	private TagEnum m_orientation = TagEnum.n;

	private Dictionary<string, TagEnum> m_layoutOrientations = new Dictionary<string, TagEnum>();

	public RotatableHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public TagEnum GetOrientation()
	{
		return m_orientation;
	}

	public void SetOrientation(TagEnum orientation)
	{
		m_orientation = orientation;
	}

	private static string LayoutKey(int index, bool isWorldWar)
	{
		return (isWorldWar ? "ww" : "home") + index;
	}

	public TagEnum GetLayoutOrientation(int index, bool isWorldWar)
	{
		TagEnum orientation;
		return m_layoutOrientations.TryGetValue(LayoutKey(index, isWorldWar), out orientation) ? orientation : m_orientation;
	}

	public void SetLayoutOrientation(int index, bool isWorldWar, TagEnum orientation)
	{
		m_layoutOrientations[LayoutKey(index, isWorldWar)] = orientation;
	}

	public void CopyOrientation(int fromIndex, int toIndex, bool fromIsWorldWar, bool toIsWorldWar)
	{
		SetLayoutOrientation(toIndex, toIsWorldWar, GetLayoutOrientation(fromIndex, fromIsWorldWar));
	}

	/// <summary>
	/// Turns footprint-local coordinates clockwise by the orientation inside the footprint box, so
	/// east is a quarter turn, south a half turn and west three quarters. The input list is left
	/// as it is.
	/// </summary>
	public List<Vector2> RotateCoordinates(List<Vector2> coordinates)
	{
		int width = Mathf.RoundToInt(ec.isobody.box.x);
		int height = Mathf.RoundToInt(ec.isobody.box.y);
		List<Vector2> rotated = new List<Vector2>(coordinates.Count);
		foreach (Vector2 c in coordinates)
		{
			switch (m_orientation)
			{
			case TagEnum.e:
				rotated.Add(new Vector2(c.y, width - 1 - c.x));
				break;
			case TagEnum.s:
				rotated.Add(new Vector2(width - 1 - c.x, height - 1 - c.y));
				break;
			case TagEnum.w:
				rotated.Add(new Vector2(height - 1 - c.y, c.x));
				break;
			default:
				rotated.Add(c);
				break;
			}
		}
		return rotated;
	}
}
