using System;
using System.Collections.Generic;

/// <summary>
/// Pool of reusable objects that hands its free ones back to memory on request: Release returns
/// an object (and clears the caller's reference), ReleaseFreeObjects drops the free ones,
/// disposing those that hold resources.
/// </summary>
public class ReleasePool<T> where T : class
{
	private List<T> mAvailable;
	private Allocator mAllocator;

	public delegate T Allocator();

	public ReleasePool(Allocator allocator)
	{
		mAvailable = new List<T>();
		mAllocator = allocator;
	}

	public T Acquire()
	{
		if (mAvailable.Count > 0)
		{
			T t = mAvailable[mAvailable.Count - 1];
			mAvailable.RemoveAt(mAvailable.Count - 1);
			return t;
		}
		return mAllocator();
	}

	public void Release(ref T t)
	{
		if (t != null)
		{
			mAvailable.Add(t);
			t = null;
		}
	}

	public void ReleaseFreeObjects()
	{
		foreach (T t in mAvailable)
		{
			IDisposable disposable = t as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
		mAvailable.Clear();
	}
}
