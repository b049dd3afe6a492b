/*
 * Keeps items with comparable priorities in a list, plus a dictionary from each item to its list
 * entry. Contains, Remove and PriorityOf look items up by key, while Peek and Dequeue take the
 * lowest priority first. Writes only set a dirty flag, and the list is sorted on the next Peek or
 * Dequeue, so a run of Enqueues costs one sort. Items act as dictionary keys, so each may be
 * queued once. Enumeration walks a copy of the list in its current order, which matches priority
 * order only after a sort.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PriorityQueue<T1, T2> : IEnumerable<T1> where T2 : System.IComparable
{
	private readonly Dictionary<T1, PriorityQueueItem<T1, T2>> _dictionary;
	private readonly List<PriorityQueueItem<T1, T2>> _items;
	/// <summary>
	/// Set by Enqueue and Remove, cleared by LazySort.
	/// </summary>
	private bool _dirty;

	#region Constructor
	public PriorityQueue()
	{
		_items = new List<PriorityQueueItem<T1, T2>>();
		_dictionary = new Dictionary<T1, PriorityQueueItem<T1, T2>>();
	}
	#endregion

	#region Properties
	public int Count
	{
		get { return _items.Count; }
	}
	public bool Empty
	{
		get { return (Count == 0); }
	}
	#endregion

	#region IEnumerable Implementation
	public IEnumerator<T1> GetEnumerator()
	{
		return new PriorityQueueItemEnumerator<T1, T2>(_items);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
	#endregion

	#region Methods
	public T1 Peek()
	{
		LazySort();
		try
		{
			// On an empty queue index 0 throws, and the catch turns that into default(T1) instead
			// of an exception.
			return _items[0].Item;
		}
		catch (System.ArgumentOutOfRangeException) { return default(T1); }
	}

	public void Enqueue(T1 item, T2 priority)
	{
		// Default items are refused because Contains treats default as absent.
		if (object.Equals(item, default(T1))) { throw new System.ArgumentNullException(); }

		PriorityQueueItem<T1, T2> weightedItem = new PriorityQueueItem<T1, T2>(item, priority);

		_items.Add(weightedItem);
		_dictionary.Add(item, weightedItem);
		_dirty = true;
	}

	public T1 Dequeue()
	{
		LazySort();
		try
		{
			T1 item = _items[0].Item;
			_items.RemoveAt(0);
			_dictionary.Remove(item);
			return item;
		}
		catch (System.ArgumentOutOfRangeException) { return default(T1); }
	}

	public void Clear()
	{
		for (int i = 0; i < this.Count; i++)
		{
			Dequeue();
		}
		_items.Clear();
		_dictionary.Clear();
	}

	public bool Contains(T1 item)
	{
		if (object.Equals(item, default(T1))) { return false; }
		return _dictionary.ContainsKey(item);
	}

	public void Remove(T1 item)
	{
		if (object.Equals(item, default(T1))) { throw new System.ArgumentNullException(); }
		if (!Contains(item)) { throw new System.ArgumentException(); }
		var weightedItem = _dictionary[item];
		_items.Remove(weightedItem);
		_dictionary.Remove(item);
		_dirty = true;
	}

	public void ChangePriority(T1 item, T2 priorty)
	{
		if (!Contains(item)) { throw new System.ArgumentException(); }
		// The item is re-added at the end and marked dirty, so its new priority takes effect at
		// the next sort.
		Remove(item);
		Enqueue(item, priorty);
	}

	public T2 PriorityOf(T1 item)
	{
		if (object.Equals(item, default(T2))) { throw new System.ArgumentNullException(); }
		if (!Contains(item)) { throw new System.ArgumentException(); }
		return _dictionary[item].Priority;
	}
	#endregion

	#region Helpers
	private void LazySort()
	{
		if (!_dirty) { return; }
		// Ascending: priorities 5, 1, 3 become 1, 3, 5, and Dequeue returns the item with 1.
		// List.Sort is not stable, so equal priorities may come out in any order.
		_items.Sort((x, y) => x.Priority.CompareTo(y.Priority));
		_dirty = false;
	}
	#endregion
}

#region PriorityQueueItem
internal class PriorityQueueItem<T1, T2>
{
	#region Constructor
	public PriorityQueueItem(T1 item, T2 priority)
	{
		Item = item;
		Priority = priority;
	}
	#endregion

	#region Properties
	public T1 Item { get; private set; }
	public T2 Priority { get; private set; }
	#endregion    
}
#endregion

#region PriorityQueueItemEnumerator
internal class PriorityQueueItemEnumerator<T1, T2> : IEnumerator<T1>
{
	private List<PriorityQueueItem<T1, T2>> _priorityQueueItems;
	/// <summary>
	/// -1 is before the first element, so MoveNext must run before Current is read.
	/// </summary>
	private int _position = -1;

	#region Constructor
	public PriorityQueueItemEnumerator(IEnumerable<PriorityQueueItem<T1, T2>> priorityQueueItems)
	{
		// Copying means changes to the queue after GetEnumerator don't affect this iteration.
		_priorityQueueItems = priorityQueueItems.ToList();
	}
	#endregion

	#region IEnumerator implementation
	public bool MoveNext()
	{
		_position++;
		return (_position < _priorityQueueItems.Count);
	}

	public void Reset()
	{
		_position = -1;
	}

	public T1 Current
	{
		get
		{
			try
			{
				return _priorityQueueItems.ElementAt(_position).Item;
			}
			catch (System.IndexOutOfRangeException)
			{
				throw new System.InvalidOperationException();
			}
		}
	}

	object IEnumerator.Current
	{
		get { return Current; }
	}

	public void Dispose() //IDisposable implementation
	{
		// Drops the copied list; the enumerator can't be used after disposal.
		_priorityQueueItems = null;
	}
	#endregion
}
#endregion
