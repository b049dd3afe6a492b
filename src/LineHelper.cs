using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks the points of a straight line from one map point to another, step apart along the longer
/// axis, both ends included; the shorter axis follows the line and is rounded to whole steps. The
/// walkers are pooled: GetOne hands one out and PutOneBack returns it.
/// </summary>
public class LineHelper
{
	private static Stack<LineHelper> s_pool = new Stack<LineHelper>();

	private Vector3 m_from;

	private Vector3 m_delta;

	private float m_step;

	private int m_count;

	private int m_index;

	public static LineHelper GetOne(Vector3 from, Vector3 to, float step)
	{
		LineHelper line = s_pool.Count > 0 ? s_pool.Pop() : new LineHelper();
		line.Init(from, to, step);
		return line;
	}

	public static void PutOneBack(LineHelper line)
	{
		if (line != null && !s_pool.Contains(line))
		{
			s_pool.Push(line);
		}
	}

	private void Init(Vector3 from, Vector3 to, float step)
	{
		m_from = from;
		m_delta = to - from;
		m_step = step > 0f ? step : 1f;
		float longest = Mathf.Max(Mathf.Abs(m_delta.x), Mathf.Abs(m_delta.y));
		int steps = Mathf.RoundToInt(longest / m_step);
		m_count = steps + 1;
		m_index = 0;
	}

	public bool Done()
	{
		return m_index >= m_count;
	}

	public Vector3 Next()
	{
		float t = m_count > 1 ? (float)m_index / (m_count - 1) : 0f;
		m_index++;
		Vector3 point = m_from + m_delta * t;
		point.x = m_from.x + Mathf.Round((point.x - m_from.x) / m_step) * m_step;
		point.y = m_from.y + Mathf.Round((point.y - m_from.y) / m_step) * m_step;
		return point;
	}
}
