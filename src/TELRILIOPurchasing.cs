/*
 * A MonoBehaviour whose only member is the nested IAPItem class, which turns a store product
 * dictionary from native code into four string properties.
 */
using UnityEngine;
using System.Collections.Generic;

public class TELRILIOPurchasing : MonoBehaviour {
    public class IAPItem
    {
        public IAPItem(Dictionary<string, object> nativeObject)
        {
            // iOS and the macOS editor read productIdentifier, localizedTitle,
            // localizedDescription and formattedPrice; Android reads productId, title, description
            // and price. On any other platform every property stays null, and a missing key throws
            // KeyNotFoundException.
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                productId = nativeObject["productIdentifier"].ToString();
                title = nativeObject["localizedTitle"].ToString();
                description = nativeObject["localizedDescription"].ToString();
                formattedPrice = nativeObject["formattedPrice"].ToString();
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                productId = nativeObject["productId"].ToString();
                title = nativeObject["title"].ToString();
                description = nativeObject["description"].ToString();
                formattedPrice = nativeObject["price"].ToString();
            }
            else if(Application.platform == RuntimePlatform.OSXEditor)
            {
                productId = nativeObject["productIdentifier"].ToString();
                title = nativeObject["localizedTitle"].ToString();
                description = nativeObject["localizedDescription"].ToString();
                formattedPrice = nativeObject["formattedPrice"].ToString();
            }
        }

        public string productId { get; private set; }
        public string title { get; private set; }
        public string description { get; private set; }
        public string formattedPrice { get; private set; }
    }
}
