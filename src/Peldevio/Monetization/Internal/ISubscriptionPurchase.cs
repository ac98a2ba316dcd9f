using System;

namespace Peldevio.Monetization.Internal
{
    public interface ISubscriptionPurchase : IPurchase
    {
        SubscriptionPeriod Period { get; }

        DateTime ExpirationDate { get; }

        float Proceeds { get; }

        bool IsRenewal { get; }

        bool IsFreeTrial { get; }

        bool IsSandbox { get; }
    }
}
