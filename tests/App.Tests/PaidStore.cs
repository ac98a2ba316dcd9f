using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

// A store with a paid account, which only a test opens (Open, then Close): it lists the products asked for under their
// ids, sells them at once and restores what it sold. Nothing is deferred and no product has an introductory price.
class PaidStoreController : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
{
    // The receipts these stores issued in this process: the only ones the validator accepts.
    static readonly HashSet<string> Issued = new HashSet<string>();

    // Opens a paid account on the store (GooglePlay.Name or AppleAppStore.Name): Unity IAP's stand-in initializes with it,
    // and its validator accepts the receipts it issued.
    public static void Open(string store)
    {
        UnityPurchasing.PaidStore = (listener, builder) =>
        {
            var controller = new PaidStoreController(store, listener, builder.products);
            listener.OnInitialized(controller, controller);
        };
        CrossPlatformValidator.PaidReceipts = Validate;
    }

    // No new store initializes paid; the receipts issued stay valid.
    public static void Close()
    {
        UnityPurchasing.PaidStore = null;
    }

    static IPurchaseReceipt[] Validate(string unityIAPReceipt)
    {
        if (unityIAPReceipt == null || !Issued.Contains(unityIAPReceipt))
            throw new IAPSecurityException("The receipt can't be validated here.");
        var receipt = SimpleJSON.JSONNode.Parse(unityIAPReceipt);
        var data = SimpleJSON.JSONNode.Parse(SimpleJSON.JSONNode.Parse(receipt["Payload"])["json"]);
        var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(data["purchaseTime"].AsLong).ToLocalTime();
        if (receipt["Store"].Value == GooglePlay.Name)
            return new IPurchaseReceipt[] { new GooglePlayReceipt(data["productId"], data["orderId"], data["packageName"], data["purchaseToken"], time, GooglePurchaseState.Purchased) };
        return new IPurchaseReceipt[] { new AppleInAppPurchaseReceipt { productID = data["productId"], transactionID = data["orderId"], purchaseDate = time } };
    }

    readonly string store;
    readonly IStoreListener listener;
    readonly List<Product> list = new List<Product>();

    PaidStoreController(string store, IStoreListener listener, IEnumerable<ProductDefinition> definitions)
    {
        this.store = store;
        this.listener = listener;
        Add(definitions);
    }

    void Add(IEnumerable<ProductDefinition> definitions)
    {
        foreach (var d in definitions.Where(d => list.All(p => p.definition.id != d.id)))
            list.Add(new Product(d) { availableToPurchase = true, metadata = { localizedTitle = d.storeSpecificId } });
    }

    public ProductCollection products => new ProductCollection(list);

    public void InitiatePurchase(string productId) => InitiatePurchase(products.WithID(productId));

    public void InitiatePurchase(Product product)
    {
        product.transactionID = (store == GooglePlay.Name ? "GPA." : "") + Guid.NewGuid().ToString("N");
        var data = new SimpleJSON.JSONObject();
        data["productId"] = product.definition.storeSpecificId;
        data["orderId"] = product.transactionID;
        data["packageName"] = Application.identifier;
        data["purchaseToken"] = Guid.NewGuid().ToString("N");
        data["purchaseTime"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        data["purchaseState"] = 0;
        var payload = new SimpleJSON.JSONObject();
        payload["json"] = data.ToString();
        var receipt = new SimpleJSON.JSONObject();
        receipt["Store"] = store;
        receipt["TransactionID"] = product.transactionID;
        receipt["Payload"] = payload.ToString();
        product.receipt = receipt.ToString();
        Issued.Add(product.receipt);
        listener.ProcessPurchase(new PurchaseEventArgs(product));
    }

    public void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback)
    {
        Add(products);
        successCallback();
    }

    public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

    public void RestoreTransactions(Action<bool> callback)
    {
        foreach (var product in list.Where(p => p.hasReceipt)) listener.ProcessPurchase(new PurchaseEventArgs(product));
        callback(true);
    }

    public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
    public Dictionary<string, string> GetIntroductoryPriceDictionary() => new Dictionary<string, string>();
    public void ContinuePromotionalPurchases() { }
}
