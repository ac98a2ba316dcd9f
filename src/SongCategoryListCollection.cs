/*
 * Feeds song categories into a scroll list: the row count comes from Categories, and SetupElement
 * fills each row with its upper-cased name, song count, localisation term and interactability. A
 * row selected by index raises OnCategorySelected with the matching category. Assigning Categories
 * copies the list and rebuilds it. Changing the connection state redraws the rows, so categories
 * not available offline are disabled.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SongCategoryListCollection : ListCollection
{
    /// <summary>
    /// Focus target restored by SelectLastSelectedGameObject; set to the row at position 0 during
    /// setup, and to child rows passed to SetSelectedGameObject.
    /// </summary>
    private ListElement lastSelectedElement;
    [HideInInspector]
    public bool selectedFirst;

    public Action<SongCategory> OnCategorySelected;
    private IList<SongCategory> categories = new List<SongCategory>();

    private bool hasConnection = true;

    private void Start()
    {
        OnElementSelectedWithIndex += (int index) =>
        {
            if (OnCategorySelected != null)
            {
                OnCategorySelected(categories[index]);
            }
        };
    }

    public void SelectLastSelectedGameObject(bool select)
    {
        if (select && lastSelectedElement != null)
            EventSystem.current.SetSelectedGameObject(lastSelectedElement.gameObject);
    }

    public void SetSelectedGameObject(GameObject go)
    {
        // Only objects under this list's transform that carry a ListElement are remembered;
        // anything else is ignored.
        if (go != null && go.transform.IsChildOf(transform))
        {
            ListElement le = go.GetComponent<ListElement>();
            if(le != null)
            {
                lastSelectedElement = le;                
            }            
        }
        
    }

    public bool IsInternetConnectionAvailable
    {
        get { return hasConnection; }
        set
        {
            // Rows are redrawn only when the value actually changes.
            if (value != hasConnection)
            {
                hasConnection = value;
                // Trigger to redraw the list because songs are grayed out when user has no
                // internet connection
                if (scrollList != null)
                {
                    scrollList.UpdateElements();
                }
            }
        }
    }

    public IList<SongCategory> Categories
    {
        get { return categories; }
        set {
            categories = new List<SongCategory>(value);
            if(scrollList != null)
            {
                // selectedFirst is one-shot: the next assignment rebuilds from the top and clears
                // it, and later ones rebuild from the current selection.
                if (selectedFirst)
                {
                    scrollList.RebuildListFromPosition(0);
                    selectedFirst = false;
                }
                else
                {
                    scrollList.RebuildListFromPosition(scrollList.SelectedPosition);
                }
            }
        }
    }

    protected override void SetupElement(ListElement element, int position)
    {
        if(position == 0) 
        {
            lastSelectedElement = element;
        }

        SongCategory songCategory = categories[position];
        element.title.text = songCategory.GetName().ToUpper();
        Localize localize = element.title.gameObject.GetComponent<Localize>();

        // Generate new term for this category name.
		string term = "Generated_" + element.title.text.Replace('/', '_');

        // The term comes from the upper-cased name with '/' turned into '_', so "ROCK/POP" gives
        // "Generated_ROCK_POP". An existing term in the first source's Default list is applied. A
        // missing one is added to that source, and the label keeps its plain text for now.
        if (localize != null && LocalizationManager.Sources[0] != null) {
            if (LocalizationManager.Sources[0].GetTermsList("Default").Contains(term)) {
                localize.SetTerm(term);
            } else {
                LocalizationManager.Sources[0].AddTerm(term);
            }
        }

        if (element.description != null)
        {
            // Shows the filtered song count, not the full one.
            element.description.text = string.Format("{0}", songCategory.NumSongs());
        }
        element.IsAddable = true;

        // A row stays usable offline only for categories marked available offline.
        bool selectable = this.hasConnection || songCategory.IsAvailableOffline;
        element.IsInteractable = selectable;
        element.actionButton.interactable = selectable;
    }

    public override int GetNumberOfAllItems()
    {
        return categories.Count;
    }
}
