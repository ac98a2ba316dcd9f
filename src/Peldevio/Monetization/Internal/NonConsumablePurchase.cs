/*
 * Purchase record marked as non-consumable through its interface; it adds nothing to the base
 * fields.
 */
using System;

namespace Peldevio.Monetization.Internal
{
    public class NonConsumablePurchase : Purchase, INonConsumablePurchase
    {
        public NonConsumablePurchase (string productId, string transactionId, DateTime purchaseDate) : base (productId, transactionId, purchaseDate)
        {
        }
    }
}
