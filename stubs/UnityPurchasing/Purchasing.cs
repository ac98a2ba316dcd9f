// Stand-in for Unity IAP: billing is unavailable here, so initialization fails and nothing is ever paid for.
// Only the tests (the one assembly that sees this stand-in's internals) may open a paid billing account, with a store of
// their own (UnityPurchasing.PaidStore) and the validator of its receipts (CrossPlatformValidator.PaidReceipts).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("App.Tests")]

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IStoreConfiguration { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type, bool enabled = true)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
            this.enabled = enabled;
        }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public bool enabled { get; }

        public override bool Equals(object obj) => obj is ProductDefinition other && other.id == id;
        public override int GetHashCode() => id.GetHashCode();
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; } = "";
        public string localizedTitle { get; internal set; } = "";
        public string localizedDescription { get; } = "";
        public string isoCurrencyCode { get; } = "";
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; }
        public bool hasReceipt => receipt != null;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Product[] products;
        internal ProductCollection(IEnumerable<Product> products) { this.products = products.ToArray(); }
        public Product[] all => products;
        public Product WithID(string id) => products.FirstOrDefault(p => p.definition.id == id);
        public Product WithStoreSpecificID(string id) => products.FirstOrDefault(p => p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
        Dictionary<string, string> GetIntroductoryPriceDictionary();
        void ContinuePromotionalPurchases();
    }

    public interface IGooglePlayStoreExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback);
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> storeToId = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) storeToId[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => storeToId.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => instance;

        // Kept, but there is no store of either kind here: initialization fails all the same.
        public bool useMockBillingSystem { get; set; }
    }

    public class ConfigurationBuilder
    {
        readonly StoreConfiguration configuration = new StoreConfiguration();

        ConfigurationBuilder() { }

        public HashSet<ProductDefinition> products { get; } = new HashSet<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public T Configure<T>() where T : IStoreConfiguration => (T)(object)configuration;

        public ConfigurationBuilder AddProduct(string id, ProductType type) => AddProduct(id, type, null);

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs?.Select(p => p.Value).FirstOrDefault() ?? id;
            products.Add(new ProductDefinition(id, storeId, type));
            return this;
        }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var d in definitions) products.Add(d);
            return this;
        }

        class StoreConfiguration : IAppleConfiguration, IGooglePlayConfiguration
        {
            public void SetApplePromotionalPurchaseInterceptorCallback(Action<Product> callback) { }
            public void SetPublicKey(string key) { }
        }
    }

    public static class UnityPurchasing
    {
        // The paid account a test opened: it initializes the listener with the test's store; null: none.
        internal static Action<IStoreListener, ConfigurationBuilder> PaidStore;

        // With no paid account no store can be reached: the listener hears that purchasing is unavailable.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (PaidStore == null)
            {
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
                return;
            }
            PaidStore(listener, builder);
        }
    }

    public enum Result { True, False, Unsupported }

    public class SubscriptionInfo
    {
        readonly string productId;
        internal SubscriptionInfo(string productId) { this.productId = productId; }
        public string getProductId() => productId;
        public DateTime getPurchaseDate() => DateTime.MinValue;
        public DateTime getExpireDate() => DateTime.MinValue;
        public DateTime getCancelDate() => DateTime.MinValue;
        public TimeSpan getRemainingTime() => TimeSpan.Zero;
        public Result isSubscribed() => Result.False;
        public Result isExpired() => Result.True;
        public Result isCancelled() => Result.False;
        public Result isFreeTrial() => Result.False;
        public Result isAutoRenewing() => Result.False;
        public Result isIntroductoryPricePeriod() => Result.False;
    }

    public class SubscriptionManager
    {
        readonly Product product;
        public SubscriptionManager(Product product, string introPriceJson) { this.product = product; }

        // A product without a receipt has no subscription to describe.
        public SubscriptionInfo getSubscriptionInfo()
        {
            if (!product.hasReceipt) throw new InvalidOperationException("The product has no receipt: " + product.definition.id);
            return new SubscriptionInfo(product.definition.storeSpecificId);
        }
    }

    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { return Plain(SimpleJSON.JSONNode.Parse(json)); }
            catch (Exception) { return null; }
        }

        static object Plain(SimpleJSON.JSONNode node)
        {
            if (node == null) return null;
            if (node.IsObject)
            {
                var map = new Dictionary<string, object>();
                foreach (var p in node) map[p.Key] = Plain(p.Value);
                return map;
            }
            if (node.IsArray) return node.Children.Select(Plain).ToList();
            if (node.IsNumber) return node.Value.IndexOf('.') < 0 && node.Value.IndexOf('E') < 0 ? (object)node.AsLong : node.AsDouble;
            if (node.IsBoolean) return node.AsBool;
            return node.Value;
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
        DateTime purchaseDate { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        internal GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken, DateTime purchaseTime, GooglePurchaseState purchaseState)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.packageName = packageName;
            this.purchaseToken = purchaseToken;
            purchaseDate = purchaseTime;
            this.purchaseState = purchaseState;
        }
        public string productID { get; }
        public string transactionID { get; }
        public DateTime purchaseDate { get; }
        public string packageName { get; }
        public string purchaseToken { get; }
        public GooglePurchaseState purchaseState { get; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public string originalTransactionIdentifier { get; }
        public DateTime originalPurchaseDate { get; }
        public DateTime subscriptionExpirationDate { get; }
        public DateTime cancellationDate { get; }
        public int quantity { get; }
        public int productType { get; }
        public int isFreeTrial { get; }
        public int isIntroductoryPricePeriod { get; }
    }

    // Validation needs the stores' signing keys, which can't be had here: every receipt is rejected, but those of a
    // test's paid store, which the test validates.
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

        // The receipts of a test's paid store: null, none.
        internal static Func<string, IPurchaseReceipt[]> PaidReceipts;

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (PaidReceipts == null)
                throw new IAPSecurityException("The receipt can't be validated here.");
            return PaidReceipts(unityIAPReceipt);
        }
    }

    // The project's generated key holders: stand-ins with no data.
    public static class GooglePlayTangle
    {
        public static byte[] Data() => new byte[0];
    }

    public static class AppleTangle
    {
        public static byte[] Data() => new byte[0];
    }

    public static class Obfuscator
    {
        public static byte[] DeObfuscate(byte[] data, int[] order, int key) => new byte[0];
    }
}
