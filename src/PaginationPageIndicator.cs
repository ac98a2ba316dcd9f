/*
 * Shows or hides one page indicator's selected-state object on request.
 */
using UnityEngine;

public class PaginationPageIndicator : MonoBehaviour {
    public GameObject pageSelected;

    public void SetPageSelected(bool selected)
    {
        pageSelected.SetActive(selected);
    }
}
