/*
 * Starts purchasing as a connector. It asks the inventory provider for products, hands the
 * inventory to PurchasingManager and turns listed provider errors into thrown exceptions. It
 * subscribes handlers that grant premium access for auto-renewable products and refresh premium
 * status on subscription checks. onComplete runs right after registration, without waiting for the
 * inventory.
 */
namespace Peldevio.Remoting
{
	using Monetization;
	using Monetization.Internal;
	using System;

	/// <summary>Provides a connector to Purchasing service.</summary>
	public class PurchasingConnector : BasicConnectorBehaviour
	{
		public override void Begin ( Action onComplete, ErrorCallback onError )
		{
			PurchasingInventoryProvider.Begin(
				( inventory ) =>
				{
					PurchasingManager.Begin(inventory);
				},

				( error ) =>
				{
					// Error values not listed here return without throwing.
					switch ( error )
					{
						case InitializationError.PurchasingUnavailable:
							throw new Exception("Inventory is unavailable.");

						case InitializationError.NoProductsAvailable:
							throw new Exception("No product available.");

						case InitializationError.AppNotKnown:
							throw new Exception("App is unknown.");
					}

				}
			);

			DeliveryManager.OnUnlockContent += ( purchase, product ) =>
			{
				if ( product is IAutorenewableProduct )
				{
					IAutorenewableProduct autorenewableProduct = product as IAutorenewableProduct;
					TimeSpan remainingTime = default(TimeSpan);

					if ( product is IAutorenewableProduct )
					{
						// The premium length comes from the receipt if there is one, else from the
						// days still remaining, else from the product's Period cast to int. For
						// example, an expiration 2.5 days ahead gives 2.5 days, and an
						// unrecognised purchase type leaves the span at 0 days.
						if ( purchase != null && product.HasReceipt )
						{
							if ( purchase is SubscriptionPurchase )
							{
								remainingTime = ( ( SubscriptionPurchase ) purchase ).RemainingTime;
							}
							else if ( purchase is LegacyGooglePlaySubscriptionPurchase )
							{
								remainingTime = ( ( LegacyGooglePlaySubscriptionPurchase ) purchase ).ExpirationDate - DateTime.Now;
							}
							else if ( purchase is LegacyAppleAppStoreSubscriptionPurchase )
							{
								remainingTime = ( ( LegacyAppleAppStoreSubscriptionPurchase ) purchase ).ExpirationDate - DateTime.Now;
							}

							AccessManager.EnablePremium((float)remainingTime.TotalDays, true);
						}
						else if ( AccessManager.DaysToExpiration > 0 )
						{
							AccessManager.EnablePremium(AccessManager.DaysToExpiration, true);
						}
						else
						{
							AccessManager.EnablePremium((int)autorenewableProduct.Period, true);
						}
					}
				}
			};

			DeliveryManager.OnCheckSubscriptionStatus += () =>
			{
				AccessManager.UpdatePremiumStatus();
			};

			if ( onComplete != null )
			{
				onComplete();
			}
		}
	}
}
