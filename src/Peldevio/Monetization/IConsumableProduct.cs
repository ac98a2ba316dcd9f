namespace Peldevio.Monetization
{
	public interface IConsumableProduct : IProduct
	{
	}
}
