/*
 * Runs view transitions. It calls each view's appear and disappear lifecycle methods, then either
 * animates the dismissal and presenter animators together in a coroutine or applies the end state
 * at once. Running animations are kept in a list. A new transition touching either view first
 * jumps the older animation to its end, fires its callbacks and removes it. Disabling the
 * component finishes all running animations in the same way.
 */
#define UTILITY_LOG_MESSAGE

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Utility;

namespace Peldevio
{
	public class TransitionController : BasicBehaviour
	{
		/// <summary>
		/// Pairs the two animators with the caller's completion action and the coroutine driving
		/// them, so the animation can be stopped and finished early.
		/// </summary>
		private class Animation
		{
			public ViewTransition.Animator dismissal;
			public ViewTransition.Animator presenter;
			public Action complete;
			public Coroutine coroutine;

			public Animation (ViewTransition.Animator dismissal, ViewTransition.Animator presenter, Action complete, Coroutine coroutine = null)
			{
				this.dismissal = dismissal;
				this.presenter = presenter;
				this.complete = complete;
				this.coroutine = coroutine;
			}

			public override string ToString ()
			{
				View dimissView = dismissal != null ? dismissal.View : null;
				View presentView = presenter != null ? presenter.View : null;
				return string.Format ("[Animation, from {0} to {1}, {2}]", dimissView != null ? dimissView.gameObject.name : "none", presentView != null ? presentView.gameObject.name : "none", coroutine != null ? "coroutine" : "none");
			}
		}

		private List<Animation> animations = new List<Animation> ();

		/// <summary>
		/// Clear(Animation) does not change the list, so iterating here is allowed; each pending
		/// animation is logged and forced to its end state, then the list is emptied.
		/// </summary>
		private void OnDisable ()
		{
			foreach (Animation animation in animations)
				Debug.Log (animation + "\n");

			foreach (Animation animation in animations)
				Clear (animation);

			animations.Clear ();
		}

		public void Transition (ViewTransition.Animator dismissal, ViewTransition.Animator presenter, float duration, Action complete = null)
		{
			View src = dismissal != null ? dismissal.View : null;
			View trg = presenter != null ? presenter.View : null;
			Log.Message ("Transition from " + (src != null ? src.gameObject.name : "none") + " to " + (trg != null ? trg.gameObject.name : "none") + ".");

			// Clear (cancel any pending animation), for both views.
			if (src != null)
			{
				// Finishing any animation already running on this view keeps two animations from
				// driving it at once; WillDisappear runs after that older animation's end
				// callbacks.
				Clear (src);
				src.WillDisappear ();
			}
			if (trg != null)
			{
				Clear (trg);
				trg.WillAppear ();
			}

			// Perform the requested transition, animated or not.
			if (duration > 0f && gameObject.activeInHierarchy)
			{
				// Prepare sets each animator's start state before StartCoroutine, whose first step
				// runs at once and already applies the first phase.
				if (dismissal != null)
					dismissal.Prepare ();
				if (presenter != null)
					presenter.Prepare ();

				var animation = new Animation (dismissal, presenter, complete);
				// This wrapper sets final visibility, calls DidDisappear and DidAppear, runs the
				// caller's completion and only then calls Finish on both animators. The stored
				// Animation keeps the plain completion, which Clear uses if the animation is cut
				// short.
				animation.coroutine = StartCoroutine (Animate (animation, duration, () =>
				{
					if (src != null)
					{
						src.Visible = false;
						src.DidDisappear ();
					}
					if (trg != null)
					{
						trg.Visible = true;
						trg.DidAppear ();
					}

					if (complete != null)
						complete ();

					if (animation.presenter != null)
						animation.presenter.Finish ();
					if (animation.dismissal != null)
						animation.dismissal.Finish ();
				}));
			}
			else
			{
				// Immediate path for zero duration or an inactive object: no animator is prepared,
				// applied or finished, and the views just switch visibility and lifecycle state.
				if (src != null)
				{
					src.Visible = false;
					src.DidDisappear ();
				}
				if (trg != null)
				{
					trg.Visible = true;
					trg.DidAppear ();
				}

				if (complete != null)
					complete ();
			}
		}

		/// <summary>
		/// Removes at most one matching animation; the break also stops iterating a list that was
		/// just modified.
		/// </summary>
		private void Clear (View view)
		{
			foreach (var animation in animations)
			{
				if ((animation.dismissal != null && animation.dismissal.View == view) || (animation.presenter != null && animation.presenter.View == view))
				{
					Clear (animation);
					animations.Remove (animation);
					break;
				}
			}
		}

		/// <summary>
		/// Jumps an interrupted animation to phase 1 and makes the same end-of-transition calls as
		/// a normal finish, including the caller's completion, so the caller's bookkeeping still
		/// runs.
		/// </summary>
		private void Clear (Animation animation)
		{
			StopCoroutine (animation.coroutine);

			if (animation.dismissal != null)
			{
				animation.dismissal.Apply (1f);
				animation.dismissal.View.Visible = false;
				animation.dismissal.View.DidDisappear ();
				animation.dismissal.Finish ();
			}

			if (animation.presenter != null)
			{
				animation.presenter.Apply (1f);
				animation.presenter.View.Visible = true;
				animation.presenter.View.DidAppear ();
				animation.presenter.Finish ();
			}

			if (animation.complete != null)
				animation.complete ();
		}

		/// <summary>
		/// Registers itself in the running list, then advances phase each frame by elapsed time
		/// over duration.
		/// </summary>
		private IEnumerator Animate (Animation animation, float duration, Action complete)
		{
			animations.Add (animation);

			for (float phase = 0f; ; )
			{
				// Example: with duration 0.25 and frames of about 1/60 s each step is about 0.067,
				// so phase reaches 1 after about 15 frames; the clamp makes phase exactly 1 so the
				// equality check ends the loop.
				float step = Time.deltaTime / duration;
				phase = Mathf.Min (1f, phase + step);
				if (animation.dismissal != null)
					animation.dismissal.Apply (phase);
				if (animation.presenter != null)
					animation.presenter.Apply (phase);

				if (phase == 1f)
				{
					Log.Message ("...done animated transition.");
					complete ();
					animations.Remove (animation);
					yield break;
				}
				else
					yield return null;
			}
		}
	}
}
