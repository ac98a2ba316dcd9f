namespace Peldevio.Monetization
{
	public interface ISubscriptionProduct : IProduct
	{
	}
}
