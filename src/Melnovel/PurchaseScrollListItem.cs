using System;
using UnityEngine;
using UnityEngine.UI;
using Peldevio;
using static Peldevio.ProgressManager;

namespace Melnovel {
    /** 
     * <summary>Encapsulates a single scroll list item view within the lesson scroll list.</summary>
     */
    public class PurchaseScrollListItem : UniformScrollListItem {
        /* Inspector fields. */
        [SerializeField]
        private Text titleLabel;

        /* Public methods. */
        public void RenderStep(IStep step) {
            titleLabel.text = step.Scheme.Title.ToUpper();
        }

        /* 
         * <summary>React to a touch to this scroll list item. Propagates event upward
         * to notify parents (preferrably a ScrollList) of this event.</summary>
         */
        public void OnClick() {
            if (OnUniformScrollListItemSelected != null) {
                OnUniformScrollListItemSelected(this);
            }
        }
    }
}
