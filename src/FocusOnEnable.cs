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

    void OnEnable()
    {
        selectGameObject = true;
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

        if (selectGameObject && waitCycles == 0)
        {
            if (restorePrevSelectOnDisable)
            {
                prevFocused = EventSystem.current.currentSelectedGameObject;
            }
            defaultSelectable.Select();
            selectGameObject = false;
        }
        if (waitCycles > 0)
        {
            waitCycles--;
        }
        
    }
}
