/*
 * Keeps weighted objects in a min-heap, so PopBest returns the lowest weight first. m_heap holds
 * the tree in array order and m_indices records each object's slot by reference, which lets
 * UpdateOrAdd find an object already queued and sift it. Swap is the only place positions change,
 * so it keeps both collections in step.
 */
using System.Collections.Generic;

/// <summary>
/// A binary heap priority queue. The same sequence of calls always gives the same order, ties
/// included, so searches in a battle repeat exactly in its replay.
/// </summary>
public class BinaryTreePriorityQueue : APriorityQueue
{
	private List<IWeightedObject> m_heap = new List<IWeightedObject>();
	private Dictionary<IWeightedObject, int> m_indices = new Dictionary<IWeightedObject, int>(ReferenceEqualityComparer.Instance);

	public static BinaryTreePriorityQueue GetOne()
	{
		return new BinaryTreePriorityQueue();
	}

	public override void Add(IWeightedObject obj)
	{
		// An object already queued is not added twice; it goes through UpdateOrAdd with its
		// current weight, so its slot stays as it is.
		if (m_indices.ContainsKey(obj))
		{
			UpdateOrAdd(obj, obj.GetWeight());
			return;
		}
		m_heap.Add(obj);
		m_indices[obj] = m_heap.Count - 1;
		SiftUp(m_heap.Count - 1);
	}

	public override IWeightedObject PopBest()
	{
		if (m_heap.Count == 0)
		{
			return null;
		}
		IWeightedObject best = m_heap[0];
		int last = m_heap.Count - 1;
		// The last element moves to the root and sinks. With one element, Swap(0, 0) does nothing
		// and the heap ends up empty.
		Swap(0, last);
		m_heap.RemoveAt(last);
		m_indices.Remove(best);
		if (m_heap.Count > 0)
		{
			SiftDown(0);
		}
		return best;
	}

	public override void UpdateOrAdd(IWeightedObject obj, int newWeight)
	{
		int index;
		if (!m_indices.TryGetValue(obj, out index))
		{
			obj.SetWeight(newWeight);
			Add(obj);
			return;
		}
		int oldWeight = obj.GetWeight();
		obj.SetWeight(newWeight);
		if (newWeight < oldWeight)
		{
			SiftUp(index);
		}
		else if (newWeight > oldWeight)
		{
			SiftDown(index);
		}
	}

	public override int Count()
	{
		return m_heap.Count;
	}

	public override void Clear()
	{
		m_heap.Clear();
		m_indices.Clear();
	}

	private void SiftUp(int index)
	{
		while (index > 0)
		{
			int parent = (index - 1) / 2;
			// Equal weights stop the climb, so ties are never swapped. For example, index 5 has
			// parent (5-1)/2 = 2.
			if (m_heap[index].GetWeight() >= m_heap[parent].GetWeight())
			{
				break;
			}
			Swap(index, parent);
			index = parent;
		}
	}

	private void SiftDown(int index)
	{
		int count = m_heap.Count;
		while (true)
		{
			int left = index * 2 + 1;
			if (left >= count)
			{
				break;
			}
			int smallest = left;
			int right = left + 1;
			// The right child wins only when it is strictly lighter, so ties go to the left child.
			if (right < count && m_heap[right].GetWeight() < m_heap[left].GetWeight())
			{
				smallest = right;
			}
			if (m_heap[smallest].GetWeight() >= m_heap[index].GetWeight())
			{
				break;
			}
			Swap(index, smallest);
			index = smallest;
		}
	}

	private void Swap(int a, int b)
	{
		if (a == b)
		{
			return;
		}
		IWeightedObject objA = m_heap[a];
		IWeightedObject objB = m_heap[b];
		m_heap[a] = objB;
		m_heap[b] = objA;
		m_indices[objB] = a;
		m_indices[objA] = b;
	}
}
