/*
 * Base for navigation controllers. It turns each view's own transition, or the default transition,
 * into animators for the TransitionController, using the duration or 0 when not animated.
 */
using System;
using UnityEngine;

public class NavigationController : BasicBehaviour
{
	[SerializeField]
	private TransitionController transitionController;

	[SerializeField]
	private ViewTransition defaultTransition;

	public float duration = .25f;

	protected void Transition (View src, View trg, bool animated, Action complete = null)
	{
		// A null src gives no dismissal animator, so only the target is shown.
		var dismissal = src != null ? (src.transition != null ? src.transition : defaultTransition).DismissalAnimator (src) : null;
		var presenter = trg != null ? (trg.transition != null ? trg.transition : defaultTransition).PresenterAnimator (trg) : null;

		transitionController.Transition (dismissal, presenter, animated ? duration : 0, complete);
	}
}
