/*
 * Supplies animators that slide a view's RectTransform by its full width or height. Presenting
 * moves the view from an offset position to its original anchored position. Dismissing moves it
 * from the original position out to that offset.
 */
using UnityEngine;

public class SlideTransition : ViewTransition
{
	public enum Direction { LeftToRight, RightToLeft, TopToBottom, BottomToTop }

	public Direction direction = Direction.RightToLeft;

    private class SlideAnimator : Animator
    {
        public View View { get; internal set; }
        
        RectTransform transform;
		
        Vector2 init;
        Vector2 begin;
        Vector2 end;

        Vector2 delta;
		
        public SlideAnimator(View view, Direction direction, bool present)
        {
            View = view;
			
			transform = View.GetComponent<RectTransform> ();
			
			// Captured at construction, so the position to return to is whatever the view had when
			// the animator was made.
			init = transform.anchoredPosition;

			switch (direction)
			{
				case Direction.LeftToRight:
					delta = new Vector2 (-transform.rect.width, 0);
					break;
				case Direction.RightToLeft:
					// For a 300-wide view, presenting starts at init + (300, 0) and moves left
					// into place, while dismissing moves from init right to init + (300, 0).
					delta = new Vector2 (transform.rect.width, 0);
					break;
				case Direction.TopToBottom:
					delta = new Vector2 (0, transform.rect.height);
					break;
				case Direction.BottomToTop:
					delta = new Vector2 (0, -transform.rect.height);
					break;
			}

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

        public void Prepare()
        {
			// A view hidden earlier has alpha 0, so without this it would slide in unseen.
			View.Visible = true;
			
			transform.anchoredPosition = begin;
        }

        public void Apply(float phase)
        {
			transform.anchoredPosition = Vector2.Lerp(begin, end, phase);
        }

        public void Finish()
        {
	        // Once the transition has hidden a dismissed view, this puts it back at its original
	        // position.
	        transform.anchoredPosition = init;
        }
    }

	public override Animator PresenterAnimator(View view)
	{
		return new SlideAnimator(view, direction, true);
	}

	public override Animator DismissalAnimator(View view)
	{
		return new SlideAnimator(view, direction, false);
	}
}
