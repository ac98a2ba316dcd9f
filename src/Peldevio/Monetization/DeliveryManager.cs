/*
 * Static callback slots for unlocking purchased content and checking subscription status.
 */
using System;
using Peldevio.Monetization.Internal;

namespace Peldevio.Monetization 
{
    public class DeliveryManager
    {
        public static Action<IPurchase, IProduct> OnUnlockContent;
        public static Action OnCheckSubscriptionStatus;
    }
}
