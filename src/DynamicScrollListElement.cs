/*
 * Base for list rows, holding a type id and a list position and tracking selection. Subclasses
 * show the state through OnSelectionStateChanged, which runs only when the state actually changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class for elements in a DynamicScrollList. Requires and ILayoutElement and a RectTransform.
/// </summary>
[RequireComponent(typeof(ILayoutElement))]
[RequireComponent(typeof(RectTransform))]
public abstract class DynamicScrollListElement : MonoBehaviour
{
    public int type;
    public int position;
    public RectTransform rectTransform;
    public Action<DynamicScrollListElement> OnSelection;
    
    private bool selected;

    public abstract float GetHeight();
    public abstract float GetWidth();

    public void SetListPosition(int position)
    {
        this.position = position;
    }

    public int GetListPosition()
    {
        return position;
    }

    public void Select()
    {
        if (!selected)
        {
            selected = true;
            OnSelectionStateChanged(selected);
            // The list's handler deselects the other buffered elements and records this position
            // as selected.
            if (OnSelection != null)
            {
                OnSelection(this);
            }
        }
    }

    public void Deselect()
    {
        // No OnSelection callback is raised here, so deselecting leaves the list's stored selected
        // position unchanged.
        if (selected)
        {
            selected = false;
            OnSelectionStateChanged(selected);
        }
    }

    public bool IsSelected { get { return selected; } }

    protected virtual void OnSelectionStateChanged(bool selected) { }

}
