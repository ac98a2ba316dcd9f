/*
 * Supplies fade animators that drive a view's CanvasGroup alpha. The presenter goes from 0 to 1
 * and the dismissal goes from 1 to 0. Prepare sets the starting alpha and Finish does nothing, so
 * the alpha stays at its end value.
 */
using UnityEngine;

public class FadeTransition : ViewTransition
{
    private class FadeAnimator : Animator
    {
        public View View { get; internal set; }
		
		bool present;
        float begin;
        float end;

        public FadeAnimator(View view, bool present)
        {
            View = view;
			this.present = present;
        }
        
        public void Prepare()
        {			
			begin = present ? 0 : 1;
			end = present ? 1 : 0;
			
            View.CanvasGroup.alpha = begin;
        }
        
        public void Apply(float phase)
        {
            // At phase 0.5 the alpha is 0.5 in either direction.
            View.CanvasGroup.alpha = Mathf.Lerp(begin, end, phase);
        }
        
        public void Finish()
        {
            
        }
    }

    public override Animator PresenterAnimator(View view)
    {
        return new FadeAnimator(view, true);
    }

    public override Animator DismissalAnimator(View view)
    {
        return new FadeAnimator(view, false);
    }
}
