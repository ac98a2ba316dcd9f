using System;
using System.Collections.Generic;
using UnityEngine;

namespace Peldevio {

	/// <summary>
	/// A collection in which every row shares one prefab, type and height, backed by Data.
	/// ItemForPosition reuses the cached row or instantiates ItemPrefab, hooks in OnSelectedItem
	/// and calls AttachItem. RenderItem stamps the position, type, height and name, then calls the
	/// typed hook. ReleaseItem calls DetachItem, unhooks the callback and parks the row in the base
	/// cache. Subclasses override the three typed hooks.
	/// </summary>
	public abstract class UniformScrollListCollection<T> : BasicScrollListCollection {

		public override Action<IScrollListCollection> OnCollectionChanged { get; set; }

        public Action<IScrollListItem> OnSelectedItem { get; set; }

		public IList<T> Data { get; set; }

		public GameObject ItemPrefab { get; set; }

		public int ItemType { get; set; }

		public float ItemHeight { get; set; }

		/// <summary>
		/// Data must be set before the list renders.
		/// </summary>
		public override int Count {
			get { return Data.Count; }
		}

		public override int TypeForPosition(int position) {
			return ItemType;
		}

		public override float HeightForPosition(int position) {
			return ItemHeight;
		}

		protected virtual void AttachItem(IScrollListItem item, T data) {
			
		}
		
		protected virtual void RenderItem(IScrollListItem item, T data) {
			
		}

		protected virtual void DetachItem(IScrollListItem item, T data) {
			
		}

		public override IScrollListItem ItemForPosition(int position) {
			// A reused row still carries its old Position until RenderItem runs. The prefab must
			// carry a UniformScrollListItem.
			var item = CachedItemForType (TypeForPosition (position)) ?? MonoBehaviour.Instantiate(ItemPrefab).GetComponent<UniformScrollListItem>();
            (item as UniformScrollListItem).OnUniformScrollListItemSelected += OnSelectedItem;
			AttachItem (item, Data [position]);
			return item;
		}

		public override void RenderItem(IScrollListItem item, int position) {
			var uniformScrollListItem = item as UniformScrollListItem;
			uniformScrollListItem.Position = position;
			uniformScrollListItem.Type = ItemType;
			uniformScrollListItem.Height = ItemHeight;
			uniformScrollListItem.Transform.gameObject.name = string.Format ("Item {0}", position);
			RenderItem(item, Data[position]);
		}

		public override void ReleaseItem(IScrollListItem item) {
			// The row's last rendered position must still be a valid index into Data when it is
			// released.
			DetachItem (item, Data[item.Position]);
            (item as UniformScrollListItem).OnUniformScrollListItemSelected -= OnSelectedItem;
            base.ReleaseItem (item);
		}

		protected override void DestroyItem(IScrollListItem item) {
			MonoBehaviour.Destroy(item.Transform.gameObject);
		}

	}

}
