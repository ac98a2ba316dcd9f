/*
 * A UI screen whose visibility and input are controlled through its CanvasGroup. Visible maps to
 * an alpha of 0 or 1, and Interactive sets both interactable and raycast blocking. Awake applies
 * the initial state from presented. The transition hooks raise their matching UnityEvents. With
 * activationFollowsVisibility set, they also activate the object before it appears, enable input
 * after it appears, disable input before it disappears and deactivate the object after it
 * disappears.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(CanvasGroup))]
public class View : BasicBehaviour 
{	
	[Header ("Initialization")]
	[Tooltip ("Loads the view visible and interactive.")]
	[SerializeField]
	private bool presented;
	
	[Header ("Transition")] 
	[Tooltip("Overrides the transition for this view.")]
	public ViewTransition transition;
	
	// Events
	
	[Header ("View events")]
	public UnityEvent onWillAppear;
	public UnityEvent onDidAppear;
	
	public UnityEvent onWillDisappear;
	public UnityEvent onDidDisappear;

	private CanvasGroup canvasGroup;
	
	// Interface 
			
	public GameObject Representation
	{
        get { return gameObject; }
	}
	
	public CanvasGroup CanvasGroup
	{
		get
		{ 
			if (canvasGroup == null)
			{
				canvasGroup = GetComponent<CanvasGroup> ();
			}
			
			return canvasGroup; 
		}
	}
	
	public bool Visible
	{
		// Any alpha above 0 counts as visible, so a view partway through a fade reads as visible.
		get { return CanvasGroup.alpha > 0f; }
		set { CanvasGroup.alpha = value ? 1f : 0f; }
	}
	
	public bool Interactive
	{
		get { return CanvasGroup.interactable; }
		set
		{
			CanvasGroup.interactable = value;
			// Raycast blocking follows interactable, so a non-interactive view also stops catching
			// clicks meant for views behind it.
			CanvasGroup.blocksRaycasts = value;
		}
	}
	
	public bool Active
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive (value); }
	}

	[Tooltip ("Automatically activate and deactivate game object according to visibility.")]
	[SerializeField]
	bool activationFollowsVisibility = true;

	protected virtual void Awake () 
	{
		Visible = presented;
		Interactive = presented;

		if (activationFollowsVisibility)
		{
			gameObject.SetActive (presented);
		}
	}
	
	public virtual void WillAppear () 
	{
		// The listeners run before activation, so they may see the object still inactive.
		onWillAppear.Invoke ();
		
		if (activationFollowsVisibility) 
		{
			gameObject.SetActive (true);
		}
	}
	
	public virtual void DidAppear ()
	{		
		if (activationFollowsVisibility) 
		{
			Interactive = true;
		}
		
		onDidAppear.Invoke ();
	}
	
	public virtual void WillDisappear () 
	{
		if (activationFollowsVisibility) 
		{
			Interactive = false;
		}
		
		onWillDisappear.Invoke ();
	}
	
	public virtual void DidDisappear () 
	{
		if (activationFollowsVisibility) 
		{
			gameObject.SetActive (false);
		}
		
		onDidDisappear.Invoke();
	}
}
