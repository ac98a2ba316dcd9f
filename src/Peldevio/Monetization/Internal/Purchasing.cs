using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

namespace Peldevio.Monetization.Internal
{
    public class Purchasing : BasicObject, IStoreListener
    {
        private Initialization initialization;
        private IStoreHandler storeHandler;
        private CrossPlatformValidator validator;
        private readonly Dictionary<string, IProduct> identifierToProduct = new Dictionary<string, IProduct>();

        public IStoreController Controller { get; private set; }
        public IExtensionProvider Extensions { get; private set; }
        public Action<IPurchase, IProduct> OnPurchaseProcessingSucceeded;
        public Action<IProduct, PurchasingError> OnPurchaseProcessingFailed;
        public Action<bool> OnPurchaseRestored;
        public Action<string> OnPurchaseDeferredWithId;
        public Action<IPurchase> OnTrackPurchase;
        public Action<string, Dictionary<string, object>> OnTrackPromotion;

        public void Begin(
            IEnumerable<IProduct> products,
            Action<Product[]> success,
            Action<InitializationError> failure)
        {
            if (initialization != null)
            {
                throw new Exception("Purchasing system already initialized.");
            }

            UpdateIdentifierToProducts(products);

            initialization = new Initialization
            {
                success = success,
                failure = failure
            };

            validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(),
                Application.identifier);

            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);

            builder.AddProducts(UnityProductDefinitionsForProducts(products));

            #if UNITY_ANDROID
            storeHandler = new GooglePlayHandler();
            #elif UNITY_IOS
            storeHandler = new AppleAppStoreHandler();
            #else
            throw new NotSupportedException("Unable to handle the current platform.");
            #endif

            storeHandler.Configure(builder);
            UnityPurchasing.Initialize(this, builder);
        }

        public void Configure(IEnumerable<IProduct> products, Action success, Action<InitializationError> failure)
        {
            UpdateIdentifierToProducts(products);

            Controller.FetchAdditionalProducts(
                new HashSet<ProductDefinition>(UnityProductDefinitionsForProducts(products)),
                success,
                error => { failure?.Invoke(MapInitializationError(error)); });
        }

        public void Purchase(string id)
        {
            if (Controller == null)
            {
                OnPurchaseProcessingFailed?.Invoke(ProductForIdentifier(id), PurchasingError.PurchasingUnavailable);
                return;
            }
            Controller.InitiatePurchase(id);
        }

        public void RestorePurchases()
        {
            if (Controller == null)
            {
                OnPurchaseRestored?.Invoke(false);
                return;
            }
            storeHandler.RestorePurchases(completed => OnPurchaseRestored?.Invoke(completed));
        }

        // IStoreListener implementation

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Controller = controller;
            Extensions = extensions;
            storeHandler.Begin(controller, extensions);
            initialization.success?.Invoke(Controller.products.all);
            initialization = null;
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            initialization.failure?.Invoke(MapInitializationError(error));
            initialization = null;
        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason error)
        {
            OnPurchaseProcessingFailed?.Invoke(ProductForIdentifier(product.definition.id), MapPurchasingError(error));
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args)
        {
            try
            {
                var result = validator.Validate(args.purchasedProduct.receipt);

                foreach (var receipt in result)
                {
                    var purchase = storeHandler.PurchaseForReceipt(receipt);

                    if (purchase != null)
                    {
                        var product = ProductForIdentifier(purchase.ProductId);
                        product.HasReceipt = args.purchasedProduct.hasReceipt;
                        if (OnPurchaseProcessingSucceeded != null)
                        {
                            OnPurchaseProcessingSucceeded(purchase, product);
                            OnTrackPurchase(purchase);
                        }
                    }
                }
            }
            catch (IAPSecurityException exception)
            {
                Debug.LogException(exception);

                OnPurchaseProcessingFailed?.Invoke(ProductForIdentifier(args.purchasedProduct.definition.id),
                    PurchasingError.Unknown);
            }

            return PurchaseProcessingResult.Complete;
        }

        // Utility methods

        private IProduct ProductForIdentifier(string id)
        {
            return identifierToProduct[id];
        }

        // Cache identifierToProduct results that are keyed by storeId results from the store.
        private void UpdateIdentifierToProducts(IEnumerable<IProduct> products)
        {
            identifierToProduct.Clear();

            foreach (var product in products)
            {
                identifierToProduct[product.StoreId] = product;
            }
        }

        // Unity Product Type

        private static IEnumerable<ProductDefinition> UnityProductDefinitionsForProducts(IEnumerable<IProduct> products)
        {
            foreach (var product in products)
            {
                yield return new ProductDefinition(product.StoreId, UnityProductTypeForProduct(product));
            }
        }

        private static ProductType UnityProductTypeForProduct(IProduct product)
        {
            if (product is ISubscriptionProduct)
            {
                return ProductType.Subscription;
            }

            if (product is IConsumableProduct)
            {
                return ProductType.Consumable;
            }

            if (product is INonConsumableProduct)
            {
                return ProductType.NonConsumable;
            }

            throw new Exception("Unsupported product type");
        }

        //Error mapping

        private InitializationError MapInitializationError(InitializationFailureReason failureReason)
        {
            switch (failureReason)
            {
                case InitializationFailureReason.PurchasingUnavailable:
                    return InitializationError.PurchasingUnavailable;

                case InitializationFailureReason.NoProductsAvailable:
                    return InitializationError.NoProductsAvailable;

                case InitializationFailureReason.AppNotKnown:
                    return InitializationError.AppNotKnown;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private PurchasingError MapPurchasingError(PurchaseFailureReason failureReason)
        {
            switch (failureReason)
            {
                case PurchaseFailureReason.PurchasingUnavailable:
                    return PurchasingError.PurchasingUnavailable;

                case PurchaseFailureReason.ExistingPurchasePending:
                    return PurchasingError.ExistingPurchasePending;

                case PurchaseFailureReason.ProductUnavailable:
                    return PurchasingError.ProductUnavailable;

                case PurchaseFailureReason.SignatureInvalid:
                    return PurchasingError.SignatureInvalid;

                case PurchaseFailureReason.UserCancelled:
                    return PurchasingError.UserCancelled;

                case PurchaseFailureReason.PaymentDeclined:
                    return PurchasingError.PaymentDeclined;

                case PurchaseFailureReason.DuplicateTransaction:
                    return PurchasingError.DuplicateTransaction;

                case PurchaseFailureReason.Unknown:
                    return PurchasingError.Unknown;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private class Initialization
        {
            public Action<Product[]> success;
            public Action<InitializationError> failure;
        }
    }
}
