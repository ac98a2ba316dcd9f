/*
 * Supplies GridList-style lists with elements built from one prefab, and ItemTypeForNextElement
 * returns 0 for every index. Derived classes customise each row by overriding SetupElement, and
 * row button presses are forwarded through OnElementSelectedWithIndex and
 * OnElementDeletedWithIndex.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class ListCollection : DynamicScrollListCollection
{
    public GameObject elementPrefab;
    public Action<int> OnElementSelectedWithIndex;
    public Action<int> OnElementDeletedWithIndex;
    public bool isEditing = false;


    void Start()
    {
        // Each scroll list that is present is asked to build from the first item.
        if(scrollList != null)
            scrollList.RebuildListFromPosition(0);
        if(horizontalScrollList != null)
            horizontalScrollList.RebuildListFromPosition(0);
    }

    //INHERITED METHODS FROM DynamicScrollListCollectionClass

    public override SortedList<char, int> GetInitials()
    {
        return null;
    }

    public override int ItemTypeForNextElement(int position)
    {
        return 0;
    }

    public override DynamicScrollListElement GetNewScrollListElementForItem(int position)
    {
        // The prefab instance is activated explicitly, then filled and wired so its button
        // callbacks reach this collection's own callbacks.
        ListElement element = Instantiate(elementPrefab).GetComponent<ListElement>();
        element.gameObject.SetActive(true);
        FillListElement(element, position);

        element.OnSelectItemWithIndex += (int index) => {
            if (OnElementSelectedWithIndex != null) OnElementSelectedWithIndex(index);
        };

        element.OnDeleteItemWithIndex += (int index) => {
            if (OnElementDeletedWithIndex != null) OnElementDeletedWithIndex(index);
        };

        return element;
    }

    public override void FillListElementWithData(DynamicScrollListElement element, int position)
    {
        FillListElement((ListElement)element, position);
    }
    //--------------------------------------------------------------

    //BASE CLASS METHOD - Customize from derived classes 
    protected virtual void SetupElement(ListElement element, int position)
    {

    }
    // ----------------------------

    //This method fills the list element with the corresponding data belonging to the element's position in the list
    private void FillListElement(ListElement element, int position)
    {
        // The position is stored before the derived hook runs, and Deselect clears state left from
        // a previous index before the editing flag is copied over.
        element.SetListPosition(position);
        SetupElement(element, position);
        element.Deselect();
        element.IsEditing = isEditing;
    }
}
