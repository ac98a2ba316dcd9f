namespace Peldevio.Monetization
{
	public enum PurchasingState
	{
		Initializing,
		Offline,
		Online,
		Ready,
		Unavailable,
	}
}
