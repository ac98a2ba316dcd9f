/*
 * Navigation controller that shows or hides one view with no stack of views: presenting runs a
 * transition from nothing to the view, and dismissing runs one from the view to nothing. A view's
 * own transition is used when it has one. Otherwise the inherited transition logic falls back to
 * the inspector-set transition exposed through CurrentViewTransition.
 */
using UnityEngine;
using UnityEngine.Events;

using Utility;

namespace Peldevio
{
	public class PresentNavigationController : NavigationController
	{
		/// <summary>
		/// Backing field for CurrentViewTransition, so a value set in the inspector becomes the
		/// fallback transition.
		/// </summary>
		[SerializeField] private ViewTransition transition;

		public override ViewTransition CurrentViewTransition
		{
			get { return transition; }

			protected set { transition = value; }
		}

		public void PresentView (View view, bool animated)
		{
			Debug.Log ("Present view " + view.gameObject.name + "\n");

			Transition (null, view, animated);
		}

		public void DismissView (View view, bool animated)
		{
			Debug.Log ("Dismiss view " + view.gameObject.name + "\n");
			Transition (view, null, animated);
		}

		public void PresentViewAnimated (View view)
		{
			PresentView (view, true);
		}

		public void PresentViewImmediate (View view)
		{
			PresentView (view, false);
		}

		public void DismissViewAnimated (View view)
		{
			DismissView (view, true);
		}

		public void DismissViewImmediate (View view)
		{
			DismissView (view, false);
		}
	}
}
