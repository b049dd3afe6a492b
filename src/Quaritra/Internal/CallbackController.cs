/*
 * Wraps the user's init and run delegates as string handlers stored in CallbackManager under fixed
 * keys. Each handler parses the native result code into a QuaritraResult before calling the
 * delegate.
 */
using Quaritra.Internal;
using Quaritra.Internal.Platform;

namespace Quaritra.Internal
{
	public class CallbackController
	{
		public CallbackController()
		{
		}

		public bool SetQuaritraInitCallback(QUARITRA.QuaritraInitDelegate callback)
		{
			if (callback == null)
			{
				return false;
			}

			// Returns false if a handler for this key is still pending, and the earlier callback
			// stays in place.
			return CallbackManager.AddHandler(CallbackManager.HANDLER_NUM_INIT, new CallbackManager.OnResponse((string code) =>
			{
				QuaritraResult result = new QuaritraResult(code);

				if (callback != null)
				{
					callback(result);
				}
				return;
			}));
		}

		public bool SetQuaritraRunCallback(QUARITRA.QuaritraRunDelegate callback)
		{
			if (callback == null)
			{
				return false;
			}
			return CallbackManager.AddHandler(CallbackManager.HANDLER_NUM_RUNX, new CallbackManager.OnResponse((string code) =>
			{
				QuaritraResult result = new QuaritraResult(code);
				if (callback != null)
				{
					callback(result);
				}
				return;
			}));
		}
	}
}
