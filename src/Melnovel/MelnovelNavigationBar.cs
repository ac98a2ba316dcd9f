/*
 * Extends the navigation bar with an activity icon and a status display for the current step. On
 * each view transition the step is taken from the target view if it is an activity chooser and
 * cleared otherwise. The bar listens to that step's completed-activity count and redraws the
 * StepStatusDisplay on the same GameObject whenever the count changes.
 */
using Peldevio;
using static Peldevio.ProgressManager;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovel
{
    public class MelnovelNavigationBar : NavigationBar
    {
        [SerializeField]
        GameObject activityIconImage;

        GameObject currentIcon;
        IStep step;

        /// <summary>
        /// The setter moves the count listener from the old step to the new one and redraws at
        /// once, so it also works when switching to or from null.
        /// </summary>
        public IStep Step
        {
            get
            { 
                return step;
            }
            set
            {
                if (step != null)
                {
                    step.OnCompletedActivityCountChanged -= OnCompletedActivityCountChanged;
                }
                step = value;
                if (step != null)
                {
                    step.OnCompletedActivityCountChanged += OnCompletedActivityCountChanged;
                }
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Clearing the step removes the listener from the step when the bar is destroyed.
        /// </summary>
        void OnDestroy()
        {
            Step = null;
        }

        public override void OnBeginTransition(View toView)
        {
            base.OnBeginTransition(toView);
            Step = toView is BasicActivityChooserController ? 
                (toView as BasicActivityChooserController).Step : null;
        }

        void OnCompletedActivityCountChanged(IStep step)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// The previous icon is destroyed before an instance of the config's icon is placed under
        /// activityIconImage, so there is never more than one icon.
        /// </summary>
        protected override void RenderView()
        {
            base.RenderView();
            Destroy(currentIcon);
            if(config != null && config.Icon != null)
            {
                currentIcon = GameObject.Instantiate(config.Icon) as GameObject;
                currentIcon.transform.SetParent(activityIconImage.transform, false);
            }
        }

        /// <summary>
        /// Needs a StepStatusDisplay on the same GameObject, and it receives the step even when the
        /// step is null.
        /// </summary>
        void UpdateDisplay()
        {
            var stepStatusDisplay = this.gameObject.GetComponent<StepStatusDisplay>();
            stepStatusDisplay.RenderStep(step);
        }
    }
}
