/*
 * Keeps a list of named canvases and shows one base menu at a time, plus at most one overlay drawn
 * over it. ChangeMenuState is the single switching path: it finds the entry by name, fires the
 * leaving entry's OnExit and the arriving one's OnEnter, then UpdateMenus applies visibility from
 * the current fields. StepBack closes one thing per call, in priority order: an open step-back
 * item, then the overlay, then the way back to the menu's ParentMenu. Start stores the instance
 * the static accessors read, and IsClosingOverlay, SCurrentMenu, SIsOverlayEnabled and
 * SStepBackItemsEnabled dereference it unchecked, so they need Start to have run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Index into m_menus of the menu shown first; it must be in range when Start runs.
    /// </summary>
    public int m_startMenu;
    /// <summary>
    /// When true, each menu's ParentElement child is turned 180 degrees about Z the first time it
    /// is shown, and UniversalElements/ParentElement is turned once in Start.
    /// </summary>
    public bool m_flipByDefault;

    public List<MenuObject> m_menus;

    /// <summary>
    /// Checked in list order by StepBack; the first entry whose TargetItem is active in the
    /// hierarchy gets its ToClose event.
    /// </summary>
    public List<StepBackItems> m_itemsToClose;

    MenuObject _currentMenu;
    MenuObject _previousMenu;
    MenuObject _currentOverlay;
    MenuObject _previousOverlay;
    /// <summary>
    /// True only while CloseOverlay runs ChangeMenuState, so OnExit and OnEnter listeners can ask
    /// IsClosingOverlay whether an overlay is being dismissed.
    /// </summary>
    bool _exitingOverlay;

    /// <summary>
    /// Whether the current overlay's canvas should be active; UpdateMenus applies it.
    /// </summary>
    bool _showOverlay;

    /// <summary>
    /// Set by CancelCurrentOnEnterInvoke to skip the delayed first UpdateMenus and OnEnter.
    /// </summary>
    bool _preventInitialMenu;

    public static MenuManager Instance;

    void Start()
    {
        // Set before the delay, so a ChangeMenuState call made in the meantime switches away from
        // the start menu and fires its OnExit.
        _currentMenu = m_menus[m_startMenu];
        // The first OnEnter and visibility pass wait 0.2 s; until then every canvas keeps its
        // scene state.
        Invoke("InvokeInitialMenu", 0.2f);

        Instance = this;

        GameObject universalElements = GameObject.Find("UniversalElements");
        if (universalElements != null)
        {
            Transform parentElement = universalElements.transform.Find("ParentElement");
            if ((parentElement != null) && m_flipByDefault)
            {
                // Multiplying by a 180-degree turn toggles the orientation, and this object has no
                // Flipped flag, so it is turned exactly once per Start.
                parentElement.localRotation *= Quaternion.Euler(0, 0, 180);
            }
        }

        FlipMenu(_currentMenu);
    }

    /// <summary>
    /// Is the menu closing an overlay
    /// </summary>
    /// <returns></returns>
    public static bool IsClosingOverlay()
    {
        return Instance._exitingOverlay;
    }

    public void CancelCurrentOnEnterInvoke()
    {
        _preventInitialMenu = true;
    }

    void InvokeInitialMenu()
    {
        if (!_preventInitialMenu)
        {
            UpdateMenus();
            _currentMenu.OnEnter.Invoke();
        }
    }

    //Flip the menu if the flip by default is enabled
    void FlipMenu(MenuObject menuToFlip)
    {
        Transform parentElement = menuToFlip.Menu.transform.Find("ParentElement");
        // The Flipped flag stops repeat visits from turning the menu again, since a second
        // 180-degree turn would set it upright.
        if (parentElement != null && m_flipByDefault && !menuToFlip.Flipped)
        {
            parentElement.localRotation *= Quaternion.Euler(0, 0, 180);
            menuToFlip.Flipped = true;
        }
    }


    //Update which menu is based on the selection
    void UpdateMenus()
    {
        for (int i = 0; i < m_menus.Count; i++)
        {
            // Every menu is hidden first, so only the current menu and overlay end up active; the
            // overlay, also an m_menus entry, is turned back on just below.
            m_menus[i].Menu.gameObject.SetActive(false);
        }

        if (_currentOverlay != null)
        {
            _currentOverlay.Menu.gameObject.SetActive(_showOverlay);
        }

        _currentMenu.Menu.gameObject.SetActive(true);

        //Update external menus
        for (int i = 0; _previousMenu != null && i < _previousMenu.OtherElements.Count; i++)
        {
            if (_previousMenu.OtherElements[i] != null)
            {
                _previousMenu.OtherElements[i].SetActive(false);
            }
        }

        for (int i = 0; i < _currentMenu.OtherElements.Count; i++)
        {
            if (_currentMenu.OtherElements[i] != null)
            {
                _currentMenu.OtherElements[i].SetActive(true);
            }
        }
    }

    public void StepBack()
    {
        // Only one thing is closed per call; an empty ParentMenu marks a root menu, and then
        // StepBack does nothing.
        if (m_itemsToClose.Find(p => p.TargetItem != null && p.TargetItem.activeInHierarchy) != null)
        {
            for (int i = 0; i < m_itemsToClose.Count; i++)
            {
                if (m_itemsToClose[i].TargetItem != null && m_itemsToClose[i].TargetItem.activeInHierarchy)
                {
                    m_itemsToClose[i].ToClose.Invoke();
                    Debug.Log("Closing: " + m_itemsToClose[i].TargetItem.name);
                    break;
                }
            }
        }
        else if (_showOverlay)
        {
            print("Closing overlay: " + _currentOverlay.Name);
            CloseOverlay();
        }
        else if (_currentMenu.ParentMenu != string.Empty)
        {
            print("Closing menu: " + _currentMenu.Name);
            ChangeMenuState(_currentMenu.ParentMenu);
        }
    }

    //Static closing overlay func
    public static void SCloseOverlay()
    {
        if (Instance != null)
        {
            Instance.CloseOverlay();
        }
    }

    //Returns the current menu
    public static string SCurrentMenu()
    {
        return Instance._currentMenu.Name;
    }

    //Is there an overlay on top of a menu
    public static bool SIsOverlayEnabled()
    {
        return Instance._showOverlay;
    }

    //Are there items to step back through
    public static bool SStepBackItemsEnabled()
    {
        return Instance.m_itemsToClose.Find(p => p.TargetItem != null && p.TargetItem.activeInHierarchy) != null;
    }

    //Close an overlay
    public void CloseOverlay()
    {
        if (_currentOverlay != null)
        {
            _exitingOverlay = true;
            // Passing the base menu's own name runs the non-overlay branch, which exits and clears
            // the overlay; the menu itself does not change, so its OnExit and OnEnter are not
            // fired.
            ChangeMenuState(_currentMenu.Name);
            _exitingOverlay = false;
        }
    }

    //Static version of change state
    public static void SChangeState(string menuName)
    {
        if (Instance != null)
        {
            Instance.ChangeMenuState(menuName);
        }
    }

    /// <summary>
    /// Close the current overlay if the menu name is the same as the overlay
    /// </summary>
    /// <param name="menuName"></param>
    public void ChangeOrCloseOverlay(string menuName)
    {
        // Lets one button toggle an overlay: a second call with the same name closes it.
        if (_currentOverlay != null && _currentOverlay.Name == menuName)
        {
            CloseOverlay();
        }
        else
        {
            ChangeMenuState(menuName);
        }
    }

    //Change which menu foound in the menus list is shown
    public void ChangeMenuState(string menuName)
    {
        // Lookup by exact Name; with duplicate names the first entry wins, and an unknown name
        // only logs an error and changes nothing.
        MenuObject menuToSwitch = m_menus.Find(p => p.Name == menuName);
        // The target is flipped before any events run, even when it is already current; its
        // Flipped flag then prevents a second turn.
        if (menuToSwitch != null) FlipMenu(menuToSwitch);

        if (menuToSwitch != null)
        {
            if (!menuToSwitch.Overlay) //Not an overlay
            {
                // The overlay is exited only while its canvas is active in the hierarchy;
                // otherwise _currentOverlay stays set.
                if (_currentOverlay != null && _currentOverlay.Menu.gameObject.activeInHierarchy)
                {
                    _previousOverlay = _currentOverlay;
                    _currentOverlay.OnExit.Invoke();
                    // Undoes FlipMenu's turn and clears Flipped so the next FlipMenu turns it
                    // again; Flipped is only ever set when ParentElement was found, so the lookup
                    // below is not null.
                    if (_currentOverlay.Flipped)
                    {
                        _currentOverlay.Flipped = false;
                        //Correct the flip on a previous flipped menu thats set to an overlay
                        Transform parentElement = _currentOverlay.Menu.transform.Find("ParentElement");
                        parentElement.localRotation *= Quaternion.Euler(0, 0, 180);
                    }
                    _currentOverlay = null;
                    _showOverlay = false;
                }

                //If overlay is not enabled, switch the current menu
                if (_currentMenu != menuToSwitch)
                {
                    if (_currentMenu != null)
                    {
                        _currentMenu.OnExit.Invoke();
                        if (_currentMenu.Flipped)
                        {
                            _currentMenu.Flipped = false;
                            //Correct the flip on a previous flipped menu thats set to an overlay
                            Transform menuParent = _currentMenu.Menu.transform.Find("ParentElement");
                            menuParent.localRotation *= Quaternion.Euler(0, 0, 180);
                        }

                        // UpdateMenus uses _previousMenu to switch off the old menu's
                        // OtherElements.
                        _previousMenu = _currentMenu;
                    }

                    _currentMenu = menuToSwitch;
                    _currentMenu.OnEnter.Invoke();
                }
            }
            else //Overlay enter
            {
                // Re-entering the overlay already shown fires no events and only sets _showOverlay
                // again.
                if (_currentOverlay == null || _currentOverlay != menuToSwitch)
                {
                    if (_currentOverlay != null)
                    {
                        if (_currentOverlay.Flipped)
                        {
                            _currentOverlay.Flipped = false;
                            //Correct the flip on a previous flipped menu thats set to an overlay
                            Transform menuParent = _currentOverlay.Menu.transform.Find("ParentElement");
                            menuParent.localRotation *= Quaternion.Euler(0, 0, 180);
                        }

                        _currentOverlay.OnExit.Invoke();
                        _previousOverlay = _currentOverlay;
                    }


                    _currentOverlay = menuToSwitch;
                    _currentOverlay.OnEnter.Invoke();
                }

                _showOverlay = true;
            }

            // Visibility is applied after the events, so OnEnter handlers run before the new
            // canvas is activated.
            UpdateMenus();
        }
        else if (menuToSwitch == null)
        {
            Debug.LogError("Menu: \"" + menuName + "\" was not found. Maybe it doesn't exist or name is wrong?");
        }
    }

    [Serializable]
    public class MenuObject
    {
        /// <summary>
        /// Matched by ChangeMenuState and used as a ParentMenu target.
        /// </summary>
        public string Name;
        [Tooltip("Preferred scene to go back to. Doesn't apply to overlays.")]
        public string ParentMenu;
        [Tooltip("Overlays don't disable underlying scenes")]
        public bool Overlay;
        /// <summary>
        /// Runtime state kept by FlipMenu and ChangeMenuState; true while ParentElement is turned.
        /// </summary>
        public bool Flipped;
        public Canvas Menu;
        [Tooltip("Other elements to be enabled, e.g. common UI elements")]
        public List<GameObject> OtherElements;
        public UnityEvent OnEnter, OnExit;
    }

    /// <summary>
    /// Pairs a UI object with the event that closes it; StepBack treats it as open only while
    /// TargetItem is active in the hierarchy.
    /// </summary>
    [Serializable]
    public class StepBackItems
    {
        public GameObject TargetItem;
        public UnityEvent ToClose;
    }
}
