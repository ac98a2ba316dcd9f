/*
 * Chooser view that either lists activities for the user or, by default when exactly one exists,
 * opens that one without showing a list. DisplayActivities picks the path. Either way, the child
 * ActivityPerformerController first receives the analytics prefix and the auto-dismiss flag.
 * AutoSelectActivity later decides whether the implicit or the explicit enter, exit and dismiss
 * events fire.
 */
using Peldevio;
using Peldevio.Activity;
using Peldevio.Remoting.Analytics;
using Peldevio.Utility.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Melnovel
{
	public abstract class ActivityChooserController : BasicActivityChooserController, IAnalyticsLoggableView
	{
		[Header("Activity view")]
		[SerializeField]
		protected GameObject ActivityViewsContainer;
		[SerializeField] protected GameObject ActivityViewPrefab;

		[Header("Navigation events")]
		public UnityEvent onRequestChooserDismiss;
		public UnityEvent onImplicitPerformerEnter;
		public UnityEvent onExplicitPerformerEnter;
		public UnityEvent onImplicitPerformerExit;
		public UnityEvent onExplicitPerformerExit;

		[Header("Analytics")]
		[SerializeField]
		private string analyticsPrefix;

		protected ActivityChooserController()
		{
		}

        public string Name
        {
            get
            {
                return analyticsPrefix + "_chooser";
            }
        }

        public string Type
        {
            get
            {
                return this.GetType().ToString();
            }
        }

        protected abstract void RenderActivities(IList<IActivity> activities);

		/// <summary>
		/// The value is read afresh at each use, not stored, and the default checks the base
		/// class's Activities rather than the list handed to DisplayActivities.
		/// </summary>
		protected virtual bool AutoSelectActivity { get => HasSingleActivity; }

		private bool HasSingleActivity
		{
			get => Activities != null && Activities.Count == 1;
		}

        protected virtual void OnActivityCellTap(ActivityCellRenderer cell)
        {
            this.OnSelectedActivity(cell.Activity);
        }

        protected override void DisplayActivities(IList<IActivity> activities)
        {
			// A null or empty list logs and returns before the view tracker is updated.
			if (activities == null || activities.Count == 0)
			{
				Peldevio.Utility.Log.Error("ActivityChooserController.DisplayActivities(): CONFIG ERROR: no activities for lesson");
				return;
			}

			if (AutoSelectActivity)
			{
				SetChildPerformerAnalytics();
				// The first activity of the argument is opened by a coroutine hosted on
				// CoroutineHostBehaviour.Instance rather than on this component.
				CoroutineHostBehaviour.Instance.StartCoroutine(InvokeOnSelectedActivity(activities.First()));
            }
            else
            {
                this.RenderActivities(activities);
            }
            CurrentViewTracker.SetCurrentForHistory(analyticsPrefix + "_chooser", this.GetType().ToString(), AutoSelectActivity);
        }

        private IEnumerator InvokeOnSelectedActivity(IActivity activity)
        {
            // Waits one frame, then raises the event directly instead of calling
            // OnSelectedActivity, so onExplicitPerformerEnter does not fire on this path.
            yield return null;
            onSelectedActivity.Invoke(activity);
            onImplicitPerformerEnter.Invoke();
        }

        public void OnActivityPerformerDismissRequested()
		{
            if (AutoSelectActivity)
			{
                onRequestChooserDismiss.Invoke();
            }
            else
			{
                onExplicitPerformerExit.Invoke();
            }
		}

		public override void DidDisappear()
		{
			if (AutoSelectActivity)
			{
				onImplicitPerformerExit.Invoke();
			}
			base.DidDisappear();
		}

        public override void OnSelectedActivity(IActivity activity)
        {
            // The performer's settings are applied before the base selection runs.
            SetChildPerformerAnalytics();
            base.OnSelectedActivity(activity);
            onExplicitPerformerEnter.Invoke();
        }

        private void SetChildPerformerAnalytics()
        {
            // With includeInactive true, a performer on an inactive object is found too; if none
            // is found, nothing is set.
            var childPerformer = GetComponentInChildren<ActivityPerformerController>(true);
            if (childPerformer != null)
            {
                childPerformer.analyticsName = analyticsPrefix;
                childPerformer.autoDismiss = AutoSelectActivity;
            }
        }
    }
}
