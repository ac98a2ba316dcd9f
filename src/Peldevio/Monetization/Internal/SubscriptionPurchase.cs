/*
 * Wraps SubscriptionInfo from SubscriptionManager into the common subscription purchase model,
 * turning its tri-state Result values into bools.
 */
using System;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Peldevio.Monetization.Internal
{
    public class SubscriptionPurchase : SubscriptionPurchaseBase
    {
        /// <summary>
        /// Only Result.True maps to true, so both False and Unsupported become false.
        /// </summary>
        public SubscriptionPurchase(SubscriptionInfo info, string transactionId, SubscriptionPeriod period,
            bool isSandbox)
            : base(info.getProductId(), transactionId, info.getPurchaseDate(),
                period, info.getExpireDate(), info.isAutoRenewing() == Result.True, info.isFreeTrial() == Result.True,
                isSandbox)
        {
            CancellationDate = info.getCancelDate();
            // Captures the remaining time at construction; it does not update afterward.
            RemainingTime = info.getRemainingTime();
            IsCancelled = info.isCancelled() == Result.True;
            IsExpired = info.isExpired() == Result.True;
            IsIntroductoryPricePeriod = info.isIntroductoryPricePeriod() == Result.True;
            IsSubscribed = info.isSubscribed() == Result.True;
        }

        public DateTime CancellationDate { get; set; }
        public TimeSpan RemainingTime { get; set; }
        public bool IsCancelled { get; set; }
        public bool IsExpired { get; set; }
        public bool IsIntroductoryPricePeriod { get; set; }
        public bool IsSubscribed { get; set; }
    }
}
