/*
 * Shows an assessment score as a row of images. The first N images get the enabled skin sprite,
 * tinted with the colour for score N. The rest get the disabled sprite in white. Setting
 * Assessment redraws only when the value changes. A skin-change subscription made in Start redraws
 * again so sprites and colours follow the active skin, and the subscription is removed on destroy.
 */
using System;
using System.Collections.Generic;
using Peldevio;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class AssessmentStatusDisplay : BasicBehaviour
    {
        #region Constants
        /// <summary>
        /// Marks "no score yet"; every image shows as disabled because no index is below -1.
        /// </summary>
        public const int Unassessed = -1;
        #endregion

        //---------------------------------------------
        // Inspector-bound fields
        //---------------------------------------------
        #region Inspector-bound fields
        
        [SerializeField]
        private string disabledSkinIdentifier;

        [SerializeField]
        private string enabledSkinIdentifier;

        [SerializeField]
        private List<Image> images;

        #endregion
        //---------------------------------------------
        // Private fields
        //---------------------------------------------
        #region Private fields
        int assessment = Unassessed;
        #endregion

        //---------------------------------------------
        // Accessors
        //---------------------------------------------
        #region Accessors

        public int Assessment
        {
            get { return assessment; }
            set
            {
                // Redraws only on change, so assigning the current value again, including
                // Unassessed at start, leaves the images as they are.
                if (value != assessment)
                {
                    assessment = value;

                    UpdateDisplay();
                }
            }
        }

        #endregion


        //---------------------------------------------
        // Lifecycle
        //---------------------------------------------
        #region Lifecycle

        private void Start()
        {
            SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        }

        private void OnDestroy()
        {
            // The manager may already be gone during teardown, so the unsubscribe is guarded.
            if (SkinManager.Instance != null)
            {
                SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
            }
        }
     
        void OnSkinWasChanged()
        {
            // Redraws on a skin change only while a SelfAssessmentManager instance exists.
            if (SelfAssessmentManager.Instance != null)
            {
                UpdateDisplay();
            }
        }

        void UpdateDisplay()
        {
            var c = ColorForAssessment(assessment);

            // Example: assessment 2 with three images gives images 0 and 1 the enabled sprite in
            // the two-score colour, and image 2 the disabled sprite in white.
            for (var i = 0; i < images.Count; i++)
            {
                images[i].sprite = i < assessment ? SkinManager.Instance.GetSpriteForElement(enabledSkinIdentifier) : SkinManager.Instance.GetSpriteForElement(disabledSkinIdentifier);
                images[i].color = (i < assessment) ? c : Color.white;
            }
        }

        /// <summary>
        /// Valid inputs are Unassessed and 0 to 3. Anything else throws, so UpdateDisplay fails
        /// before touching any image.
        /// </summary>
        static Color ColorForAssessment(int assessment)
        {
            switch (assessment)
            {
                case AssessmentStatusDisplay.Unassessed:
                    return Color.white;
                case 0:
                    return Color.white;
                case 1:
                    return SkinManager.Instance.GetColor(SkinManager.SkinnedColor.OneStarScoreColor);
                case 2:
                    return SkinManager.Instance.GetColor(SkinManager.SkinnedColor.TwoStarScoreColor);
                case 3:
                    return SkinManager.Instance.GetColor(SkinManager.SkinnedColor.ThreeStarScoreColor);
                default:
                    throw new ArgumentException("Invalid value for assessment: " + assessment);
            }
        }
        #endregion
    }
}
