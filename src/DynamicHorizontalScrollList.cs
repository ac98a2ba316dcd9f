/*
 * A horizontal list whose elements come from a DynamicScrollListCollection. It builds one element
 * per item in the content, scrolled to a given item, and refills them when the data changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DynamicHorizontalScrollList : ScrollRect
{
    public DynamicScrollListCollection listCollection;

    private readonly List<DynamicScrollListElement> elements = new List<DynamicScrollListElement>();

    // The position in items: 2.5 is halfway between the third and the fourth element.
    public float ScrollPosition
    {
        get { return elements.Count > 1 ? normalizedPosition.x * (elements.Count - 1) : 0f; }
        set { RebuildListFromPosition(value); }
    }

    public void UpdateElements()
    {
        foreach (DynamicScrollListElement element in elements)
        {
            listCollection.FillListElementWithData(element, element.GetListPosition());
        }
    }

    public void RebuildListFromPosition(float position)
    {
        if (content == null || listCollection == null)
        {
            return;
        }

        foreach (DynamicScrollListElement element in elements)
        {
            Destroy(element.gameObject);
        }
        elements.Clear();

        int count = listCollection.GetNumberOfAllItems();
        for (int i = 0; i < count; i++)
        {
            DynamicScrollListElement element = listCollection.GetNewScrollListElementForItem(i);
            element.SetListPosition(i);
            element.GetComponent<RectTransform>().SetParent(content.transform, false);
            elements.Add(element);
        }

        normalizedPosition = new Vector2(count > 1 ? Mathf.Clamp01(position / (count - 1)) : 0f, normalizedPosition.y);
    }
}
