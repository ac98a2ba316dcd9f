namespace Peldevio.Monetization
{
	public interface IAutorenewableProduct : ISubscriptionProduct
	{
		SubscriptionPeriod Period { get; }
	}
}
