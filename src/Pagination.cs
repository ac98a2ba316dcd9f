/*
 * Marks one page indicator among this object's children as selected and the others as not, finding
 * the indicators lazily on first use.
 */
using UnityEngine;

public class Pagination : MonoBehaviour {

    private PaginationPageIndicator[] pageIndicators;

	// Use this for initialization
	void Start () {
        InitializePageIndicators();
	}

    private void InitializePageIndicators()
    {
        if (pageIndicators == null)
        {
            pageIndicators = gameObject.GetComponentsInChildren<PaginationPageIndicator>();
        }
    }

    public void MoveToPage(int page)
    {
        // Activating first lets GetComponentsInChildren, which skips inactive objects by default,
        // find the indicators even before Start has run.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        InitializePageIndicators();

        // A negative page passes this check and leaves every indicator deselected.
        if (page >= pageIndicators.Length)
        {
            Debug.LogError("Tried to move to a non-existant page in " + gameObject.name);
            return;
        }

        for (int i = 0; i < pageIndicators.Length; i++)
        {
            pageIndicators[i].SetPageSelected(i == page);
        }
    }
}
