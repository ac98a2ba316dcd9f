/*
 * Navigation controller that keeps one current view and replaces it through the inherited
 * transition. It uses the inspector-set transition unless the target view has its own. CurrentView
 * changes only in the completion callback, so it updates when the transition ends, which is after
 * the animation when animated.
 */
using UnityEngine;
using UnityEngine.Events;

using Utility;

namespace Peldevio
{
	public class SwitchNavigationController : NavigationController
	{
		[SerializeField] private View initialView;
		[SerializeField] private ViewTransition transition;

		public View CurrentView { get; internal set; }

		public override ViewTransition CurrentViewTransition
		{
			get { return transition; }

			protected set { transition = value; }
		}

		/// <summary>
		/// At start the initial view is shown without animation; CurrentView is null then, so only
		/// a presentation runs.
		/// </summary>
		private void Start ()
		{
			// Show the initial view, if any.
			if (initialView != null)
				SwitchViewImmediate (initialView);
		}

		public void SwitchView (View view, bool animated)
		{
			// DEBUG
			Debug.Log ("Switch to view " + view.gameObject.name + "\n");

			// Transition, animatedly, to the selected view, and make it the current view.
			View src = CurrentView;
			View trg = view;
			Transition (src, trg, animated, () => CurrentView = trg);
		}

		public void SwitchViewAnimated (View view)
		{
			SwitchView (view, true);
		}

		public void SwitchViewImmediate (View view)
		{
			SwitchView (view, false);
		}
	}
}
