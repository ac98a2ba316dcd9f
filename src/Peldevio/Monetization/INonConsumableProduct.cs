namespace Peldevio.Monetization
{
	public interface INonConsumableProduct : IProduct
	{
	}
}
