namespace Peldevio.Monetization
{
	public enum SubscriptionPeriod
	{
		NotAvailable = 0,
		Weekly = 7,
		Monthly = 30,
		TwoMonths = 60,
		ThreeMonths = 90,
		SixMonths = 180,
		Yearly = 365,
	}
}
