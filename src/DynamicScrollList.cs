using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Implementation of a dynamically, recyclable and virtualized ScrollRect. 
/// </summary>
public class DynamicScrollList : ScrollRect
{

    public DynamicScrollListCollection listCollection;

    public void SetListCollection(DynamicScrollListCollection collection)
    {
        listCollection = collection;
    }
    
    public int SelectedPosition
    {
        get { return selectedPosition; }
        set
        {
            selectedPosition = value;
       
            foreach (DynamicScrollListElement el in elements)
            {
                if (el.GetListPosition() == selectedPosition)
                {
                    el.Select();
                }
                else 
                {
                    el.Deselect();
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
                //Get normalized position in current buffer
                float scrollHeight = Mathf.Max(0, containerHeight - rectTransform.rect.height);
                float scrollOffset = scrollHeight * (1f - normalizedPosition.y);

                float offset = scrollOffset;

                foreach (DynamicScrollListElement element in elements)
                {
                    float height = element.GetHeight();
                    if (offset > height)
                    {
                        offset -= height;
                        continue;
                    }

                    return (element.GetListPosition() + offset / height);
                }
            }
            return 0;
        }
        set
        {
            RebuildListFromPosition(value);
        }
    }

    #region List Buffering

    private class RotateList<T> : List<T>
    {
        private int head;

        public T Head
        {
            get { return this[head]; }
            set { this[head] = value; }
        }

        public T Tail
        {
            get { return this[head > 0 ? head - 1 : Count - 1]; }
            set { this[head > 0 ? head - 1 : Count - 1] = value; }
        }

        public void RotateRight()
        {
            if (++head == Count)
            {
                head = 0;
            }
        }

        public void RotateLeft()
        {
            if (--head < 0)
            {
                head = Count - 1;
            }
        }

        public new void Clear()
        {
            base.Clear();
            head = 0;
        }


        public new IEnumerator GetEnumerator()
        {
            int i = head;
            while (i < Count)
            {
                yield return this[i++];
                if (i == Count)
                {
                    i = 0;
                }

                if (i == head)
                {
                    break;
                }
            }
        }
    }



    private readonly RotateList<DynamicScrollListElement> elements = new RotateList<DynamicScrollListElement>();

    //needed for proper keyboard scrolling
    private GameObject lastValidSelectedElement;

    private const float ContainerHeightMultiplier = 4f;
    private float ItemSpacing;
    private bool isDragging;
    private bool isRebuilding;
    private float containerHeight;
    private RectTransform rectTransform;
    private RectTransform containerRectTransform;
    private bool needToRebuild = false;

    //functionality for keyboard scrolling
    private int selectedPosition = -1;
    private GameObject previousSelectedGameObject;
    public bool enableKeyboardAutoScrolling = true;
    private float oneElementNormalizedHeight = 0.025f;

    protected override void Awake()
    {
        base.Awake();
        
        lastValidSelectedElement = null;
        rectTransform = gameObject.GetComponent<RectTransform>();

        Transform listChild = transform.Find("Content");
        if (listChild != null)
        {
            content = listChild.GetComponent<RectTransform>();
            VerticalLayoutGroup layoutGroup = content.gameObject.GetComponent<VerticalLayoutGroup>();
            if (layoutGroup != null)
            {
                
                ItemSpacing = layoutGroup.spacing;
            }
        }
        else if (content == null)
        {
            GameObject goContainer = new GameObject("Content");
            goContainer.transform.SetParent(gameObject.transform, false);
            VerticalLayoutGroup layoutGroup = goContainer.AddComponent<VerticalLayoutGroup>();
            layoutGroup.spacing = ItemSpacing;
            layoutGroup.childForceExpandWidth = true;
            layoutGroup.childForceExpandHeight = false;
            content = goContainer.GetComponent<RectTransform>();
        }

        containerRectTransform = content.GetComponent<RectTransform>();

        //if anchors are not set correctly and anchoredPosition is used, this will cause problems
        containerRectTransform.anchorMin = new Vector2(0.5f, 1f);
        containerRectTransform.anchorMax = new Vector2(0.5f, 1f);
        containerRectTransform.pivot = new Vector2(0.5f, 1f);

        content = containerRectTransform;
    }

    private void Update()
    {
        if (!(isDragging || isRebuilding || listCollection == null || !Application.isPlaying))
        {
            if (content.anchoredPosition.y > content.rect.height * (2f / ContainerHeightMultiplier))
            {
                RotateElementsFirstToLast();
            }
            else if (content.anchoredPosition.y < content.rect.height * (1f / ContainerHeightMultiplier))
            {
                RotateElementsLastToFirst();
            }
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        if (needToRebuild)
        {
            RebuildListFromPositionInner(posToRebuildTo);
            posToRebuildTo = -1;
            needToRebuild = false;

        }
    }

    #endregion

    #region Selecting Logic

    private void EnsureSelection()
    {
        //needed for proper keyboard scrolling. store the currently selected element if it is valid
        var selected = EventSystem.current.currentSelectedGameObject;
        if (elements.Count == 0) return;

        if (selected == null)
        {
            FindSelectable();
            if (lastValidSelectedElement != null)
            {
                EventSystem.current.SetSelectedGameObject(lastValidSelectedElement.gameObject);
            }
            else
            {
                Debug.LogError("Selected was null");
            }
        }
        else
        {
            var p = selected.GetComponent<DynamicScrollListElement>();

            if (p != null)
            {
                lastValidSelectedElement = selected;
            }
        }
    }

    //sets the currently selsected element to the first element with initial char
    public void ScrollToInitial(char initial)
    {
        int position;
        if (AlphabetSearch.TryGetValue(initial, out position))
        {
            ScrollPosition = position;
        }

    }

    //auto scrolling. Will scroll the list if the currently selected element is out of viewport
    public void EnsureSelectedElementIsOnScreen()
    {
        var selected = EventSystem.current.currentSelectedGameObject;
        if (!this.IsActive() || !enableKeyboardAutoScrolling ||  selected == null || isRebuilding) return;

        var le = selected.GetComponent<ListElement>();

        var parents = selected.transform.GetComponentsInParent<Transform>();

        for (int i = 0; i < parents.Length; i++)
        {
            if (le != null && parents[i] == content.transform)
            {
                RectTransform containerRectTransform = le.GetComponent<RectTransform>();
                var fourCourners = new Vector3[4];
                var viewPortCorners = new Vector3[4];
                containerRectTransform.GetWorldCorners(fourCourners);
                viewport.GetWorldCorners(viewPortCorners);

                if (fourCourners[0].y < viewPortCorners[0].y)
                {
                    if (verticalNormalizedPosition - oneElementNormalizedHeight > 1)
                    {
                        verticalNormalizedPosition = 1;
                    }
                    else
                    {
                        var factor = Mathf.Abs((viewPortCorners[0].y - fourCourners[0].y) / le.GetHeight());
                        verticalNormalizedPosition -= oneElementNormalizedHeight * factor;
                    }
                }
                else if (fourCourners[1].y > viewPortCorners[1].y)
                {
                    if (verticalNormalizedPosition + oneElementNormalizedHeight < 0)
                    {
                        verticalNormalizedPosition = 0;
                    }
                    else
                    {
                        var factor = Mathf.Abs((viewPortCorners[1].y - fourCourners[1].y) /  le.GetHeight());
                        verticalNormalizedPosition += oneElementNormalizedHeight * factor;
                    }
                }
                break;
            }
        }
    }

    #endregion

    #region List Manipulation

    public void UpdateElements()
    {
        foreach (DynamicScrollListElement element in elements)
        {
            FillElement(element, element.GetListPosition());
        }
    }

    private float posToRebuildTo = -1;

    public void RebuildListFromPosition(float position)
    {
        posToRebuildTo = position;
        needToRebuild = true;
    }

    /// <summary>
    /// Rebuilds the whole buffer based on the current list position.
    /// </summary>
    /// <param name="position">The current scroll position.</param>
    private void RebuildListFromPositionInner(float position)
    {
        if (content == null || listCollection == null)
        {
            return;
        }

        isRebuilding = true;

        //clear the current list
        ClearList();
        containerHeight = 0;

        //how tall the buffer should be
        float requiredHeight = ContainerHeightMultiplier * rectTransform.rect.height;

        int startPosition = Mathf.FloorToInt(Mathf.Max(0, position));
        int count = listCollection.GetNumberOfAllItems();
        int forwardsCounter = System.Math.Min(startPosition, count);
        int backwardsCounter = forwardsCounter - 1;

        //width we need to move the content to the left, so the buffer remains centered
        float scrollOffset = 0;

        //fill the buffer from the current position and backwards until it is filled
        while (containerHeight < requiredHeight)
        {
            DynamicScrollListElement el = null;
            if (forwardsCounter < count)
            {
                el = CreateElement(forwardsCounter);
                if (el.GetListPosition() == startPosition)
                {
                    scrollOffset += (position - startPosition) * (el.GetHeight() + ItemSpacing);
                }
                elements.Add(el);
                el.GetComponent<RectTransform>().SetParent(content.transform, false);
                forwardsCounter++;
            }
            else if (backwardsCounter >= 0 && backwardsCounter < count)
            {
                el = CreateElement(backwardsCounter);
                elements.Insert(0, el);
                el.GetComponent<RectTransform>().SetParent(content.transform, false);
                el.GetComponent<RectTransform>().SetAsFirstSibling();
                scrollOffset += el.GetHeight() + ItemSpacing;
                backwardsCounter--;
            }
            else
            {
                break;
            }

            containerHeight += el.GetHeight() + ItemSpacing;
        }
        //the materialized buffer should have the correct height. would be better to use unitys layout system with a dynamic version of HorizontalOrVerticalLayoutGroup
        if (containerRectTransform != null)
        {
            containerRectTransform.sizeDelta = new Vector2(rectTransform.rect.width, containerHeight);
        }

        //update the current scroll offset based on the elements available around the current position
        var scrollHeight = containerHeight - rectTransform.rect.height;
        float offsetDiff = scrollHeight > 0 ? scrollOffset / scrollHeight : 0f;
        normalizedPosition = new Vector2(0, 1f - offsetDiff);

        isRebuilding = false;

        if (elements.Count > 0 && viewport != null)
        {
            int elementsInViewPort = (int)Mathf.Ceil(viewport.rect.height / elements[0].GetHeight());
            oneElementNormalizedHeight = elements[0].GetHeight() / (containerHeight - (elements[0].GetHeight() * elementsInViewPort));
        }

    }

    /// <summary>
    /// Moves the first list element to the last position in the buffer and fills it with data, when scrolling down.
    /// </summary>
    private void RotateElementsFirstToLast()
    {
        if (elements.Count == 0)
        {
            return;
        }

        int position = elements.Tail.GetListPosition() + 1;
        if (position >= listCollection.GetNumberOfAllItems())
        {
            //Reached end of the list
            return;
        }

        DynamicScrollListElement firstElement = elements.Head;
        float movedDistance = firstElement.GetHeight(); //the amount that needs to be "hidden" to the left, so the content will not jump

        if (firstElement.type == listCollection.ItemTypeForNextElement(position))
        {
            FillElement(firstElement, position);
        }
        else
        {
            firstElement.transform.parent = null;

            //backing store and re-materializing of elements will look up to none impact on performance, since the reference to the actual game object will be set to null
            elements.Head = null;
            Destroy(firstElement.gameObject);

            firstElement = CreateElement(position);
            firstElement.rectTransform.SetParent(content.transform, false);
            containerHeight -= movedDistance;
            containerHeight += firstElement.GetHeight();

            containerRectTransform.sizeDelta = new Vector2(rectTransform.rect.width, containerHeight);

            elements.Head = firstElement;
        }

        elements.RotateRight();
        firstElement.rectTransform.SetAsLastSibling();

        //move the conteainer to the left, so the content appears not to move as we scroll
        var moveLeftAmount = new Vector2(0, movedDistance + ItemSpacing);

        SetContentAnchoredPosition(content.anchoredPosition - moveLeftAmount);
    }

    /// <summary>
    /// Moves the last list element to the first position in the buffer and fills it with data, when scrolling down.
    /// </summary>
    private void RotateElementsLastToFirst()
    {
        if (elements.Count == 0)
        {
            return;
        }

        int position = elements.Head.GetListPosition() - 1;

        if (position < 0)
        {
            //Reached beginning of list
            return;
        }

        elements.RotateLeft();

        var firstElement = elements.Head;

        if (firstElement.type == listCollection.ItemTypeForNextElement(position))
        {
            FillElement(firstElement, position);
        }
        else
        {
            firstElement.transform.parent = null;

            containerHeight -= firstElement.GetHeight();

            //backing store and re-materializing of elements will look up to none impact on performance, since the reference to the actual game object will be set to null
            elements.Head = null;
            Destroy(firstElement.gameObject);

            firstElement = CreateElement(position);
            firstElement.rectTransform.SetParent(content.transform, false);

            containerHeight += firstElement.GetHeight();

            containerRectTransform.sizeDelta = new Vector2(rectTransform.rect.width, containerHeight);

            elements.Head = firstElement;
        }

        firstElement.rectTransform.SetAsFirstSibling();

        //move the content container to the right, so the content will not appear to move as we scroll
        var moveRightAmount = new Vector2(0, firstElement.GetHeight() + ItemSpacing);
        SetContentAnchoredPosition(content.anchoredPosition + moveRightAmount);
    }

    /// <summary>
    /// Clears the buffer 
    /// </summary>
    private void ClearList()
    {
        foreach (DynamicScrollListElement element in elements)
        {
            Destroy(element.gameObject);
        }

        elements.Clear();
    }

    /// <summary>
    /// Creates an populates an element with an item from the ListCollection, and registers callbacks for selection changes
    /// </summary>
    /// <param name="position">The positon of the item in the ListCollection</param>
    /// <returns></returns>
    private DynamicScrollListElement CreateElement(int position)
    {
        DynamicScrollListElement item = listCollection.GetNewScrollListElementForItem(position);
        item.OnSelection += OnSelection;
        SetupElement(item, position);

        return item;
    }

    /// <summary>
    /// Fills and element with new data, corresponding to the position in the list.
    /// </summary>
    /// <param name="element">The element to update with new data..</param>
    /// <param name="position">The position of the item in the list.</param>
    private void FillElement(DynamicScrollListElement element, int position)
    {
        listCollection.FillListElementWithData(element, position);

        SetupElement(element, position);
    }

    /// <summary>
    /// Sets up an elements, ie. updating the selection status
    /// </summary>
    /// <param name="element">The element to set up.</param>
    /// <param name="position">The postion of the element.</param>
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

    /// <summary>
    /// Callback to take care of selection state change
    /// </summary>
    /// <param name="element">The element whose selection status has changed.</param>
    private void OnSelection(DynamicScrollListElement element)
    {
        foreach (DynamicScrollListElement el in elements)
        {
            if (element == null || !element.IsSelected || el.GetListPosition() != element.GetListPosition())
            {
                el.Deselect();
            }
        }

        selectedPosition = element != null && element.IsSelected ? element.GetListPosition() : -1;
    }

    private SortedList<char, int> AlphabetSearch
    {
        get { return listCollection.GetInitials(); }
    }

    /// <summary>
    /// Sets the first selectable ListElement as the selected one. Used when list is in virtual mode.
    /// </summary>
    private void FindSelectable()
    {
        if (lastValidSelectedElement == null)
        {
            //this will not work if the list is in virtual mode.
         

            lastValidSelectedElement = elements.Head.gameObject;
            
        }
    }

    #endregion
    
    #region Handling Mouse Drag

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

    #endregion
}
