/*
 * Holds a subscription purchase built directly from Apple receipt fields when the receipt lacks
 * extended information. The base type gets the common subscription fields, and this class keeps
 * the Apple-only ones.
 */
using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Peldevio.Monetization.Internal
{
    public class LegacyAppleAppStoreSubscriptionPurchase : SubscriptionPurchaseBase
    {
        /// <summary>
        /// The values are stored as given; the Apple handler works out isRenewal and isFreeTrial
        /// before calling this constructor.
        /// </summary>
        public LegacyAppleAppStoreSubscriptionPurchase(
            string productId, string transactionId, DateTime purchaseDate, SubscriptionPeriod period,
            DateTime expirationDate, bool isRenewal, bool isFreeTrial, bool isSandbox, int quantity, 
            string originalTransactionIdentifier, DateTime originalPurchaseDate, DateTime cancellationDate, 
            int productType, int isIntroductoryPricePeriod)
            : base(productId, transactionId, purchaseDate, period, expirationDate, isRenewal, isFreeTrial, isSandbox)
        {
            Quantity = quantity;
            OriginalTransactionId = originalTransactionIdentifier;
            OriginalPurchaseDate = originalPurchaseDate;
            CancellationDate = cancellationDate;
            ProductType = productType;
            IsIntroductoryPricePeriod = isIntroductoryPricePeriod;
        }

        public int Quantity { get; set; }
        public string OriginalTransactionId { get; set; }
        public DateTime OriginalPurchaseDate { get; set; }
        public DateTime CancellationDate { get; set; }
        /// <summary>
        /// Raw integer product type from the Apple receipt, separate from the Unity ProductType
        /// enum.
        /// </summary>
        public int ProductType { get; set; }
        /// <summary>
        /// Kept as the receipt's integer value rather than a bool.
        /// </summary>
        public int IsIntroductoryPricePeriod { get; set; }
    }
}
