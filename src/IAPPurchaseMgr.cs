/*
 * Connects the game to Google Play in-app billing through the Prime31 GoogleIAB plugin. Product
 * ids are registered by index, and an inventory query fetches their store details along with any
 * purchases the store still holds. Init subscribes private handlers to GoogleIABManager events, so
 * the results of queries, purchases and consumes arrive later through those handlers rather than
 * as return values. Several flags for purchasing, verifying, querying and consuming are shared by
 * the handlers, and together they decide CanCurrentlyPurchase. Purchases are verified by the
 * game's server and then consumed; receipts that arrive before product data, or while a query
 * runs, are parked and finished after the next successful query.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;
using System;
using MiniJSON;

public class IAPPurchaseMgr  {
    /// <summary>
    /// Static, so shared by every instance; ResetStoreUnavailableFlags clears both after a verified
    /// purchase, and OnVerify prunes pending transactions only while storeUnavailable is false.
    /// </summary>
    public static bool 	storeUnavailable                = false;
    public static bool 	storeUnavailableMessageDisplayed = false;
    /// <summary>
    /// When set, the signature gets extra text appended before it is sent for verification, so the
    /// server receives a signature that does not match the purchase data.
    /// </summary>
    public static bool  corruptPurchases                = false;
    /// <summary>
    /// Registered store product ids; an item's position here is the int id used by
    /// GetItemStoreStringId and GetItemDescription.
    /// </summary>
    private List<string> m_ItemsAvailable               = null;
    /// <summary>
    /// Product details from the last successful inventory query, in the order the store returned
    /// them, which need not match m_ItemsAvailable; null until the first query.
    /// </summary>
    private List<GoogleSkuInfo> m_ItemData              = null;
    /// <summary>
    /// Purchases reported by an inventory query, or received before product data existed, waiting
    /// to be replayed through verification.
    /// </summary>
    private List<GooglePurchase> m_pendingTransactions  = null;
    /// <summary>
    /// Set when a consume request is sent and cleared by either consume result; on a failed
    /// verification it stops a second consume of the same product.
    /// </summary>
    private bool m_isConsumingProduct                   = false;
    /// <summary>
    /// Set by OnApplicationResume when a purchase was in flight, and blocks CanCurrentlyPurchase
    /// and IsInPurchase while set.
    /// </summary>
    private bool m_likelyPurchasing                     = false;
    private bool m_canCurrentlyPurchase                 = false;
    private bool m_canMakePayments                      = false;
    private Action m_initSuccessFunc                    = null;
    private Action m_initFailureFunc                    = null;
    private bool m_isInPurchase                         = false;
    private bool m_isQueryingItems                      = false;
    private bool m_failedQuery                          = false;
    private bool m_verifyingPurchase                    = false;
    /// <summary>
    /// Together with m_transactionToProcess, holds a receipt the server verified while a query was
    /// running; OnQueryInventorySucceeded finishes it.
    /// </summary>
    private bool m_verifyBeforeQuery                    = false;
    /// <summary>
    /// Set when ProcessPendingPayments had nothing queued and started a query, so the query's
    /// success handler calls it again.
    /// </summary>
    private bool m_wantToProcessPending                 = false;
    private string m_transactionToProcess               = null;
    public GameObject m_currentItem                     = null;
    /// <summary>
    /// Keyed by store product id, because CallFailureFunc looks callbacks up with the productId
    /// read from the receipt.
    /// </summary>
    private Dictionary<string, PurchaseCallback> m_defaultCompletionCallbacks;

#region END OF FLOW PROCESSING
	/// <summary>
	/// True only once a query has returned at least one product.
	/// </summary>
	public bool StoreDataReceived
	{
		get {
			if(m_ItemData == null) {
				return false;
			}
			return m_ItemData.Count > 0;
		}
	}

	public bool StoreContainsPurchase(PurchaseItemInit item)
	{
		// Linear scan of the queried products for the item's Google id.
		foreach(GoogleSkuInfo p in m_ItemData) {
			if(p.productId == item.googleProductId) {
				DBG.Log("PURCH: " + p.productId + " WAS FOUND");
				return true;
			}
		}
		DBG.Log("PURCH: " + item.googleProductId + " WAS NOT FOUND");
		return false;
	}
#endregion

	//NEW PURCHASE SYSTEM/////////////////////

	public void Init(Action onSuccess, Action onFail)
	{
		DBG.Log("PURCH: INITIALIZING PURCHASING");
        // Handlers are subscribed before GoogleIAB.init, so the billing-supported result of init
        // reaches OnBillingSupported.
        SetupInternalCallbacks();
        m_initSuccessFunc   = onSuccess;
        m_initFailureFunc   = onFail;
        // The item list is recreated here, so items added before Init are lost, and
        // AddPurchasableItem before Init would hit a null list.
        m_ItemsAvailable    	= new List<string>();
        m_canCurrentlyPurchase  = false;
        m_isInPurchase          = false;
        m_isQueryingItems       = false;
        m_failedQuery           = false;
        m_verifyingPurchase     = false;
        m_verifyBeforeQuery     = false;
        m_canMakePayments       = false;

        // On the IsKindle branch GoogleIAB is never initialized, so m_canMakePayments stays false
        // and CanCurrentlyPurchase returns false.
        if(!ScalabilityMgr.IsKindle())
        {
            try
            {
                GoogleIAB.init(publicKey);
            }
            catch(Exception ex)
            {
                DBG.Log("Error initializing purchasing: " + ex.Message);
            }
        }
        else
        {
            IAPMain.GetInstance().initPurchasingComplete = true;
        }

        // Set on both branches, which lets OnApplicationResume act even before billing support has
        // been reported.
        IAPMain.GetInstance().initPurchasingComplete = true;

        // Created here, so RegisterPurchaseCallback must run after Init.
        m_defaultCompletionCallbacks = new Dictionary<string, PurchaseCallback>();

	}

	/// <summary>
	/// If a purchase or verification was in flight when the app was suspended, its flags are
	/// cleared and the system is reinitialized, so the requery reports the purchase as pending.
	/// </summary>
	public void OnApplicationResume()
	{
        if (IAPMain.GetInstance().initPurchasingComplete)
        {
            bool wasInPurchase = m_isInPurchase || m_verifyingPurchase;
            m_isInPurchase = false;
            m_verifyingPurchase = false;
            if (wasInPurchase)
            {
                m_likelyPurchasing = true;
                ReinitPurchaseSystem();
            }
        }
	}

	/// <summary>
	/// Uses the same purchase-state conditions that CanCurrentlyPurchase checks.
	/// </summary>
	public bool IsInPurchase()
	{
        bool pendingPurchase = false;
        if(m_pendingTransactions != null && m_pendingTransactions.Count > 0)
        {
            pendingPurchase = true;
        }
        return m_isInPurchase || m_likelyPurchasing || pendingPurchase || m_verifyingPurchase;
    }

    private void OnBillingSupported()
    {
        m_canMakePayments = true;
        IAPMain.GetInstance().initPurchasingComplete = true;
        // Turns off the plugin's own signature check; purchases go to the game's server in
        // OnPurchaseCompleteAwaitingVerification.
        GoogleIAB.setAutoVerifySignatures(false);
    }

    private void OnBillingNotSupported(string error)
    {
        m_canMakePayments = false;
        IAPMain.GetInstance().initPurchasingComplete = true;
    }

    public void SetCanMakePayments(bool canMake)
    {
    }

	/// <summary>
	/// Returns the item's index, reusing the existing one for duplicates: adding A, B, then A again
	/// returns 0, 1, 0.
	/// </summary>
	public int AddPurchasableItem(PurchaseItemInit item)
	{
		DBG.Log("PURCH: ADDING " + item.googleProductId + " TO ITEMS AVAILABLE");

		if(m_ItemsAvailable == null)
		{
			DBG.Log("PURCH: ITEMS AVAILABLE == NULL");
		}

		if(m_ItemsAvailable.Contains(item.googleProductId))
		{
			return m_ItemsAvailable.IndexOf(item.googleProductId);
		}

        m_ItemsAvailable.Add(item.googleProductId);

        int index 	= m_ItemsAvailable.Count - 1;
        return index;
    }

    /// <summary>
    /// A later registration under the same name replaces the earlier one.
    /// </summary>
    public void RegisterPurchaseCallback(string realStoreName, Action<string> OnPurchaseSuccess, Action<bool> OnPurchaseFail)
    {
        PurchaseCallback completionCallbacks    = new PurchaseCallback();
        completionCallbacks.onSuccess           = OnPurchaseSuccess;
        completionCallbacks.onFail              = OnPurchaseFail;

        if (!m_defaultCompletionCallbacks.ContainsKey(realStoreName))
        {
            m_defaultCompletionCallbacks.Add(realStoreName, completionCallbacks);
        }
        else
        {
            m_defaultCompletionCallbacks[realStoreName] = completionCallbacks;
        }
    }

    public void GetAllItemsFromStore()
    {
        DBG.Log("GetAllItemsFromStore");
        // Unlike RefreshPurchases, this does not set m_isQueryingItems, so purchasing is not
        // blocked while it runs.
        GoogleIAB.queryInventory(m_ItemsAvailable.ToArray());
    }

    public void Close()
    {
        // Handlers must be removed before any later Init, or each event would reach its handler
        // twice.
        RemoveInternalCallbacks();
        GoogleIAB.unbindService();
    }

    public string GetItemStoreStringId(int id)
    {
        // An id of -1, or one past the end, gives an empty string: with 3 items, id 3 returns "".
        if(id == -1 || id >= m_ItemsAvailable.Count)
        {
            return string.Empty;
        }
        return m_ItemsAvailable[id];
    }
    /// <summary>
    /// Needs product data first. With nothing queued, it starts a query and asks the success
    /// handler to call back here; otherwise it replays each queued purchase through verification.
    /// </summary>
    public void ProcessPendingPayments()
    {
        if(m_ItemData == null || m_ItemData.Count == 0)
        {
            return;
        }

        if (m_pendingTransactions.Count == 0)
        {
            RefreshPurchases();
            m_wantToProcessPending = true;
        }
        else
        {
            foreach(GooglePurchase purchase in m_pendingTransactions)
            {
                OnPurchaseCompleteAwaitingVerification(purchase.originalJson, purchase.signature);
            }
            // Replay cannot add to the list during the loop, because
            // OnPurchaseCompleteAwaitingVerification queues only when there is no product data, a
            // case ruled out above.
            m_pendingTransactions.Clear();
        }
    }

    /// <summary>
    /// Maps the index to a product id, then finds that id's position in m_ItemData, since the store
    /// may return products in a different order.
    /// </summary>
    public StoreItem GetItemDescription(int id)
    {
        if(m_ItemData == null || m_ItemsAvailable == null || id >= m_ItemData.Count)
        {
            if(m_canMakePayments && m_canCurrentlyPurchase)
            {
            }
            return new StoreItem();
        }

        if(id >= m_ItemsAvailable.Count)
        {
            return new StoreItem();
        }

        // For example, with ids [A, B] and a store order of [B, A], id 0 gives A, the loop stops
        // at count 1, and m_ItemData[1] is read.
        string productId = m_ItemsAvailable[id];
        int count = 0;
        foreach(GoogleSkuInfo product in m_ItemData)
        {
            if(product.productId == productId)
            {
                break;
            }
            count++;
        }

        StoreItem storeItem             = new StoreItem();
        GoogleSkuInfo item              = m_ItemData[count];
        storeItem.description           = item.description;
        // The store's price string fills both formattedPrice and price.
        storeItem.formattedPrice        = item.price;
        storeItem.price                 = item.price;
        storeItem.productIdentifier     = item.productId;
        storeItem.title                 = item.title;

        return storeItem;
    }

    public bool CanMakePayments()
    {
        return m_canMakePayments;
    }

    /// <summary>
    /// Logs each failing group of conditions separately, but returns one combined answer.
    /// </summary>
    public bool CanCurrentlyPurchase()
    {
        bool pendingPurchase = false;
        if (m_pendingTransactions != null && m_pendingTransactions.Count > 0)
        {
            pendingPurchase = true;
        }

        bool validData = true;
        if (m_ItemData == null || m_ItemData.Count == 0)
            validData = false;

        if (!m_canCurrentlyPurchase || m_isQueryingItems || !validData)
        {
            DBG.Log("PURCH: cannot purchase due to : cancurrentlypurchase");
        }
        if (!m_canMakePayments)
        {
            DBG.Log("PURCH: cannot purchase due to : m_canMakePayments");
        }
        if(m_isInPurchase || m_likelyPurchasing || pendingPurchase || m_verifyingPurchase)
        {
            DBG.Log("PURCH: cannot purchase due to : m_isInPurchase");
        }

        return m_canCurrentlyPurchase && m_canMakePayments && 
            !m_isInPurchase && !m_likelyPurchasing && !pendingPurchase && !m_verifyingPurchase && !m_isQueryingItems && validData;
    }

    /// <summary>
    /// Takes the store product id rather than the index; it checks nothing, so callers should ask
    /// CanCurrentlyPurchase first.
    /// </summary>
    public void PurchaseItem(string id)
    {
        GoogleIAB.purchaseProduct(id, string.Empty, string.Empty);
    }

    public void OnPurchaseSuccessfulEvent(string transactionId) { }
    public void OnStoreProductsReceived(List<IAPItem> products) {}

    /// <summary>
    /// While m_isQueryingItems is set, CanCurrentlyPurchase is false and OnVerify defers verified
    /// receipts.
    /// </summary>
    private void RefreshPurchases()
    {
        m_isQueryingItems = true;
        GoogleIAB.queryInventory(m_ItemsAvailable.ToArray());
    }

    private void SetupInternalCallbacks()
    {
        GoogleIABManager.billingSupportedEvent += OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnPurchaseCompleteAwaitingVerification;
        GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
    }

    private void RemoveInternalCallbacks()
    {
        GoogleIABManager.billingSupportedEvent -= OnBillingSupported;
        GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupported;
        GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
        GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= OnPurchaseCompleteAwaitingVerification;
        GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
        GoogleIABManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;
    }

    /// <summary>
    /// Runs after every successful query, not only the first, so the init success or failure
    /// callback fires again on each requery depending on whether any products came back.
    /// </summary>
    private void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
    {
        if(purchases != null)
        {
            // A null purchases list keeps the previous pending list.
            m_pendingTransactions = purchases;

        }
        m_ItemData = products;

        if (products.Count != 0)
        {
            DBG.Log("PURCH: " + products.toJson());
            m_canCurrentlyPurchase = true;
            m_initSuccessFunc.Invoke();
        }
        else
        {
            m_initFailureFunc.Invoke();
        }

        if(m_verifyBeforeQuery)
        {
            m_verifyBeforeQuery = false;
            var receiptJson = Json.Deserialize(m_transactionToProcess) as Dictionary<string, object>;
            string productId = receiptJson["productId"] as string;
            VerifySuccessFlow(receiptJson, productId);
            // Clearing here means the else-if below skips replaying purchases this query just
            // reported.
            m_pendingTransactions.Clear();
        }

        // Pending purchases are replayed when asked for, or whenever no verification is running.
        if(m_wantToProcessPending)
        {
            ProcessPendingPayments();
            m_wantToProcessPending = false;
        } else if (m_verifyingPurchase == false && m_pendingTransactions != null && m_pendingTransactions.Count > 0)
        {
            ProcessPendingPayments();
        }
    }

    /// <summary>
    /// Clears the query and purchase flags, logging the error only on the first failure. With no
    /// product data, init fails; otherwise the system is reinitialized and queried again.
    /// </summary>
    private void OnQueryInventoryFailed(string error)
    {
        DBG.Log("OnQueryInventoryFailed");
        m_likelyPurchasing      = false;
        m_isQueryingItems       = false;
        m_verifyBeforeQuery     = false;
        if(m_failedQuery == false)
        {
            DBG.Log("PURCH: In OnQueryInventoryFailed...");
            DBG.Log("PURCH: PurchaseMgr2 Error: " + error);
        }
        m_failedQuery = true;
        m_isInPurchase = false;

        if(m_ItemData == null || m_ItemData.Count == 0)
        {
            DBG.Log("PURCH: Query failed, noting that purchasing is disabled");
            m_initFailureFunc.Invoke();
        }
        else
        {
            ReinitPurchaseSystem();
        }
    }

    /// <summary>
    /// Purchases need the store's sign-in: this asks for it and sets purchasing up again once it
    /// is given.
    /// </summary>
    public void TryToConnectToSocialSystem()
    {
        // Only a successful connection reinitializes; a failure leaves the state unchanged.
        SocialNetworkMgr.instance.ConnectTo(SocialNetwork.GOOGLEPLAY, delegate(bool success, NPA.NPErrorCode errorCode)
        {
            if (success)
            {
                ReinitPurchaseSystem();
            }
        });
    }

    public void ReinitPurchaseSystem()
    {
        //Initialize this again just in case something went wrong with the last purchase, which would then break the store's subsequent purchases
        try
        {
            GoogleIAB.init(publicKey);
            // Plugin logging is enabled only outside ship builds; any exception from init skips
            // the refresh.
            if(!Util.IsShipBuild())
            {
                GoogleIAB.enableLogging(true);
            }
            RefreshPurchases();
        }
        catch(Exception) {}
    }

    /// <summary>
    /// Only clears the flag; the product is granted through the verification path.
    /// </summary>
    private void OnPurchaseSucceeded(GooglePurchase purchase)
    {
        DBG.Log("PURCH: SUCCEEDED FOR " + purchase.productId);

        m_isInPurchase = false;
    }

    /// <summary>
    /// Without product data, the raw purchase JSON and signature are wrapped in a GooglePurchase
    /// and queued for ProcessPendingPayments.
    /// </summary>
    private void OnPurchaseCompleteAwaitingVerification(string purchaseData, string signature)
    {        
        if(m_ItemData == null || m_ItemData.Count == 0)
        {
            var purchaseObj = new Dictionary<string, object>();
            purchaseObj.Add("originalJson", purchaseData);
            purchaseObj.Add("signature", signature);
            var purchase = new GooglePurchase(purchaseObj);
            m_pendingTransactions.Add(purchase);
            return;
        }

        m_verifyingPurchase = true;
        if (corruptPurchases)
            signature = signature + "bad_sig";
        
        // The purchase data goes in unquoted as a JSON object and the signature as a string,
        // giving {"receipt":{...},"signature":"abc"}.
        string receipt = "{\"receipt\":" + purchaseData + ",\"signature\":\"" + signature + "\"}";
        // The original purchase data is passed on so OnVerify can read productId and purchaseToken
        // from it.
        IAPMain.GetInstance().GetServer().VerifyReceipt(receipt, (bool success) => OnVerify(success, purchaseData));
	}

	/// <summary>
	/// Shows an error message on every failure, then branches on the error text; every branch ends
	/// with m_isInPurchase false.
	/// </summary>
	private void OnPurchaseFailed(string error, int responseCode)
	{
		DBG.Log("PURCH: PURCHASE FAILED :" + error + ". Response code: " + responseCode);
        IAPMain mgr   = IAPMain.GetInstance();
        mgr.message.text = "ERROR: Purchase failed. Consume all and try again.";

        if(error.Contains(": 7:") || error.Contains("Already Owned"))
        {
            m_isInPurchase = false;
            // Consuming everything clears owned products so they can be bought again.
            ConsumeAll();
            return;
        }
        else if(error.Contains("-1005") || error.Contains("User canceled") ||
                error.Contains("-1002") || error.Contains("Null data") ||
                m_isInPurchase == false)
        {
            m_isInPurchase = false;
            return;
        }

        m_isInPurchase = false;
    }

    /// <summary>
    /// Sends a consume request for every queried product and blocks the calling thread for 500 ms
    /// after each one, so 4 products take about 2 s.
    /// </summary>
    public void ConsumeAll()
    {
        DBG.Log("PURCH: Consume all");
        if(m_ItemData == null)
            return;
        foreach (var item in m_ItemData)
        {
            GoogleIAB.consumeProduct(item.productId);
            System.Threading.Thread.Sleep(500);
        }
    }

    public void ConsumePurchase(PurchaseItemInit item)
    {
        GoogleIAB.consumeProduct(item.googleProductId);
    }

    /// <summary>
    /// Tells the IAPMain on the "Main" object which product was bought, then consumes it so it can
    /// be bought again.
    /// </summary>
    private void VerifySuccessFlow(Dictionary<string, object> receipt, string productId)
    {
        GameObject.Find("Main").GetComponent<IAPMain>().SetPurchaseSuccessful(productId);

        m_isConsumingProduct = true;
        GoogleIAB.consumeProduct(productId);
        ResetStoreUnavailableFlags();
    }

    /// <summary>
    /// The transaction is the original purchase JSON. On success, it is deferred while a query
    /// runs; on failure, the registered fail callback is told (not as a cancel) and the product is
    /// consumed.
    /// </summary>
    private void OnVerify(bool success, string transaction)
    {
        var receiptJson = Json.Deserialize(transaction) as Dictionary<string, object>;
        string productId = receiptJson["productId"] as string;

        if(success)
        {
            if (m_isQueryingItems)
            {
                m_verifyBeforeQuery = true;
                m_transactionToProcess = transaction;
            }
            else
            {
                VerifySuccessFlow(receiptJson, productId);
            }
        }
        else
        {
            bool showFailWindow = true;
            if(m_isConsumingProduct == false) {
                if (showFailWindow)
                {
                    CallFailureFunc(productId, false);
                }
                // Consumed even on failure, so the product is not left owned.
                m_isConsumingProduct = true;
                GoogleIAB.consumeProduct(productId);
            }
        }
        // The matching pending entry is found by purchase token and removed once.
        if(!storeUnavailable) {
            string purchaseToken = receiptJson["purchaseToken"] as string;
            if (m_pendingTransactions != null)
            {
                for (int i = 0; i < m_pendingTransactions.Count; i++)
                {
                    if (m_pendingTransactions[i].purchaseToken.Equals(purchaseToken))
                    {
                        m_pendingTransactions.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Nothing happens when no callback is registered for the product.
    /// </summary>
    private void CallFailureFunc(string productId, bool wasCancel)
    {
        if (m_defaultCompletionCallbacks.ContainsKey(productId))
        {
            PurchaseCallback defaultCompletionBlocks =
                m_defaultCompletionCallbacks[productId];

            defaultCompletionBlocks.onFail(wasCancel);
        }
    }

    /// <summary>
    /// Either consume result clears the purchase flags, which lets purchasing resume.
    /// </summary>
    private void OnConsumePurchaseSucceeded(GooglePurchase purchase)
    {
        m_isInPurchase          = false;
        m_verifyingPurchase     = false;
        m_isConsumingProduct    = false;
    }
    
    private void OnConsumePurchaseFailed(string error)
    {
        m_isInPurchase          = false;
        m_verifyingPurchase     = false;
        m_isConsumingProduct    = false;
    }

    private void ResetStoreUnavailableFlags()
    {
        storeUnavailable                    = false;
        storeUnavailableMessageDisplayed    = false;
    }

    private string publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
}
