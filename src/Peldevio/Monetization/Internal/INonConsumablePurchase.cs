namespace Peldevio.Monetization.Internal
{
    public interface INonConsumablePurchase : IPurchase
    {
    }
}
