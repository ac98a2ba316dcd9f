namespace Peldevio.Monetization
{
	public enum InitializationError
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown,
	}
}
