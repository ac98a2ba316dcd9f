using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using Utility;
using Utility.Collections;

namespace Peldevio
{
	public class StackNavigationController : NavigationController
	{
		[SerializeField] private View initialView;

		[Header ("View transitions")]
		[SerializeField] private ViewTransition pushTransition;
		[SerializeField] private ViewTransition popTransition;

		private List<View> children = new List<View> ();

		public View InitialView { get { return initialView; } }

		public IList<View> Children { get { return children.AsReadOnly (); } }

		public View CurrentView { get { return !Children.IsEmpty () ? Children.Last (): null; } }

		// Gets a value indicating whether the supplied view is the root view in the stack.
		public bool IsRootView (View view)
		{
			return (!Children.IsEmpty () && Children.First () == view) || initialView == view;
		}

		private void Start ()
		{
			// Show the initial view, if any.
			if (initialView != null)
				PushViewImmediate (initialView);
		}

		public virtual void PushView (View view, bool animated)
		{
			// DEBUG
			Debug.Log ("Push view " + view.gameObject.name + "\n");

			// Change to push animation transition.
			CurrentViewTransition = pushTransition;

			// Transition, animatedly, to the selected view, and add it to the top of the navigation stack.
			View src = CurrentView;
			View trg = view;
			Transition (src, trg, animated, () => AddChild (trg));
		}

		public virtual void PopView (bool animated)
		{
			// DEBUG
			Debug.Log ("Pop view " + CurrentView.gameObject.name + "\n");

			// Change to pop animation transition.
			View src = CurrentView;
			View trg = Children.Count >= 2 ? Children [Children.Count - 2] : null;
			CurrentViewTransition = popTransition;

			// Transition, animatedly, to the previous view, and remove the top view from the navigation stack.
			Transition (src, trg, animated, () => RemoveChild (src));
		}

		public void PushViewAnimated (View view)
		{
			PushView (view, true);
		}

		public void PushViewImmediate (View view)
		{
			PushView (view, false);
		}

		public void PopViewAnimated ()
		{
			PopView (true);
		}

		public void PopViewImmediate ()
		{
			PopView (false);
		}

		public void PopToRoot ()
		{
			int count = Children.Count;
			for (int i = 0; i < count - 1; i++)
				PopViewImmediate ();
		}

		// Adds a child to the end of the navigation children list - WITHOUT ANY TRANSITION.
		public void AddChild (View child)
		{
			children.Add (child);
			// DEBUG
			Debug.Log ("Children: " + global::Utility.Extensions.Join (", ", children, view => view.gameObject.name) + "\n");
		}

		// Removes a child from the navigation children list - WITHOUT ANY TRANSITION.
		public void RemoveChild (View child)
		{
			children.Remove (child);
			// DEBUG
			Debug.Log ("Children: " + global::Utility.Extensions.Join (", ", children, view => view.gameObject.name) + "\n");
		}
	}
}
