/*
 * A ScrollRect that builds only a window of rows from a collection and recycles them. Setting
 * Collection or ScrollPosition only schedules a render, and LateUpdate rebuilds the window with
 * rows taken from the collection and handed back through ReleaseItem. Between drags, Update moves
 * one row per frame from one end to the other when the content nears an edge of the window, and
 * shifts the content to compensate. Selection is kept by position and pushed to the live rows. An
 * optional snap after a drag animates to the selected position.
 */
using System;
using System.Collections;
using Peldevio.UI;
using Peldevio.Collection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Peldevio {

	public class ScrollList : ScrollRect {

		/// <summary>
		/// These values are used only when Awake must create the VerticalLayoutGroup. Otherwise
		/// Awake overwrites them with the existing group's settings.
		/// </summary>
		[Header("Spacing")]
		[SerializeField] private float spacing;

		[Header("Padding")]
		[SerializeField] private int paddingLeft;
		[SerializeField] private int paddingRight;
		[SerializeField] private int paddingTop;
		[SerializeField] private int paddingBottom;

		/// <summary>
		/// When true, OnEndDrag starts ScrollSnap toward the selected row, if one is selected.
		/// </summary>
		[Header("Scrollable")]
		[SerializeField] private bool isScrolling;

		/// <summary>
		/// The rows are released into the old collection before unsubscribing, so it gets its items
		/// back. Assigning the same collection does nothing. A render is scheduled even for null,
		/// and the render then returns early.
		/// </summary>
		public IScrollListCollection Collection {
			get { return collection; }
			set {
				if (value != collection) {
					if (collection != null) {
						ClearList ();
						collection.OnCollectionChanged -= OnCollectionChanged;
					}
					collection = value;
					if (collection != null) {
						collection.OnCollectionChanged += OnCollectionChanged;
					}
					RenderListFromPosition (0);
				}
			}
		}

		/// <summary>
		/// Only live rows are updated here. Rows built later pick up the selection in RenderItem.
		/// </summary>
		public int SelectedPosition {
			get { return selectedPosition; }
			set {
				selectedPosition = value;
				foreach (var item in items) {
					item.Selected = (item.Position == selectedPosition);
				}
			}
		}

		/// <summary>
		/// Converts the scroll offset into a fractional row index, starting from the first built
		/// row. Example with rows 100 high, spacing 10, no padding and the content scrolled 165 px
		/// with first row 4: 165 &gt; 110 leaves 55, and for row 5 the result is 5 + 55/110 = 5.5.
		/// It returns Collection.Count when the offset runs past every row or there is no
		/// RectTransform.
		/// </summary>
		public float ScrollPosition {
			get {
				if (rectTransform != null) {
					var containerScrollViewDifference = Mathf.Max (0, containerHeight - rectTransform.rect.height);
					var viewHeight = containerScrollViewDifference * (1f - normalizedPosition.y) - paddingTop;
					foreach (var item in items) {
						var itemHeight = item.Height + spacing;
						if (viewHeight > itemHeight) {
							viewHeight -= itemHeight;
						} else {
							return item.Position + viewHeight / itemHeight;
						}
					}
				}
				return Collection.Count;
			}
			set {
				RenderListFromPosition (value);
			}
		}

		/// <summary>
		/// The number of viewport heights of rows to build (default 4). The rebuild uses whatever
		/// renderFromPosition is pending, which is -1 when none is; the render then starts at row
		/// 0.
		/// </summary>
		public float ContainerHeightFactor {
			get { return containerHeightFactor; }
			set {
				if (value != containerHeightFactor) {
					containerHeightFactor = value;
					needsRender = true;
				}
			}
		}

		/// <summary>
		/// The margin, in viewport heights, from each end of the built window at which Update
		/// recycles a row (default 1).
		/// </summary>
		public float PreloadFactor {
			get { return preloadFactor; }
			set {
				if (value != preloadFactor) {
					preloadFactor = value;
					needsRender = true;
				}
			}
		}

		protected override void Awake() {
			base.Awake ();

			rectTransform = gameObject.GetComponent<RectTransform> ();

			// Automatically create and configure the content container if needed
			if (Application.isPlaying) {
				// The created Image is clear but, as a Graphic, can still be hit by pointer
				// raycasts. In edit mode nothing is created or changed.
				if (content == null) {
					var viewportGameObject = new GameObject("Content");

					viewportGameObject.transform.SetParent (gameObject.transform, false);
					content = viewportGameObject.AddComponent<RectTransform>();

					var image = viewportGameObject.AddComponent<Image>();
					image.color = Color.clear;
				}

				// Try to get VerticalLayoutGroup of content
				var group = content.gameObject.GetComponent<VerticalLayoutGroup> ();
				if (group == null) {
					// Design VerticalLayoutGroup (add it if missing)
					group = content.gameObject.AddComponent<VerticalLayoutGroup> ();
					group.spacing = spacing;
					group.padding = new RectOffset (paddingLeft, paddingRight, paddingTop, paddingBottom);
					// Row height is not driven by the group, so the sizeDelta set in RenderItem
					// decides it, while the group sets the width.
					group.childControlWidth = true;
					group.childControlHeight = false;
					group.childForceExpandHeight = false;
					group.childForceExpandWidth = false;
				}

				// Synchronize group member variables
				spacing = group.spacing;
				paddingLeft = group.padding.left;
				paddingRight = group.padding.right;
				paddingTop = group.padding.top;
				paddingBottom = group.padding.bottom;

				// Configure content transform for assignment to scroll rect
				containerRectTransform = content.GetComponent<RectTransform> ();
				// The top-centre anchor and pivot make anchoredPosition.y grow as the list scrolls
				// down, which the thresholds in Update rely on.
				containerRectTransform.anchorMin = new Vector2 (0.5f, 1);
				containerRectTransform.anchorMax = new Vector2 (0.5f, 1);
				containerRectTransform.pivot = new Vector2 (0.5f, 1);
				content = containerRectTransform;
			}
		}

		/// <summary>
		/// Paused while dragging or rendering. Example with factor 4, preload 1 and a 500 px
		/// viewport: y &gt; (4-1-1)*500 = 1000 moves the first row to the end, and y &lt; 500 moves
		/// the last row to the front, one row per frame.
		/// </summary>
		protected virtual void Update() {
			if (isDragging || isRendering || Collection == null || !Application.isPlaying) {
				return;
			}

			// See if items can be rotated in order to save memory usage
			if (content.anchoredPosition.y > ((ContainerHeightFactor - preloadFactor - 1f) * rectTransform.rect.height)) {
				RotateItemsFirstToLast();
			} else if (content.anchoredPosition.y < (preloadFactor * rectTransform.rect.height)) {
				RotateItemsLastToFirst ();
			}
		}

		/// <summary>
		/// Runs after ScrollRect's own LateUpdate. Several requests in one frame collapse into one
		/// rebuild at the last requested position.
		/// </summary>
		protected override void LateUpdate() {
			base.LateUpdate ();

			if (needsRender) {
				PerformRenderListFromPosition (renderFromPosition);
				renderFromPosition = -1;
				needsRender = false;
			}
		}

		/// <summary>
		/// Re-binds each live row at its current position without rebuilding. containerHeight is
		/// not recomputed.
		/// </summary>
		public void UpdateItems() {
			foreach (var item in items) {
				RenderItem(item, item.Position);
			}
		}

		/// <summary>
		/// Moves the content directly, and Update rotates rows around it in later frames. Example
		/// with 100 px rows, ScrollPosition 5.5 and a 250 px viewport: for position 8 the total is
		/// 50 + 3*100 = 350, so the content moves 100 down. For position 3 the movement is -50 -
		/// 2*100 = -250.
		/// </summary>
		public void EnsureVisiblePosition(int position) {
			if (rectTransform != null) {
				var firstVisiblePosition = Mathf.FloorToInt (ScrollPosition);
				var firstVisibleHeight = Collection.HeightForPosition (firstVisiblePosition);
				var firstPartialHeight = (ScrollPosition - firstVisiblePosition) * firstVisibleHeight;
				var secondPartialHeight = firstVisibleHeight - firstPartialHeight;
				var rectHeight = rectTransform.rect.height;

				var positionMovement = 0f;
				if (position <= firstVisiblePosition) {
					positionMovement -= firstPartialHeight;
					for (var i = position; i < firstVisiblePosition; i++) {
						positionMovement -= Collection.HeightForPosition (i);
					}
				} else {
					var totalHeight = secondPartialHeight;
					for (var i = firstVisiblePosition + 1; i <= position; i++) {
						totalHeight += Collection.HeightForPosition (i);
					}
					if (totalHeight > rectHeight) {
						positionMovement = totalHeight - rectHeight;
					}
				}
				content.anchoredPosition = new Vector2 (content.anchoredPosition.x, content.anchoredPosition.y + positionMovement);
			}
		}

		// Private members

		private IScrollListCollection collection = null;

		/// <summary>
		/// While set, Update does not rotate rows, so nothing shifts under the finger.
		/// </summary>
		private bool isDragging = false;
		private bool isRendering = false;
		/// <summary>
		/// -1 means no position was requested.
		/// </summary>
		private float renderFromPosition = -1;
		private bool needsRender = false;

		/// <summary>
		/// The padding plus the heights of the built rows, kept in step with the content's
		/// sizeDelta.y.
		/// </summary>
		private float containerHeight = 0;
		private float containerHeightFactor = 4;
		private float preloadFactor = 1;

		/// <summary>
		/// -1 means nothing is selected.
		/// </summary>
		private int selectedPosition = -1;

		private RectTransform rectTransform = null;
		private RectTransform containerRectTransform = null;
		/// <summary>
		/// Live rows in top-to-bottom order, matching the sibling order under the content.
		/// </summary>
		private RotatableList<IScrollListItem> items = new RotatableList<IScrollListItem> ();

		// Rendering

		private void RenderListFromPosition(float position) {
			renderFromPosition = position;
			needsRender = true;
		}

		/// <summary>
		/// Builds rows downward from floor(position) until the data ends, and only then upward from
		/// the row before it. It stops at ContainerHeightFactor viewports or when rows run out.
		/// contentOffset counts the pixels above the requested point. Example with 100 rows of 100
		/// px, spacing 10, a 500 px viewport and position 3.5: rows 3 to 21 give 2090, or 2080
		/// after the trailing spacing is dropped, and the offset is 55. That gives normalized y = 1
		/// - 55/1580 ≈ 0.965, and Update then rotates rows 2, 1 and 0 in above.
		/// </summary>
		private void PerformRenderListFromPosition(float position) {
			if (content == null || Collection == null) {
				return;
			}

			isRendering = true;

			ClearList ();

			containerHeight = paddingTop + paddingBottom;
			var height = ContainerHeightFactor * rectTransform.rect.height;

			var renderPosition = Mathf.FloorToInt (Mathf.Max (0, position));

			var itemsCount = Collection.Count;
			var lastIndex = Math.Min (renderPosition, itemsCount);
			var firstIndex = lastIndex - 1;

			float contentOffset = paddingTop;

			while (containerHeight < height) {
				IScrollListItem item = null;
				if (lastIndex < itemsCount) {
					item = CreateItem (lastIndex);
					if (item.Position == renderPosition) {
						contentOffset += (position - renderPosition) * (item.Height + spacing);
					}
					items.Add (item);
					item.Transform.SetParent (content.transform, false);
					lastIndex++;
				} else if (firstIndex >= 0 && firstIndex < itemsCount) {
					item = CreateItem (firstIndex);
					items.Insert (0, item);
					item.Transform.SetParent(content.transform, false);
					item.Transform.SetAsFirstSibling ();
					contentOffset += item.Height + spacing;
					firstIndex--;
				} else {
					break;
				}
				containerHeight += item.Height + spacing;
			}

			// The trailing spacing is dropped only when the content is taller than the viewport.
			if (containerHeight > rectTransform.rect.height) {
				containerHeight -= spacing;
			}

			if (containerRectTransform != null){
				containerRectTransform.sizeDelta = new Vector2(rectTransform.rect.width, containerHeight);
			}

			var scrollRange = containerHeight - rectTransform.rect.height;
			// normalizedPosition y of 1 is the top. Content that fits gets ratio 0 and stays at
			// the top.
			var scrollRatio = scrollRange > 0 ? contentOffset / scrollRange : 0;
			normalizedPosition = new Vector2(0, 1 - scrollRatio);

			isRendering = false;
		}

		/// <summary>
		/// Recycles the top row as the row after the last one and does nothing at the end of the
		/// data. The content moves up by the removed row's height plus spacing, so the visible rows
		/// stay in place.
		/// </summary>
		private void RotateItemsFirstToLast() {
			if (items.Count == 0) {
				return;
			}
			var itemToAddPosition = items.Tail.Position + 1;
			if (itemToAddPosition >= Collection.Count) {
				return;
			}
			var itemToMove = items.Head;
			var deltaContentHeight = itemToMove.Height;
			itemToMove.Transform.SetParent (null, false);
			items.Head = null;
			// Releasing before creating lets the collection's one-slot cache hand the same row
			// object straight back.
			ReleaseItem (itemToMove);

			itemToMove = CreateItem (itemToAddPosition);
			itemToMove.Transform.SetParent (content.transform, false);
			containerHeight -= deltaContentHeight;
			containerHeight += itemToMove.Height;
			containerRectTransform.sizeDelta = new Vector2 (rectTransform.rect.width, containerHeight);
			items.Head = itemToMove;
			// The new row is stored in the Head slot, then RotateRight makes it the tail to match
			// its last-sibling place.
			items.RotateRight ();
			itemToMove.Transform.SetAsLastSibling();
			var position = new Vector2 (0, deltaContentHeight + spacing);
			SetContentAnchoredPosition(content.anchoredPosition - position);
		}

		/// <summary>
		/// The row that RotateLeft leaves at Head is released. A new row for the position above the
		/// old first row takes that slot and becomes the first sibling, and the content moves down
		/// by its height plus spacing.
		/// </summary>
		private void RotateItemsLastToFirst() {
			if (items.Count == 0) {
				return;
			}
			var itemToAddPosition = items.Head.Position - 1;
			if (itemToAddPosition < 0) {
				return;
			}
			items.RotateLeft ();
			var itemToMove = items.Head;
			itemToMove.Transform.SetParent (null, false);
			containerHeight -= itemToMove.Height;
			items.Head = null;
			ReleaseItem (itemToMove);

			itemToMove = CreateItem (itemToAddPosition);
			itemToMove.Transform.SetParent (content.transform, false);
			containerHeight += itemToMove.Height;
			containerRectTransform.sizeDelta = new Vector2 (rectTransform.rect.width, containerHeight);
			items.Head = itemToMove;
			itemToMove.Transform.SetAsFirstSibling ();
			var position = new Vector2 (0, itemToMove.Height + spacing);
			SetContentAnchoredPosition(content.anchoredPosition + position);
		}

		/// <summary>
		/// Hands every row back to the collection. With a BasicScrollListCollection, all but the
		/// last released row are destroyed.
		/// </summary>
		private void ClearList() {
			foreach (var item in items) {
				item.Transform.SetParent (null, false);
				ReleaseItem (item);
			}
			items.Clear ();
		}

		// Rendering rows

		private IScrollListItem CreateItem(int position) {
			var item = Collection.ItemForPosition (position);
			RenderItem (item, position);
			// This subscription is paired with the unsubscribe in ReleaseItem, so recycled rows
			// never hold two handlers.
			item.OnSelection += OnSelection;
			return item;
		}

		private void RenderItem(IScrollListItem item, int position) {
			Collection.RenderItem (item, position);
			// Width 0 leaves the width to the layout group. Selected is restored from
			// selectedPosition, so a recycled row does not keep a stale highlight.
			item.Transform.sizeDelta = new Vector2(0, item.Height);
			item.Selected = position == selectedPosition;
		}

		private void ReleaseItem(IScrollListItem item) {
			item.OnSelection -= OnSelection;
			Collection.ReleaseItem (item);
		}

		// Utilities

		private void OnSelection(IScrollListItem item) {
			foreach (var i in items) {
				if (item == null || !item.Selected || i.Position != item.Position) {
					i.Selected = false;
				}
			}
			selectedPosition = item != null && item.Selected ? item.Position : -1;
		}

		/// <summary>
		/// Any change re-renders from the top, so the scroll position is lost.
		/// </summary>
		private void OnCollectionChanged(IScrollListCollection collection) {
			RenderListFromPosition (0);
		}

		// Event handling

		public override void OnBeginDrag (PointerEventData eventData) {
			isDragging = true;
			base.OnBeginDrag (eventData);
		}

		public override void OnEndDrag (PointerEventData eventData) {
			if (isScrolling && selectedPosition >= 0) {
				// Restarting by name ensures that only one snap runs at a time.
				StopCoroutine ("ScrollSnap");
				StartCoroutine ("ScrollSnap");
			}

			isDragging = false;
			base.OnEndDrag (eventData);
		}

		/// <summary>
		/// Each of the 10 frames sets ScrollPosition, which schedules a full rebuild at the
		/// interpolated position. Example from 5.5 toward selected row 8: 5.5, 5.75, up to 7.75,
		/// and finally 8.
		/// </summary>
		IEnumerator ScrollSnap() {
			var frameCounter = 0;
			var durationInFrames = 10;
			var scrollStartPosition = ScrollPosition;
			while (frameCounter < durationInFrames) {
				ScrollPosition = Mathf.Lerp (scrollStartPosition, SelectedPosition, (float)frameCounter / durationInFrames);
				frameCounter++;
				yield return null;
			}
			ScrollPosition = SelectedPosition;
		}

	}
}
