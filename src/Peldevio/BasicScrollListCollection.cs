/*
 * An abstract data source for ScrollList with a one-row recycling cache. ReleaseItem hides a
 * released row and parks it, and a subclass's ItemForPosition can reclaim it through
 * CachedItemForType when the type matches. A later release destroys the parked row first.
 */
using System;
using UnityEngine;

namespace Peldevio {

	public abstract class BasicScrollListCollection : BasicObject, IScrollListCollection {

		public abstract Action<IScrollListCollection> OnCollectionChanged { get; set; }

		public abstract int Count { get; }

		public abstract int TypeForPosition(int position);

		public abstract float HeightForPosition(int position);

		public abstract IScrollListItem ItemForPosition(int position);

		public abstract void RenderItem(IScrollListItem item, int position);

		// Private members

		private IScrollListItem cachedItem = null;

		/// <summary>
		/// Returns null when the slot is empty or holds another type. The slot is cleared, so a row
		/// is handed out only once.
		/// </summary>
		protected IScrollListItem CachedItemForType(int type) {
			if (cachedItem != null && cachedItem.Type == type) {
				var item = cachedItem;
				cachedItem = null;
				item.Transform.gameObject.SetActive (true);
				return item;
			}
			return null;
		}

		protected virtual void CacheItem(IScrollListItem item) {
			if (cachedItem != null) {
				DestroyItem(cachedItem);
			}
			cachedItem = item;
			item.Transform.gameObject.SetActive (false);
		}

		protected abstract void DestroyItem(IScrollListItem item);

		public virtual void ReleaseItem(IScrollListItem item) {
			CacheItem (item);
		}
	}

}
