// Stand-in for the BestHTTP plug-in: the shared clients and the queue of callbacks, run by a hidden behaviour on each frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;

namespace BestHTTP
{
	public static class HTTPManager
	{
		private static readonly ConcurrentQueue<Action> s_callbacks = new ConcurrentQueue<Action>();
		private static readonly Dictionary<TimeSpan, HttpClient> s_clients = new Dictionary<TimeSpan, HttpClient>();
		private static readonly object s_lock = new object();
		private static GameObject s_updater;
		// Bumped when the engine has been reset: answers to requests sent before are not delivered.
		private static int s_generation;

		internal static int Generation
		{
			get { return s_generation; }
		}

		internal static HttpClient GetClient(TimeSpan connectTimeout)
		{
			lock (s_clients)
			{
				HttpClient client;
				if (!s_clients.TryGetValue(connectTimeout, out client))
				{
					SocketsHttpHandler handler = new SocketsHttpHandler();
					handler.ConnectTimeout = connectTimeout > TimeSpan.Zero ? connectTimeout : System.Threading.Timeout.InfiniteTimeSpan;
					handler.UseCookies = false;
					handler.AllowAutoRedirect = true;
					client = new HttpClient(handler);
					client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
					s_clients[connectTimeout] = client;
				}
				return client;
			}
		}

		internal static void Post(Action callback, int generation)
		{
			s_callbacks.Enqueue(() =>
			{
				if (generation == s_generation)
					callback();
			});
		}

		/// <summary>
		/// Makes the hidden object whose behaviour calls OnUpdate every frame (again after the
		/// engine has been reset).
		/// </summary>
		internal static void EnsureUpdater()
		{
			lock (s_lock)
			{
				if (s_updater != null)
					return;
				++s_generation;
				s_updater = new GameObject("HTTP Update Delegator");
				s_updater.hideFlags = HideFlags.HideAndDontSave;
				s_updater.AddComponent<HTTPUpdateDelegator>();
				UnityEngine.Object.DontDestroyOnLoad(s_updater);
			}
		}

		/// <summary>
		/// Runs the callbacks of finished requests, in the order they finished. A callback that
		/// throws is logged and the rest still run.
		/// </summary>
		public static void OnUpdate()
		{
			Action callback;
			while (s_callbacks.TryDequeue(out callback))
			{
				try
				{
					callback();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	public class HTTPUpdateDelegator : MonoBehaviour
	{
		private void Update()
		{
			HTTPManager.OnUpdate();
		}
	}
}
