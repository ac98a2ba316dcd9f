/*
 * Converts validated App Store receipts into purchase objects and forwards deferred and
 * promotional purchase events from the Apple store. Purchasing calls Configure on the builder
 * before store initialization, then Begin once the store is ready; Begin stores the controller and
 * Apple extensions that PurchaseForReceipt and RestorePurchases use later. PurchaseForReceipt
 * looks up the product for each receipt and stores it, with its raw receipt string, in shared
 * properties. It then picks a purchase type by product type. HasExtendedSubscriptionInformation
 * reads that shared receipt string, so it must run after the lookup.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Peldevio.Monetization.Internal
{
    public class AppleAppStoreHandler : IStoreHandler
    {
        public IStoreController Controller { get; private set; }
        public IAppleExtensions Extensions { get; private set; }
        /// <summary>
        /// OnPurchaseDeferred invokes this with the product's definition id and does not check it
        /// for null, so it must be set before Begin registers the listener.
        /// </summary>
        public Action<string> OnPurchaseDeferredWithId { get; set; }
        /// <summary>
        /// OnPromotionalPurchase invokes this unconditionally, so it must be assigned before any
        /// promotional purchase arrives.
        /// </summary>
        public Action<string, Dictionary<string, object>> OnTrackPromotion;
        /// <summary>
        /// Raw receipt of the product most recently handled by PurchaseForReceipt; each call
        /// overwrites it, and HasExtendedSubscriptionInformation parses it.
        /// </summary>
        public string StringReceipt {get; set;}
        public Product PurchasedProduct {get; set;}

        public void Configure(ConfigurationBuilder builder)
        {
            // Sends App Store promotional purchases to OnPromotionalPurchase, which decides
            // whether to continue them.
            builder.Configure<IAppleConfiguration>().SetApplePromotionalPurchaseInterceptorCallback(OnPromotionalPurchase);
        }

        public void Begin(IStoreController controller, IExtensionProvider extensions)
        {
            Controller = controller;
            Extensions = extensions.GetExtension<IAppleExtensions>();
            // From here on, deferred purchases reach OnPurchaseDeferredWithId through
            // OnPurchaseDeferred.
            Extensions.RegisterPurchaseDeferredListener(OnPurchaseDeferred);
        }

        public IPurchase PurchaseForReceipt(IPurchaseReceipt purchaseReceipt)
        {
            // Purchasing passes receipts returned by CrossPlatformValidator; this handler expects
            // each one to be an Apple receipt.
            var appleReceipt = purchaseReceipt as AppleInAppPurchaseReceipt;
            PurchasedProduct = Controller.products.WithStoreSpecificID(appleReceipt.productID);
            StringReceipt = PurchasedProduct.receipt;
            
                switch (PurchasedProduct.definition.type)
                {
                    case ProductType.Subscription:
                        
                        if (!string.IsNullOrEmpty(StringReceipt) && PurchasedProduct != null)
                        {
                            var introPriceDictionary = Extensions.GetIntroductoryPriceDictionary();
                            
                            // Introductory price is the entry keyed by the product's
                            // store-specific id, or null when the dictionary is missing or has no
                            // such key.
                            var introPrice = introPriceDictionary != null && introPriceDictionary.ContainsKey(PurchasedProduct.definition.storeSpecificId) ? introPriceDictionary[PurchasedProduct.definition.storeSpecificId] : null;
                            var sandbox = PurchasingUtil.IsSandboxReceipt(appleReceipt);
                            var subscriptionPeriod = PurchasingUtil.GetSubscriptionPeriod(appleReceipt.productID);
                            
                            // Receipts whose JSON carries both a Store key and a non-null Payload
                            // get full SubscriptionInfo; all others fall back to the fields of the
                            // Apple receipt itself.
                            if (HasExtendedSubscriptionInformation())
                            {
                                var manager = new SubscriptionManager(PurchasedProduct, introPrice);
                                
                                var subscription = manager.getSubscriptionInfo();
                                
                                return new SubscriptionPurchase(subscription, appleReceipt.transactionID, subscriptionPeriod, sandbox)
                                {
                                    Proceeds = PurchasingUtil.ProceedsFor(appleReceipt)
                                };
                            }
                            else
                            {
                                // isRenewal is true when the transaction id differs from the
                                // original one, such as a renewal B of original A; the free-trial
                                // argument is whether the receipt's isFreeTrial equals 0.
                                return new LegacyAppleAppStoreSubscriptionPurchase(
                                    appleReceipt.productID,
                                    appleReceipt.transactionID,
                                    appleReceipt.purchaseDate,
                                    subscriptionPeriod,
                                    appleReceipt.subscriptionExpirationDate,
                                    appleReceipt.transactionID != appleReceipt.originalTransactionIdentifier,
                                    appleReceipt.isFreeTrial == 0,
                                    sandbox,
                                    appleReceipt.quantity,
                                    appleReceipt.originalTransactionIdentifier,
                                    appleReceipt.originalPurchaseDate,
                                    appleReceipt.cancellationDate,
                                    appleReceipt.productType,
                                    appleReceipt.isIntroductoryPricePeriod)
                                {
                                    Proceeds = PurchasingUtil.ProceedsFor(appleReceipt)
                                };
                            }
                        }
                        // An empty receipt string yields null, and Purchasing skips null results
                        // without reporting success.
                        return null;
                    case ProductType.NonConsumable:
                        return new NonConsumablePurchase(appleReceipt.productID, appleReceipt.transactionID,
                            appleReceipt.purchaseDate);
                    case ProductType.Consumable:
                        return new ConsumablePurchase(appleReceipt.productID, appleReceipt.transactionID,
                            appleReceipt.purchaseDate);
                }

                // Reached only for product types other than the three cases above.
                throw new NotSupportedException("Could not process this receipt.");
        }

        public void RestorePurchases(Action<bool> completed)
        {
            Extensions.RestoreTransactions(completed);
        }
        
         private bool HasExtendedSubscriptionInformation()
        {
            var dictionary = MiniJson.JsonDecode(StringReceipt) as Dictionary<string, object>;

            if (!dictionary.ContainsKey("Store") || !dictionary.ContainsKey("Payload"))
            {
                return false;
            }

            // A Payload key that is present but holds null counts as missing.
            if (((string) dictionary["Payload"]) == null)
            {
                return false;
            }

            return true;
        }
        
        private void OnPurchaseDeferred(Product product)
        {
            OnPurchaseDeferredWithId(product.definition.id);
        }

        private void OnPromotionalPurchase(Product product)
        {
            // Records the promotion with the product's definition id before deciding whether to
            // continue it.
            OnTrackPromotion("promotion_app_store", new Dictionary<string, object>(){{"product_id", product.definition.id}});
            
            // For premium players no purchase screen opens and this method does not continue the
            // held purchase.
            if (!PlayerProfile.isPremium)
            {
                PurchaseScreenController.Instance.Open(null, false);
                // Blocks the calling thread for 3000 ms after opening the purchase screen, before
                // the held promotional purchase is released.
                Thread.Sleep(3000);
                Extensions.ContinuePromotionalPurchases();
            }
        }
    }
}
