using System;

namespace Peldevio.Monetization.Internal
{
    public interface IPurchase
    {
        string ProductId { get; }

        string TransactionId { get; }

        DateTime PurchaseDate { get; }
    }
}
