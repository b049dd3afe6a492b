/*
 * Runs queued actions on a fixed set of worker threads. Start launches a dispatcher thread that
 * polls the shared action queue about every millisecond and hands one action at a time to each
 * ThreadPoolThread that reports itself available; each of those starts its own polling thread on
 * its first Enqueue. Busy and Wait let a caller block until the queue is empty and no worker holds
 * work. Terminate or Dispose clears Alive, after which the dispatcher's loop ends, it stops every
 * worker and it nulls the pool, the queue and itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;

public class CALLALIOThreadPool : IDisposable {

	//Limit max threads count to the number of combined cores of the CPU on the device:
	private List<ThreadPoolThread> pool;
	private Thread worker;
	private Queue<Action> actions;
	public bool Alive { get; private set; }
	private readonly object LOCK = new object();
	/// <summary>
	/// True while actions wait in the queue or any worker is running or holding one; false once
	/// teardown has nulled the pool or the queue.
	/// </summary>
	public bool Busy {
		get {
			lock(LOCK) {
				if(!Alive || pool == null || actions == null) {
					return false;
				}
				//One of the threads in the pool is busy:
				if(actions.Count > 0) { return true; }
				for(int i = 0; i < pool.Count; i++) {
					ThreadPoolThread t = pool[i];
					if(!t.Available) { 
						return true; 
					}
				}
				return false;
			}
		}
	}

	public CALLALIOThreadPool(int maxThreads = -1) {
		// A negative maxThreads means one worker per logical processor, and 0 is raised to 1, so
		// -1 on an eight-processor device gives eight workers.
		maxThreads = Mathf.Clamp((maxThreads < 0 ? Environment.ProcessorCount : maxThreads), 1, int.MaxValue);
		this.actions = new Queue<Action>();
		this.pool = new List<ThreadPoolThread>(maxThreads);
		for(int i = 0; i < maxThreads; i++) {
			pool.Add(new ThreadPoolThread());
		}
	}
	public void Enqueue(Action action) {
		lock(LOCK) {
			this.actions.Enqueue(action);
		}
	}
	public void Start() {
		// A second Start call is ignored while the dispatcher exists.
		if(worker != null) { 
			return; 
		}
		Alive = true;
		worker = new Thread(() => {
			while(Alive) {
				lock(LOCK) {
					if(actions.Count > 0) {
						// Only available workers get an action, at most one each per pass; the
						// break stops handing out once the queue is drained, so Dequeue is never
						// reached on an empty queue.
						for(int i = 0; i < pool.Count; i++) {
							ThreadPoolThread t = pool[i];
							if(t.Available) {
								Action action = actions.Dequeue();
								t.Enqueue(action);
								if(actions.Count == 0) {
									break;
								}
							}
						}
					}
				}
				Thread.Sleep(1);
			}
			DisposeInternal();
		}); 
		worker.Start();
	}
	public void Terminate() {
		Alive = false;
	}
	public void Wait(int intervalCycle = 100) {
		intervalCycle = Mathf.Clamp(intervalCycle, 1, int.MaxValue);
		while(this.Busy) {
			Thread.Sleep(intervalCycle);
		}
	}

	public void Dispose() {
		Alive = false;
	}
	private void DisposeInternal() {
		lock(LOCK) {
			Alive = false;
			foreach(ThreadPoolThread t in pool) {
				t.Terminate();
			}
			pool = null;
			actions = null;
			worker = null;
		}
	}
}
public class ThreadPoolThread : IDisposable {

	/// <summary>
	/// Unavailable while an action runs or waits in this worker's own queue, which is what lets the
	/// dispatcher keep each worker to a single action.
	/// </summary>
	public bool Available {
		get {
			lock(LOCK) {
				return action == null && (actions == null || actions.Count == 0);
			}
		}
	}
	private Thread thread;
	public bool Alive { get; private set; }
	private Queue<Action> actions;
	private Action action;
	private readonly object LOCK = new object();

	public ThreadPoolThread() {
		Alive = false;
	}

	public void Enqueue(Action action) {
		if(this.actions == null) {
			this.actions = new Queue<Action>();
		}
		lock(LOCK) {
			this.actions.Enqueue(action);
		}
		DelayedExecution();
	}
	private void DelayedExecution() {
		if(thread != null) { 
			return; 
		}
		thread = new Thread(() => {
			Alive = true;
			while(Alive) {
					lock(LOCK) {
						if(actions.Count > 0) {
							// The running action is kept in a field under the lock and cleared
							// only after it returns, so Available stays false for the whole run.
							action = actions.Dequeue();
						}
					}
					if(action != null) {
						action();
						lock(LOCK) {
							action = null;
						}
				}
				Thread.Sleep(1);
			}
			DisposeInternal();
		});
		thread.Start();
	}
	public void Dispose() {
		Alive = false;
	}
	public void Terminate() {
		Alive = false;
	}
	private void DisposeInternal() {
		lock(LOCK) {
			Alive = false;
			actions = null;
			action = null;
			thread = null;
		}
	}
}
