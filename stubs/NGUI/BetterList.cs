// Stand-in for the NGUI plug-in: BetterList, a growable array whose buffer and size are open to the caller.
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A growable array whose buffer and size callers use directly; Clear only resets size.
/// </summary>
public class BetterList<T> : IEnumerable<T>
{
	public delegate int CompareFunc(T left, T right);

	public T[] buffer;
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	void Grow()
	{
		int max = buffer == null ? 32 : buffer.Length << 1;
		T[] next = new T[max];
		if (buffer != null && size > 0) System.Array.Copy(buffer, next, size);
		buffer = next;
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		buffer[size++] = item;
	}

	public void Insert(int index, T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		if (index < 0 || index >= size)
		{
			Add(item);
			return;
		}
		System.Array.Copy(buffer, index, buffer, index + 1, size - index);
		buffer[index] = item;
		size++;
	}

	public int IndexOf(T item)
	{
		if (buffer == null) return -1;
		EqualityComparer<T> eq = EqualityComparer<T>.Default;
		for (int i = 0; i < size; i++)
			if (eq.Equals(buffer[i], item)) return i;
		return -1;
	}

	public bool Contains(T item)
	{
		return IndexOf(item) >= 0;
	}

	public bool Remove(T item)
	{
		int i = IndexOf(item);
		if (i < 0) return false;
		RemoveAt(i);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (buffer == null || index < 0 || index >= size) return;
		size--;
		System.Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	public void Clear()
	{
		size = 0;
	}

	/// <summary>
	/// A fresh copy, unlike NGUI, which trims buffer to size and returns buffer itself.
	/// </summary>
	public T[] ToArray()
	{
		T[] result = new T[size];
		if (size > 0) System.Array.Copy(buffer, result, size);
		return result;
	}

	// Sorts in place; items that compare equal keep their order.
	public void Sort(CompareFunc comparer)
	{
		if (size < 2) return;
		List<KeyValuePair<int, T>> items = new List<KeyValuePair<int, T>>(size);
		for (int i = 0; i < size; i++) items.Add(new KeyValuePair<int, T>(i, buffer[i]));
		items.Sort((a, b) =>
		{
			int c = comparer(a.Value, b.Value);
			return c != 0 ? c : a.Key.CompareTo(b.Key);
		});
		for (int i = 0; i < size; i++) buffer[i] = items[i].Value;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; i++) yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
