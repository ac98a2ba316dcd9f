/*
 * A scene singleton that wraps an internal purchasing component, keeps a product catalog built
 * from an inventory, and republishes purchase, restore and state changes as inspector-wired
 * UnityEvents. Begin waits until the instance exists, then BeginInternal builds the catalog
 * entries, subscribes to connectivity and purchasing callbacks, and starts store initialization.
 * On success, store metadata is copied onto entries matched by store id, and owned products are
 * sent to content delivery. Entries left without a title are dropped, and catalog listeners are
 * then notified. Purchase and RestorePurchases fire their begin events before handing off to the
 * purchasing component.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

using Peldevio;
using Peldevio.Monetization.Internal;
using Peldevio.Remoting.Utility;

namespace Peldevio.Monetization
{
	public class PurchasingManager : SingletonBehaviour<PurchasingManager>
	{
#region Static interface

                /// <summary>
                /// Changed only through CurrentState, so that each real change raises
                /// onStateChanged.
                /// </summary>
                private PurchasingState state;

                [Header("State Changed Event")]
                [SerializeField]
                private UnityEventWithPurchasingState onStateChanged;


                [Header("Purchase Processing Events")]
                [SerializeField]
                private UnityEventWithProduct onPurchaseProcessingBegin;
		[SerializeField]
		private UnityEventWithPurchase onPurchaseProcessingSucceeded;
		[SerializeField]
		private UnityEventWithProductAndError onPurchaseProcessingFailed;
		[SerializeField]
		private UnityEventWithPurchaseSucceeded onPurchasingSucceeded;


		[Header("Purchase Restored Events")]
		[SerializeField]
		private UnityEvent onPurchaseRestoreBegin;

		[SerializeField]
		private UnityEventWithRestoreProcessingSucceeded onRestoreProcessingSucceeded;
		[SerializeField]
		private UnityEventWithPurchaseRestoredFailed onPurchaseRestoredFailed;
		[SerializeField]
		private UnityEventWithPurchaseDeferred onPurchaseDeferred;


		/// <summary>
		/// Static hooks raised once store initialization succeeds or fails; they are not tied to
		/// the instance.
		/// </summary>
		public static Action<IProductCatalog> onProductCatalogReceived;
		public static Action<InitializationError> onProductCatalogReceiveFailed;


		/// <summary>
		/// Read only once, when BeginInternal copies them onto the purchasing component, so
		/// delegates assigned after Begin has run do not reach it.
		/// </summary>
		public static Action<Peldevio.Monetization.Internal.IPurchase> OnTrackPurchase;
		public static Action<string, Dictionary<string, object>> OnTrackPromotion;

		private ProductCatalog catalog = new ProductCatalog();
		private Peldevio.Monetization.Internal.Purchasing purchasing = new Peldevio.Monetization.Internal.Purchasing();
		/// <summary>
		/// Mutable holder whose Products list is replaced on each BeginInternal and then pruned
		/// after store initialization.
		/// </summary>
		private class ProductCatalog : IProductCatalog
		{
			public Action OnCatalogChanged { get; set; }

			public IList<IProduct> Products { get; set; }
		}

		private class Product : IProduct
		{
			public virtual string Identifier { get; set; }
			public virtual string StoreId { get; set; }
			public virtual string Title { get; set; }
			public virtual string Description { get; set; }
			public virtual string PriceString { get; set; }
			public virtual decimal Price { get; set; }
			public virtual string Currency { get; set; }
			public virtual bool Enabled { get; set; }
			public virtual bool AvailableToPurchase { get; set; }
			public virtual bool HasReceipt { get; set; }
		}

		/// <summary>
		/// Setting Identifier also derives the subscription period from it through PurchasingUtil,
		/// so the period always follows the last identifier set.
		/// </summary>
		private class AutoRenewableProduct : Product, IAutorenewableProduct
		{
			private SubscriptionPeriod period;
			private string identifier;

			public SubscriptionPeriod Period
			{
				get { return period; }
			}

			public override string Identifier
			{
				get { return identifier; }
				set
				{
					identifier = value;
					period = PurchasingUtil.GetSubscriptionPeriod( value );
				}
			}
		}

		private class ConsumableProduct : Product, IConsumableProduct
		{
		}

		private class NonConsumableProduct : Product, INonConsumableProduct
		{
		}

		public PurchasingState CurrentState
		{
                    get
                    {
                        return state;
                    }
                    set
                    {
                        // Assigning the current state again is silent; only a different value is
                        // stored and announced.
                        if (value != state)
                        {
                            state = value;

                            onStateChanged.Invoke(state);
                        }
                    }
		}

		public static IProductCatalog Catalog
		{
			// Yields null when no manager instance exists.
			get { return Instance != null ? Instance.catalog : null; }
		}

		public static IProduct ProductForId(string id)
		{
			// Linear search on Identifier, not StoreId, returning the first match or null when no
			// entry matches.
			if (Catalog.Products.Count > 0)
			{
				foreach (var item in Catalog.Products)
				{
					if (item.Identifier == id)
					{
						return item;
					}
				}
			}
			return null;
		}

                /// <summary>
                /// These static accessors go through Instance and assume the singleton already
                /// exists.
                /// </summary>
                public static UnityEventWithPurchasingState OnStateChanged
                {
                    get { return Instance.onStateChanged; }
                }

                public static UnityEventWithProduct OnPurchaseProcessingBegin
                {
                    get { return Instance.onPurchaseProcessingBegin; }
                }

		public static UnityEventWithPurchase OnPurchaseProcessingSucceeded
		{
			get { return Instance.onPurchaseProcessingSucceeded; }
		}

		public static UnityEventWithProductAndError OnPurchaseProcessingFailed
		{
			get { return Instance.onPurchaseProcessingFailed; }
		}

		public static UnityEventWithPurchaseSucceeded OnPurchasingSucceeded
		{
			get { return Instance.onPurchasingSucceeded; }
		}

		public static UnityEvent OnPurchaseRestoreBegin
		{
			get { return Instance.onPurchaseRestoreBegin; }
		}

		public static UnityEventWithRestoreProcessingSucceeded OnRestoreProcessingSucceeded
		{
			get { return Instance.onRestoreProcessingSucceeded; }
		}

		public static UnityEventWithPurchaseRestoredFailed OnPurchaseRestoredFailed
		{
			get { return Instance.onPurchaseRestoredFailed; }
		}

		public static UnityEventWithPurchaseDeferred OnPurchaseDeferred
		{
			get { return Instance.onPurchaseDeferred; }
		}

		public static void Purchase(string id)
		{
			// The begin event receives null when the id is not in the catalog, because
			// ProductForId returns null then.
			OnPurchaseProcessingBegin.Invoke(ProductForId(id));
			Instance.purchasing.Purchase(id);
		}

		public static void RestorePurchases()
		{
			OnPurchaseRestoreBegin.Invoke();
			Instance.purchasing.RestorePurchases();
		}

		public static void Begin(Inventory inventory)
		{
			// Run on a separate coroutine host because this may be called before the manager's own
			// instance exists.
			CoroutineHostBehaviour.Instance.StartCoroutine(BeginCoroutine(inventory));
		}

		private static IEnumerator BeginCoroutine(Inventory inventory)
		{
			// Polls once per frame until the singleton is available.
			while (Instance == null)
			{
				yield return null;
			}
			Instance.BeginInternal(inventory);
		}

		private void BeginInternal(Inventory inventory)
		{
			// Each inventory type maps to its own product class; entries of any other type are not
			// added.
			catalog.Products = new List<IProduct>();
			foreach (var item in inventory.products)
			{
				if (item.type == Inventory.InventoryProduct.Type.AutoRenewable)
				{
					var product = new AutoRenewableProduct();
					product.Identifier = item.id;
					product.StoreId = item.storeId;
					catalog.Products.Add(product);
				}
				else if (item.type == Inventory.InventoryProduct.Type.Consumable)
				{
					var product = new ConsumableProduct();
					product.Identifier = item.id;
					product.StoreId = item.storeId;
					catalog.Products.Add(product);
				}
				else if (item.type == Inventory.InventoryProduct.Type.NonConsumable)
				{
					var product = new NonConsumableProduct();
					product.Identifier = item.id;
					product.StoreId = item.storeId;
					catalog.Products.Add(product);
				}
			}

			//Start listening for connectivity to start or finish initialization.
			CurrentState = PurchasingState.Initializing;
			// This handler only toggles between Online and Offline, so it has no effect while the
			// state is still Initializing or after it becomes Unavailable.
			Peldevio.Remoting.Utility.Connectivity.onConnectivityChanged += (connected) => {
				if (connected && CurrentState == PurchasingState.Offline)
				{
					CurrentState = PurchasingState.Online;
				}
				if (!connected && CurrentState == PurchasingState.Online)
				{
					CurrentState = PurchasingState.Offline;
				}
			};
			// A completed purchase is forwarded to listeners, announced as succeeded, and then
			// handed to content delivery together with its product.
			purchasing.OnPurchaseProcessingSucceeded += (Peldevio.Monetization.Internal.IPurchase purchase, IProduct product) => {
				onPurchaseProcessingSucceeded.Invoke(purchase, product);
				if (OnPurchasingSucceeded != null)
				{
					OnPurchasingSucceeded.Invoke();
				}
				DeliveryManager.OnUnlockContent.Invoke(purchase, product);
			};
			purchasing.OnPurchaseProcessingFailed += (IProduct product, PurchasingError error) => {
				onPurchaseProcessingFailed.Invoke(product, error);		
			};
			purchasing.OnPurchaseRestored += (bool completed) => {
				if (completed)
				{
					onRestoreProcessingSucceeded.Invoke();
				}
				else
				{
					onPurchaseRestoredFailed.Invoke();
				}
			};
			purchasing.OnPurchaseDeferredWithId += (string productId) => {
				// A deferred purchase arrives as a product id and is resolved against the catalog,
				// so an unknown id yields null.
				onPurchaseDeferred.Invoke(ProductForId(productId));
			};

			// Copies the current static delegates; the purchasing component keeps these values
			// even if the statics are later reassigned.
			purchasing.OnTrackPurchase = OnTrackPurchase;
			purchasing.OnTrackPromotion = OnTrackPromotion;

			//Start initialization.
			purchasing.Begin(catalog.Products, (products) => {
				// Initialization is done, so the state now follows connectivity at this moment;
				// later changes come from the connectivity handler.
				CurrentState = Connectivity.HasConnectivity ? PurchasingState.Online : PurchasingState.Offline;
				foreach (var item in catalog.Products)
				{
					foreach (var product in products)
					{
						// Catalog entries are matched by StoreId against the store's definition
						// id. For example, an inventory entry with id x and store id s takes the
						// title and price of store product s.
						if (item.StoreId == product.definition.id)
						{
							item.Title = product.metadata.localizedTitle;
							item.Description = product.metadata.localizedDescription;
							item.PriceString = product.metadata.localizedPriceString;
							item.Price = product.metadata.localizedPrice;
							item.Currency = product.metadata.isoCurrencyCode;
							item.Enabled = product.definition.enabled;
							item.AvailableToPurchase = product.availableToPurchase;
							item.HasReceipt = product.hasReceipt;
							// A product that already has a receipt and a transaction id is
							// delivered again, with a null purchase, so existing entitlements are
							// reapplied at startup.
							if (item.HasReceipt && !string.IsNullOrEmpty(product.transactionID))
							{
								DeliveryManager.OnUnlockContent.Invoke(null, item);
							}
						}
					}
				}
				// Iterates over a copy because removing from the list being enumerated would
				// throw.
				foreach (var item in new List<IProduct>(catalog.Products))
				{
					// An entry whose title was never filled, for example one with no matching
					// store product, is removed from the catalog.
					if (string.IsNullOrEmpty(item.Title))
					{
						catalog.Products.Remove(item);
					}
				}
				if (PurchasingManager.onProductCatalogReceived != null)
				{
					PurchasingManager.onProductCatalogReceived(Catalog);
				}
				if (catalog.OnCatalogChanged != null)
				{
					catalog.OnCatalogChanged();
				}
			}, (error) => {
				// Failure leaves the state at Unavailable, which the connectivity handler never
				// changes.
				CurrentState = PurchasingState.Unavailable;
				if (PurchasingManager.onProductCatalogReceiveFailed != null)
				{
					PurchasingManager.onProductCatalogReceiveFailed(error);
				}
			});
		}

                /// <summary>
                /// Concrete serializable subclasses let Unity's inspector show and wire up these
                /// generic UnityEvents.
                /// </summary>
                [Serializable]
                public class UnityEventWithPurchasingState : UnityEvent<PurchasingState> {}

                [Serializable]
                public class UnityEventWithProduct : UnityEvent<IProduct> {}

                [Serializable]
                public class UnityEventWithPurchase : UnityEvent<Peldevio.Monetization.Internal.IPurchase, IProduct> {}

                [Serializable]
                public class UnityEventWithProductAndError : UnityEvent<IProduct, PurchasingError> {}

                [Serializable]
                public class UnityEventWithPurchaseSucceeded : UnityEvent {}

                [Serializable]
                public class UnityEventWithRestoreProcessingSucceeded : UnityEvent {}

                [Serializable]
                public class UnityEventWithPurchaseRestoredFailed : UnityEvent {}

                [Serializable]
                public class UnityEventWithPurchaseDeferred : UnityEvent<IProduct> {}

		private void OnApplicationFocus(bool focusStatus)
		{
			// Each time the app regains focus, content delivery is asked to recheck subscription
			// status if a handler is set.
			if (focusStatus && DeliveryManager.OnCheckSubscriptionStatus != null)
			{
				DeliveryManager.OnCheckSubscriptionStatus();
			}
		}

#endregion
	}
}
