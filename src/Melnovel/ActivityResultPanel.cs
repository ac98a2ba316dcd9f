/*
 * Records the user's self-assessment of a finished activity. OnSelectedAssessment stores the value
 * in Assessment, then fires onAssessmentSelected with it, so listeners can read either the event
 * argument or the property. Reset is an empty virtual hook for subclasses. The previous-assessment
 * Text is only exposed for others to fill.
 */
using Peldevio;
using Peldevio.Activity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Melnovel
{
    public class ActivityResultPanel : BasicBehaviour
    {
        //---------------------------------------------
        // Inspector-bound fields
        //---------------------------------------------
        #region Inspector-bound fields

        [SerializeField]
        private Text previousAssessmentText;
        public UnityEventWithInt onAssessmentSelected;

        #endregion


        //---------------------------------------------
        // Accessors
        //---------------------------------------------
        #region Accessors

        public int Assessment { get; protected set; }

        public Text PreviousAssessmentText
        {
            get { return previousAssessmentText; }
        }

        #endregion


        //---------------------------------------------
        // Configuration
        //---------------------------------------------
        #region Configuration

        public virtual void Reset()
        {

        }

        #endregion


        //---------------------------------------------
        // Lifecycle
        //---------------------------------------------
        #region Lifecycle

        public void OnSelectedAssessment(int assessment)
        {
            // Set before the event fires so handlers that read Assessment see the new value.
            Assessment = assessment;

            onAssessmentSelected.Invoke(assessment);
        }

        #endregion
    }
}
