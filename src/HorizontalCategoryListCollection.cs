/*
 * Feeds song categories into a horizontal list. Each element shows one category's name and a
 * nested song list, whose collection is registered with the scene's SongListController. Selecting
 * an element raises OnCategorySelected with its category, and the last element selected inside
 * this list is remembered so focus can return to it. Setting Categories or the connection flag
 * rebuilds or refreshes whichever scroll lists are assigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class HorizontalCategoryListCollection : ListCollection {

    private IList<SongCategory> categories = new List<SongCategory>();
    private ListElement lastSelectedElement;
    private SongListController _controllerRef;
    private bool selectedFirst;
    private bool hasConnection = true;

    public System.Action<SongCategory> OnCategorySelected;

    private void Start() {
        // The index is the element's position in categories. The handler is added in Start, so
        // selections made before Start raise nothing.
        OnElementSelectedWithIndex += (index) => {
            if (OnCategorySelected != null) {
                OnCategorySelected(categories[index]);
            }
        };
    }

    public void SelectLastSelectedGameObject(bool select) {
        if (select && lastSelectedElement != null) {
            EventSystem.current.SetSelectedGameObject(lastSelectedElement.gameObject);
        }
    }

    public void SetSelectedGameObject(GameObject go) {
        // Only children of this list count, so selections elsewhere in the UI don't replace the
        // remembered element.
        if (go != null && go.transform.IsChildOf(this.transform)) {
            ListElement listElement = go.GetComponent<ListElement>();
            if (listElement != null) {
                lastSelectedElement = listElement;
            }
        }
    }

    public bool IsInternetConnectionAvailable {
        get { return hasConnection; }
        set {
            if (value != hasConnection) {
                hasConnection = value;
                if (scrollList != null) {
                    scrollList.UpdateElements();
                }
                if (horizontalScrollList != null) {
                    horizontalScrollList.UpdateElements();
                }
            }
        }
    }

    public IList<SongCategory> Categories {
        set {
            // Copies the given list, so later changes by the caller don't alter what is shown;
            // both scroll lists are rebuilt from position 0.
            categories = new List<SongCategory>(value);

            if (scrollList != null) {
                scrollList.RebuildListFromPosition(0);
            }

            if (horizontalScrollList != null) {
                horizontalScrollList.RebuildListFromPosition(0);
            }
        }
        get { return categories; }
    }

    protected override void SetupElement(ListElement element, int position) {

        // Position 0 sets lastSelectedElement, so focus has a target before the user selects
        // anything.
        if (position == 0) {
            lastSelectedElement = element;
        }

        SongCategory category = categories[position];
        Text text = element.gameObject.GetComponentInChildren<Text>();
        text.text = category.GetName();
        SongListCollection songCollection = element.gameObject.GetComponentInChildren<SongListCollection>();
        songCollection.Songs = category.GetAllSongs();

        // The controller is found on first use and cached for the following elements.
        if (_controllerRef == null) {
            _controllerRef = FindObjectOfType<SongListController>();
        }
        _controllerRef.AddSongListCollection(songCollection);

    }

    public override int GetNumberOfAllItems() {
        return categories.Count;
    }
}
