using System.Collections.Generic;

namespace Peldevio.Monetization
{
	public interface IProductCatalog
	{
		IList<IProduct> Products { get; set; }
	}
}
