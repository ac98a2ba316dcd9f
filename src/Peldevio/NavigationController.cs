using System;
using UnityEngine;
using UnityEngine.Events;

using Utility;

namespace Peldevio
{
	public class NavigationController : BasicBehaviour
	{
		[Header ("Transition events")]
		public UnityEventWithView onBeginTransition;
		public UnityEventWithView onEndTransition;

		[Header ("Transition properties")]
		[SerializeField] protected TransitionController transitionController;
		[Tooltip ("Duration of the animated transition in seconds")]
		public float duration = 0.25f;

		public virtual ViewTransition CurrentViewTransition { get; protected set; }

		protected void Transition (View src, View trg, bool animated, Action complete = null)
		{
			// Invoke the transition-begin event.
			onBeginTransition.Invoke (trg);

			// Create dismissal and presenter animators, using transitions from views, if available, or current transition, if not.
			var dismissalAnimator = src != null ? (src.transition != null ? src.transition : CurrentViewTransition).DismissalAnimator (src) : null;
			var presenterAnimator = trg != null ? (trg.transition != null ? trg.transition : CurrentViewTransition).PresenterAnimator (trg) : null;

			transitionController.Transition (dismissalAnimator, presenterAnimator, animated ? duration : 0f, () =>
			{
				// Invoke the given completion handler, if available.
				if (complete != null)
					complete ();

				// Invoke the transition-ended event.
				onEndTransition.Invoke (trg);
			});
		}
	}
}
