// Stand-in for the Prime31 Google in-app billing plug-in: billing is unavailable and nothing is ever paid, unless a test's own call says otherwise.
using System;
using System.Collections.Generic;

namespace Prime31
{
	/// <summary>
	/// Answers come back at once through GoogleIABManager's events. By default billing is not
	/// supported, inventory queries fail and purchases fail unpaid.
	/// </summary>
	public static class GoogleIAB
	{
		private static bool s_initialized;
		private static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();
		private static int s_nextOrder = 1;

		/// <summary>
		/// Test hook: store answers billing supported. False unless a test sets it.
		/// </summary>
		public static bool TestBillingSupported = false;

		/// <summary>
		/// Test hook: store listings returned by queryInventory when billing is supported.
		/// </summary>
		public static List<GoogleSkuInfo> TestProducts = new List<GoogleSkuInfo>();

		/// <summary>
		/// Test hook: purchases complete (still to be verified by the game's server). False unless a
		/// test sets it.
		/// </summary>
		public static bool TestPurchasesComplete = false;

		public static bool LoggingEnabled { get; private set; }

		public static bool AutoVerifySignatures { get; private set; }

		/// <summary>
		/// The public key is ignored here; the plug-in passes it to the billing service to check
		/// purchase signatures, and its billing answer comes back on a later frame, not inside this
		/// call.
		/// </summary>
		public static void init(string publicKey)
		{
			s_initialized = true;
			if (TestBillingSupported)
				GoogleIABManager.RaiseBillingSupported();
			else
				GoogleIABManager.RaiseBillingNotSupported("Billing service unavailable on device. (response: 3:Billing Unavailable)");
		}

		public static void unbindService()
		{
			s_initialized = false;
		}

		public static void enableLogging(bool shouldEnable)
		{
			LoggingEnabled = shouldEnable;
		}

		/// <summary>
		/// This is only recorded; no purchase here carries a real signature, so nothing is verified
		/// either way.
		/// </summary>
		public static void setAutoVerifySignatures(bool shouldVerify)
		{
			AutoVerifySignatures = shouldVerify;
		}

		public static void queryInventory(string[] skus)
		{
			if (!s_initialized || !TestBillingSupported)
			{
				GoogleIABManager.RaiseQueryInventoryFailed("Billing service unavailable on device. (response: 3:Billing Unavailable)");
				return;
			}
			List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
			foreach (GoogleSkuInfo info in TestProducts)
			{
				if (Array.IndexOf(skus, info.productId) >= 0)
					products.Add(info);
			}
			// Owned purchases live only in this process and are gone on the next run, where Google
			// Play keeps them for the account.
			GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(s_owned), products);
		}

		public static void purchaseProduct(string sku, string developerPayload, string oldSku)
		{
			if (!s_initialized || !TestBillingSupported || !TestPurchasesComplete)
			{
				GoogleIABManager.RaisePurchaseFailed("Billing service unavailable on device. (response: 3:Billing Unavailable)", 3);
				return;
			}
			// The order id and token are made from a counter, and the signature is left empty,
			// where Google Play issues all three; a check of the signature against a public key
			// cannot pass.
			string token = "token." + sku + "." + s_nextOrder;
			string json = "{\"orderId\":\"order." + s_nextOrder + "\",\"productId\":\"" + sku + "\",\"purchaseToken\":\"" + token + "\",\"developerPayload\":\"" + developerPayload + "\"}";
			s_nextOrder++;
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["originalJson"] = json;
			dict["signature"] = string.Empty;
			GooglePurchase purchase = new GooglePurchase(dict);
			s_owned.Add(purchase);
			GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase.originalJson, purchase.signature);
			GoogleIABManager.RaisePurchaseSucceeded(purchase);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase owned = s_owned.Find(p => p.productId == sku);
			if (owned == null)
			{
				GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
				return;
			}
			s_owned.Remove(owned);
			GoogleIABManager.RaiseConsumePurchaseSucceeded(owned);
		}
	}

	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
		internal static void RaiseBillingNotSupported(string error) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(error); }
		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus); }
		internal static void RaiseQueryInventoryFailed(string error) { if (queryInventoryFailedEvent != null) queryInventoryFailedEvent(error); }
		internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature) { if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(purchaseData, signature); }
		internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }
		internal static void RaisePurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
		internal static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase); }
		internal static void RaiseConsumePurchaseFailed(string error) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error); }
	}

	public class GooglePurchase
	{
		public string originalJson;
		public string signature;
		public string productId;
		public string purchaseToken;

		/// <summary>
		/// Takes originalJson and signature from the table; productId and purchaseToken come from the
		/// table or else from the purchase JSON inside originalJson.
		/// </summary>
		public GooglePurchase(Dictionary<string, object> dict)
		{
			originalJson = Get(dict, "originalJson");
			signature = Get(dict, "signature");
			productId = Get(dict, "productId");
			purchaseToken = Get(dict, "purchaseToken");
			if (!string.IsNullOrEmpty(originalJson))
			{
				try
				{
					using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(originalJson))
					{
						System.Text.Json.JsonElement e;
						if (productId == null && doc.RootElement.TryGetProperty("productId", out e))
							productId = e.GetString();
						if (purchaseToken == null && doc.RootElement.TryGetProperty("purchaseToken", out e))
							purchaseToken = e.GetString();
					}
				}
				catch (System.Text.Json.JsonException)
				{
				}
			}
		}

		private static string Get(Dictionary<string, object> dict, string key)
		{
			object value;
			if (dict != null && dict.TryGetValue(key, out value) && value != null)
				return value.ToString();
			return null;
		}
	}

	public class GoogleSkuInfo
	{
		public string title;
		public string price;
		public string description;
		public string productId;
	}

	public static class JsonExtensions
	{
		/// <summary>
		/// The list written as JSON, public fields included.
		/// </summary>
		public static string toJson(this System.Collections.IList obj)
		{
			return System.Text.Json.JsonSerializer.Serialize(obj, obj == null ? typeof(object) : obj.GetType(), new System.Text.Json.JsonSerializerOptions { IncludeFields = true });
		}
	}
}
