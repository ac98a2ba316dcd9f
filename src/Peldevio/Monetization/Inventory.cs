/*
 * Serializable product catalog, used as the downloaded inventory and its cached JSON copy.
 */
using System;
using System.Collections.Generic;

namespace Peldevio.Monetization
{
    // ReSharper disable InconsistentNaming

    [Serializable]
    public class Inventory
    {
        [Serializable]
        public class InventoryProduct
        {
            public string id;
            public string storeId;
            public Type type;

            public enum Type
            {
                AutoRenewable,
                Consumable,
                NonConsumable
            };
        }
    
        /// <summary>
        /// A downloaded catalog replaces the cached one only when this number is higher.
        /// </summary>
        public int version;
        public List<InventoryProduct> products;
    	
        public Inventory()
        {
            products = new List<InventoryProduct>();
        }
    }
}
