using UnityEngine;

/// <summary>
/// The purchase side of the start object "Main": whether purchasing has been set up, the server
/// that verifies receipts, and a label for purchase messages.
/// </summary>
public class IAPMain : MonoBehaviour
{
	private static IAPMain s_instance;

	public bool initPurchasingComplete;
	public UILabel message;
	public string lastPurchasedProductId;

	public static IAPMain GetInstance()
	{
		if (s_instance == null)
		{
			GameObject main = GameObject.Find("Main");
			if (main == null)
			{
				main = new GameObject("IAPMain");
			}
			s_instance = main.GetComponent<IAPMain>();
			if (s_instance == null)
			{
				s_instance = main.AddComponent<IAPMain>();
			}
		}
		if (s_instance.message == null)
		{
			GameObject label = new GameObject("IAPMessage");
			label.transform.parent = s_instance.transform;
			s_instance.message = label.AddComponent<UILabel>();
		}
		return s_instance;
	}

	private void Awake()
	{
		s_instance = this;
	}

	public ServerNXMREST GetServer()
	{
		return Main.GetInstance().GetServer();
	}

	/// <summary>
	/// Called once the server has verified the receipt of productId.
	/// </summary>
	public void SetPurchaseSuccessful(string productId)
	{
		lastPurchasedProductId = productId;
		if (message != null)
		{
			message.text = "Purchase successful: " + productId;
		}
	}
}
