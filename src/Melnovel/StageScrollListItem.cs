using UnityEngine;
using UnityEngine.UI;
using Peldevio;
using static Peldevio.ProgressManager;

namespace Melnovel {
    /** 
     * <summary>Encapsulates a scroll list item view that represents a stage step.</summary>
     */
    public class StageScrollListItem : UniformScrollListItem {
        /* Inspector variables. */
        [SerializeField]
        private GameObject dim;
        [SerializeField]
        private GameObject selectedContainer;
        [SerializeField]
        private Text normalTitle;
        [SerializeField]
        private Text selectedTitle;

        /* Unity controls */
        private void Start() {
            selectedContainer.SetActive(Selected);
            normalTitle.gameObject.SetActive(!Selected);
        }

        /* Public methods */
        public void RenderStep(IStep step) {
            normalTitle.text = step.Scheme.Title.ToUpper();
            selectedTitle.text = step.Scheme.Title.ToUpper();

            var normalTextStyle = normalTitle.GetComponent<SkinnedTextElement>();
            if (normalTextStyle != null) {
                normalTextStyle.UpdateTextStyle();
            }

            var selectedTextStyle = selectedTitle.GetComponent<SkinnedTextElement>();
            if (selectedTextStyle != null) {
                selectedTextStyle.UpdateTextStyle();
            }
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

        /* 
         * <summary>On scroll list item becoming selected or deselected.</summary>
         */
        protected override void OnSelectionStateChanged(bool selected) {
            selectedContainer.SetActive(selected);
            normalTitle.gameObject.SetActive(!selected);
        }
    }
}
