/*
 * A vertical scroll view that keeps only enough element objects to cover about four of its own
 * heights and recycles them as the user scrolls, so a long list needs only a small pool. Rebuild
 * requests are deferred to LateUpdate, which asks listCollection for elements around a starting
 * index and places the content at that index. In Update, when the content's anchored offset passes
 * half or a quarter of its height, the top element is refilled and moved to the bottom, or the
 * reverse, and the offset is shifted by that element's height so nothing visibly jumps. Vertical
 * axis input keeps the selected element inside the viewport, and a selection callback keeps a
 * single selected index across recycled elements.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;

public class GridList : ScrollRect
{
    /// <summary>
    /// Source of element objects, item count, item types and data; while it is null, Update does
    /// nothing and rebuilds return early.
    /// </summary>
    public DynamicScrollListCollection listCollection;
    /// <summary>
    /// Last selected object that carried a DynamicScrollListElement; it is restored as the
    /// EventSystem selection when axis input arrives with nothing selected.
    /// </summary>
    private GameObject lastValidSelectedElement;
    /// <summary>
    /// Content is filled until its height reaches this many times the scroll rect's own height,
    /// e.g. 4 × 500 px = 2000 px.
    /// </summary>
    private const float ContainerHeightMultiplier = 4;

    /// <summary>
    /// Live elements in top-to-bottom order starting from Head; rotation moves Head instead of
    /// reordering the backing list, so foreach on this field walks from Head and wraps.
    /// </summary>
    private RotateList<DynamicScrollListElement> elements = new RotateList<DynamicScrollListElement>();
    /// <summary>
    /// Vertical gap between elements, read from the Content's VerticalLayoutGroup; it is added to
    /// each element's height when measuring the container and shifting offsets.
    /// </summary>
    private float ItemSpacing;
    /// <summary>
    /// List index of the selected item, or -1 for none; it is kept by index so recycled elements
    /// can be reselected when refilled.
    /// </summary>
    private int selectedPosition = -1;
    /// <summary>
    /// Set between OnBeginDrag and OnEndDrag; Update skips keyboard handling and rotation while a
    /// drag is in progress.
    /// </summary>
    private bool isDragging;
    /// <summary>
    /// True only while RebuildListFromPositionInner runs, so Update and
    /// EnsureSelectedElementIsOnScreen do not act on a half-built list.
    /// </summary>
    private bool isRebuilding;
    /// <summary>
    /// Summed height plus spacing of the live elements; used as the content height and for scroll
    /// range calculations.
    /// </summary>
    private float containerHeight;
    private RectTransform rectTransform;
    private RectTransform containerRectTransform;
    /// <summary>
    /// Pending rebuild request, consumed and reset in LateUpdate; several requests in one frame
    /// collapse into the last one.
    /// </summary>
    private float posToRebuildTo = -1;
    private bool needToRebuild;
    public bool enableKeyboardAutoScrolling = true;
    /// <summary>
    /// Normalized scroll step equal to one element's height, recomputed after each rebuild; a fixed
    /// default is used until then.
    /// </summary>
    private float oneElementNormalizedHeight = 0.025f;

    public void SetListCollection(DynamicScrollListCollection collection)
    {
        listCollection = collection;
    }

    public int SelectedPosition
    {
        get
        {
            return selectedPosition;
        }

        set
        {
            // Applies the new index to every live element at once; an index not currently shown
            // deselects them all, and it is reapplied when an element with that index is created
            // or refilled.
            selectedPosition = value;
            foreach (DynamicScrollListElement element in elements)
            {
                if (element.GetListPosition() == selectedPosition)
                {
                    element.Select();
                }
                else
                {
                    element.Deselect();
                }
            }
        }
    }

    public float ScrollPosition
    {
        get
        {
            if (rectTransform != null)
            {
                // How much scroll to reach end.
                float maxScrollAmount = Mathf.Max(0, containerHeight - rectTransform.rect.height);
                // distance in px to verticalNormalizedPosition = 1 is maxScrollAmount
                // and verticalNormalizedPosition = 0 is 0
                float distanceWithScroll = (maxScrollAmount * (1 - verticalNormalizedPosition));
                // Converts the normalized scroll into a fractional list index by walking elements
                // from the top and subtracting each height until the remainder falls inside one.
                // E.g. maxScrollAmount 3400 and verticalNormalizedPosition 0.9 give 340 px; with
                // 100 px elements starting at index 20, three are skipped and 40 px remain,
                // returning 23.4. Returns 0 when there is no rect or the distance lies past every
                // element.
                float distance = distanceWithScroll;
                foreach (DynamicScrollListElement element in elements)
                {
                    float height = element.GetHeight();
                    if (distance > height)
                    {
                        distance -= height;
                    }
                    else
                    {
                        return (float)element.GetListPosition() + distance / height;
                    }
                }
            }
            return 0;
        }
        set
        {
            // Setting only queues a rebuild; the list moves in the next LateUpdate.
            RebuildListFromPosition(value);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        lastValidSelectedElement = null;
        rectTransform = gameObject.GetComponent<RectTransform>();

        // A child named Content is preferred and its layout spacing taken; otherwise a Content
        // object with a VerticalLayoutGroup is created, unless a content was already assigned.
        var content = transform.Find("Content");

        // If content doesnt exist, create one.
        if (content != null)
        {
            base.content = content.GetComponent<RectTransform>();
            var vGroup = content.gameObject.GetComponent<VerticalLayoutGroup>();
            if (vGroup != null) ItemSpacing = vGroup.spacing;
        }
        else if (base.content == null)
        {
            var go = new GameObject("Content");
            go.transform.SetParent(gameObject.transform, false);
            var vGroup = go.AddComponent<VerticalLayoutGroup>();
            vGroup.spacing = ItemSpacing;
            vGroup.childForceExpandWidth = true;
            vGroup.childForceExpandHeight = false;
            base.content = go.GetComponent<RectTransform>();
        }

        containerRectTransform = base.content.GetComponent<RectTransform>();
        // Anchoring and pivoting the content at its top centre makes anchoredPosition.y grow as
        // the list scrolls toward later items, which the rotation thresholds in Update rely on.
        containerRectTransform.anchorMin = new Vector2(0.5f, 1);
        containerRectTransform.anchorMax = new Vector2(0.5f, 1);
        containerRectTransform.pivot = new Vector2(0.5f, 1);
        base.content = containerRectTransform;
    }

    void Update()
    {
        if (isDragging || isRebuilding || listCollection == null || !Application.isPlaying)
        {
            return;
        }

        // Only while a vertical axis is held: restore a selection if none exists, otherwise keep
        // the selected object visible.
        if (Input.GetAxis("Vertical") != 0 || Input.GetAxis("TVVertical") != 0)
        {
            GameObject go = EventSystem.current.currentSelectedGameObject;
            if (go == null)
            {
                // Falls back to the top element when no earlier selection was recorded.
                FindSelectable();
                if (lastValidSelectedElement != null)
                {
                    EventSystem.current.SetSelectedGameObject(lastValidSelectedElement.gameObject);
                }
                else
                {
                    Debug.LogError("Selected was null");
                }
                return;
            }

            // Only list elements are remembered, so selecting another control does not replace the
            // restore target.
            var element = go.GetComponent<DynamicScrollListElement>();
            if (element != null)
            {
                lastValidSelectedElement = go;
            }
            EnsureSelectedElementIsOnScreen(go);
        }

        //Check if the content is end to end of the scroll rect and if the elements currently used to fill it are the last or first ones, we regenerate content elements in oder to make a endless-scroll effect
        if (content.anchoredPosition.y > (content.rect.height * 2 / 4))
        {
            // E.g. with 4000 px of content, the top element is recycled to the bottom once the
            // offset exceeds 2000, and the bottom one moved to the top once it drops under 1000;
            // each rotation shifts the offset back by one element, and at most one rotation
            // happens per frame.
            RotateElementsFirstToLast();
        }
        else if (content.anchoredPosition.y < (content.rect.height * 1 / 4))
        {
            RotateElementsLastToFirst();
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // Rebuilding after base.LateUpdate lets the scroll rect finish its own update for the
        // frame before elements are replaced and the normalized position is set.
        if (needToRebuild)
        {
            RebuildListFromPositionInner(posToRebuildTo);
            posToRebuildTo = -1;
            needToRebuild = false;
        }
    }

    //this method determines when we need to make a content update based on the d-pad input byt he user
    public void EnsureSelectedElementIsOnScreen(GameObject go)
    {
        if (!IsActive() || !enableKeyboardAutoScrolling || go == null || isRebuilding)
        {
            return;
        }
        // Acts only on objects carrying ListElement that sit under the content transform;
        // GetComponentsInParent includes the object itself, and the loop stops at the first match.
        ListElement element = go.GetComponent<ListElement>();
        Transform[] parents = go.transform.GetComponentsInParent<Transform>();
        for (int i = 0; i < parents.Length; i++)
        {
            if (element != null && parents[i] == content.transform)
            {
                //we check if the elemen surpasses the content's size and the viewport,  

                RectTransform elementRectTransform = element.GetComponent<RectTransform>();
                Vector3[] elementCorners = new Vector3[4];
                Vector3[] viewportCorners = new Vector3[4];
                elementRectTransform.GetWorldCorners(elementCorners);
                viewport.GetWorldCorners(viewportCorners);


                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0
                // gives the bottom edge and index 1 the top edge.
                if (elementCorners[0].y < viewportCorners[0].y)  //This block we activate the content updater when the user scrolls up
                {

                    // If the lowered value would still exceed 1, it is pinned to 1.
                    if((verticalNormalizedPosition - this.oneElementNormalizedHeight) > 1.0f)
                    {
                        verticalNormalizedPosition = 1.0f;
                    }
                    else
                    {
                        // The step is oneElementNormalizedHeight scaled by how many element
                        // heights the edge overhangs; e.g. a 30 px overhang on a 60 px element
                        // with a step of 0.025 lowers the position by 0.0125, moving the view
                        // toward later items.
                        float multiplier = Mathf.Abs((viewportCorners[0].y - elementCorners[0].y) / element.GetHeight());
                        verticalNormalizedPosition -= (this.oneElementNormalizedHeight * multiplier);
                    }

                } else if (elementCorners[1].y > viewportCorners[1].y) //This one, we activate the content updater when the user scrolls down
                {
                    // Mirror case for an element whose top edge is above the viewport: the
                    // position rises toward 1, and it is pinned to 0 if it would stay below 0.
                    if((verticalNormalizedPosition + oneElementNormalizedHeight) < 0.0f)
                    {
                        verticalNormalizedPosition = 0.0f;
                    }
                    else
                    {
                        float multiplier = Mathf.Abs((viewportCorners[1].y - elementCorners[1].y) / element.GetHeight());
                        verticalNormalizedPosition += (this.oneElementNormalizedHeight * multiplier);
                    }
                }
                break;
            }
        }
    }

    public void UpdateElements()
    {
        // Refills every live element in place, keeping their indices and the current selection;
        // suited to data changes that keep the item count.
        foreach (DynamicScrollListElement element in elements)
        {
            FillElement(element, element.GetListPosition());
        }
    }

    public void RebuildListFromPosition(float position)
    {
        // Only records the request; the next LateUpdate performs it.
        posToRebuildTo = position;
        needToRebuild = true;
    }

    private void RebuildListFromPositionInner(float position)
    {
        if (content == null || listCollection == null)
        {
            return;
        }

        isRebuilding = true;
        ClearList();
        containerHeight = 0;
        // Target height for the pooled elements; the loop below stops once the summed heights
        // reach it or the items run out.
        float maxSize = ContainerHeightMultiplier * rectTransform.rect.height;

        // Indices grow downward from floor(position) until the item count is reached, then earlier
        // indices are prepended above; a start at or past the count is clamped so only prepending
        // happens.
        int pos = Mathf.FloorToInt(Mathf.Max(0, position));
        int max = listCollection.GetNumberOfAllItems();
        int minPositivPos = Math.Min(pos, max);
        int maxNegativPos = minPositivPos - 1;
        // Pixel distance from the content top to the requested position: the fractional part of
        // the first element plus every element prepended above it.
        float distFromPos = 0;

        while (containerHeight < maxSize)
        {
            DynamicScrollListElement element = null;
            if (minPositivPos < max)
            {
                element = CreateElement(minPositivPos);
                //WARNING: this is not perfect because firstElemnt's pos is floored
                if (element.GetListPosition() == pos)
                {
                    // E.g. position 10.5 with 100 px elements and 10 px spacing adds 0.5 × 110 =
                    // 55 px.
                    distFromPos += (position - pos) * (element.GetHeight() + ItemSpacing);
                }
                elements.Add(element);
                element.GetComponent<RectTransform>().SetParent(content.transform, false);
                minPositivPos++;
            }
            else if (maxNegativPos >= 0 && maxNegativPos < max)
            {
                element = CreateElement(maxNegativPos);
                elements.Insert(0, element);
                element.GetComponent<RectTransform>().SetParent(content.transform, false);
                // Prepended elements go first among the content's children so layout order matches
                // list order.
                element.GetComponent<RectTransform>().SetAsFirstSibling();
                distFromPos += element.GetHeight() + ItemSpacing;
                maxNegativPos--;
            }
            else
            {
                break;
            }
            containerHeight += element.GetHeight() + ItemSpacing;
        }

        if (containerRectTransform != null)
        {
            containerRectTransform.sizeDelta = new Vector2(rectTransform.rect.width, containerHeight);
        }
        float maxScrollDist = containerHeight - rectTransform.rect.height;
        // Converts the pixel distance into the scroll rect's range, where 1 is the top: e.g. 55 px
        // in 4400 px of content under a 1000 px view gives 55 / 3400 ≈ 0.016 and a normalized y of
        // about 0.984. Content no taller than the view stays at the top.
        float normalizedPosition = maxScrollDist > 0 ? (distFromPos) / (maxScrollDist) : 0;

        this.normalizedPosition = new Vector2(0, (1 - normalizedPosition));
        isRebuilding = false;

        if (elements.Count > 0 && viewport != null)
        {
            // The step uses the first element's height as representative: e.g. 100 px elements, a
            // 450 px viewport (5 to fill) and 4400 px of content give 100 / 3900 ≈ 0.026 per
            // element.
            int elementsToFill = (int)Mathf.Ceil(viewport.rect.height / elements[0].GetHeight());
            float scrollHeight = containerHeight - (elements[0].GetHeight() * elementsToFill);
            if (scrollHeight > 0)
            {
                this.oneElementNormalizedHeight = elements[0].GetHeight() / scrollHeight;
            }
        }

    }

    //when user goes down int he list, we rearange the elements to keep the positions and refil the existing elements with the new content
    private void RotateElementsFirstToLast()
    {
        if (elements.Count == 0)
        { // This check is added because TV OS doesn't always populates the list properly
            return;
        }
        // Tail is the bottom element, so the next index is one past it; nothing happens at the end
        // of the list.
        int nextPosition = elements.Tail.GetListPosition() + 1;
        if (nextPosition >= listCollection.GetNumberOfAllItems())
            return;

        var firstElement = elements.Head;
        float firstElementHeight = firstElement.GetHeight();

        // With the same item type the top element object is reused with new data; otherwise it is
        // destroyed and replaced, and the content height is adjusted by the height difference.
        if (firstElement.type == listCollection.ItemTypeForNextElement(nextPosition))
        {
            FillElement(firstElement, nextPosition);
        }
        else
        {
            firstElement.transform.parent = null;
            elements.Head = null;
            Destroy(firstElement.gameObject);
            firstElement = CreateElement(nextPosition);
            firstElement.rectTransform.SetParent(content.transform, false);

            containerHeight -= firstElementHeight;
            containerHeight += firstElement.GetHeight();
            containerRectTransform.sizeDelta = new Vector2(rectTransform.rect.width, containerHeight);
            elements.Head = firstElement;
        }
        // Advancing Head turns the refilled element into the new Tail, matching the sibling move
        // below.
        elements.RotateRight();

        firstElement.rectTransform.SetAsLastSibling();

        //offset thr content vertical scroll position
        Vector2 startPosU = new Vector2(0, firstElementHeight + ItemSpacing);
        // Taking an element from above moves everything up by its height plus spacing, so the
        // offset is reduced by the same amount to keep visible items still; e.g. 100 px plus 10 px
        // lowers anchoredPosition.y by 110.
        SetContentAnchoredPosition(content.anchoredPosition - startPosU);
    }

    //when user goes up int he list, we rearange the elements to keep the positions and refil the existing elements with the new content
    private void RotateElementsLastToFirst()
    {
        if (elements.Count == 0)
        { // This check is added because TV OS doesn't always populates the list properly
            return;
        }
        int nextPosition = elements.Head.GetListPosition() - 1;
        if (nextPosition < 0)
            return;

        // Moving Head back makes the bottom element the new Head, which then receives the index
        // above the current top.
        elements.RotateLeft();
        var lastElement = elements.Head;

        if (lastElement.type == listCollection.ItemTypeForNextElement(nextPosition))
        {
            FillElement(lastElement, nextPosition);
        }
        else
        {
            lastElement.transform.parent = null;
            containerHeight -= lastElement.GetHeight();
            elements.Head = null;
            Destroy(lastElement.gameObject);
            lastElement = CreateElement(nextPosition);
            lastElement.rectTransform.SetParent(content.transform, false);

            containerHeight += lastElement.GetHeight();
            containerRectTransform.sizeDelta = new Vector2(rectTransform.rect.width, containerHeight);
            elements.Head = lastElement;
        }
        lastElement.rectTransform.SetAsFirstSibling();

        //offset thr content vertical scroll position
        Vector2 startPosD = new Vector2(0, lastElement.GetHeight() + ItemSpacing);

        // Adding an element above pushes the rest down, so the offset grows by the new element's
        // height plus spacing.
        SetContentAnchoredPosition(content.anchoredPosition + startPosD);
    }

    private void ClearList()
    {
        foreach (DynamicScrollListElement element in elements)
        {
            Destroy(element.gameObject);
        }
        // Clear also resets Head to index 0.
        elements.Clear();
    }

    private DynamicScrollListElement CreateElement(int position)
    {
        DynamicScrollListElement element = listCollection.GetNewScrollListElementForItem(position);
        // Every created element reports selection changes back here, which keeps one selected
        // index across the pool.
        element.OnSelection += OnSelection;
        SetupElement(element, position);
        return element;
    }

    private void FillElement(DynamicScrollListElement element, int position)
    {
         listCollection.FillListElementWithData(element, position);
         // A recycled element may still show its previous selection, so the state is reapplied for
         // its new index.
         SetupElement(element, position);
    }

    private void SetupElement(DynamicScrollListElement element, int position)
    {
        if (position == selectedPosition)
        {
            element.Select();
        }
        else
        {
            element.Deselect();
        }
    }

    private void OnSelection(DynamicScrollListElement element)
    {
        // When an element becomes selected, all others are deselected; a null or deselected
        // element deselects everything and clears the index to -1.
        foreach (DynamicScrollListElement o in elements)
        {
            if (element == null || !element.IsSelected || o.GetListPosition() != element.GetListPosition())
            {
                o.Deselect();
            }
        }

        selectedPosition = element != null && element.IsSelected ? element.GetListPosition() : -1;

    }

    private void FindSelectable()
    {
        if (lastValidSelectedElement == null && elements.Count > 0)
        {
            lastValidSelectedElement = elements.Head.gameObject;
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
        base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        base.OnEndDrag(eventData);
    }

    // rotating list class
    class RotateList<T> : List<T>
    {
        /// <summary>
        /// Index of the logical first element within the backing list; rotating changes only this
        /// index.
        /// </summary>
        private int head = 0;
        public T Head
        {
            get
            {
                return this[head];
            }
            set
            {
                this[head] = value;
            }
        }
        public T Tail
        {
            get
            {
                // Tail is the element just before Head, wrapping to the last slot when Head is 0;
                // Head and Tail throw on an empty list, which callers check first.
                return this[head > 0 ? head - 1 : Count - 1];
            }
            set
            {
                this[head > 0 ? head - 1 : Count - 1] = value;
            }
        }

        public void RotateRight()
        {
            // E.g. with 5 elements and head 4, RotateRight wraps to 0, and RotateLeft from 0 goes
            // to 4.
            if (++head == Count)
                head = 0;
        }

        public void RotateLeft()
        {
            if (--head < 0)
                head = Count - 1;
        }

        public new void Clear()
        {
            base.Clear();
            head = 0;
        }

        public new IEnumerator GetEnumerator()
        {
            // Hides List<T>.GetEnumerator, so foreach over a variable typed RotateList starts at
            // Head, wraps past the end and stops on returning to Head; an empty list yields
            // nothing. Through a List<T> reference the base order is used instead.
            int i = head;
            while (i < Count)
            {
                yield return this[i++];
                if (i == Count)
                    i = 0;

                if (i == head)
                    break;
            }
        }
    }
}
