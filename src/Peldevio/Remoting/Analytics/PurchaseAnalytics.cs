/*
 * Passes each processed purchase to the single handler assigned to OnPurchase; with no handler
 * set, Process does nothing.
 */
using System;
using Peldevio.Remoting.Analytics;
using Peldevio.Config;
using Peldevio.Remoting.User;

namespace Peldevio.Remoting.Analytics
{
    public class PurchaseAnalytics
    {
        public static float PriceToProceedsFactor = 0.7f;

        public Action<Monetization.Internal.IPurchase> OnPurchase { get; set; }

        public void Process(Monetization.Internal.IPurchase purchase)
        {
            if (OnPurchase != null)
            {
                OnPurchase(purchase);
            }
        }
    }
}
