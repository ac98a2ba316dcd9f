/*
 * Purchase record marked as consumable through its interface; it adds nothing to the base fields.
 */
using System;

namespace Peldevio.Monetization.Internal
{
    public class ConsumablePurchase : Purchase, IConsumablePurchase
    {
        public ConsumablePurchase (string productId, string transactionId, DateTime purchaseDate) : base (productId, transactionId, purchaseDate)
        {
        }
    }
}
