/*
 * Keeps keyboard or controller focus on the song list screen. It records which of its own child
 * objects was last selected and restores that selection once a screen transition has finished; if
 * there is none, it restores the category collection's last selection instead. It also reselects
 * the last category element when FocusLossManager reports focus loss. OnEnable and OnDisable must
 * add and remove the same listeners, and the flag set in OnEnable is used by the first Update
 * after the transition ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SongListPC : MonoBehaviour
{

    public SelectableObserver selObserver;
    public SongCategoryListCollection categoryListCollection;

    public Blur bgBlur;

    public GameObject raycastBlocker;

    GameObject selectedGameObject;
    /// <summary>
    /// Set on every enable and cleared after one restore, so the selection is applied once each
    /// time the screen is shown, not every frame.
    /// </summary>
    bool selectGameObject;

    void OnEnable()
    {
        selObserver.onSelectedGameObjectChanged.AddListener(SetSelectedGameObject);
        selObserver.onSelectedGameObjectChanged.AddListener(categoryListCollection.SetSelectedGameObject);
        FocusLossManager.OnFocusLoss += SelectLastCategoryElement;
        selectGameObject = true;
        MenuStateManager.ChangeState = "SongList";
        bgBlur.Show();
    }

    void OnDisable()
    {
		selObserver.onSelectedGameObjectChanged.RemoveListener(SetSelectedGameObject);
        selObserver.onSelectedGameObjectChanged.RemoveListener(categoryListCollection.SetSelectedGameObject);
        FocusLossManager.OnFocusLoss -= SelectLastCategoryElement;
        // Turns the blocker off so it doesn't stay active after the screen is left during a
        // transition.
        raycastBlocker.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        Invoke("SetUpSounds", 0.5f);
    }

    void SetUpSounds()
    {
        AudioEffectManager.SetUpButtonSoundsForChildren(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        // Select selected game object after screen is loaded
        if (selectGameObject && !AnimateScreenTransition.IsTransitioning())
        {
            if (selectedGameObject != null)
            {
                EventSystem.current.SetSelectedGameObject(selectedGameObject);
            }
            else
            {
                // No child of this screen has been recorded yet, so the category collection picks
                // its own last selection.
                categoryListCollection.SelectLastSelectedGameObject(true);
            }
            selectGameObject = false;
        }

        // Set raycast blocker
        if (gameObject.activeInHierarchy && AnimateScreenTransition.IsTransitioning() && !raycastBlocker.activeInHierarchy)
        {
            raycastBlocker.SetActive(true);
        }
        else
        {
            if (gameObject.activeInHierarchy && !AnimateScreenTransition.IsTransitioning() && raycastBlocker.activeInHierarchy)
            {
                raycastBlocker.SetActive(false);
            }
        }
    }

    public void SelectLastCategoryElement()
    {
        categoryListCollection.SelectLastSelectedGameObject(true);
    }

    public void SetSelectedGameObject(GameObject go)
    {
        if (go != null)
        {
            // Selections outside this screen's hierarchy are ignored, so the remembered object is
            // always a descendant of this transform.
            if (go.transform.IsChildOf(transform))
            {
                selectedGameObject = go;
            }
        }
    }

}
