using System;
using UnityEngine;
using UnityEngine.UI;

namespace Peldevio {

	[RequireComponent (typeof (RectTransform))]
	[RequireComponent (typeof (LayoutElement))]
	public abstract class BasicScrollListItem : BasicBehaviour, IScrollListItem {

		/// <summary>
		/// Selected fires OnSelection only when the row becomes selected, then always calls
		/// OnSelectionStateChanged. Setting the current value does nothing. Transform is the
		/// object's RectTransform, which RequireComponent guarantees.
		/// </summary>
		public Action<IScrollListItem> OnSelection { get; set; }

		public int Type { get; set; }

		public int Position { get; set; }

		public float Height { get; set; }

		public bool Selected {
			get { return selected; }
			set {
				if (value != selected) {
					selected = value;
					if (selected && OnSelection != null) {
						OnSelection(this);
					}
					OnSelectionStateChanged(selected);
				}
			}
		}

		public RectTransform Transform {
			get {
				return gameObject.transform as RectTransform;
			}
		}

		protected virtual void OnSelectionStateChanged(bool selected) {

		}

		private bool selected = false;

	}

}
