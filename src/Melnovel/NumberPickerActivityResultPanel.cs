using System.Collections.Generic;
using UnityEngine;
using Peldevio;

namespace Melnovel {
    /**
     * <summary>UI Panel for reporting success/failure status of an activity.</summary>
     */
    public class NumberPickerActivityResultPanel : ActivityResultPanel {
        /* Inspector settings. */
        [SerializeField]
        private ValuePicker picker;

        /* Private constants. */
        private readonly int assessmentMin = 1;
        private readonly int assessmentMax = 100;

        /* Private members. */
        private bool isInitialized;

        private void Start() {
            Reset();
        }

        /*
         * <summary>Reset panel state. Required internal method of ActivityResult.</summary>
         */
        public override void Reset() {
            /* Initialize the picker values list on first run. This is a
             * workaround, because we need a Start() method to register
             * event listener callbacks. Without this workaround, we get a
             * NullPointerException by attempting to manipluate the picker's
             * Values property, as well as an error with Unity suggesting that
             * we should implement a Start() method to initialize the picker. */
            if (!isInitialized) {
                isInitialized = true;
                picker.onSelected.AddListener(OnPickerSelect);
                var assessments = new List<string>();
                for (var i = assessmentMin; i <= assessmentMax; ++i) {
                    assessments.Add("" + i);
                }
                picker.Values = assessments;
            }

            /* Execute real reset. */
            picker.Reset();
        }

        private void OnPickerSelect(string selectedValue) {
            Assessment = int.Parse(selectedValue);
        }

        public void OnCompleteButtonClick() {            
            OnSelectedAssessment(Assessment);
        }
    }
}
