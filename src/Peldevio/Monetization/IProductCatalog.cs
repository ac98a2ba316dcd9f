using System;
using System.Collections.Generic;

namespace Peldevio.Monetization
{
	public interface IProductCatalog
	{
		Action OnCatalogChanged { get; set; }

		IList<IProduct> Products { get; set; }
	}
}
