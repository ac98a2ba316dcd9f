using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Peldevio.Monetization.Internal
{
    public interface IStoreHandler
    {
        void Configure(ConfigurationBuilder builder);

        void Begin(IStoreController controller, IExtensionProvider extensions);

        IPurchase PurchaseForReceipt(IPurchaseReceipt purchaseReceipt);

        void RestorePurchases(System.Action<bool> completed);
    }
}
