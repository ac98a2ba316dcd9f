/*
 * View transition that animates the view's CanvasGroup alpha: presenting fades from 0 to 1 and
 * dismissing fades from 1 to 0. Prepare sets the starting alpha before the first frame, and Finish
 * has nothing to undo because the final alpha stays.
 */
using UnityEngine;

namespace Peldevio
{
	public class FadeTransition : ViewTransition
	{
		public override ViewTransition.Animator PresenterAnimator (View view)
		{
			return new FadeAnimator (view, true);
		}

		public override ViewTransition.Animator DismissalAnimator (View view)
		{
			return new FadeAnimator (view, false);
		}

		private class FadeAnimator : ViewTransition.Animator
		{
			public View View { get; internal set; }

			private bool present;
			private float begin;
			private float end;

			public FadeAnimator (View view, bool present)
			{
				View = view;
				this.present = present;
			}

			public void Prepare ()
			{
				begin = present ? 0f : 1f;
				end = present ? 1f : 0f;
				View.CanvasGroup.alpha = begin;
			}

			public void Apply (float phase)
			{
				View.CanvasGroup.alpha = Mathf.Lerp (begin, end, phase);
			}

			public void Finish ()
			{
			}
		}
	}
}
