/*
 * Keeps a stack of views whose last entry is the current view. Pushing transitions from the
 * current view to the new one. Popping transitions from the top view to the one below it, or to
 * nothing. The stack itself only changes in each transition's completion callback, so CurrentView
 * reports the old top until then.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility.Collections;

public class StackNavigationController : NavigationController
{
	private List<View> children = new List<View> ();

	public IList<View> Children
	{
		// Callers get a read-only wrapper over the live list, so they cannot add or remove entries
		// through it.
		get { return children.AsReadOnly (); }
	}

	public View CurrentView
	{
		get { return !Children.IsEmpty () ? Children.Last () : null; }
	}

	[SerializeField]
	private View initialView;

	void Start ()
	{
		if (initialView != null)
		{
			PushViewImmediate (initialView);
		}
	}

	public void PushView (View view, bool animated)
	{
		Debug.Log ("Push view " + view.gameObject.name + "\n");

		var src = CurrentView;
		var trg = view;
		Transition (src, trg, animated,
		    () =>
		    {
			    AddChild (trg);
		    }
		);
	}

	public void PopView (bool animated)
	{
		if (CurrentView == null)
		{
			return;
		}
		Debug.Log ("Pop view " + CurrentView.gameObject.name + "\n");

		var src = CurrentView;
		// With a single child, the pop transitions to nothing and leaves the stack empty.
		var trg = Children.Count >= 2 ? Children[Children.Count - 2] : null;
		Transition (src, trg, animated,
		    () =>
		    {
			    RemoveChild (src);
		    }
		);
	}

	// interfaces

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

	public void AddChild (View child)
	{
		children.Add (child);

		Debug.Log (
		    "Children: " + Utility.Extensions.Join (", ", children, view => view.gameObject.name) + "\n"
		);
	}

	public void RemoveChild (View child)
	{
		// List.Remove drops only the first occurrence, so a view pushed twice stays listed once.
		children.Remove (child);

		Debug.Log (
		    "Children: " + Utility.Extensions.Join (", ", children, view => view.gameObject.name) + "\n"
		);
	}
}
