namespace Peldevio.Monetization
{
	public interface IProduct
	{
		string Identifier { get; set; }
		string StoreId { get; set; }
		string Title { get; set; }
		string Description { get; set; }
		string PriceString { get; set; }
		decimal Price { get; set; }
		string Currency { get; set; }
		bool Enabled { get; set; }
		bool AvailableToPurchase { get; set; }
		bool HasReceipt { get; set; }
	}
}
