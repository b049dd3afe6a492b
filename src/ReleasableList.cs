/*
 * Pairs a list with a release callback, so a using block hands it back: Dispose and Release both
 * call the callback with this wrapper.
 */
using System;
using System.Collections.Generic;

public class ReleasableList<T> : IDisposable
{
	private Action<ReleasableList<T>> mReleaseAction;
	
	public ReleasableList(List<T> list, Action<ReleasableList<T>> releaseAction) {
		mReleaseAction = releaseAction;
		List = list;
	}
	
	#region IDisposable implementation
	
	public List<T> List { 
		get;
		protected set;
	}
	
	public void Release()
	{
		mReleaseAction(this);
	}
		
	public void Dispose()
	{
		Release();
	}
	#endregion
}
