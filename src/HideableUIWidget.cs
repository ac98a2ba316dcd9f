/*
 * Slides a panel (and any extra dragged RectTransforms) by its own width or height in a chosen
 * direction while fading its optional CanvasGroup, hiding or showing it in an animated, half-time
 * or instant way. The public Hide/Show methods set the hidden flag at once and start the Animate
 * coroutine, which records the start positions, interpolates each frame, then snaps to the end,
 * deactivates the object if required, fires onAnimationFinished and updates child interactability.
 * SnapToAnimationEnd finishes an animation that is cut short, using the shared animationInitialPos
 * and hidden state. While hidden, selection that moves into the panel's children is sent back
 * through the SelectableObserver.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class HideableUIWidget : MonoBehaviour, IAnimatedUIComponent {
    
	public enum HideDirection {
		UP,
		DOWN,
		LEFT,
		RIGHT
	}
	
	public float animationDuration = 0.5f;
    public HideDirection direction;
    public bool disableGameObjectWhenHidden = true;
    /// <summary>
    /// The target state: every Hide/Show variant flips this before any animation runs, so it reads
    /// as hidden from the first frame of a hide animation.
    /// </summary>
    public bool hidden = false;
	public bool startHidden  = false;
    public bool interactableWhenHidden   = false;
    public SelectableObserver selObserver;
    public Selectable selectOnShown;
	
    [Tooltip("The transform the hiding animation is applied to. Defaults to a sibling rect transform component if null.")]
    public RectTransform rectTransform;
    [Tooltip("The canvas group the hiding animation is applied to. Optional, defaults to a sibling canvas group component, may be null.")]
    public CanvasGroup canvasGroup;
	
	public OnAnimationFinised onAnimationFinished;
	
	/// <summary>
	/// Set by Animate and cleared when it ends or is snapped; lets a new request finish the running
	/// animation before starting its own.
	/// </summary>
	private bool animationPlaying = false; 

    /// <summary>
    /// Position at the start of the most recent animation; SnapToAnimationEnd and the immediate
    /// variants offset from it.
    /// </summary>
    private Vector2 animationInitialPos;

	/// <summary>
	/// Selectables that were already non-interactable at Start; CheckInteractability leaves them
	/// alone so showing the panel never enables them.
	/// </summary>
	private List<Selectable> preDisabled;

	[Tooltip("Include items that should be dragged along this gameobject")]
	public List<RectTransform> dragItemsList;
	
	/// <summary>
	/// Index-aligned with dragItemsList: entry k is item k's anchoredPosition when the last
	/// animation began.
	/// </summary>
	private List<Vector2> dragItemInitialPositions;
	
	public List<Selectable> ignoreDisableList;

	private void Start() {
		dragItemInitialPositions = new List<Vector2>();
		if (startHidden)
		{
			// HideFast runs Animate synchronously up to its first yield, which records the start
			// positions; SnapToAnimationEnd then stops it and places the panel at the hidden end
			// without waiting a frame.
			HideFast();
			SnapToAnimationEnd();
		}

		preDisabled = new List<Selectable>();
		Selectable[] sel = GetComponentsInChildren<Selectable>(true);
		
		for (int k = 0; k < sel.Length; k++)
		{
			if (!sel[k].interactable)
			{
				preDisabled.Add(sel[k]);
			}
		}
		
	}

	private void OnEnable()
	{
		// Filled in on enable so inspector-unset references work before any animation method runs.
		if (rectTransform == null) {
			rectTransform = GetComponent<RectTransform>();
		}
		
		if (canvasGroup == null) {
			canvasGroup = GetComponent<CanvasGroup>();
		}
		
		if (selObserver != null) {
			selObserver.onSelectedGameObjectChanged.AddListener(SelectedGameObjectChanged);
		}
	}

	void OnDisable()
	{
	    if (selObserver != null) {
	        selObserver.onSelectedGameObjectChanged.RemoveListener(SelectedGameObjectChanged);
	    }
	    // Deactivating the GameObject stops its coroutines, so an animation cut off here is jumped
	    // to its end instead of being left half-way.
	    if (animationPlaying) {
	        SnapToAnimationEnd();
	    }
	}
	
	
	private void ResetInitialPositionForDraggedItems()
	{
		if (dragItemInitialPositions == null)
		{
			return;
		}
		
		dragItemInitialPositions.Clear();
		foreach (RectTransform item in dragItemsList)
		{
			dragItemInitialPositions.Add(item.anchoredPosition);
		}
	}

    private void SnapToAnimationEnd()
    {
		StopAllCoroutines();
        Vector2 distVector = GetTransitionDistance();
        float initialAlpha = 1;
        float alphaDiff = -1;

        // The end is chosen from the target state: hiding ends at +distance and alpha 0, showing
        // at -distance and alpha 1.
        if (!hidden) {
            distVector = -distVector;
            alphaDiff = 1;
            initialAlpha = 0;
        }

        if (canvasGroup != null) {
            canvasGroup.alpha = initialAlpha + alphaDiff;
        }

        rectTransform.anchoredPosition = animationInitialPos + distVector;
        
        for (int k = 0; k < dragItemsList.Count; k++)
        {
            if (dragItemsList[k] != null)
            {
                dragItemsList[k].anchoredPosition = dragItemInitialPositions[k] + distVector;
            }
        }

        animationPlaying = false;
        if (hidden && disableGameObjectWhenHidden) {
            gameObject.SetActive(false);
        }
    }

	public void SelectedGameObjectChanged( GameObject go ) {
		
		// Only strict descendants count, since CheckParentRecursively starts from the parent of
		// the selected object.
		if ( go != null && CheckParentRecursively(go.transform) && hidden) {
			selObserver.GoBackToPreviousSelected();
		}
	}
	
	/// <summary>
	/// Walks up the parents until it meets this transform (true) or the root (false).
	/// </summary>
	private bool CheckParentRecursively(Transform tf) {
		if (tf.parent == transform) {
			return true;
		}
		
		if (tf.parent == null) {
			return false;
		}

		return CheckParentRecursively(tf.parent);
	}

    public bool IsHidden() {
        return hidden;
    }

    public void Toggle(bool show) {

        // Returns when the requested state is already the target, e.g. Toggle(false) while hidden
        // is true.
        if (!show == hidden) { return; } 

        if (show)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public void ToggleHidden()
    {
        if (!hidden)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void ToggleHiddenFast() {
        if (!hidden) {
            HideFast();
        } else {
            ShowFast();
        }
    }
	
	public void Hide() {
		
		if (!hidden) {
			
			// Finish any running animation first so the new one starts from a settled position.
			if (animationPlaying) {
				SnapToAnimationEnd();
			}

			hidden = true;
			// When the object is inactive only the flag changes; no position, alpha or event is
			// updated.
			if (gameObject.activeInHierarchy) {
				StartCoroutine(Animate(true, false));
			}
		}
	}
	
	public void Show() {
        // Activated first because a coroutine cannot be started on an inactive GameObject.
        gameObject.SetActive(true);
        
		if (hidden) {

            if (animationPlaying)
			{
				SnapToAnimationEnd();
                // Snapping a running hide animation deactivates the object when
                // disableGameObjectWhenHidden is set, so it is re-activated before animating back.
                gameObject.SetActive(true);
			}

			hidden = false;
			if (gameObject.activeInHierarchy) {
				StartCoroutine(Animate(false, false));
			}
		}
	}
	
	public void HideFast() {
		if (!hidden) {

            if (animationPlaying)
            {
                SnapToAnimationEnd();
            }

            hidden = true;
			// Same as Hide but at half of animationDuration and without the activeInHierarchy
			// check.
			StartCoroutine(Animate(true, true));
		}
	}
	
	public void ShowFast() {

        gameObject.SetActive(true);
        
		if (hidden) {
			
			
			if (animationPlaying) {
				SnapToAnimationEnd();
			}

            hidden = false;
			StartCoroutine(Animate(false, true));
		}
	}
	
	public void HideImmediate() {
		
        if (!hidden) {
			
			if (animationPlaying) {
				SnapToAnimationEnd();
			}


            hidden = true;

            // Sets the final alpha, position and events directly with no coroutine; the position
            // is offset from the current position.
            if (canvasGroup != null) {
                canvasGroup.alpha = 0;
            }

            animationPlaying = false;
			
			
			onAnimationFinished.Invoke(hidden);
			if( !interactableWhenHidden ) { CheckInteractability(); }
			
			
            if (disableGameObjectWhenHidden) {
                gameObject.SetActive(false);
            }

            Vector2 distVector = GetTransitionDistance();
            animationInitialPos = rectTransform.anchoredPosition;
            ResetInitialPositionForDraggedItems();

            rectTransform.anchoredPosition = animationInitialPos + distVector;

            for (int k = 0; k < dragItemsList.Count; k++)
            {
                if (dragItemsList[k] != null)
                {
                    dragItemsList[k].anchoredPosition = dragItemInitialPositions[k] + distVector;
                }
            }
        }
    }
	
	public void ShowImmediate() {
		
        gameObject.SetActive(true);
        
		if (hidden) {

			
			if (animationPlaying) {
				SnapToAnimationEnd();
			}

            hidden = false;

            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1;
            }

            animationPlaying = false;
			
			onAnimationFinished.Invoke(hidden);
			if( !interactableWhenHidden ) { CheckInteractability(); }
			
			if (disableGameObjectWhenHidden) {
                gameObject.SetActive(true);
            }

            Vector2 distVector = -GetTransitionDistance();
            animationInitialPos = rectTransform.anchoredPosition;
            ResetInitialPositionForDraggedItems();

            rectTransform.anchoredPosition = animationInitialPos + distVector;

            for (int k = 0; k < dragItemsList.Count; k++)
            {
                if (dragItemsList[k] != null)
                {
                    dragItemsList[k].anchoredPosition = dragItemInitialPositions[k] + distVector;
                }
            }
        }
        
    }

    private void CheckInteractability()
    {
        Selectable[] sel = GetComponentsInChildren<Selectable>(true);
        for (int k = 0; k < sel.Length; k++)
        {
            // Skipped until Start has filled preDisabled; items in ignoreDisableList keep their
            // own state.
            if (preDisabled != null && !preDisabled.Contains(sel[k]) && !ignoreDisableList.Contains(sel[k]))
            {
                sel[k].interactable = !hidden;
            }
        }
    }

    /// <summary>
    /// Moves the panel by exactly its own size: UP and DOWN use the rect height, LEFT and RIGHT the
    /// width, so a 200-high panel hidden DOWN moves by (0,-200).
    /// </summary>
    private Vector2 GetTransitionDistance()
    {
        Vector2 result = new Vector2(0, 0);

        if (rectTransform == null) {
            rectTransform = GetComponent<RectTransform>();
        }
        switch (direction) {
            case HideDirection.UP:
                result.y = rectTransform.rect.height;
                break;
            case HideDirection.DOWN:
                result.y = -rectTransform.rect.height;
                break;
            case HideDirection.RIGHT:
                result.x = rectTransform.rect.width;
                break;
            case HideDirection.LEFT:
                result.x = -rectTransform.rect.width;
                break;
        }

        return result;
    }

    /// <summary>
    /// Example with direction DOWN, height 200 and duration 0.5: hiding from (0,0) goes to (0,-200)
    /// with alpha 1 to 0; showing from there negates the distance to (0,200) and returns to (0,0)
    /// with alpha 0 to 1.
    /// </summary>
    private IEnumerator Animate(bool hide, bool fast) {

        animationPlaying = true;
        Vector2 distVector = GetTransitionDistance();
        animationInitialPos = rectTransform.anchoredPosition;
        
        ResetInitialPositionForDraggedItems();

        
        float initialAlpha = 1;
        float alphaDiff = -1;

        float animDuration = animationDuration;

        if (fast) {
            // Fast variants take half the time, e.g. 0.5 s becomes 0.25 s.
            animDuration /= 2.0f;
        }

        if (!hide) {
            distVector = -distVector;
            alphaDiff = 1;
            initialAlpha = 0;
        }
        
        
        if (canvasGroup != null) {
            canvasGroup.alpha = initialAlpha;
        }

        float elapsed = 0;
        // The first frame keeps the start state; movement begins on the following frame.
        yield return null;

        // Linear interpolation by elapsed fraction: at 0.25 s of 0.5 s a hide down by 200 sits at
        // (0,-100) with alpha 0.5.
        while (elapsed < animDuration) {

            rectTransform.anchoredPosition = animationInitialPos + (elapsed / animDuration) * distVector;
            
            for (int k = 0; k < dragItemsList.Count; k++)
            {
                if (dragItemsList[k] != null)
                {
                    dragItemsList[k].anchoredPosition = dragItemInitialPositions[k] + (elapsed / animDuration) * distVector;
                }
            }
            
            if ( canvasGroup != null ) {
                canvasGroup.alpha = initialAlpha + (elapsed / animDuration) * alphaDiff;
            }
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // The loop exits with a fraction below 1 drawn last, so the exact end values are written
        // here.
        if (canvasGroup != null) { canvasGroup.alpha = initialAlpha + alphaDiff; }
        
        rectTransform.anchoredPosition = animationInitialPos + distVector;
        
        for (int k = 0; k < dragItemsList.Count; k++)
        {
            if (dragItemsList[k] != null)
            {
                dragItemsList[k].anchoredPosition = dragItemInitialPositions[k] + distVector;
            }
        }


        animationPlaying = false;

        if ( hide && disableGameObjectWhenHidden ) {
            gameObject.SetActive(false);
        }

        if (!hide && selectOnShown != null) {
            selectOnShown.Select();
        }

		// Passes the current hidden flag, then updates child interactability only after the motion
		// has finished.
		onAnimationFinished.Invoke(hidden);
		if( !interactableWhenHidden ) { CheckInteractability(); }
    }
}
