/*
 * Holds a Google Play subscription purchase built without SubscriptionManager data, adding the
 * package name, purchase token and purchase state.
 */
using System;
using UnityEngine.Purchasing.Security;

namespace Peldevio.Monetization.Internal
{
    public class LegacyGooglePlaySubscriptionPurchase : SubscriptionPurchaseBase
    {
        /// <summary>
        /// Always passes isRenewal as true and isFreeTrial as false to the base.
        /// </summary>
        public LegacyGooglePlaySubscriptionPurchase(
            string productId, string transactionId, DateTime purchaseDate, 
            SubscriptionPeriod period, DateTime expirationDate, string packageName, string purchaseToken, 
            bool isSandbox, GooglePurchaseState purchaseState)
            : base(productId, transactionId, purchaseDate, period, expirationDate, true, false, isSandbox)
        {
            PackageName = packageName;
            PurchaseToken = purchaseToken;
            PurchaseState = purchaseState;
        }

        public string PackageName { get; set; }
        public string PurchaseToken { get; set; }
        public GooglePurchaseState PurchaseState { get; set; }
    }
}
