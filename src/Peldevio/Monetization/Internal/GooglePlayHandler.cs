/*
 * Converts validated Google Play receipts into purchase objects for the Android platform.
 * Configure adds nothing to the builder, and Begin stores the controller and Google Play
 * extensions that PurchaseForReceipt and RestorePurchases use. For subscriptions,
 * HasExtendedSubscriptionInformation walks the product's nested receipt JSON: the outer Store and
 * Payload, then Payload's json, then that json's developerPayload. Only when those pass does
 * SubscriptionManager supply the details; otherwise a legacy purchase is built with an expiration
 * date computed from the purchase date.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Peldevio.Monetization.Internal
{
    public class GooglePlayHandler : IStoreHandler
    {
        public IStoreController Controller { get; private set; }
        public IGooglePlayStoreExtensions Extensions { get; private set; }

        public void Configure(ConfigurationBuilder builder)
        {
        }

        public void Begin(IStoreController controller, IExtensionProvider extensions)
        {
            Controller = controller;
            Extensions = extensions.GetExtension<IGooglePlayStoreExtensions>();
        }

        public IPurchase PurchaseForReceipt(IPurchaseReceipt purchaseReceipt)
        {
            // Purchasing passes receipts from CrossPlatformValidator; this handler expects each to
            // be a Google Play receipt.
            var googleReceipt = purchaseReceipt as GooglePlayReceipt;
            // The product is found by store-specific id so that its definition type and raw
            // receipt can be used.
            var purchasedProduct = Controller.products.WithStoreSpecificID(googleReceipt.productID);

            switch (purchasedProduct.definition.type)
            {
                case ProductType.Subscription:
                    // Counts as sandbox in debug builds or when the transaction id is empty.
                    bool sandbox = PurchasingUtil.IsSandboxReceipt(googleReceipt);

                    var subscriptionPeriod = PurchasingUtil.GetSubscriptionPeriod(googleReceipt.productID);

                    if (HasExtendedSubscriptionInformation(purchasedProduct.receipt))
                    {
                        // No introductory price data is passed for Google Play.
                        var manager = new SubscriptionManager(purchasedProduct, null);
                        var subscription = manager.getSubscriptionInfo();

                        return new SubscriptionPurchase(subscription, googleReceipt.transactionID, subscriptionPeriod, sandbox)
                        {
                            Proceeds = PurchasingUtil.ProceedsFor(googleReceipt)
                         };
                    }
                    else
                    {
                        // The renewal flag is fixed to true and free trial to false by the legacy
                        // constructor.
                        return new LegacyGooglePlaySubscriptionPurchase(
                            googleReceipt.productID,
                            googleReceipt.transactionID,
                            googleReceipt.purchaseDate,
                            subscriptionPeriod,
                            googleReceipt.purchaseDate.AddDays((int) subscriptionPeriod),
                            googleReceipt.packageName,
                            googleReceipt.purchaseToken,
                            sandbox,
                            googleReceipt.purchaseState
                        );
                    }
                case ProductType.NonConsumable:
                    return new NonConsumablePurchase(googleReceipt.productID, googleReceipt.transactionID,
                        googleReceipt.purchaseDate);
                case ProductType.Consumable:
                    return new ConsumablePurchase(googleReceipt.productID, googleReceipt.transactionID,
                        googleReceipt.purchaseDate);
            }

            // Reached only for product types other than the three handled above.
            throw new NotSupportedException();
        }

        public void RestorePurchases(Action<bool> completed)
        {
            Extensions.RestoreTransactions(completed);
        }

        private bool HasExtendedSubscriptionInformation(string purchaseReceipt)
        {
            var dictionary = MiniJson.JsonDecode(purchaseReceipt) as Dictionary<string, object>;

            // Receipts that do not parse to a JSON object, or lack Store or Payload, are treated
            // as having no extended data.
            if (dictionary == null || !dictionary.ContainsKey("Store") || !dictionary.ContainsKey("Payload"))
            {
                Debug.LogWarning("The product receipt does not contain Store or Payload information.");
                return false;
            }
            else if (dictionary.ContainsKey("Store") && dictionary.ContainsKey("Payload"))
            {
                var store = dictionary["Store"] as string;
                var payload = dictionary["Payload"] as string;

                // When the store is not GooglePlay or the payload is null, the nested checks are
                // skipped and the method returns true.
                if (payload != null && store == "GooglePlay")
                {
                    var payloadDictionary = MiniJson.JsonDecode(payload) as Dictionary<string, object>;
                    if (!payloadDictionary.ContainsKey("json"))
                    {
                        Debug.LogWarning("The product receipt does not contain Payload json data.");
                        return false;
                    }

                    // Payload's json entry is itself a JSON string and is decoded again.
                    var payloadString = payloadDictionary["json"] as string;
                    var jsonDictionary = MiniJson.JsonDecode(payloadString) as Dictionary<string, object>;
                    if (!jsonDictionary.ContainsKey("developerPayload"))
                    {
                        Debug.LogWarning("The product receipt does not contain developerPayload information.");
                        return false;
                    }


                    // developerPayload is a third level of encoded JSON.
                    var developerPayload = jsonDictionary["developerPayload"] as string;
                    var developerPayloadDictionary = MiniJson.JsonDecode(developerPayload) as Dictionary<string, object>;

                    // Both keys must be present; a receipt with only one of them still falls back
                    // to the legacy purchase.
                    if (!developerPayloadDictionary.ContainsKey("is_free_trial") ||
                        !developerPayloadDictionary.ContainsKey("has_introductory_price_trial"))
                    {
                        Debug.LogWarning(
                            "The product receipt does not contain is_free_trial and has_introductory_price_trial information. They are only available in Unity IAP 1.19+.");
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
