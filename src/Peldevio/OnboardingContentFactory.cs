/*
 * When InitializePaginatedViewWithContent is called, passes the inspector-assigned pages, copied
 * into a new list, and a background sprite to the pagination controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Peldevio
{
    public class OnboardingContentFactory : MonoBehaviour
    {
        #region Public Fields
        public Sprite background;
        public RectTransform[] content;
        public PaginationController paginatedView;
        #endregion

        public void InitializePaginatedViewWithContent()
        {
            paginatedView.Initialize(new List<RectTransform>(content), background);
        }
    }
}
