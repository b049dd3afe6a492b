/*
 * Pools reference objects and tracks those handed out. Acquire moves an object, reused or newly
 * allocated, into the used list. Return resets an object and moves it back only if it is in that
 * list. ReturnAll resets every used object at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrackingPool<T> where T : class 
{
	private List<T> mUsed;
	private List<T> mAvailable;
	private Allocator mAllocator;
	private Resetter mResetter;

	public delegate T Allocator();
	public delegate void Resetter(T t);
	
	public TrackingPool(Allocator allocator, Resetter resetter) {
		mUsed = new List<T>();
		mAvailable = new List<T>();
		mAllocator = allocator;
		mResetter = resetter;
	}
	
	public int UsedCount {
		get {
			return mUsed.Count;
		}
	}
	
	public int AvailableCount {
		get {
			return mAvailable.Count;
		}
	}
	
	public void Reset() {
		mUsed.Clear();
		mAvailable.Clear();
	}

	public void MakeAvailable(int count) {

		mAvailable.Capacity = Math.Max(mAvailable.Count, mAvailable.Count + count);
		
		for (int i = 0; i < count; ++i) {		
			mAvailable.Add(mAllocator());
		}
	}
	
	public T Acquire() {
		
		T t = mAvailable.Count > 0 ? mAvailable.RemoveLast() : mAllocator();

		mUsed.Add(t);
		
		return t;
	}
	
	public void Return(T t) {
		
		
		if (t == null) {
			Debug.LogError("Attempting to release a null object.");
			return;
		}
		
		// An object not in the used list, including one already returned, is logged and left
		// untouched, so a double return cannot list it twice.
		int index = mUsed.IndexOf(t);
		
		if (index != -1) {		
			// Call the reset method
			mResetter(t);
			
			// Remove the released object from the used list
			mUsed.RemoveAndReplaceWithLast(index);
			
			// Add the released object to the available list
			mAvailable.Add(t);
		}
		else {
			Debug.LogError("Attempting to release an object not in the used list.");
		}
	}
	
	public void ReturnAll() {
		
		// Every used object is reset first, then the whole used list is moved to available in one
		// AddRange.
		for (int i = 0, count = mUsed.Count; i < count; ++i) {
			T t = mUsed[i];
			mResetter(t);
		}
		
		mAvailable.AddRange(mUsed);
		mUsed.Clear();
	}
}
