/*
 * Binds a progress step to the activities a subclass displays, and relays the step's access and
 * lock state through UnityEvents. Setting Step unhooks the old step, copies that step's activities
 * from the activity pool, hooks the new step, and fires both state events at once. Listeners
 * therefore get current values without waiting for a change. Replacing Activities lets the
 * subclass reset the old list before the new one is displayed.
 */
#define UTILITY_LOG_MESSAGE

using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace Peldevio
{
	public abstract class BasicActivityChooserController : BasicControllerBehaviour
	{
		[Header("Activity pool")]
		[SerializeField] protected Peldevio.Activity.BasicActivityPoolBehaviour activityPool;

		[Header("Activity events")]
		public UnityEventWithActivity       onSelectedActivity;

		[Header("Access events")]
		public UnityEventWithBool           onAccessChanged;

		public UnityEventWithBool           onUnlockedChanged;

		private ProgressManager.IStep               step;
		private List<Peldevio.IActivity>        activities;

		public virtual ProgressManager.IStep Step
		{
			set
			{
				if (step != null)
				{
                                    // Unsubscribing first stops the previous step from still
                                    // raising this controller's events after it is replaced.
                                    step.OnAccessChangedForStep -= OnAccessChangedForStep;
                                    step.OnLockChangedForStep -= OnLockChangedForStep;
				}
				step = value;
				if (step != null)
				{
					Utility.Log.Message("Set step: " + step);
                                        Activities = new List<Peldevio.IActivity>(activityPool.ActivitiesForStep(step.Scheme));
                                        step.OnAccessChangedForStep += OnAccessChangedForStep;
                                        step.OnLockChangedForStep += OnLockChangedForStep;
					// Called directly so the access and unlocked events reflect the new step right
					// away.
					OnAccessChangedForStep(step);
					OnLockChangedForStep(step);
				}
				else
				{
					// A null step clears the list, but the old list still goes through
					// ResetActivities in the Activities setter.
					Activities = null;
				}
				PrepareNavigationConfiguration();
			}
			get
			{
				return step;
			}
		}

		public IList<Peldevio.IActivity> Activities
		{
			get
			{
				// Hands out a read-only view, so callers cannot change the list behind the
				// subclass's display.
				return activities.AsReadOnly();
			}
			set
			{
				if (activities != null)
				{
					ResetActivities(activities);
				}
				// Copies the incoming list, so later edits by the caller do not alter what was
				// displayed or what ResetActivities later receives.
				activities = value != null ? new List<Peldevio.IActivity>(value) : null;
				if (activities != null)
				{
					DisplayActivities(activities);
				}
			}
		}

		protected abstract void ResetActivities(IList<Peldevio.IActivity> activities);
		protected abstract void DisplayActivities(IList<Peldevio.IActivity> activities);

		public virtual void OnSelectedActivity(Peldevio.IActivity activity)
		{
			onSelectedActivity.Invoke(activity);
		}

		private void OnAccessChangedForStep(ProgressManager.IStep step)
		{
			onAccessChanged.Invoke(step.Access);
		}

		private void OnLockChangedForStep(ProgressManager.IStep step)
		{
			onUnlockedChanged.Invoke(step.Unlocked);
		}

		private void PrepareNavigationConfiguration()
		{
			// The title is only set when both the inherited navigation configuration and a step
			// are present.
			if (navigationConfiguration != null && step != null)
			{
				navigationConfiguration.Title = step.Scheme.Title;
			}
		}
	}
}
