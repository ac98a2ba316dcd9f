/*
 * Abstract transition component that makes animators for presenting or dismissing a view.
 * TransitionController calls Prepare, then Apply with phases from 0 to 1, then Finish.
 */
using UnityEngine;


public abstract class ViewTransition : BasicBehaviour
{
    public interface Animator
    {
        View View { get; }

        void Prepare();
        void Apply(float phase);
        void Finish();
    }

    public abstract Animator PresenterAnimator(View view);
    public abstract Animator DismissalAnimator(View view);
}
