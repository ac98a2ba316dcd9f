/*
 * Component for a UI screen whose visibility and interactivity live in its CanvasGroup; its game
 * object can be switched on and off along with its visibility. Awake applies the inspector's
 * initial presented state unless the view has already been configured. The four lifecycle methods,
 * called by the transition controller, toggle activation and interactivity and raise the matching
 * UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;

using Utility;

namespace Peldevio
{
	[RequireComponent (typeof (CanvasGroup))]
	[DisallowMultipleComponent]
	public class View : BasicBehaviour
	{
		[Header ("Initialization")]
		[Tooltip ("Loads the view visible and interactive.")]
		[SerializeField] private bool presented;

		[Header ("Transition")]
		// leads NavController to use override transition if configured, else presenting / dismissing NavController uses its own transition instead
		[Tooltip ("Overrides the transition for this view.")]
		public ViewTransition transition;

		[Tooltip ("Navigation style and properties.")]
		public BasicNavigationConfigurationForView navigationConfiguration;

		[Header ("View events")]
		public UnityEvent onWillAppear;
		public UnityEvent onDidAppear;
		public UnityEvent onWillDisappear;
		public UnityEvent onDidDisappear;

		private CanvasGroup canvasGroup;
		/// <summary>
		/// Set by any Visible, Interactive or Active assignment and by WillAppear; once set, Awake
		/// leaves the state alone, so a view configured before its Awake keeps that setup.
		/// </summary>
		private bool explicitConfiguration;

        [Tooltip("Automatically activate and deactivate game object according to visibility.")]
		[SerializeField] private bool activationFollowsVisibility = true;

		public GameObject Representation { get { return gameObject; } }

		public CanvasGroup CanvasGroup
		{
			get
			{
				if (canvasGroup == null)
					canvasGroup = GetComponent <CanvasGroup> ();
				return canvasGroup;
			}
		}

		public bool Visible
		{
			// Any alpha above 0 counts as visible, including the middle of a fade.
			get { return CanvasGroup.alpha > 0; }
			set
			{
				explicitConfiguration = true;
				CanvasGroup.alpha = value ? 1f : 0f;
			}
		}

		public bool Interactive
		{
			get { return CanvasGroup.interactable; }
			set
			{
				explicitConfiguration = true;
				CanvasGroup.interactable = value;
				CanvasGroup.blocksRaycasts = value;
			}
		}

		public bool Active
		{
			get { return gameObject.activeSelf; }
            set
            {
                explicitConfiguration = true;
                gameObject.SetActive(value);
            }
		}

		protected virtual void Awake ()
		{
			// Configure the initial presentation state.
			if (!explicitConfiguration)
			{
				Visible = presented;
				Interactive = presented;
				if (activationFollowsVisibility)
					gameObject.SetActive (presented);
			}
		}

		public virtual void WillAppear ()
		{
			// Activation happens before onWillAppear so listeners run on an active object.
			explicitConfiguration = true;
			if (activationFollowsVisibility)
				gameObject.SetActive (true);
			onWillAppear.Invoke ();
		}

		public virtual void DidAppear ()
		{
			// Interactivity is restored only after appearing and removed before disappearing, so
			// the view cannot be used while it animates; with activationFollowsVisibility off,
			// interactivity is left untouched.
			if (activationFollowsVisibility)
				Interactive = true;
			onDidAppear.Invoke ();
		}

		public virtual void WillDisappear ()
		{
			if (activationFollowsVisibility)
				Interactive = false;
			onWillDisappear.Invoke ();
		}

		public virtual void DidDisappear ()
		{
			// onDidDisappear is raised before deactivation so its listeners run while the object
			// is still active.
			onDidDisappear.Invoke ();
			if (activationFollowsVisibility)
				gameObject.SetActive (false);
		}
	}
}
