/*
 * Toggles a VerticalScrollSnap, taken from the serialized scrollView, between two pages. Start
 * must have fetched the component before either method is called.
 */
using UnityEngine;

public class PaginatorController : MonoBehaviour {
    [SerializeField]
    private GameObject scrollView;

    private UnityEngine.UI.Extensions.VerticalScrollSnap verticalScrollSnap;
    private int maxScreenSize = 2;

    private void Start()
    {
        verticalScrollSnap = scrollView.GetComponent<UnityEngine.UI.Extensions.VerticalScrollSnap>();
    }

    public void ChangePage()
    {
        // With more than two screens, the method logs an error and does nothing.
        if (verticalScrollSnap._screens > maxScreenSize)
        {
            Debug.LogError("Paginator controller is implemented only for 2 pages.");
            return;
        }
        verticalScrollSnap.ChangePage(verticalScrollSnap._currentPage == 0 ? 1 : 0);
    }

    public void ShowPage(int pageNumber)
    {
        // The mapping is inverted: page 0 goes to screen 1, and any other number goes to screen 0.
        var screenIndex = pageNumber == 0 ? 1 : 0;
        verticalScrollSnap.GoToScreen(screenIndex);
    }
}
