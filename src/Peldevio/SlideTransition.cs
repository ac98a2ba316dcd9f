/*
 * View transition that slides a view's RectTransform one full width or height between an offscreen
 * point and its resting anchored position. Each animator reads the resting position when it is
 * created and works out an offset from the chosen direction. It then interpolates between the two
 * ends while animating and puts the view back at rest on Finish.
 */
using UnityEngine;

namespace Peldevio
{
	public class SlideTransition : ViewTransition
	{
		public enum Direction
		{
			PresentFromLeftDismissToLeft,
			PresentFromLeftDismissToRight,
			PresentFromRightDismissToRight,
			PresentFromRightDismissToLeft,
			PresentFromTopDismissToTop,
			PresentFromTopDismissToBottom,
			PresentFromBottomDismissToBottom,
			PresentFromBottomDismissToTop,
		}

		/// <summary>
		/// By default a view slides in from the right and slides back out to the right.
		/// </summary>
		public Direction direction = Direction.PresentFromRightDismissToRight;

		public override ViewTransition.Animator PresenterAnimator (View view)
		{
			return new SlideAnimator (view, direction, true);
		}

		public override ViewTransition.Animator DismissalAnimator (View view)
		{
			return new SlideAnimator (view, direction, false);
		}

		private class SlideAnimator : ViewTransition.Animator
		{
			public View View { get; internal set; }

			private RectTransform transform;
			private Vector2 init;
			private Vector2 begin;
			private Vector2 end;
			private Vector2 delta;

			/// <summary>
			/// Example: with width 400 and PresentFromLeftDismissToRight, presenting gets delta
			/// (-400, 0) and starts 400 left of rest, while dismissing gets (400, 0) and ends 400
			/// right of rest.
			/// </summary>
			public SlideAnimator (View view, Direction direction, bool present)
			{
				View = view;
				transform = this.View.GetComponent <RectTransform> ();
				init = transform.anchoredPosition;

				float x = transform.rect.width;
				float y = transform.rect.height;
				switch (direction)
				{
					// Directions that present and dismiss on the same side use one offset for both
					// cases, because presenting starts at init + delta and dismissing ends there.
					case Direction.PresentFromLeftDismissToLeft:
						delta = new Vector2 (-transform.rect.width, 0.0f);
						break;
					case Direction.PresentFromLeftDismissToRight:
						delta = new Vector2 ((present ? -x : x), 0.0f);
						break;
					case Direction.PresentFromRightDismissToRight:
						delta = new Vector2 (transform.rect.width, 0.0f);
						break;
					case Direction.PresentFromRightDismissToLeft:
						delta = new Vector2 ((present ? x : -x), 0.0f);
						break;
					// Top uses positive y because anchored y grows upward in UI space.
					case Direction.PresentFromTopDismissToTop:
						delta = new Vector2 (0.0f, transform.rect.height);
						break;
					case Direction.PresentFromTopDismissToBottom:
						delta = new Vector2 (0.0f, (present ? y : -y));
						break;
					case Direction.PresentFromBottomDismissToBottom:
						delta = new Vector2 (0.0f, -transform.rect.height);
						break;
					case Direction.PresentFromBottomDismissToTop:
						delta = new Vector2 (0.0f, (present ? -y : y));
						break;
				}
						
				// Presenting moves from the offset point to rest; dismissing moves from rest to
				// the offset point.
				if (present)
				{
					begin = init + delta;
					end = init;
				}
				else
				{
					begin = init;
					end = init + delta;
				}
			}

			/// <summary>
			/// The view is made visible before it moves to the start point, so a presented view is
			/// seen sliding in.
			/// </summary>
			public void Prepare ()
			{
				View.Visible = true;
				transform.anchoredPosition = begin;
			}

			public void Apply (float phase)
			{
				transform.anchoredPosition = Vector2.Lerp (begin, end, phase);
			}

			/// <summary>
			/// Putting the view back at its resting position means a dismissed view, already hidden
			/// by then, is in place for its next presentation.
			/// </summary>
			public void Finish ()
			{
				transform.anchoredPosition = init;
			}
		}
	}
}
