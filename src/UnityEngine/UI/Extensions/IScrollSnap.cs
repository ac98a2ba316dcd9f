/*
 * Contract for paged scroll snapping: jump to a page, toggle lerping, and query the current page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Needed Interface for button based ScrollSnap's
    /// </summary>
    interface IScrollSnap
    {
        void ChangePage(int page);
        void SetLerp(bool value);
        int CurrentPage();
        void StartScreenChange();
    }
}
