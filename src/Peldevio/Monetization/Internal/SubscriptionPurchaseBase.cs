/*
 * Subscription purchase record that adds period, expiration date and renewal, free-trial and
 * sandbox flags, all set by the constructor.
 */
using System;
namespace Peldevio.Monetization.Internal
{
	public class SubscriptionPurchaseBase : Purchase, ISubscriptionPurchase
	{
		public SubscriptionPurchaseBase (string productId, string transactionId, DateTime purchaseDate, SubscriptionPeriod period, DateTime expirationDate,
		bool isRenewal,
		bool isFreeTrial,
		bool isSandbox)
		:base (productId, transactionId, purchaseDate)
		{
			Period = period;
			ExpirationDate = expirationDate;
			IsRenewal = isRenewal;
			IsFreeTrial = isFreeTrial;
			IsSandbox = isSandbox;
		}

		public SubscriptionPeriod Period { get; set; }

		public DateTime ExpirationDate { get; set; }

		/// <summary>
		/// The constructor does not take Proceeds, so it stays 0 until assigned.
		/// </summary>
		public float Proceeds { get; set; }

		public bool IsRenewal { get; set; }

		public bool IsFreeTrial { get; set; }

		public bool IsSandbox { get; set; }
	}
}
