/*
 * Shows one view at a time. Switching transitions from CurrentView to the new view, and
 * CurrentView is only updated when the transition completes. Start switches immediately to the
 * initial view, if one is set.
 */
using UnityEngine;

public class SwitchNavigationController : NavigationController
{
	public View CurrentView { get; internal set; }

	[SerializeField]
	private View initialView;

	void Start ()
	{
		if (initialView != null)
		{
			SwitchViewImmediate (initialView);
		}
	}

	public void SwitchView (View view, bool animated)
	{
		Debug.Log ("Switch to view " + view.gameObject.name + "\n");

		var src = CurrentView;
		var trg = view;
		Transition (src, trg, animated,
		    () =>
		    {
			    CurrentView = trg;
		    }
		);
	}

	// Interfaces

	public void SwitchViewAnimated (View view)
	{
		SwitchView (view, true);
	}

	public void SwitchViewImmediate (View view)
	{
		SwitchView (view, false);
	}
}
