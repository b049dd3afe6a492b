/*
 * Holds the shared callback GameObject and a static table of one-shot string handlers keyed by
 * integer. A caller adds a handler. Later, CallbackObject fetches it with GetHandlerWithRemove and
 * invokes it, so each registration fires at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quaritra.Internal
{
	public class CallbackManager
	{
		private static CallbackObject callbackObject;

		/// <summary>
		/// Looks for an existing CallbackObject in the scene before creating one, so repeated reads
		/// return the same instance.
		/// </summary>
		public static CallbackObject QuaritraCallbakObject
		{
			get
			{
				if (callbackObject == null)
				{
					callbackObject = UnityEngine.Object.FindObjectOfType(typeof(CallbackObject)) as CallbackObject;
					if (callbackObject == null)
					{
						callbackObject = new GameObject("CallbackObject").AddComponent<CallbackObject>();
						UnityEngine.Object.DontDestroyOnLoad(callbackObject);
					}
				}
				return callbackObject;
			}

			set
			{
				if (callbackObject == value)
				{
					return;
				}

				// When an object is already held, a second one is destroyed instead of replacing
				// it, and assigning null clears the reference.
				if (callbackObject != null && value != null)
				{
					UnityEngine.Object.Destroy(value.gameObject);
				}
				else
				{
					callbackObject = value;
				}
			}
		}

		public delegate void OnResponse(string code);

		public static int HANDLER_NUM_INIT = 1;
		public static int HANDLER_NUM_RUNX = 2;

		private static Dictionary<int, OnResponse> mHandlerManager = new Dictionary<int, OnResponse>();

		public static OnResponse GetHandler(int handlerNum)
		{
			if (handlerNum == 0)
			{
				return null;
			}
			return mHandlerManager[handlerNum];
		}

		public static OnResponse GetHandlerWithRemove(int handlerNum)
		{
			if (handlerNum == 0)
			{
				return null;
			}
			// The indexer throws KeyNotFoundException when no handler is pending under the key.
			// The entry is removed before the caller invokes it.
			OnResponse ret = mHandlerManager[handlerNum];
			RemoveHandler(handlerNum);
			return ret;
		}

		public static bool AddHandler(int handlerNum, OnResponse handler)
		{
			if (handler == null)
			{
				return false;
			}
			if (mHandlerManager.ContainsKey(handlerNum) == true)
			{
				return false;
			}
			mHandlerManager.Add(handlerNum, handler);

			return true;
		}

		public static void RemoveHandler(int handlerNum)
		{
			if (handlerNum == 0)
			{
				return;
			}

			if (mHandlerManager.ContainsKey(handlerNum) == true)
			{
				mHandlerManager.Remove(handlerNum);
			}
		}
	}
}
