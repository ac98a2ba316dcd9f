namespace Peldevio.Monetization.Internal
{
    public interface IConsumablePurchase : IPurchase
    {
    }
}
