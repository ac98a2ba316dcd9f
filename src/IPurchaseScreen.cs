/*
 * A purchase screen driven by PurchaseScreenController: it gets the products, texts and context,
 * and hears about processing, purchases and restores.
 */
using System.Collections.Generic;
using Peldevio.Monetization;
using Peldevio.Monetization.Internal;

public interface IPurchaseScreen
{
    PurchaseScreenController Controller { get; set; }

    Dictionary<string, string> TextAssets { get; set; }

    List<IProduct> Products { get; set; }

    PurchaseWindowContext Context { get; set; }

    void Processing(IProduct product);

    void RestoringPurchases();

    void PurchaseSucceeded(IPurchase purchase, IProduct product);

    void PurchaseFailed(IProduct product, PurchasingError error);

    void RestorePurchasesSucceeded();

    void RestorePurchasesFailed();
}
