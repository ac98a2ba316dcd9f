/*
 * Scrolling picker over a list of strings. Setting Values rebuilds a scroll-list collection of
 * label items and selects the first one. Scrolling selects the item nearest the scroll position,
 * and tapping an item scrolls to it. Both paths set CurrentValueItem, which fires onSelected with
 * the label only when the selected item actually changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Utility;
using Utility.Collections;

namespace Peldevio
{
	public class ValuePicker : BasicUIComponent
	{
		[SerializeField] private GameObject itemPrefab;
		[SerializeField] private ScrollList scrollList;

		public UnityEventWithString onSelected;

		/// <summary>
		/// Assigned by UpdateCollection whenever Values is set.
		/// </summary>
		private PickableValueCollection collection;
		private ValuePickerValueItem currentValueItem;

		public IEnumerable<string> Values
		{
			set
			{
				UpdateCollection (value);
			}

			// Iterator getter, so labels are read from the collection when enumerated rather than
			// when the property is read.
			get
			{
				foreach (var item in collection.Data)
					yield return item.Label;
			}
		}

		public ValuePickerValueItem CurrentValueItem
		{
			private set
			{
				// This is a reference comparison, so selecting the same item again fires nothing;
				// an empty list selects null and reports a null label.
				if (value != currentValueItem)
				{
					currentValueItem = value;
					onSelected.Invoke (currentValueItem != null ? currentValueItem.Label : null);
				}
			}

			get
			{
				return currentValueItem;
			}
		}

		private void Awake ()
		{
			// The event's own argument is ignored; the handler reads ScrollPosition instead.
			scrollList.onValueChanged.AddListener (_ => OnScrollPositionChanged (scrollList.ScrollPosition));
		}

		public void Reset ()
		{
			scrollList.SelectedPosition = 0;
			scrollList.ScrollPosition = 0f;
		}

		private void UpdateCollection (IEnumerable<string> values)
		{
			var valueItems = new List<ValuePickerValueItem> ();
			foreach (var value in values)
				valueItems.Add(new ValuePickerValueItem { Label = value });

			collection = new PickableValueCollection
			{
				Data = valueItems,
				ItemHeight = 35f,
				ItemPrefab = itemPrefab
			};
			collection.OnSelectedItem += OnSelectedValueItem;

			scrollList.ContainerHeightFactor = 50f;
			scrollList.PreloadFactor = 10f;
			scrollList.Collection = collection;

			// Every assignment of Values resets the selection to the first value, or to null for
			// an empty list.
			CurrentValueItem = !collection.Data.IsEmpty () ? collection.Data.First () : null;
		}

		private void OnScrollPositionChanged (float position)
		{
			if (collection.Data.Count == 0)
				return;
			// Example: with 5 values, position 2.6 rounds to 3, position 7 clamps to 4 and
			// negative positions clamp to 0.
			int selectedPosition = Mathf.RoundToInt (position.Clamp (0, collection.Data.Count - 1));
			scrollList.SelectedPosition = selectedPosition;
			CurrentValueItem = collection.Data [selectedPosition];
		}

		private void OnSelectedValueItem (IScrollListItem item)
		{
			scrollList.ScrollPosition = item.Position;
			// item.Position serves both as scroll target and as index into Data, so list positions
			// match list indexes.
			CurrentValueItem = collection.Data [item.Position];
		}

		/// <summary>
		/// Binds data items to recycled list rows. Attaching subscribes the row to the item's state
		/// changes, so toggling Enabled re-renders it. Detaching unsubscribes, so a reused row
		/// stops following its old item.
		/// </summary>
		private class PickableValueCollection : UniformScrollListCollection<ValuePickerValueItem>
		{
			protected override void AttachItem (IScrollListItem item, ValuePickerValueItem data)
			{
				data.OnStateChanged += (item as ValuePickerScrollListItem).RenderItem;
			}

			protected override void RenderItem (IScrollListItem item, ValuePickerValueItem data)
			{
				(item as ValuePickerScrollListItem).RenderItem (data);
			}

			protected override void DetachItem (IScrollListItem item, ValuePickerValueItem data)
			{
				data.OnStateChanged -= (item as ValuePickerScrollListItem).RenderItem;
			}
		}
	}
}
