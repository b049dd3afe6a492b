/*
 * Pools reference objects without tracking who holds them. Acquire takes the most recently
 * returned object, or allocates one when the pool is empty; Return resets an object and adds it
 * back. Reset drops the available objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SimplePool<T> where T : class 
{
	private List<T> mAvailable;
	private Allocator mAllocator;
	private Resetter mResetter;

	public delegate T Allocator();
	public delegate void Resetter(T t);
	
	public SimplePool(Allocator allocator, Resetter resetter) {
		mAvailable = new List<T>();
		mAllocator = allocator;
		mResetter = resetter;
	}
	
	public int AvailableCount {
		get {
			return mAvailable.Count;
		}
	}
	
	public void Reset() {
		mAvailable.Clear();
	}

	public void MakeAvailable(int count) {

		// Capacity only grows: a count of -2 leaves it at Count, and the loop then adds nothing.
		mAvailable.Capacity = Math.Max(mAvailable.Count, mAvailable.Count + count);
	
		for (int i = 0; i < count; ++i) {		
			mAvailable.Add(mAllocator());
		}
	}
	
	public T Acquire() {

		T t = mAvailable.Count > 0 ? mAvailable.RemoveLast() : mAllocator();

		return t;
	}
	
	public void Return(T t) {
		
		
		// A null is logged and ignored. There is no duplicate check, so returning an object twice
		// lists it twice.
		if (t == null) {
			Debug.LogError("Attempting to release a null object.");
			return;
		}
		
		// Call the reset method
		mResetter(t);
			
		// Add the released object to the available list
		mAvailable.Add(t);
	}

	
}
