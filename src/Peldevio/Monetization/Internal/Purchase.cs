/*
 * Mutable purchase record holding product id, transaction id and purchase date, set by the
 * constructor and writable afterwards.
 */
using System;

namespace Peldevio.Monetization.Internal
{
	public class Purchase : IPurchase
	{
		public Purchase (string productId, string transactionId, DateTime purchaseDate)
		{
			ProductId = productId;
			TransactionId = transactionId;
			PurchaseDate = purchaseDate;
		}

		public string ProductId { get; set; }

		public string TransactionId { get; set; }

		public DateTime PurchaseDate { get; set; }
	}
}
