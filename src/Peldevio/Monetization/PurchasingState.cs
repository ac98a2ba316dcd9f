namespace Peldevio.Monetization
{
	public enum PurchasingState
	{
		Initializing,
		Offline,
		Online,
		Unavailable,
	}
}
