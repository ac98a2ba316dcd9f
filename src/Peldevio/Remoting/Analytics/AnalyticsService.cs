/*
 * Buffers analytics calls and passes them on to every registered IAnalyticsService from a single
 * coroutine. Track, View and Set add items to bounded queues and start the Update coroutine on
 * first use. Update empties those queues once per frame, but only while the remoting manager is
 * operating. Purchase receipts wait out a delay before they go to PurchaseAnalytics.Process.
 * OnPurchase, subscribed to that object's event, skips transaction ids already stored in a
 * cloud-persisted list. That list is merged with values changed from outside, and its summed
 * proceeds become the current user's revenue.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Peldevio.Monetization;
using Peldevio.Monetization.Internal;
using Peldevio.Persistence;
using Peldevio.Remoting.User;
using Peldevio.Utility;

namespace Peldevio.Remoting.Analytics
{
	using static Peldevio.Utility.Extensions;
	using Peldevio.Utility.Collections;
	
	public class AnalyticsService : BasicObject, IAnalytics
	{
		/// <summary>
		/// Persisted record of transactions, used to skip purchases already logged and to total
		/// revenue. The version number is copied unchanged by Appended and Union.
		/// </summary>
		[Serializable]
		class CloudPurchaseTransactions : IEquatable<CloudPurchaseTransactions>
		{
			[Serializable]
			public struct Transaction
			{
				public string id;
				public float proceeds;

				public override string ToString()
				{
					return string.Format("[Transaction id={0}, proceeds={1}]", id, proceeds);
				}
			}

			public List<Transaction> transactions;

			public int version;

			public CloudPurchaseTransactions()
			{
				transactions = new List<Transaction>();
				version = 1;
			}
			
			public IEnumerable<string> Ids
			{
                get {
                    foreach (var transaction in transactions)
                    {
						yield return transaction.id;
                    }
                }
			}

			/// <summary>
			/// Sums proceeds over every stored entry, duplicates included; an empty list gives 0.
			/// </summary>
			public float Revenue
			{
				get
				{
                    var revenue = 0f;
                    foreach (var transaction in transactions)
                    {
						revenue += transaction.proceeds;
                    }
                    return revenue;
				}
			}

			public bool Contains(string id)
			{
				foreach (var transaction in transactions)
				{
					if (transaction.id == id)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Copies the list before adding, so the receiver stays unchanged and the caller stores
			/// the returned instance as a new Value. Ids are not checked here, so callers test
			/// Contains first.
			/// </summary>
			public CloudPurchaseTransactions Appended(string transactionId, float proceeds)
			{
				var clone = new CloudPurchaseTransactions();
				clone.transactions = new List<Transaction>(transactions);
				clone.transactions.Add( new Transaction { id = transactionId, proceeds = proceeds } );
				clone.version = version;
				return clone;
			}

			/// <summary>
			/// Keeps all of this list's entries and adds each rhs entry whose id is not in this
			/// list, keeping this instance's version; e.g. local [a,b] with rhs [b,c] gives
			/// [a,b,c].
			/// </summary>
			public CloudPurchaseTransactions Union(CloudPurchaseTransactions rhs)
			{
				var clone = new List<Transaction>(transactions);
				foreach (var transaction in rhs.transactions)
				{
					if (Contains(transaction.id))
					{
						//right-hand-side might still have duplicates
						continue;
					}

					clone.Add(transaction);
				}
				
				return new CloudPurchaseTransactions { transactions = clone, version = this.version };
			}

			/// <summary>
			/// Order-insensitive comparison: the counts must match and every rhs id must appear
			/// among this list's ids, so [a,b] equals [b,a]. A null rhs or rhs list gives false
			/// instead of throwing.
			/// </summary>
			public bool Equals(CloudPurchaseTransactions rhs)
			{
				return rhs != null && rhs.transactions != null && //end-of-error-handling
					this.transactions.Count == rhs.transactions.Count &&
					new HashSet<string>(this.Ids).ContainsAll(rhs.Ids);
			}

			public override string ToString()
			{
				return string.Format("[CloudPurchaseTransactions transactions={0}, version={1}]", Peldevio.Utility.Extensions.Join(",", transactions, null), version);
			}
		}
		
		/// <summary>
		/// Queued items hold each call's arguments until the coroutine can pass them on.
		/// </summary>
		struct QueueEvent
		{
			public string name;
			public Dictionary<string, object> parameters;
		}
		
        struct QueueView
		{
			public string name;
			public string type;
		}
		
        struct QueueProperty
		{
			public string name;
			public object value;
		}
		
		const string CloudPurchaseTransactionsKey = "peldevio.remoting.analytics_service.purchase_transactions";
		const float ReceiptProcessingDelay = 30; //in seconds

        Queue<QueueEvent> eventQueue = new Queue<QueueEvent>();
        Queue<QueueView> viewQueue = new Queue<QueueView>();
        Queue<QueueProperty> propertyQueue = new Queue<QueueProperty>();
        Queue<IPurchase> receiptQueue = new Queue<IPurchase>();
        
        /// <summary>
        /// Handle of the single Update coroutine; it is set on the first enqueue and never cleared,
        /// so later calls don't start a second one.
        /// </summary>
        Coroutine coroutine;
        /// <summary>
        /// Seconds left before receipts may be processed. Every Track(receipt) resets it, and
        /// Update lowers it each frame, so receipts are held until 30 seconds pass with no new
        /// receipt.
        /// </summary>
        float receiptProcessingDelay;

		CloudPersistentValue<CloudPurchaseTransactions> purchaseTransactions =
			new CloudPersistentValue<CloudPurchaseTransactions>(CloudPurchaseTransactionsKey);

		List<IAnalyticsService> analyticsServices = new List<IAnalyticsService>();
		PurchaseAnalytics purchaseAnalytics = new PurchaseAnalytics();
		
		public AnalyticsService()
		{
            // Storing an empty list here gives OnPurchase and the change handler an instance to
            // call Contains, Appended and Union on.
            if (purchaseTransactions.Value == null) // explicitly allow null values to be persisted for migrations
            {
				purchaseTransactions.Value = new CloudPurchaseTransactions();
			}

			// Runs when the stored value changes. A differing value is merged with Union rather
			// than replacing the local one, so transactions known only locally are kept, and the
			// user's revenue is recomputed from the merged total.
			purchaseTransactions.OnValueChanged = (value) => {
				if (!purchaseTransactions.Value.Equals(value))
				{
					purchaseTransactions.Value = purchaseTransactions.Value.Union(value);
					RemotingManager.CurrentUser.Revenue.Set(purchaseTransactions.Value.Revenue);
				}
			};
			
			purchaseAnalytics.OnPurchase += OnPurchase;
			
			PurchasingManager.OnTrackPurchase += Track;
			PurchasingManager.OnTrackPromotion += Track;
		}
		
        #region Queue limits

		/// <summary>
		/// Each queue keeps at most this many items: 50 when the device policy asks to limit
		/// memory, otherwise 500. Going past the cap drops the oldest items first, e.g. a 501st
		/// event removes the first one.
		/// </summary>
		int MaxQueuedItemCount => DevicePolicy.ShouldLimitMemory ? 50 : 500;

        #endregion
		
        #region IAnalytics

		public void Track(string name)
		{
			EnqueueEvent(name, new Dictionary<string, object>());
		}
		
		public void Track(string name, string key, object value)
		{
			EnqueueEvent(name, new Dictionary<string, object> { { key, value } });
		}
		
		public void Track(string name, Dictionary<string, object> parameters)
		{
			EnqueueEvent(name, parameters);
		}
			
		/// <summary>
		/// Each call restarts the delay, so a burst of receipts is handled together once 30 seconds
		/// pass without another.
		/// </summary>
		public void Track(IPurchase receipt)
		{
			receiptProcessingDelay = ReceiptProcessingDelay;
			receiptQueue.Enqueue(receipt);
			while (receiptQueue.Count > MaxQueuedItemCount)
			{
				receiptQueue.Dequeue();
			}

            if (coroutine == null)
            {
            	coroutine = CoroutineHostBehaviour.Instance.StartCoroutine(Update());
			}
		}
		
		public void View(string name, string type)
		{
			viewQueue.Enqueue(new QueueView { name = name, type = type });
			while (viewQueue.Count > MaxQueuedItemCount)
			{
				viewQueue.Dequeue();
			}

            if (coroutine == null)
            {
            	coroutine = CoroutineHostBehaviour.Instance.StartCoroutine(Update());
			}
		}
		
		public void Set(string name, object value)
		{
			propertyQueue.Enqueue(new QueueProperty { name = name, value = value });
			while (propertyQueue.Count > MaxQueuedItemCount)
			{
				propertyQueue.Dequeue();
			}

            if (coroutine == null)
            {
            	coroutine = CoroutineHostBehaviour.Instance.StartCoroutine(Update());
			}
		}
		
		/// <summary>
		/// Replaces the stored list with an empty one, so transaction ids seen before will be
		/// forwarded again.
		/// </summary>
		public void Reset()
		{
			purchaseTransactions.Value = new CloudPurchaseTransactions();
		}
		
        public void AddAnalyticsService(IAnalyticsService service)
		{
			analyticsServices.Add(service);
		}

		public void OnUserModelChanged(IUserModel user)
		{
            foreach (var service in analyticsServices)
            {
            	service.OnUserModelChanged(user);
            }
        }
        #endregion
		
        #region Impl.

		void EnqueueEvent(string name, Dictionary<string, object> parameters)
		{
			eventQueue.Enqueue(new QueueEvent { name = name, parameters = parameters });
			while (eventQueue.Count > MaxQueuedItemCount)
			{
				eventQueue.Dequeue();
			}

            if (coroutine == null)
            {
            	coroutine = CoroutineHostBehaviour.Instance.StartCoroutine(Update());
			}
		}

        /// <summary>
        /// Passes a purchase to every service unless its transaction id is already stored. Only
        /// subscription purchases are recorded, so this check never filters out a repeated
        /// non-subscription purchase.
        /// </summary>
        void OnPurchase(IPurchase purchase)
		{
			if (purchaseTransactions.Value == null || !purchaseTransactions.Value.Contains(purchase.TransactionId))
			{
				if (purchase is ISubscriptionPurchase)
				{
					var subscription = purchase as ISubscriptionPurchase;
					purchaseTransactions.Value = purchaseTransactions.Value.Appended(subscription.TransactionId, subscription.Proceeds);
				}
				foreach (var service in analyticsServices)
				{
					service.LogPurchase(purchase);
				}
			}
		}

        /// <summary>
        /// Never exits. Each frame it empties events, then views, then properties, passing every
        /// item to all services in the order they were added. Each loop re-checks the remoting
        /// state per item, so items left over wait for a later frame once the state leaves
        /// Operating.
        /// </summary>
        IEnumerator Update()
		{
			while (true)
			{
                while (RemotingManager.CurrentState == RemotingManager.State.Operating && !eventQueue.IsEmpty())
                {
					var item = eventQueue.Dequeue();
					foreach (var service in analyticsServices)
                    {
						service.LogEvent(item.name, item.parameters);
                    }
                }
				
                while (RemotingManager.CurrentState == RemotingManager.State.Operating && !viewQueue.IsEmpty())
                {
					var item = viewQueue.Dequeue();
					foreach (var service in analyticsServices)
                    {
						service.View(item.name, item.type);
                    }
                }
				
                while (RemotingManager.CurrentState == RemotingManager.State.Operating && !propertyQueue.IsEmpty())
                {
					var item = propertyQueue.Dequeue();
					foreach (var service in analyticsServices)
                    {
						service.Set(item.name, item.value);
                    }
                }

                while (RemotingManager.CurrentState == RemotingManager.State.Operating && receiptProcessingDelay <= 0 && !receiptQueue.IsEmpty())
                {
        			purchaseAnalytics.Process(receiptQueue.Dequeue());
                }
				// The delay keeps falling by frame time even while not operating, so it can go far
				// below zero; waiting receipts then flow as soon as the state is Operating.
				receiptProcessingDelay -= Time.deltaTime;
				
				yield return null;
			}
		}
        #endregion
	}
}
