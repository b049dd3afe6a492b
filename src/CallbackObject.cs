/*
 * Unity component that receives result codes as strings and passes each one to the pending handler
 * in CallbackManager, which is removed before it runs. It registers itself as the shared callback
 * object and persists across scene loads.
 */
using Quaritra.Internal;
using UnityEngine;

public class CallbackObject : MonoBehaviour
{
	void Awake()
	{
		// If another instance is already held, the setter destroys this object's GameObject, so
		// duplicates remove themselves.
		if (CallbackManager.QuaritraCallbakObject != this)
		{
			CallbackManager.QuaritraCallbakObject = this;
		}
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if (CallbackManager.QuaritraCallbakObject == this)
			CallbackManager.QuaritraCallbakObject = null;
	}

	public void InitCallback(string code)
	{
		CallbackManager.OnResponse handler = CallbackManager.GetHandlerWithRemove(CallbackManager.HANDLER_NUM_INIT);
		if (handler != null)
		{
			handler(code);
		}
	}

	public void RunCallback(string code)
	{
		CallbackManager.OnResponse handler = CallbackManager.GetHandlerWithRemove(CallbackManager.HANDLER_NUM_RUNX);
		if (handler != null)
		{
			handler(code);
		}
	}
}
