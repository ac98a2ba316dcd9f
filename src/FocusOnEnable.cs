/*
 * Selects defaultSelectable after the object is enabled, optionally waiting out screen transitions
 * and a number of frames, and can restore the previous selection on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FocusOnEnable : MonoBehaviour {

    public Selectable defaultSelectable;
    public int waitCycles = 0;
    public bool waitTransitions = true;
    public bool restorePrevSelectOnDisable = false;

    private GameObject prevFocused;
    private bool selectGameObject = false;
    private int remainingWaitCycles = 0;

    void OnEnable()
    {
        selectGameObject = true;
        remainingWaitCycles = waitCycles;
    }

    void OnDisable()
    {
        if(EventSystem.current != null && restorePrevSelectOnDisable && prevFocused != null)
        {
            EventSystem.current.SetSelectedGameObject(prevFocused);
        }
    }

    void Update()
    {
        // wait if we are currently transitioning screen
        if (waitTransitions && AnimateScreenTransition.IsTransitioning())
        {
            return;
        }

        if (selectGameObject && remainingWaitCycles == 0)
        {
            if (restorePrevSelectOnDisable)
            {
                // Recorded just before selecting so OnDisable can put it back.
                prevFocused = EventSystem.current.currentSelectedGameObject;
            }
            defaultSelectable.Select();
            selectGameObject = false;
        }
        // The countdown does not advance during a transition; with waitCycles 2, the selection
        // happens on the third Update that gets past the transition check.
        if (remainingWaitCycles > 0)
        {
            remainingWaitCycles--;
        }
        
    }
}
