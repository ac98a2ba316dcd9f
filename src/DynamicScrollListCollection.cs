/*
 * Abstract data source for the scroll list, which counts items, gets a new element or refills a
 * recycled one per position, and maps initials to positions.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class DynamicScrollListCollection : MonoBehaviour
{
    public DynamicScrollList scrollList;
    public DynamicHorizontalScrollList horizontalScrollList;
    public abstract SortedList<char, int> GetInitials();
    /// <summary>
    /// When this equals the recycled element's type, the list refills that element in place, and
    /// otherwise destroys it and creates a new one.
    /// </summary>
    public abstract int ItemTypeForNextElement(int position);
    public abstract DynamicScrollListElement GetNewScrollListElementForItem(int position);
    public abstract void FillListElementWithData(DynamicScrollListElement element, int position);
    public abstract int GetNumberOfAllItems();
}
